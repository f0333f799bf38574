/*
 * Records catalog, customer, inventory and sale changes in the local sync queue while the
 * workstation works offline. Each Queue*Async wrapper picks an entity type and an operation name,
 * wraps its arguments in the matching Queued*Mutation record, and passes it to
 * EnqueueOfflineMutationAsync with a label for the pending list. That method serializes the
 * record, saves it through the local database service under a fresh uuid, and then refreshes the
 * cached local status so dashboard counters update. Creates carry a local id beside the request,
 * updates and deletes carry the existing id, and customer deletes and sale voids also capture the
 * session branch.
 */
using System.Text.Json;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel
{
    /// <summary>
    /// Stores one queued change and returns its queue uuid. The payload is the Queued*Mutation
    /// object for the operation, written with QueueSerializerOptions so the projection and the
    /// sync replay read it back; "displayLabel" is added beside it for the pending-sync list.
    /// </summary>
    private async Task<string> EnqueueOfflineMutationAsync(string entityType, string operation, object payload, string displayLabel)
    {
        // A new uuid is made on every call, so queueing the same change twice produces two
        // separate queue entries.
        var entityUuid = Guid.NewGuid().ToString();
        // Serializing against the runtime type writes the concrete mutation's properties rather
        // than an empty object. AsObject throws when the payload does not serialize to a JSON
        // object, so the payload must be a class instance.
        var payloadNode = JsonSerializer.SerializeToNode(payload, payload.GetType(), QueueSerializerOptions)!.AsObject();
        // Any displayLabel property already in the payload is overwritten by this value.
        payloadNode["displayLabel"] = displayLabel;
        // The entity type and the operation name are stored as separate fields beside the JSON,
        // and the returned uuid is the one saved here.
        await _localDatabaseService.SaveQueuedSyncMutationAsync(
            Session,
            entityType,
            entityUuid,
            operation,
            payloadNode.ToJsonString(QueueSerializerOptions));
        // The queue counter on the POS and dashboard follows the new entry at once.
        _localDatabaseStatus = await _localDatabaseService.GetStatusAsync();
        // This runs only after the status has been re-read, so the raised properties show the new
        // queue count.
        RaiseDashboardProperties();
        return entityUuid;
    }

    /// <summary>
    /// Category, unit, product and customer creates keep the local id next to the request. Their
    /// updates and deletes use the existing id instead.
    /// </summary>
    private Task<string> QueueCategoryCreateAsync(CatalogCategoryCreateRequest request, string categoryName, int localCategoryId)
        => EnqueueOfflineMutationAsync(
            "category",
            "catalog.category.create",
            new QueuedCategoryCreateMutation { LocalCategoryId = localCategoryId, Request = request },
            categoryName);

    private Task<string> QueueCategoryUpdateAsync(int categoryId, CatalogCategoryCreateRequest request, string categoryName)
        => EnqueueOfflineMutationAsync(
            "category",
            "catalog.category.update",
            new QueuedCategoryUpdateMutation { CategoryId = categoryId, Request = request },
            categoryName);

    private Task<string> QueueCategoryDeleteAsync(int categoryId, string categoryName)
        => EnqueueOfflineMutationAsync(
            "category",
            "catalog.category.delete",
            new QueuedCategoryDeleteMutation { CategoryId = categoryId },
            categoryName);

    private Task<string> QueueUnitCreateAsync(CatalogUnitCreateRequest request, string unitName, int localUnitId)
        => EnqueueOfflineMutationAsync(
            "unit",
            "catalog.unit.create",
            new QueuedUnitCreateMutation { LocalUnitId = localUnitId, Request = request },
            unitName);

    private Task<string> QueueUnitUpdateAsync(int unitId, CatalogUnitCreateRequest request, string unitName)
        => EnqueueOfflineMutationAsync(
            "unit",
            "catalog.unit.update",
            new QueuedUnitUpdateMutation { UnitId = unitId, Request = request },
            unitName);

    private Task<string> QueueUnitDeleteAsync(int unitId, string unitName)
        => EnqueueOfflineMutationAsync(
            "unit",
            "catalog.unit.delete",
            new QueuedUnitDeleteMutation { UnitId = unitId },
            unitName);

    private Task<string> QueueProductCreateAsync(CatalogProductCreateRequest request, string productName, int localProductId)
        => EnqueueOfflineMutationAsync(
            "product",
            "catalog.product.create",
            new QueuedProductCreateMutation { LocalProductId = localProductId, Request = request },
            productName);

    private Task<string> QueueProductUpdateAsync(int productId, CatalogProductCreateRequest request, string productName)
        => EnqueueOfflineMutationAsync(
            "product",
            "catalog.product.update",
            new QueuedProductUpdateMutation { ProductId = productId, Request = request },
            productName);

    private Task<string> QueueProductDeleteAsync(int productId, string productName)
        => EnqueueOfflineMutationAsync(
            "product",
            "catalog.product.delete",
            new QueuedProductDeleteMutation { ProductId = productId },
            productName);

    private Task<string> QueueCustomerCreateAsync(PosCustomerCreateRequest request, string customerName, int localCustomerId)
        => EnqueueOfflineMutationAsync(
            "customer",
            "customer.create",
            new QueuedCustomerCreateMutation { LocalCustomerId = localCustomerId, Request = request },
            customerName);

    private Task<string> QueueCustomerUpdateAsync(int customerId, PosCustomerCreateRequest request, string customerName)
        => EnqueueOfflineMutationAsync(
            "customer",
            "customer.update",
            new QueuedCustomerUpdateMutation { CustomerId = customerId, Request = request },
            customerName);

    /// <summary>
    /// The branch is read from the session when the delete is queued, not when it is replayed.
    /// </summary>
    private Task<string> QueueCustomerDeleteAsync(int customerId, string customerName)
        => EnqueueOfflineMutationAsync(
            "customer",
            "customer.delete",
            new QueuedCustomerDeleteMutation { CustomerId = customerId, BranchId = Session.Branch.Id },
            customerName);

    /// <summary>
    /// Inventory adjustments are filed under the "inventory" entity type but labelled with the
    /// product name.
    /// </summary>
    private Task<string> QueueInventoryAdjustmentAsync(int productId, InventoryAdjustmentRequest request, string productName)
        => EnqueueOfflineMutationAsync(
            "inventory",
            "inventory.adjust",
            new QueuedInventoryAdjustmentMutation { ProductId = productId, Request = request },
            productName);

    /// <summary>
    /// Payments and voids against a sale are labelled with the invoice number, and the void also
    /// records the session branch.
    /// </summary>
    private Task<string> QueueSalePaymentAsync(int saleId, SalePaymentRequest request, string invoiceNumber)
        => EnqueueOfflineMutationAsync(
            "sale",
            "sale.payment.add",
            new QueuedSalePaymentMutation { SaleId = saleId, Request = request },
            invoiceNumber);

    private Task<string> QueueSaleVoidAsync(int saleId, string invoiceNumber)
        => EnqueueOfflineMutationAsync(
            "sale",
            "sale.void",
            new QueuedSaleVoidMutation { SaleId = saleId, BranchId = Session.Branch.Id },
            invoiceNumber);
}
