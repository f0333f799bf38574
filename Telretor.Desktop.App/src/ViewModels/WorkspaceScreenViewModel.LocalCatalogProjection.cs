/*
 * Covers the workspace screen's product-delete confirmation, cart line edits, payment and category
 * selection, and the customer composer and delete prompts. It also rebuilds the local collections
 * from the local database for the session's branch: pending offline sales, queued sync mutations,
 * held sales and archived receipts. Queued catalog mutations are replayed, oldest first, onto
 * clones of the categories and units that have positive ids, and the result is sorted and handed
 * to ApplyCatalogContext. While replaying, _pendingCategoryQueueUuids and _pendingUnitQueueUuids
 * are refilled to map each projected id to the entity UUID of its queued mutation.
 */
using System.Text;
using System.Text.Json;
using Telretor.Desktop.Core.Services;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Each outcome clears the confirmation state except a plain error. A pending create is
    /// cancelled, offline-first mode queues the delete and removes the product locally, and
    /// otherwise the server delete runs and the catalog is refreshed. Exceptions that pass
    /// ShouldUseQueuedOfflineFallback drop back to queuing. IsDeletingProduct is set for the whole
    /// run so command states can reflect it.
    /// </summary>
    private async Task ConfirmDeleteProductAsync()
    {
        if (PendingDeleteProduct is null)
        {
            return;
        }

        // The product is held in a local because PendingDeleteProduct is set to null partway
        // through, while the name and id are still needed afterwards for messages and the queue
        // call.
        var product = PendingDeleteProduct;
        IsDeletingProduct = true;
        RaiseCatalogCommandStates();
        try
        {
            await RunBusyAsync(async () =>
            {
                try
                {
                    // A negative id together with IsPendingSync marks a product that has only a
                    // queued create, so that create is cancelled instead of a delete being queued
                    // for the negative id.
                    if (product.IsPendingSync && product.ProductId < 0)
                    {
                        await CancelPendingProductCreateAsync(product);
                        return;
                    }

                    if (ShouldSaveMutationOfflineFirst())
                    {
                        await QueueProductDeleteAsync(product.ProductId, product.Name);
                        // The product is removed from local state right away, so the catalog no
                        // longer shows it while the delete waits in the queue.
                        RemoveProductFromLocalState(product);
                        ShowDeleteProductConfirmation = false;
                        PendingDeleteProduct = null;
                        await RefreshPendingSyncStatusAsync();
                        ShowSuccessNotification(product.Name + " deletion was saved offline for sync.", "Product delete queued");
                        StatusMessage = product.Name + " will be deleted from the web workspace during sync.";
                        return;
                    }

                    // On the online path nothing is removed locally by hand; the refresh after the
                    // server delete reloads the catalog instead.
                    await _catalogService.DeleteProductAsync(Session, Configuration, product.ProductId);
                    ShowDeleteProductConfirmation = false;
                    PendingDeleteProduct = null;
                    await RefreshCatalogAfterMutationAsync();
                    ShowSuccessNotification(product.Name + " was removed from the workspace catalog.", "Product deleted");
                    StatusMessage = product.Name + " was deleted and the desktop catalog refreshed.";
                }
                catch (Exception exception) when (ShouldUseQueuedOfflineFallback(exception))
                {
                    // This takes the same queue-and-remove path as offline-first mode, and it also
                    // marks connectivity as lost through SetOperationalConnectivity(false).
                    await QueueProductDeleteAsync(product.ProductId, product.Name);
                    RemoveProductFromLocalState(product);
                    ShowDeleteProductConfirmation = false;
                    PendingDeleteProduct = null;
                    SetOperationalConnectivity(false);
                    ShowSuccessNotification("Network unavailable, so the product delete was saved offline for sync.", "Product delete queued");
                    StatusMessage = product.Name + " deletion was queued for sync.";
                }
                catch (Exception exception)
                {
                    // PendingDeleteProduct and the confirmation flag are left as they are here, so
                    // the dialog stays open and the user can try again or cancel.
                    ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "Product could not be deleted."), "Delete failed");
                }
            });
        }
        finally
        {
            // This runs in finally so the flag is reset and the command states are raised again
            // even when RunBusyAsync throws.
            IsDeletingProduct = false;
            RaiseCatalogCommandStates();
        }
    }

    /// <summary>
    /// The delta is added to the quantity, and the line is removed once the quantity reaches zero
    /// or below. For example, quantity 1 with delta -1 gives 0 and removes the line, and 0.5 with
    /// delta -1 gives -0.5 and also removes it. Totals and the complete/hold commands are re-raised
    /// in both cases, because the cart contents changed.
    /// </summary>
    private void AdjustCartLine(CartLineViewModel? line, decimal delta)
    {
        if (line is null)
        {
            return;
        }

        line.Quantity += delta;
        if (line.Quantity <= 0)
        {
            Cart.Remove(line);
        }

        RaiseMoneyProperties();
        _completeSaleCommand.RaiseCanExecuteChanged();
        _holdSaleCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// The line is removed whatever its quantity, and then the same money and command notifications
    /// as AdjustCartLine are raised.
    /// </summary>
    private void RemoveCartLine(CartLineViewModel? line)
    {
        if (line is null)
        {
            return;
        }

        Cart.Remove(line);
        RaiseMoneyProperties();
        _completeSaleCommand.RaiseCanExecuteChanged();
        _holdSaleCommand.RaiseCanExecuteChanged();
    }

    private void SelectPaymentMethod(string? method)
    {
        if (string.IsNullOrWhiteSpace(method))
        {
            return;
        }

        // For example, " Cash " becomes "cash". The value must match an entry in PaymentMethods,
        // ignoring case, or it is dropped silently, and the stored selection is always the
        // lowercased form.
        var normalized = method.Trim().ToLowerInvariant();
        if (!PaymentMethods.Contains(normalized, StringComparer.OrdinalIgnoreCase))
        {
            return;
        }

        SelectedPaymentMethod = normalized;
    }

    private void SelectProductCategoryFilter(ProductCategoryFilterViewModel? filter)
    {
        if (filter is null)
        {
            return;
        }

        SelectedProductCategoryFilter = filter;
    }

    private void OpenCustomerComposer()
    {
        // Offline mode allows the composer only when offline work can be queued, since an offline
        // save has to go through the queue.
        if (IsOfflineMode && !CanQueueOfflineWork())
        {
            ShowErrorNotification("Customer creation needs online access or offline sync approval on this workstation.", "Online required");
            StatusMessage = "Reconnect or enable offline sync approval to create a customer from POS.";
            return;
        }

        // Clearing _editingCustomer before the reset makes sure no customer left from an earlier
        // edit stays attached when the composer opens for a new one.
        _editingCustomer = null;
        ResetCustomerComposer();
        RaiseCustomerComposerProperties();
        ShowCustomerComposer = true;
        StatusMessage = "Add a customer without leaving the POS screen.";
    }

    private void CloseCustomerComposer()
    {
        // Closing is ignored during a save, so the composer fields and _editingCustomer are not
        // reset while that save is still using them.
        if (IsSavingCustomer)
        {
            return;
        }

        ShowCustomerComposer = false;
        _editingCustomer = null;
        ResetCustomerComposer();
        RaiseCustomerComposerProperties();
    }

    private void EditCustomer(CustomerChoiceViewModel? customer)
    {
        // The check is true for a null customer, a null Id, zero or a negative id, so pending
        // local customers with negative ids are never opened for editing.
        if (customer?.Id is not > 0)
        {
            return;
        }

        if (!CanEditCustomers)
        {
            ShowErrorNotification("Customer editing is only available online for roles with customer update permission.", "Edit unavailable");
            return;
        }

        _editingCustomer = customer;
        CustomerComposer.LoadFrom(customer);
        RaiseCustomerComposerProperties();
        ShowCustomerComposer = true;
        StatusMessage = "Editing " + customer.Name + ".";
    }

    private void DeleteCustomer(CustomerChoiceViewModel? customer)
    {
        if (customer is null)
        {
            return;
        }

        // The error text picks its reason by sign: a negative id means a pending customer whose
        // queue reference could not be found, and any other id means a missing permission.
        if (!CanRequestDeleteCustomer(customer))
        {
            ShowErrorNotification(customer.Id is < 0 ? "This pending customer cannot be cancelled because its local queue reference is missing." : "Customer deletion needs a role with customer delete permission.", "Delete unavailable");
            return;
        }

        PendingDeleteCustomer = customer;
        ShowDeleteCustomerConfirmation = true;
        RaiseCatalogCommandStates();
        // The prompt wording follows the three delete routes: a negative id cancels the pending
        // create, offline-first mode queues a delete, and otherwise the customer is deleted
        // directly.
        StatusMessage = customer.Id is < 0
            ? "Ready to cancel the pending customer " + customer.Name + ". It will not upload during sync."
            : ShouldSaveMutationOfflineFirst()
                ? "Ready to queue deletion for " + customer.Name + "."
                : "Ready to delete " + customer.Name + ".";
    }

    private void CancelDeleteCustomer()
    {
        // Cancelling is ignored while a delete is running, so the pending customer is not cleared
        // out from under that operation.
        if (IsDeletingCustomer)
        {
            return;
        }

        ShowDeleteCustomerConfirmation = false;
        PendingDeleteCustomer = null;
        RaiseCatalogCommandStates();
    }

    /// <summary>
    /// Each collection is cleared before it is refilled, so calling this again rebuilds the lists
    /// without duplicates. Everything read comes from the local database, filtered by the session
    /// and its branch id.
    /// </summary>
    private async Task LoadLocalCollectionsAsync()
    {
        _localDatabaseStatus = await _localDatabaseService.GetStatusAsync();
        PendingOfflineSales.Clear();
        var pendingSales = await _localDatabaseService.GetPendingOfflineSalesAsync(Session, Session.Branch.Id);
        foreach (var sale in pendingSales)
        {
            PendingOfflineSales.Add(sale);
        }
        // PendingSyncItems is rebuilt from PendingOfflineSales after that list is filled, so
        // offline sales come first and queued mutations are appended after them.
        PendingSyncItems.Clear();
        foreach (var sale in PendingOfflineSales)
        {
            PendingSyncItems.Add(PendingSyncItemViewModel.FromOfflineSale(sale, FormatMoney));
        }

        var pendingMutations = await _localDatabaseService.GetPendingSyncMutationsAsync(Session, Session.Branch.Id);
        // Every Apply method receives the same mutation list and projects its own kind of pending
        // change onto the in-memory state before the sync items are listed.
        ApplyPendingCatalogMutationsToLocalState(pendingMutations);
        ApplyPendingProductMutationsToLocalState(pendingMutations);
        ApplyPendingCustomerMutationsToLocalState(pendingMutations);
        ApplyPendingSupplierMutationsToLocalState(pendingMutations);
        ApplyPendingPurchaseMutationsToLocalState(pendingMutations);
        ApplyPendingExpenseMutationsToLocalState(pendingMutations);
        ApplyPendingPaymentMutationsToLocalState(pendingMutations);
        ApplyPendingTransferMutationsToLocalState(pendingMutations);
        foreach (var mutation in pendingMutations)
        {
            PendingSyncItems.Add(PendingSyncItemViewModel.FromQueuedMutation(mutation, FormatMoney));
        }

        LocalHeldTransactions.Clear();
        var heldSnapshots = await _localDatabaseService.GetHeldSaleSnapshotsAsync(Session, Session.Branch.Id);
        foreach (var held in heldSnapshots)
        {
            // Held snapshots become local held transactions. The cart is copied with ToList, so
            // the view model does not share the snapshot's list.
            LocalHeldTransactions.Add(new HeldTransactionViewModel
            {
                Key = held.HeldUuid,
                CustomerName = held.CustomerName,
                ItemCount = held.Cart.Count,
                CreatedAt = held.SavedAt,
                IsLocal = true,
                CartLines = held.Cart.ToList(),
            });
        }

        ReceiptArchive.Clear();
        var archivedReceipts = await _localDatabaseService.GetReceiptArchiveAsync(Session, Session.Branch.Id);
        foreach (var receipt in archivedReceipts)
        {
            ReceiptArchive.Add(receipt);
        }

        // The filters, the sales history merge and the dashboard refresh run last, because they
        // read the collections that were just rebuilt.
        RefreshPendingOfflineSalesFilter();
        RefreshReceiptArchiveFilter();
        MergeLocalSalesHistoryIntoSalesHistory();
        RaiseDashboardProperties();
    }

    /// <summary>
    /// Projects the queued category and unit mutations onto the catalog context. Queued creates and
    /// updates appear as records, deletes remove them, and the maps from ids to queue UUIDs are
    /// rebuilt along the way.
    /// </summary>
    private void ApplyPendingCatalogMutationsToLocalState(IReadOnlyList<QueuedSyncMutationRecord> mutations)
    {
        // Both maps are rebuilt from scratch on every call, so entries from mutations that have
        // since synced or been dropped do not linger.
        _pendingCategoryQueueUuids.Clear();
        _pendingUnitQueueUuids.Clear();

        // Only ids above zero are kept, which drops the negative projected entries from an earlier
        // run before the queue is replayed. Without this, pending creates would appear twice.
        // Cloning keeps the replay from changing the DTOs still held by the context.
        var categoryRecords = _catalogContext.CategoryRecords
            .Where(category => category.Id > 0)
            .Select(CloneCategoryDto)
            .ToList();
        var categories = _catalogContext.Categories
            .Where(category => category.Id > 0)
            .Select(CloneCategoryDto)
            .ToList();
        var unitRecords = _catalogContext.UnitRecords
            .Where(unit => unit.Id > 0)
            .Select(CloneUnitDto)
            .ToList();
        var units = _catalogContext.Units
            .Where(unit => unit.Id > 0)
            .Select(CloneUnitDto)
            .ToList();

        // Mutations are replayed in CreatedAt order so a later change wins. For example, a create
        // followed by a delete for the same id leaves nothing, and two updates leave the second.
        foreach (var mutation in mutations.OrderBy(record => record.CreatedAt))
        {
            try
            {
                // Operations not listed in the switch have no effect. A payload that fails to
                // deserialize skips only that mutation, because of the catch below.
                switch (mutation.Operation)
                {
                    case "catalog.category.create":
                        var categoryCreate = JsonSerializer.Deserialize<QueuedCategoryCreateMutation>(mutation.PayloadJson, QueueSerializerOptions);
                        if (categoryCreate is not null)
                        {
                            // A payload with a non-negative local id gets a negative id derived
                            // from the mutation's UUID, seeded with -100000. A payload that
                            // already carries a negative id keeps it.
                            var localCategoryId = categoryCreate.LocalCategoryId >= 0
                                ? StablePendingEntityId(mutation.EntityUuid, -100000)
                                : categoryCreate.LocalCategoryId;
                            _pendingCategoryQueueUuids[localCategoryId] = mutation.EntityUuid;
                            UpsertProjectedCategory(
                                categoryRecords,
                                categories,
                                CreateCategoryDto(localCategoryId, categoryCreate.Request),
                                mutation.EntityUuid);
                        }

                        break;
                    case "catalog.category.update":
                        var categoryUpdate = JsonSerializer.Deserialize<QueuedCategoryUpdateMutation>(mutation.PayloadJson, QueueSerializerOptions);
                        if (categoryUpdate is not null)
                        {
                            // Updates record the queue UUID even for ids the server already knows,
                            // so the map then also covers synced categories that have pending
                            // edits.
                            _pendingCategoryQueueUuids[categoryUpdate.CategoryId] = mutation.EntityUuid;
                            UpsertProjectedCategory(
                                categoryRecords,
                                categories,
                                CreateCategoryDto(categoryUpdate.CategoryId, categoryUpdate.Request),
                                mutation.EntityUuid);
                        }

                        break;
                    case "catalog.category.delete":
                        var categoryDelete = JsonSerializer.Deserialize<QueuedCategoryDeleteMutation>(mutation.PayloadJson, QueueSerializerOptions);
                        if (categoryDelete is not null)
                        {
                            // A queued delete removes the category from both lists and from the
                            // UUID map.
                            RemoveProjectedCategory(categoryRecords, categories, categoryDelete.CategoryId);
                            _pendingCategoryQueueUuids.Remove(categoryDelete.CategoryId);
                        }

                        break;
                    case "catalog.unit.create":
                        var unitCreate = JsonSerializer.Deserialize<QueuedUnitCreateMutation>(mutation.PayloadJson, QueueSerializerOptions);
                        if (unitCreate is not null)
                        {
                            // Units use the seed -200000, so their derived ids come from a
                            // different base than categories, which are kept in a separate map.
                            var localUnitId = unitCreate.LocalUnitId >= 0
                                ? StablePendingEntityId(mutation.EntityUuid, -200000)
                                : unitCreate.LocalUnitId;
                            _pendingUnitQueueUuids[localUnitId] = mutation.EntityUuid;
                            UpsertProjectedUnit(
                                unitRecords,
                                units,
                                CreateUnitDto(localUnitId, unitCreate.Request),
                                mutation.EntityUuid);
                        }

                        break;
                    case "catalog.unit.update":
                        var unitUpdate = JsonSerializer.Deserialize<QueuedUnitUpdateMutation>(mutation.PayloadJson, QueueSerializerOptions);
                        if (unitUpdate is not null)
                        {
                            _pendingUnitQueueUuids[unitUpdate.UnitId] = mutation.EntityUuid;
                            UpsertProjectedUnit(
                                unitRecords,
                                units,
                                CreateUnitDto(unitUpdate.UnitId, unitUpdate.Request),
                                mutation.EntityUuid);
                        }

                        break;
                    case "catalog.unit.delete":
                        var unitDelete = JsonSerializer.Deserialize<QueuedUnitDeleteMutation>(mutation.PayloadJson, QueueSerializerOptions);
                        if (unitDelete is not null)
                        {
                            RemoveProjectedUnit(unitRecords, units, unitDelete.UnitId);
                            _pendingUnitQueueUuids.Remove(unitDelete.UnitId);
                        }

                        break;
                }
            }
            catch
            {
                // Invalid local snapshots should not block the catalog from loading.
            }
        }

        // The replay appends replaced items at the end, so every list is sorted by name, ignoring
        // case, before it is stored.
        _catalogContext.CategoryRecords = categoryRecords
            .OrderBy(category => category.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
        _catalogContext.Categories = categories
            .OrderBy(category => category.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // The POS context gets its own list of the active categories. The list is new, but the DTO
        // instances are the same ones the catalog context holds.
        _posContext.Categories = _catalogContext.Categories.ToList();
        _catalogContext.UnitRecords = unitRecords
            .OrderBy(unit => unit.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
        _catalogContext.Units = units
            .OrderBy(unit => unit.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
        ApplyCatalogContext(_catalogContext);
    }

    /// <summary>
    /// The full record list always receives the new DTO in place of any with the same id. The
    /// active list gets a clone only when Status equals "active" ignoring case, so an update to
    /// another status drops the category from the active list.
    /// </summary>
    private static void UpsertProjectedCategory(List<PosCategoryDto> records, List<PosCategoryDto> activeRecords, PosCategoryDto category, string queueUuid)
    {
        ReplaceCategory(records, category);
        activeRecords.RemoveAll(existing => existing.Id == category.Id);
        if (string.Equals(category.Status, "active", StringComparison.OrdinalIgnoreCase))
        {
            activeRecords.Add(CloneCategoryDto(category));
        }
    }

    private static void RemoveProjectedCategory(List<PosCategoryDto> records, List<PosCategoryDto> activeRecords, int categoryId)
    {
        records.RemoveAll(category => category.Id == categoryId);
        activeRecords.RemoveAll(category => category.Id == categoryId);
    }

    /// <summary>
    /// Every entry with the same id is removed before the new one is appended, so there is at most
    /// one per id. Position is lost here but restored by the sort by name afterwards.
    /// </summary>
    private static void ReplaceCategory(List<PosCategoryDto> records, PosCategoryDto category)
    {
        records.RemoveAll(existing => existing.Id == category.Id);
        records.Add(category);
    }

    /// <summary>
    /// The unit version of the category upsert, using IsActive in place of the status string.
    /// </summary>
    private static void UpsertProjectedUnit(List<CatalogUnitDto> records, List<CatalogUnitDto> activeRecords, CatalogUnitDto unit, string queueUuid)
    {
        ReplaceUnit(records, unit);
        activeRecords.RemoveAll(existing => existing.Id == unit.Id);
        if (unit.IsActive)
        {
            activeRecords.Add(CloneUnitDto(unit));
        }
    }

    private static void RemoveProjectedUnit(List<CatalogUnitDto> records, List<CatalogUnitDto> activeRecords, int unitId)
    {
        records.RemoveAll(unit => unit.Id == unitId);
        activeRecords.RemoveAll(unit => unit.Id == unitId);
    }

    private static void ReplaceUnit(List<CatalogUnitDto> records, CatalogUnitDto unit)
    {
        records.RemoveAll(existing => existing.Id == unit.Id);
        records.Add(unit);
    }

    /// <summary>
    /// The name is trimmed and turned into a slug. A blank status becomes "active", and any other
    /// status is trimmed and lowercased, so " Inactive " becomes "inactive". ProductCount starts at
    /// zero for a projected category.
    /// </summary>
    private static PosCategoryDto CreateCategoryDto(int id, CatalogCategoryCreateRequest request)
    {
        return new PosCategoryDto
        {
            Id = id,
            Name = request.Name.Trim(),
            Slug = Slugify(request.Name),
            Description = request.Description,
            Status = string.IsNullOrWhiteSpace(request.Status) ? "active" : request.Status.Trim().ToLowerInvariant(),
            ProductCount = 0,
        };
    }

    /// <summary>
    /// A blank UnitType becomes "general", and a ConversionFactor of zero or below is replaced with
    /// 1. For example, a request with factor -5 projects with factor 1.
    /// </summary>
    private static CatalogUnitDto CreateUnitDto(int id, CatalogUnitCreateRequest request)
    {
        return new CatalogUnitDto
        {
            Id = id,
            Name = request.Name.Trim(),
            Symbol = request.Symbol.Trim(),
            UnitType = string.IsNullOrWhiteSpace(request.UnitType) ? "general" : request.UnitType.Trim(),
            BaseUnitId = request.BaseUnitId,
            ConversionFactor = request.ConversionFactor <= 0 ? 1 : request.ConversionFactor,
            IsActive = request.IsActive,
        };
    }

    /// <summary>
    /// A field-by-field copy, so the projection lists never share mutable instances with the lists
    /// they were built from.
    /// </summary>
    private static PosCategoryDto CloneCategoryDto(PosCategoryDto category)
    {
        return new PosCategoryDto
        {
            Id = category.Id,
            Name = category.Name,
            Slug = category.Slug,
            Description = category.Description,
            Status = category.Status,
            ProductCount = category.ProductCount,
        };
    }

    private static CatalogUnitDto CloneUnitDto(CatalogUnitDto unit)
    {
        return new CatalogUnitDto
        {
            Id = unit.Id,
            Name = unit.Name,
            Symbol = unit.Symbol,
            UnitType = unit.UnitType,
            BaseUnitId = unit.BaseUnitId,
            ConversionFactor = unit.ConversionFactor,
            IsActive = unit.IsActive,
        };
    }

    /// <summary>
    /// Each character that is not a letter or digit becomes a hyphen, and runs of hyphens collapse
    /// through the split that removes empty entries. For example, "Soft Drinks &amp; Juice" becomes
    /// "soft-drinks---juice" and then "soft-drinks-juice". Input with no letters or digits gives
    /// "pending".
    /// </summary>
    private static string Slugify(string value)
    {
        var normalized = value.Trim().ToLowerInvariant();
        var safe = string.Join("-", normalized
            .Select(character => char.IsLetterOrDigit(character) ? character : '-')
            .Aggregate(new StringBuilder(), (builder, character) => builder.Append(character))
            .ToString()
            .Split('-', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        return string.IsNullOrWhiteSpace(safe) ? "pending" : safe;
    }

    private static int StablePendingEntityId(string entityUuid, int seed)
    {
        // This is a multiply-by-31 hash over the UUID's characters, starting from the seed, and
        // unchecked lets it wrap instead of throwing. For "ab" with seed -100000, it goes to
        // -3099903 and then -96096895. The absolute value 96096895 modulo 900000 is 696895, adding
        // 100000 gives 796895, and the result is -796895.
        var current = entityUuid.Aggregate(seed, (value, character) => unchecked((value * 31) + character));
        // The result is always negative and its size is at least the seed's size, so with seed
        // -100000 ids fall between -100000 and -999999. It stays apart from the positive ids kept
        // from the context, and the same UUID always gives the same id across reloads.
        return -(Math.Abs(current) % 900_000 + Math.Abs(seed));
    }
}
