/*
 * Uploads work that the desktop queued while offline to the server for the session's branch, in
 * three phases that always run in the same order: completed sales, then held sales, then other
 * queued changes such as catalog, supplier, purchase, payment and transfer edits. Each item is
 * sent through the matching API service. Once the server accepts it, the item is marked synced or
 * removed in the local database, and a progress report goes out. The first failure stops the run:
 * it is recorded as a message, and every remaining item in that phase and in all later phases
 * stays queued for a later call. Queued changes can point at records created offline through
 * negative local ids. Creates fill per-call maps from those ids to server ids, and a priority
 * order makes creates replay before the changes that need them.
 */
using System.Text.Json;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class WorkstationSyncService : IWorkstationSyncService
{
    /// <summary>
    /// Web defaults read camelCase JSON names case-insensitively and accept numbers written as
    /// strings. This one shared instance is used for every queued payload.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// The injected services below are stored as given. Each API service sends one kind of change
    /// to the server, and _localDatabaseService both supplies the queues and records what was
    /// synced.
    /// </summary>
    private readonly IPosService _posService;
    private readonly ICatalogService _catalogService;
    private readonly ISalesHistoryService _salesHistoryService;
    private readonly IPurchaseService _purchaseService;
    private readonly ISupplierService _supplierService;
    private readonly IExpenseService _expenseService;
    private readonly IPaymentService _paymentService;
    private readonly ITransferService _transferService;
    private readonly ILocalDatabaseService _localDatabaseService;

    /// <summary>
    /// Stores the collaborators without any null checks, so a missing service is only noticed when
    /// a queued item needs it.
    /// </summary>
    public WorkstationSyncService(
        IPosService posService,
        ICatalogService catalogService,
        ISalesHistoryService salesHistoryService,
        IPurchaseService purchaseService,
        ISupplierService supplierService,
        IExpenseService expenseService,
        IPaymentService paymentService,
        ITransferService transferService,
        ILocalDatabaseService localDatabaseService)
    {
        _posService = posService;
        _catalogService = catalogService;
        _salesHistoryService = salesHistoryService;
        _purchaseService = purchaseService;
        _supplierService = supplierService;
        _expenseService = expenseService;
        _paymentService = paymentService;
        _transferService = transferService;
        _localDatabaseService = localDatabaseService;
    }

    /// <summary>
    /// Returns counts of the items each phase uploaded, and an Errors list that holds at most one
    /// message. Every failure breaks out of its loop, and the later phases run only while the list
    /// is empty. Exceptions thrown while handling an item, cancellation included, are caught and
    /// turned into that message. The three initial queue reads sit outside any try, so their
    /// failures reach the caller.
    /// </summary>
    public async Task<WorkstationSyncResult> SyncApprovedOfflineWorkAsync(
        DesktopSession session,
        Telretor.Desktop.Core.Models.Api.PublicConfigEnvelope configuration,
        IProgress<WorkstationSyncProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var syncedSales = 0;
        var syncedHeldSales = 0;
        var syncedQueuedMutations = 0;
        var errors = new List<string>();

        // All three queues are read up front for session.Branch.Id, so items queued while the sync
        // runs wait until the next call.
        var pendingSales = await _localDatabaseService.GetPendingOfflineSalesAsync(session, session.Branch.Id, cancellationToken);
        var heldSnapshots = await _localDatabaseService.GetHeldSaleSnapshotsAsync(session, session.Branch.Id, cancellationToken);
        var pendingMutations = await _localDatabaseService.GetPendingSyncMutationsAsync(session, session.Branch.Id, cancellationToken);
        // The total counts every queued item even though a failure can stop the run early, so a
        // failed run ends with CompletedSteps below TotalSteps. For example, 2 sales, 1 held sale
        // and 4 changes give 7 steps.
        var totalSteps = pendingSales.Count + heldSnapshots.Count + pendingMutations.Count;
        var completedSteps = 0;

        // With nothing queued, a single 0 of 0 report is sent. The method then falls through the
        // empty loops and returns zero counts with no errors.
        if (totalSteps == 0)
        {
            progress?.Report(new WorkstationSyncProgress
            {
                CompletedSteps = 0,
                TotalSteps = 0,
                Message = "No queued desktop changes were waiting to upload."
            });
        }

        // These maps exist only for this call: a create adds its local negative id and the new
        // server id, and ResolveMappedId reads them. A negative id whose create synced in an
        // earlier call is not in them, so a change pointing at it fails with ResolveMappedId's
        // message.
        var categoryIdMap = new Dictionary<int, int>();
        var unitIdMap = new Dictionary<int, int>();
        var supplierIdMap = new Dictionary<int, int>();
        var purchaseIdMap = new Dictionary<int, int>();
        var transferIdMap = new Dictionary<int, int>();

        // Sales replay oldest first by CreatedAt.
        foreach (var sale in pendingSales.OrderBy(static record => record.CreatedAt))
        {
            try
            {
                // BuildSaleReplayRequest fills gaps in the stored request from the offline record
                // and the session.
                var request = BuildSaleReplayRequest(session, sale);
                var saleEnvelope = await _posService.CompleteSaleAsync(session, configuration, request, cancellationToken);
                // A response without Sale counts as a failure even though the call returned, so
                // the loop stops before the local sale is marked.
                var syncedSale = saleEnvelope.Sale ?? throw new InvalidOperationException("The server accepted the queued sale but did not return the synced invoice.");
                // Stores the server id and invoice number against the local sale uuid. This
                // happens before the receipt archive is written, so if that write throws, the sale
                // stays marked synced while the run still records an error and stops.
                await _localDatabaseService.MarkOfflineSaleSyncedAsync(session, sale.SaleUuid, syncedSale.Id, syncedSale.InvoiceNumber, cancellationToken);
                // The archived receipt is keyed by the sale uuid and keeps the sale's CreatedAt as
                // its archive time. It is always stored with the thermal format and the synced
                // status.
                await _localDatabaseService.SaveReceiptArchiveAsync(
                    session,
                    new ReceiptArchiveRecord
                    {
                        ReceiptKey = sale.SaleUuid,
                        BaseUrl = session.BaseUrl,
                        Email = session.User.Email,
                        BranchId = session.Branch.Id,
                        Reference = sale.LocalReference,
                        SaleId = syncedSale.Id,
                        InvoiceNumber = syncedSale.InvoiceNumber,
                        PrintFormat = "thermal",
                        Status = "synced",
                        ArchivedAt = sale.CreatedAt
                    },
                    cancellationToken);
                // The counters advance only after both local writes have succeeded.
                syncedSales++;
                completedSteps++;
                progress?.Report(new WorkstationSyncProgress
                {
                    CompletedSteps = completedSteps,
                    TotalSteps = totalSteps,
                    Message = $"Uploaded sale {sale.LocalReference} to the web workspace."
                });
            }
            catch (Exception exception)
            {
                // Only the local reference and the exception message go into the text; the
                // exception type and stack trace are dropped.
                errors.Add($"Offline sale {sale.LocalReference} could not sync yet: {exception.Message}");
                // Breaking here leaves this sale and every later one queued. The errors check
                // below then also skips held sales and queued changes.
                break;
            }
        }

        // Held sales run only when every queued sale uploaded, so none goes up ahead of a sale
        // that failed.
        if (errors.Count == 0)
        {
            // Oldest snapshot first, by SavedAt.
            foreach (var snapshot in heldSnapshots.OrderBy(static record => record.SavedAt))
            {
                try
                {
                    // The local held uuid is sent as ClientHeldUuid, and the snapshot's cart is
                    // copied into a new list for the request.
                    await _posService.HoldTransactionAsync(
                        session,
                        configuration,
                        new PosHoldRequest
                        {
                            BranchId = session.Branch.Id,
                            ClientHeldUuid = snapshot.HeldUuid,
                            CustomerId = snapshot.CustomerId,
                            Notes = snapshot.Notes,
                            Cart = snapshot.Cart.ToList()
                        },
                        cancellationToken);
                    // The snapshot is deleted only after the server call returns; a failure leaves
                    // it stored for the next run.
                    await _localDatabaseService.DeleteHeldSaleSnapshotAsync(session, snapshot.HeldUuid, cancellationToken);
                    syncedHeldSales++;
                    completedSteps++;
                    progress?.Report(new WorkstationSyncProgress
                    {
                        CompletedSteps = completedSteps,
                        TotalSteps = totalSteps,
                        Message = $"Uploaded held sale for {snapshot.CustomerName} to the web workspace."
                    });
                }
                catch (Exception exception)
                {
                    errors.Add($"Held sale for {snapshot.CustomerName} could not sync yet: {exception.Message}");
                    break;
                }
            }
        }

        // Queued changes run last, and only when both earlier phases finished without error.
        if (errors.Count == 0)
        {
            // Lowest priority first, then CreatedAt among equal priorities. For example, a
            // category create (10) queued after a product create (50) that uses that category
            // still replays first, so the product can resolve its category id.
            foreach (var mutation in pendingMutations
                .OrderBy(static record => QueuedMutationReplayPriority(record.Operation))
                .ThenBy(static record => record.CreatedAt))
            {
                try
                {
                    // The same maps are passed to every replay, so a create earlier in this loop
                    // lets a later change resolve its negative id.
                    await ReplayQueuedMutationAsync(
                        session,
                        configuration,
                        mutation,
                        categoryIdMap,
                        unitIdMap,
                        supplierIdMap,
                        purchaseIdMap,
                        transferIdMap,
                        cancellationToken);
                    // Marked by EntityUuid only after the replay returned without throwing.
                    await _localDatabaseService.MarkQueuedSyncMutationSyncedAsync(mutation.EntityUuid, cancellationToken);
                    syncedQueuedMutations++;
                    completedSteps++;
                    progress?.Report(new WorkstationSyncProgress
                    {
                        CompletedSteps = completedSteps,
                        TotalSteps = totalSteps,
                        Message = $"Uploaded {ReadableQueuedMutationName(mutation)} to the web workspace."
                    });
                }
                catch (Exception exception)
                {
                    // The readable name, not the raw operation string, goes into the error.
                    // Unknown operations fall back to a generic name.
                    errors.Add($"{ReadableQueuedMutationName(mutation)} could not sync yet: {exception.Message}");
                    break;
                }
            }
        }

        // Errors is the list filled above; it is empty when every queued item uploaded.
        return new WorkstationSyncResult
        {
            SyncedSalesCount = syncedSales,
            SyncedHeldSalesCount = syncedHeldSales,
            SyncedQueuedMutationsCount = syncedQueuedMutations,
            Errors = errors
        };
    }

    /// <summary>
    /// Handles one queued change chosen by its Operation string. It deserializes PayloadJson into
    /// that operation's payload type, resolves any negative local ids through the maps, and awaits
    /// the matching service call. A null deserialization result throws with a message naming the
    /// payload, malformed JSON throws from the serializer, and an unrecognized operation throws
    /// from the default case. Creates that return a positive server id for a negative local id add
    /// that pair to the right map.
    /// </summary>
    private async Task ReplayQueuedMutationAsync(
        DesktopSession session,
        Telretor.Desktop.Core.Models.Api.PublicConfigEnvelope configuration,
        QueuedSyncMutationRecord mutation,
        IDictionary<int, int> categoryIdMap,
        IDictionary<int, int> unitIdMap,
        IDictionary<int, int> supplierIdMap,
        IDictionary<int, int> purchaseIdMap,
        IDictionary<int, int> transferIdMap,
        CancellationToken cancellationToken)
    {
        switch (mutation.Operation)
        {
            case "customer.create":
            {
                var payload = JsonSerializer.Deserialize<QueuedCustomerCreateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued customer payload is missing.");
                await _posService.CreateCustomerAsync(session, configuration, payload.Request, cancellationToken);
                break;
            }
            case "customer.update":
            {
                var payload = JsonSerializer.Deserialize<QueuedCustomerUpdateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued customer update payload is missing.");
                // The customer id is sent as stored. No map translates customer ids, and a
                // customer create records none.
                await _posService.UpdateCustomerAsync(session, configuration, payload.CustomerId, payload.Request, cancellationToken);
                break;
            }
            case "catalog.category.create":
            {
                var payload = JsonSerializer.Deserialize<QueuedCategoryCreateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued category payload is missing.");
                var createdEnvelope = await _catalogService.CreateCategoryAsync(session, configuration, payload.Request, cancellationToken);
                // Only a negative local id is recorded, and only when the response carries a
                // category with a positive id. For example, local -2 created as 41 stores -2 → 41.
                // Otherwise nothing is mapped, and later references to that local id fail in
                // ResolveMappedId.
                if (payload.LocalCategoryId < 0 && createdEnvelope.Category is { Id: > 0 } createdCategory)
                {
                    categoryIdMap[payload.LocalCategoryId] = createdCategory.Id;
                }
                break;
            }
            case "catalog.category.update":
            {
                var payload = JsonSerializer.Deserialize<QueuedCategoryUpdateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued category update payload is missing.");
                // A positive category id is used directly; a negative one must have been created
                // earlier in this run.
                await _catalogService.UpdateCategoryAsync(
                    session,
                    configuration,
                    ResolveMappedId(payload.CategoryId, categoryIdMap, "category"),
                    payload.Request,
                    cancellationToken);
                break;
            }
            case "catalog.category.delete":
            {
                var payload = JsonSerializer.Deserialize<QueuedCategoryDeleteMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued category delete payload is missing.");
                await _catalogService.DeleteCategoryAsync(session, configuration, ResolveMappedId(payload.CategoryId, categoryIdMap, "category"), cancellationToken);
                break;
            }
            case "catalog.unit.create":
            {
                var payload = JsonSerializer.Deserialize<QueuedUnitCreateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued unit payload is missing.");
                var createdEnvelope = await _catalogService.CreateUnitAsync(session, configuration, payload.Request, cancellationToken);
                if (payload.LocalUnitId < 0 && createdEnvelope.Unit is { Id: > 0 } createdUnit)
                {
                    unitIdMap[payload.LocalUnitId] = createdUnit.Id;
                }
                break;
            }
            case "catalog.unit.update":
            {
                var payload = JsonSerializer.Deserialize<QueuedUnitUpdateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued unit update payload is missing.");
                // Works on a copy, so resolved ids are written to the copy and payload.Request
                // keeps its local ids.
                var request = CloneUnitRequest(payload.Request);
                // BaseUnitId is nullable. A null or non-negative value is sent as is, and only a
                // negative one is translated through the unit map.
                if (request.BaseUnitId is < 0)
                {
                    request.BaseUnitId = ResolveMappedId(request.BaseUnitId.Value, unitIdMap, "base unit");
                }

                await _catalogService.UpdateUnitAsync(session, configuration, ResolveMappedId(payload.UnitId, unitIdMap, "unit"), request, cancellationToken);
                break;
            }
            case "catalog.unit.delete":
            {
                var payload = JsonSerializer.Deserialize<QueuedUnitDeleteMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued unit delete payload is missing.");
                await _catalogService.DeleteUnitAsync(session, configuration, ResolveMappedId(payload.UnitId, unitIdMap, "unit"), cancellationToken);
                break;
            }
            case "catalog.product.create":
            {
                var payload = JsonSerializer.Deserialize<QueuedProductCreateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued product payload is missing.");
                // Same copy step as for units; only CategoryId and BaseUnitId are changed below.
                var request = CloneProductRequest(payload.Request);
                // Zero and positive ids skip the map. A negative category id, say -2 mapped to 41
                // earlier in this run, is replaced with 41 before the request is sent.
                if (request.CategoryId < 0)
                {
                    request.CategoryId = ResolveMappedId(request.CategoryId, categoryIdMap, "category");
                }
                if (request.BaseUnitId < 0)
                {
                    request.BaseUnitId = ResolveMappedId(request.BaseUnitId, unitIdMap, "unit");
                }

                await _catalogService.CreateProductAsync(session, configuration, request, cancellationToken);
                break;
            }
            case "catalog.product.update":
            {
                var payload = JsonSerializer.Deserialize<QueuedProductUpdateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued product update payload is missing.");
                var request = CloneProductRequest(payload.Request);
                if (request.CategoryId < 0)
                {
                    request.CategoryId = ResolveMappedId(request.CategoryId, categoryIdMap, "category");
                }
                if (request.BaseUnitId < 0)
                {
                    request.BaseUnitId = ResolveMappedId(request.BaseUnitId, unitIdMap, "unit");
                }

                // ProductId is sent as stored; only the category and unit inside the request are
                // translated.
                await _catalogService.UpdateProductAsync(session, configuration, payload.ProductId, request, cancellationToken);
                break;
            }
            case "catalog.product.delete":
            {
                var payload = JsonSerializer.Deserialize<QueuedProductDeleteMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued product delete payload is missing.");
                await _catalogService.DeleteProductAsync(session, configuration, payload.ProductId, cancellationToken);
                break;
            }
            case "supplier.create":
            {
                var payload = JsonSerializer.Deserialize<QueuedSupplierCreateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued supplier payload is missing.");
                var result = await _supplierService.CreateSupplierAsync(session, configuration, payload.Request, cancellationToken);
                // Same rule as for categories: only a negative local id with a positive server id
                // in the response is recorded.
                if (payload.LocalSupplierId < 0 && result.Supplier is { Id: > 0 } createdSupplier)
                {
                    supplierIdMap[payload.LocalSupplierId] = createdSupplier.Id;
                }
                break;
            }
            case "supplier.update":
            {
                var payload = JsonSerializer.Deserialize<QueuedSupplierUpdateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued supplier update payload is missing.");
                await _supplierService.UpdateSupplierAsync(
                    session,
                    configuration,
                    ResolveMappedId(payload.SupplierId, supplierIdMap, "supplier"),
                    payload.Request,
                    cancellationToken);
                break;
            }
            case "supplier.delete":
            {
                var payload = JsonSerializer.Deserialize<QueuedSupplierDeleteMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued supplier delete payload is missing.");
                await _supplierService.DeleteSupplierAsync(
                    session,
                    configuration,
                    ResolveMappedId(payload.SupplierId, supplierIdMap, "supplier"),
                    payload.BranchId,
                    cancellationToken);
                break;
            }
            case "purchase.create":
            {
                var payload = JsonSerializer.Deserialize<QueuedPurchaseCreateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued purchase payload is missing.");
                // The copy has its own item list, so replacing the supplier id leaves the
                // deserialized request untouched.
                var request = ClonePurchaseRequest(payload.Request);
                // A negative supplier id resolves through supplierIdMap, which supplier creates
                // fill first because they rank 5 against 120 for purchases.
                if (request.SupplierId < 0)
                {
                    request.SupplierId = ResolveMappedId(request.SupplierId, supplierIdMap, "supplier");
                }
                var result = await _purchaseService.CreatePurchaseAsync(session, configuration, request, cancellationToken);
                // Recording this pair lets a receive (130) or a payment (140) later in the same
                // run address a purchase created offline.
                if (payload.LocalPurchaseId < 0 && result.Purchase is { Id: > 0 } createdPurchase)
                {
                    purchaseIdMap[payload.LocalPurchaseId] = createdPurchase.Id;
                }
                break;
            }
            case "purchase.receive":
            {
                var payload = JsonSerializer.Deserialize<QueuedPurchaseReceiveMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued purchase receive payload is missing.");
                // A purchase created offline in an earlier call is not in purchaseIdMap, so its
                // negative id throws here.
                await _purchaseService.ReceivePurchaseAsync(session, configuration, ResolveMappedId(payload.PurchaseId, purchaseIdMap, "purchase"), cancellationToken);
                break;
            }
            case "purchase.payment":
            {
                var payload = JsonSerializer.Deserialize<QueuedPurchasePaymentMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued purchase payment payload is missing.");
                await _purchaseService.RecordPaymentAsync(
                    session,
                    configuration,
                    ResolveMappedId(payload.PurchaseId, purchaseIdMap, "purchase"),
                    payload.Request,
                    cancellationToken);
                break;
            }
            case "expense.create":
            {
                var payload = JsonSerializer.Deserialize<QueuedExpenseCreateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued expense payload is missing.");
                await _expenseService.CreateExpenseAsync(session, configuration, payload.Request, cancellationToken);
                break;
            }
            case "expense.delete":
            {
                var payload = JsonSerializer.Deserialize<QueuedExpenseDeleteMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued expense delete payload is missing.");
                await _expenseService.DeleteExpenseAsync(session, configuration, payload.ExpenseId, payload.BranchId, cancellationToken);
                break;
            }
            case "payment.receive":
            {
                var payload = JsonSerializer.Deserialize<QueuedPaymentMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued customer payment payload is missing.");
                // payload.Request is sent as deserialized, with no id translation.
                await _paymentService.ReceiveCustomerPaymentAsync(session, configuration, payload.Request, cancellationToken);
                break;
            }
            case "payment.pay_supplier":
            {
                var payload = JsonSerializer.Deserialize<QueuedPaymentMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued supplier payment payload is missing.");
                await _paymentService.PaySupplierAsync(session, configuration, payload.Request, cancellationToken);
                break;
            }
            case "transfer.create":
            {
                var payload = JsonSerializer.Deserialize<QueuedTransferCreateMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued transfer payload is missing.");
                var envelope = await _transferService.CreateTransferAsync(session, configuration, payload.Request, cancellationToken);
                // Fills transferIdMap for transfer actions, which rank 170 and so replay after
                // transfer creates (160).
                if (payload.LocalTransferId < 0 && envelope.Transfer is { Id: > 0 } createdTransfer)
                {
                    transferIdMap[payload.LocalTransferId] = createdTransfer.Id;
                }
                break;
            }
            case "transfer.action":
            {
                var payload = JsonSerializer.Deserialize<QueuedTransferActionMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued transfer action payload is missing.");
                // The transfer id is resolved before the action name is checked, so an unmapped id
                // fails first.
                var transferId = ResolveMappedId(payload.TransferId, transferIdMap, "transfer");
                await ReplayTransferActionAsync(session, configuration, transferId, payload, cancellationToken);
                break;
            }
            case "sale.payment.add":
            {
                var payload = JsonSerializer.Deserialize<QueuedSalePaymentMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued sale payment payload is missing.");
                // The sale id is sent as stored; no map covers sales.
                await _salesHistoryService.RecordPaymentAsync(session, configuration, payload.SaleId, payload.Request, cancellationToken);
                break;
            }
            case "customer.delete":
            {
                var payload = JsonSerializer.Deserialize<QueuedCustomerDeleteMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued customer delete payload is missing.");
                await _posService.DeleteCustomerAsync(session, configuration, payload.CustomerId, payload.BranchId, cancellationToken);
                break;
            }
            case "inventory.adjust":
            {
                var payload = JsonSerializer.Deserialize<QueuedInventoryAdjustmentMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued inventory adjustment payload is missing.");
                await _catalogService.AdjustInventoryAsync(session, configuration, payload.ProductId, payload.Request, cancellationToken);
                break;
            }
            case "sale.void":
            {
                var payload = JsonSerializer.Deserialize<QueuedSaleVoidMutation>(mutation.PayloadJson, SerializerOptions)
                    ?? throw new InvalidOperationException("Queued sale void payload is missing.");
                await _salesHistoryService.VoidSaleAsync(session, configuration, payload.SaleId, payload.BranchId, cancellationToken);
                break;
            }
            // An operation outside this switch throws, so it stays queued and stops the mutation
            // phase. Its priority of 500 sorts it after all the known operations.
            default:
                throw new InvalidOperationException($"Unsupported queued desktop operation: {mutation.Operation}.");
        }
    }

    /// <summary>
    /// Maps an operation to the label used in progress and error messages; anything not listed
    /// becomes "queued desktop change".
    /// </summary>
    private static string ReadableQueuedMutationName(QueuedSyncMutationRecord mutation)
    {
        return mutation.Operation switch
        {
            "customer.create" => "queued customer",
            "customer.update" => "queued customer update",
            "catalog.category.create" => "queued category",
            "catalog.category.update" => "queued category update",
            "catalog.category.delete" => "queued category deletion",
            "catalog.unit.create" => "queued unit",
            "catalog.unit.update" => "queued unit update",
            "catalog.unit.delete" => "queued unit deletion",
            "catalog.product.create" => "queued product",
            "catalog.product.update" => "queued product update",
            "catalog.product.delete" => "queued product deletion",
            "supplier.create" => "queued supplier",
            "supplier.update" => "queued supplier update",
            "supplier.delete" => "queued supplier deletion",
            "purchase.create" => "queued purchase order",
            "purchase.receive" => "queued purchase receiving",
            "purchase.payment" => "queued purchase payment",
            "expense.create" => "queued expense",
            "expense.delete" => "queued expense deletion",
            "payment.receive" => "queued customer payment",
            "payment.pay_supplier" => "queued supplier payment",
            "transfer.create" => "queued stock transfer",
            "transfer.action" => "queued transfer action",
            "sale.payment.add" => "queued sale payment",
            "customer.delete" => "queued customer deletion",
            "inventory.adjust" => "queued stock adjustment",
            "sale.void" => "queued sale void",
            _ => "queued desktop change"
        };
    }

    /// <summary>
    /// Ranks operations for replay, lowest first. Supplier, category and unit creates come before
    /// their updates and before the products and purchases that reference them. Other business
    /// changes follow, and deletes rank 200 and above, after every create, update and other listed
    /// change. Unknown operations get 500 and sort last.
    /// </summary>
    private static int QueuedMutationReplayPriority(string operation)
    {
        return operation switch
        {
            "supplier.create" => 5,
            "catalog.category.create" => 10,
            "catalog.unit.create" => 20,
            "supplier.update" => 25,
            "catalog.category.update" => 30,
            "catalog.unit.update" => 40,
            "catalog.product.create" => 50,
            "catalog.product.update" => 60,
            "customer.create" => 70,
            "customer.update" => 80,
            "inventory.adjust" => 90,
            "sale.payment.add" => 100,
            "sale.void" => 110,
            "purchase.create" => 120,
            "purchase.receive" => 130,
            "purchase.payment" => 140,
            "expense.create" => 150,
            "payment.receive" => 155,
            "payment.pay_supplier" => 156,
            "transfer.create" => 160,
            "transfer.action" => 170,
            "customer.delete" => 200,
            "catalog.product.delete" => 210,
            "supplier.delete" => 220,
            "expense.delete" => 225,
            "catalog.category.delete" => 230,
            "catalog.unit.delete" => 240,
            _ => 500
        };
    }

    /// <summary>
    /// Positive ids are already server ids and return unchanged, so 12 gives 12. A zero or negative
    /// id is looked up in the map and returned only if it maps to a positive value; for example, -3
    /// mapped to 57 gives 57. Anything else throws with the label in the message. Zero always
    /// throws, because the maps only ever receive negative keys.
    /// </summary>
    private static int ResolveMappedId(int id, IDictionary<int, int> idMap, string label)
    {
        if (id > 0)
        {
            return id;
        }

        if (idMap.TryGetValue(id, out var mappedId) && mappedId > 0)
        {
            return mappedId;
        }

        // The throw aborts the current change and, through the caller's catch, stops the mutation
        // phase.
        throw new InvalidOperationException($"This queued {label} still points to a pending local record that has not synced yet.");
    }

    /// <summary>
    /// Sends a transfer action to the matching transfer service call for a server transfer id that
    /// the caller has already resolved.
    /// </summary>
    private async Task ReplayTransferActionAsync(
        DesktopSession session,
        Telretor.Desktop.Core.Models.Api.PublicConfigEnvelope configuration,
        int transferId,
        QueuedTransferActionMutation mutation,
        CancellationToken cancellationToken)
    {
        // Trimming and lowering let " Approve " and "APPROVE" both match; the untouched Action
        // text is kept for the error message.
        switch (mutation.Action.Trim().ToLowerInvariant())
        {
            case "approve":
                await _transferService.ApproveTransferAsync(session, configuration, transferId, mutation.Request, cancellationToken);
                break;
            case "dispatch":
                await _transferService.DispatchTransferAsync(session, configuration, transferId, mutation.Request, cancellationToken);
                break;
            case "receive":
                await _transferService.ReceiveTransferAsync(session, configuration, transferId, mutation.Request, cancellationToken);
                break;
            case "cancel":
                await _transferService.CancelTransferAsync(session, configuration, transferId, mutation.Request, cancellationToken);
                break;
            default:
                throw new InvalidOperationException($"Unsupported queued transfer action: {mutation.Action}.");
        }
    }

    /// <summary>
    /// Copies each listed field of a unit request into a new object; a property not listed here is
    /// not carried into the copy.
    /// </summary>
    private static CatalogUnitCreateRequest CloneUnitRequest(CatalogUnitCreateRequest request)
    {
        return new CatalogUnitCreateRequest
        {
            Name = request.Name,
            Symbol = request.Symbol,
            UnitType = request.UnitType,
            BaseUnitId = request.BaseUnitId,
            ConversionFactor = request.ConversionFactor,
            IsActive = request.IsActive
        };
    }

    /// <summary>
    /// Copies a product request field by field. The same request type serves both create and update
    /// payloads, and a property not listed here is dropped from the request that gets sent.
    /// </summary>
    private static CatalogProductCreateRequest CloneProductRequest(CatalogProductCreateRequest request)
    {
        return new CatalogProductCreateRequest
        {
            Name = request.Name,
            Sku = request.Sku,
            Barcode = request.Barcode,
            Description = request.Description,
            ItemType = request.ItemType,
            GenericName = request.GenericName,
            DosageForm = request.DosageForm,
            FundingSource = request.FundingSource,
            DepartmentName = request.DepartmentName,
            ProgramName = request.ProgramName,
            CategoryId = request.CategoryId,
            BaseUnitId = request.BaseUnitId,
            SellingPrice = request.SellingPrice,
            CostPrice = request.CostPrice,
            InitialStock = request.InitialStock,
            MinStockLevel = request.MinStockLevel,
            TrackInventory = request.TrackInventory,
            RequiresBatch = request.RequiresBatch,
            AllowDecimalQty = request.AllowDecimalQty,
            IsControlled = request.IsControlled,
            SerialTrackingMode = request.SerialTrackingMode,
            Status = request.Status,
            ImageDataUrl = request.ImageDataUrl,
            RemoveImage = request.RemoveImage
        };
    }

    /// <summary>
    /// Copies a purchase request and builds new item objects in a fresh list, so the copy and the
    /// deserialized request share no items. Only the listed fields are carried.
    /// </summary>
    private static PurchaseCreateRequest ClonePurchaseRequest(PurchaseCreateRequest request)
    {
        return new PurchaseCreateRequest
        {
            BranchId = request.BranchId,
            SupplierId = request.SupplierId,
            Date = request.Date,
            Reference = request.Reference,
            Status = request.Status,
            PaidAmount = request.PaidAmount,
            PaymentMethod = request.PaymentMethod,
            Notes = request.Notes,
            Items = request.Items.Select(item => new PurchaseCreateItemRequest
            {
                ProductId = item.ProductId,
                BatchNumber = item.BatchNumber,
                ExpiryDate = item.ExpiryDate,
                UnitPrice = item.UnitPrice,
                Quantity = item.Quantity
            }).ToList()
        };
    }

    /// <summary>
    /// Rebuilds the POS sale request from a stored offline sale, preferring the stored request's
    /// values. A null BranchId uses session.Branch.Id, a blank ClientSaleUuid or LocalReference
    /// uses the record's uuid or reference, and a null CustomerId uses the record's customer. Only
    /// ProductId, ProductUnitId and Quantity are copied from each line, into new line objects.
    /// </summary>
    private static PosSaleRequest BuildSaleReplayRequest(DesktopSession session, OfflineSaleRecord sale)
    {
        return new PosSaleRequest
        {
            BranchId = sale.Request.BranchId ?? session.Branch.Id,
            ClientSaleUuid = string.IsNullOrWhiteSpace(sale.Request.ClientSaleUuid) ? sale.SaleUuid : sale.Request.ClientSaleUuid,
            LocalReference = string.IsNullOrWhiteSpace(sale.Request.LocalReference) ? sale.LocalReference : sale.Request.LocalReference,
            PaymentReference = sale.Request.PaymentReference,
            CustomerId = sale.Request.CustomerId ?? sale.CustomerId,
            Items = sale.Request.Items.Select(item => new PosSaleLineRequest
            {
                ProductId = item.ProductId,
                ProductUnitId = item.ProductUnitId,
                Quantity = item.Quantity
            }).ToList(),
            DiscountType = sale.Request.DiscountType,
            DiscountValue = sale.Request.DiscountValue,
            PaymentMethod = sale.Request.PaymentMethod,
            PaidAmount = sale.Request.PaidAmount,
            TaxEnabled = sale.Request.TaxEnabled,
            PaymentStatus = sale.Request.PaymentStatus
        };
    }
}
