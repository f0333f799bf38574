/*
 * Handles editing, deleting and saving catalog categories and units inside the workspace view
 * model. Edit methods copy a row into a composer and record its id, and the save methods read that
 * id to choose update or create. Saves and deletes either queue the change locally, when
 * offline-first applies or a save hits a fallback exception, or call the catalog service. Either
 * way, the in-memory catalog lists are then rewritten through the upsert and remove helpers at the
 * end of the file. Deletes take two steps: a Delete method stages a pending row and shows a
 * confirmation, and Confirm or Cancel resolves it, while the IsSaving and IsDeleting flags block
 * closing or cancelling mid-operation.
 */
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// A null row is ignored without any message. The permission check comes before any composer
    /// field is touched, so a refused edit leaves the composer as it was.
    /// </summary>
    private void EditCategory(CatalogCategoryRowViewModel category)
    {
        if (category == null) return;

        if (!CanEditCatalogSetup)
        {
            ShowErrorNotification("Sign in with catalog update permission to edit categories.", "Permission required");
            return;
        }

        // SaveCategoryAsync treats a non-null _editingCategoryId as update mode, which selects
        // both the update call and the CanEditCatalogSetup permission rule.
        _editingCategoryId = category.Id;
        CategoryComposer.Name = category.Name;
        CategoryComposer.Description = category.Description;
        CategoryComposer.Status = category.StatusValue;
        ShowCategoryComposer = true;
        RaiseCategoryComposerProperties();
    }

    /// <summary>
    /// Nothing is deleted here; the row is only staged in PendingDeleteCategory for
    /// ConfirmDeleteCategoryAsync to act on after the user confirms.
    /// </summary>
    private void DeleteCategory(CatalogCategoryRowViewModel category)
    {
        if (category == null) return;

        if (!CanDeleteCatalogSetup)
        {
            ShowErrorNotification("Sign in with catalog delete permission to remove categories.", "Permission required");
            return;
        }

        PendingDeleteCategory = category;
        ShowDeleteCategoryConfirmation = true;
        RaiseCatalogCommandStates();
    }

    private void CancelDeleteCategory()
    {
        // Cancel is ignored while a delete is running, so the pending row cannot be cleared while
        // ConfirmDeleteCategoryAsync is still using it.
        if (IsDeletingCategory) return;
        ShowDeleteCategoryConfirmation = false;
        PendingDeleteCategory = null;
        RaiseCatalogCommandStates();
    }

    private async Task ConfirmDeleteCategoryAsync()
    {
        var category = PendingDeleteCategory;
        // An id of 0 is treated the same as no pending row, so nothing happens.
        if (category is null || category.Id == 0)
            return;

        // The flag is set before RunBusyAsync and cleared in the outer finally, so it resets even
        // if RunBusyAsync itself throws.
        IsDeletingCategory = true;
        RaiseCatalogCommandStates();

        try
        {
            await RunBusyAsync(async () =>
            {
                try
                {
                    if (ShouldSaveMutationOfflineFirst())
                    {
                        // A negative id marks a row that exists only in the local queue. Its
                        // queued mutation is deleted by UUID instead of queueing a delete, so
                        // nothing is uploaded for it. A blank UUID skips that step, but the row is
                        // still removed locally.
                        if (category.Id < 0)
                        {
                            var pendingUuid = category.PendingSyncQueueUuid;
                            if (!string.IsNullOrWhiteSpace(pendingUuid))
                                await _localDatabaseService.DeleteQueuedSyncMutationAsync(pendingUuid);
                        }
                        else
                        {
                            await QueueCategoryDeleteAsync(category.Id, category.Name);
                        }
                        // Both offline branches remove the row from local state and close the
                        // confirmation.
                        RemoveCategoryFromCatalogState(category.Id);
                        ShowDeleteCategoryConfirmation = false;
                        PendingDeleteCategory = null;
                        ShowSuccessNotification(
                            "Category deletion saved offline and will upload during sync.",
                            "Category queued");
                        StatusMessage = category.Name + " was removed locally and queued for sync.";
                        return;
                    }

                    // The confirmation is closed only after the service call succeeds. If it
                    // fails, the catch below shows an error and leaves the dialog open with the
                    // same pending row, ready for a retry. This flow has no local fallback for
                    // exceptions, unlike the save methods.
                    var result = await _catalogService.DeleteCategoryAsync(Session, Configuration, category.Id);
                    RemoveCategoryFromCatalogState(category.Id);
                    ShowDeleteCategoryConfirmation = false;
                    PendingDeleteCategory = null;
                    ShowSuccessNotification(
                        result.Message ?? "Category deleted successfully.",
                        "Category deleted");
                    StatusMessage = category.Name + " was deleted and product dropdowns were refreshed.";
                }
                catch (Exception ex)
                {
                    ShowErrorNotification(
                        NormalizeDesktopMessage(ex.Message, "Category could not be deleted."),
                        "Delete failed");
                }
            });
        }
        finally
        {
            IsDeletingCategory = false;
            RaiseCatalogCommandStates();
        }
    }

    private void CloseCategoryComposer()
    {
        // Closing is refused while a save is running. Clearing _editingCategoryId makes the next
        // save through the composer act as a create.
        if (IsSavingCategory) return;

        _editingCategoryId = null;
        ShowCategoryComposer = false;
        RaiseCategoryComposerProperties();
    }

    private void OpenUnitComposer()
    {
        // Clearing the editing id and resetting the fields means the composer opens in create
        // mode.
        _editingUnitId = null;
        ResetUnitComposer();
        ShowUnitComposer = true;
        RaiseUnitComposerProperties();
    }

    private void EditUnit(CatalogUnitOptionViewModel unit)
    {
        if (unit == null) return;

        if (!CanEditCatalogSetup)
        {
            ShowErrorNotification("Sign in with catalog update permission to edit units.", "Permission required");
            return;
        }

        _editingUnitId = unit.Id;
        UnitComposer.Name = unit.Name;
        UnitComposer.Symbol = unit.Symbol;
        UnitComposer.UnitType = unit.UnitTypeValue;
        // A missing base unit becomes 0, which SaveUnitAsync turns back into null when it builds
        // the request.
        UnitComposer.BaseUnitId = unit.BaseUnitId.GetValueOrDefault();
        // A factor of 0 or below is shown as 1. For example, a stored -2 appears as 1 in the
        // composer.
        UnitComposer.ConversionFactor = unit.ConversionFactor <= 0m ? 1m : unit.ConversionFactor;
        UnitComposer.IsActive = unit.IsActive;
        ShowUnitComposer = true;
        RaiseUnitComposerProperties();
    }

    private void DeleteUnit(CatalogUnitOptionViewModel unit)
    {
        // As with categories, this only stages the unit in PendingDeleteUnit for
        // ConfirmDeleteUnitAsync.
        if (unit == null) return;

        if (!CanDeleteCatalogSetup)
        {
            ShowErrorNotification("Sign in with catalog delete permission to remove units.", "Permission required");
            return;
        }

        PendingDeleteUnit = unit;
        ShowDeleteUnitConfirmation = true;
        RaiseCatalogCommandStates();
    }

    private void CancelDeleteUnit()
    {
        // Ignored while IsDeletingUnit is set, for the same reason as CancelDeleteCategory.
        if (IsDeletingUnit) return;
        ShowDeleteUnitConfirmation = false;
        PendingDeleteUnit = null;
        RaiseCatalogCommandStates();
    }

    private async Task ConfirmDeleteUnitAsync()
    {
        var unit = PendingDeleteUnit;
        // Mirrors ConfirmDeleteCategoryAsync: an id of 0 is skipped, and a negative id drops its
        // queued mutation by UUID.
        if (unit is null || unit.Id == 0)
            return;

        IsDeletingUnit = true;
        RaiseCatalogCommandStates();

        try
        {
            await RunBusyAsync(async () =>
            {
                try
                {
                    if (ShouldSaveMutationOfflineFirst())
                    {
                        if (unit.Id < 0)
                        {
                            var pendingUuid = unit.PendingSyncQueueUuid;
                            if (!string.IsNullOrWhiteSpace(pendingUuid))
                                await _localDatabaseService.DeleteQueuedSyncMutationAsync(pendingUuid);
                        }
                        else
                        {
                            // Units are queued and reported by Label rather than Name.
                            await QueueUnitDeleteAsync(unit.Id, unit.Label);
                        }
                        RemoveUnitFromCatalogState(unit.Id);
                        ShowDeleteUnitConfirmation = false;
                        PendingDeleteUnit = null;
                        ShowSuccessNotification(
                            "Unit deletion saved offline and will upload during sync.",
                            "Unit queued");
                        StatusMessage = unit.Label + " was removed locally and queued for sync.";
                        return;
                    }

                    // As with categories, the dialog stays open with its pending unit if this call
                    // throws.
                    var result = await _catalogService.DeleteUnitAsync(Session, Configuration, unit.Id);
                    RemoveUnitFromCatalogState(unit.Id);
                    ShowDeleteUnitConfirmation = false;
                    PendingDeleteUnit = null;
                    ShowSuccessNotification(
                        result.Message ?? "Unit deleted successfully.",
                        "Unit deleted");
                    StatusMessage = unit.Label + " was deleted and product dropdowns were refreshed.";
                }
                catch (Exception ex)
                {
                    ShowErrorNotification(
                        NormalizeDesktopMessage(ex.Message, "Unit could not be deleted."),
                        "Delete failed");
                }
            });
        }
        finally
        {
            IsDeletingUnit = false;
            RaiseCatalogCommandStates();
        }
    }

    private void CloseUnitComposer()
    {
        // Refused while a unit save is running. Clearing _editingUnitId returns the composer to
        // create mode.
        if (IsSavingUnit) return;

        _editingUnitId = null;
        ShowUnitComposer = false;
        RaiseUnitComposerProperties();
    }

    private void CloseProductComposer()
    {
        // Refused while a product save is running. Closing the product composer also hides the
        // category and unit composers that may be open alongside it.
        if (IsSavingProduct) return;
        _editingProductId = null;
        ProductComposer.Reset();
        RaiseComposerSelectionProperties();
        ShowProductComposer = false;
        ShowCategoryComposer = false;
        ShowUnitComposer = false;
        RaiseCatalogCommandStates();
    }

    private async Task SaveCategoryAsync()
    {
        var isEditing = _editingCategoryId.HasValue;
        // The permission rule depends on the mode: editing needs CanEditCatalogSetup, and creating
        // needs HasProductCreatePermission.
        if (isEditing ? !CanEditCatalogSetup : !HasProductCreatePermission)
        {
            ShowErrorNotification("Reconnect and sign in with a role that can manage the catalog.", "Permission required");
            return;
        }

        // The name is trimmed before the empty check, so a name of spaces only is rejected.
        var categoryName = CategoryComposer.Name.Trim();
        if (categoryName.Length == 0)
        {
            ShowErrorNotification("Enter a category name before saving.", "Category required");
            return;
        }

        // A blank description is sent as null, and any other description is trimmed. Status is
        // passed through unchanged.
        var request = new CatalogCategoryCreateRequest
        {
            Name = categoryName,
            Description = string.IsNullOrWhiteSpace(CategoryComposer.Description) ? null : CategoryComposer.Description.Trim(),
            Status = CategoryComposer.Status
        };

        await RunBusyAsync(async () =>
        {
            // The flag is set inside the busy scope, so the validation failures above never set
            // it.
            IsSavingCategory = true;
            RaiseCatalogCommandStates();

            try
            {
                if (ShouldSaveMutationOfflineFirst())
                {
                    // An edit keeps its existing id, which may be a server id or a negative
                    // pending id. A create takes a fresh id from NextPendingEntityId.
                    var offlineCategoryId = isEditing ? _editingCategoryId!.Value : NextPendingEntityId();
                    var queueUuid = isEditing
                        ? await QueueCategoryUpdateAsync(offlineCategoryId, request, categoryName)
                        : await QueueCategoryCreateAsync(request, categoryName, offlineCategoryId);
                    // The queue UUID is stored under the entity id and replaces any earlier entry
                    // for that id. A DTO built from the request is then merged so the dropdowns
                    // show the category at once.
                    _pendingCategoryQueueUuids[offlineCategoryId] = queueUuid;
                    UpsertCategoryInCatalogState(CreateCategoryDto(offlineCategoryId, request));

                    // Only an active category is selected in the product composer.
                    // UpsertCategoryInCatalogState keeps inactive categories out of the Categories
                    // lists the dropdowns use.
                    if (string.Equals(request.Status, "active", StringComparison.OrdinalIgnoreCase))
                    {
                        ProductComposer.CategoryId = offlineCategoryId;
                        RaiseComposerSelectionProperties();
                    }

                    ShowCategoryComposer = false;
                    _editingCategoryId = null;
                    ResetCategoryComposer();
                    RaiseCategoryComposerProperties();
                    ShowSuccessNotification(
                        isEditing ? "Category update saved offline and will upload during sync." : "Category saved offline and will upload during sync.",
                        "Category queued");
                    StatusMessage = categoryName + " was saved offline and will sync when the workstation reconnects.";
                    return;
                }

                var result = isEditing
                    ? await _catalogService.UpdateCategoryAsync(Session, Configuration, _editingCategoryId!.Value, request)
                    : await _catalogService.CreateCategoryAsync(Session, Configuration, request);

                // A returned category with a positive id is merged locally and selected. A null
                // category or a non-positive id triggers a full refresh instead. On this online
                // path the category is selected whatever its status.
                if (result.Category is { Id: > 0 } savedCategory)
                {
                    UpsertCategoryInCatalogState(savedCategory);
                    ProductComposer.CategoryId = savedCategory.Id;
                    RaiseComposerSelectionProperties();
                }
                else
                {
                    await RefreshCatalogAfterMutationAsync();
                }

                ShowCategoryComposer = false;
                _editingCategoryId = null;
                ResetCategoryComposer();
                RaiseCategoryComposerProperties();
                ShowSuccessNotification(
                    result.Message ?? (isEditing ? "Category updated successfully." : "Category created successfully."),
                    isEditing ? "Category updated" : "Category saved");
                StatusMessage = isEditing
                    ? categoryName + " was updated and product dropdowns refreshed immediately."
                    : categoryName + " was saved and added to product dropdowns immediately.";
            }
            catch (Exception ex) when (ShouldUseLocalFallback(ex))
            {
                // The fallback queues the change just as the offline-first path does. It also
                // selects the category whatever its status, marks the workstation as disconnected
                // and reports success. It does not update StatusMessage.
                var offlineCategoryId = isEditing ? _editingCategoryId!.Value : NextPendingEntityId();
                var queueUuid = isEditing
                    ? await QueueCategoryUpdateAsync(offlineCategoryId, request, categoryName)
                    : await QueueCategoryCreateAsync(request, categoryName, offlineCategoryId);
                _pendingCategoryQueueUuids[offlineCategoryId] = queueUuid;
                UpsertCategoryInCatalogState(CreateCategoryDto(offlineCategoryId, request));
                ProductComposer.CategoryId = offlineCategoryId;
                ShowCategoryComposer = false;
                _editingCategoryId = null;
                ResetCategoryComposer();
                RaiseCategoryComposerProperties();
                RaiseComposerSelectionProperties();
                SetOperationalConnectivity(false);
                ShowSuccessNotification(
                    "Network unavailable, so the category was saved offline for sync.",
                    "Category queued");
            }
            catch (Exception ex)
            {
                // Any other exception leaves the composer open with its input and the editing id
                // intact, so the user can retry.
                ShowErrorNotification(
                    NormalizeDesktopMessage(ex.Message, "Category could not be saved."),
                    "Category not saved");
            }
            finally
            {
                // This also runs after the early return in the offline-first branch, so the flag
                // never stays set.
                IsSavingCategory = false;
                RaiseCatalogCommandStates();
            }
        });
    }

    private async Task SaveUnitAsync()
    {
        var isEditing = _editingUnitId.HasValue;
        if (isEditing ? !CanEditCatalogSetup : !HasProductCreatePermission)
        {
            ShowErrorNotification("Reconnect and sign in with a role that can manage the catalog.", "Permission required");
            return;
        }

        // Name and symbol are both trimmed, and both must be non-empty after trimming.
        var unitName = UnitComposer.Name.Trim();
        var unitSymbol = UnitComposer.Symbol.Trim();
        if (unitName.Length == 0)
        {
            ShowErrorNotification("Enter a unit name before saving.", "Unit required");
            return;
        }

        if (unitSymbol.Length == 0)
        {
            ShowErrorNotification("Enter a unit symbol before saving.", "Unit symbol required");
            return;
        }

        // Defaults are applied in the request. A blank UnitType becomes "general", and a base unit
        // of 0 or below becomes null. A factor of 0 or below becomes 1, so a composer value of 0
        // is sent as 1.
        var request = new CatalogUnitCreateRequest
        {
            Name = unitName,
            Symbol = unitSymbol,
            UnitType = string.IsNullOrWhiteSpace(UnitComposer.UnitType) ? "general" : UnitComposer.UnitType,
            BaseUnitId = UnitComposer.BaseUnitId > 0 ? UnitComposer.BaseUnitId : null,
            ConversionFactor = UnitComposer.ConversionFactor <= 0m ? 1m : UnitComposer.ConversionFactor,
            IsActive = UnitComposer.IsActive
        };

        await RunBusyAsync(async () =>
        {
            IsSavingUnit = true;
            RaiseCatalogCommandStates();

            try
            {
                if (ShouldSaveMutationOfflineFirst())
                {
                    var offlineUnitId = isEditing ? _editingUnitId!.Value : NextPendingEntityId();
                    var queueUuid = isEditing
                        ? await QueueUnitUpdateAsync(offlineUnitId, request, unitName)
                        : await QueueUnitCreateAsync(request, unitName, offlineUnitId);
                    _pendingUnitQueueUuids[offlineUnitId] = queueUuid;
                    UpsertUnitInCatalogState(CreateUnitDto(offlineUnitId, request));

                    // Only an active unit is selected as the product's base unit, because inactive
                    // units are kept out of the Units list.
                    if (request.IsActive)
                    {
                        ProductComposer.BaseUnitId = offlineUnitId;
                        RaiseComposerSelectionProperties();
                    }

                    ShowUnitComposer = false;
                    _editingUnitId = null;
                    ResetUnitComposer();
                    RaiseUnitComposerProperties();
                    ShowSuccessNotification(
                        isEditing ? "Unit update saved offline and will upload during sync." : "Unit saved offline and will upload during sync.",
                        "Unit queued");
                    StatusMessage = unitName + " was saved offline and will sync when the workstation reconnects.";
                    return;
                }

                var result = isEditing
                    ? await _catalogService.UpdateUnitAsync(Session, Configuration, _editingUnitId!.Value, request)
                    : await _catalogService.CreateUnitAsync(Session, Configuration, request);

                // Unlike the category save, this path refreshes the catalog in both branches. When
                // the server returns a unit, the refresh runs after the local merge and the
                // selection.
                if (result.Unit is { Id: > 0 } savedUnit)
                {
                    UpsertUnitInCatalogState(savedUnit);
                    ProductComposer.BaseUnitId = savedUnit.Id;
                    RaiseComposerSelectionProperties();
                    await RefreshCatalogAfterMutationAsync();
                }
                else
                {
                    await RefreshCatalogAfterMutationAsync();
                }

                ShowUnitComposer = false;
                _editingUnitId = null;
                ResetUnitComposer();
                RaiseUnitComposerProperties();
                ShowSuccessNotification(
                    result.Message ?? (isEditing ? "Unit updated successfully." : "Unit created successfully."),
                    isEditing ? "Unit updated" : "Unit saved");
                StatusMessage = isEditing
                    ? unitName + " was updated and product dropdowns refreshed immediately."
                    : unitName + " was saved and added to product dropdowns immediately.";
            }
            catch (Exception ex) when (ShouldUseLocalFallback(ex))
            {
                // Same fallback as for categories: the unit is queued under its current or a fresh
                // pending id, selected whatever its status, and connectivity is marked off.
                var offlineUnitId = isEditing ? _editingUnitId!.Value : NextPendingEntityId();
                var queueUuid = isEditing
                    ? await QueueUnitUpdateAsync(offlineUnitId, request, unitName)
                    : await QueueUnitCreateAsync(request, unitName, offlineUnitId);
                _pendingUnitQueueUuids[offlineUnitId] = queueUuid;
                UpsertUnitInCatalogState(CreateUnitDto(offlineUnitId, request));
                ProductComposer.BaseUnitId = offlineUnitId;
                ShowUnitComposer = false;
                _editingUnitId = null;
                ResetUnitComposer();
                RaiseUnitComposerProperties();
                RaiseComposerSelectionProperties();
                SetOperationalConnectivity(false);
                ShowSuccessNotification(
                    "Network unavailable, so the unit was saved offline for sync.",
                    "Unit queued");
            }
            catch (Exception ex)
            {
                ShowErrorNotification(
                    NormalizeDesktopMessage(ex.Message, "Unit could not be saved."),
                    "Unit not saved");
            }
            finally
            {
                // Clears the flag on every path, including the offline-first return.
                IsSavingUnit = false;
                RaiseCatalogCommandStates();
            }
        });
    }

    /// <summary>
    /// An id of 0 is ignored. Otherwise any entry with the same id is dropped, the new one is
    /// appended, and the list is sorted by name without regard to case. For example, re-saving id 5
    /// with the name "drinks" replaces the old entry and places it among the D names.
    /// </summary>
    private void UpsertCategoryInCatalogState(PosCategoryDto category)
    {
        if (category.Id == 0) return;

        // New lists are built and assigned in place of the old ones rather than changed in place.
        _catalogContext.CategoryRecords = _catalogContext.CategoryRecords
            .Where(existing => existing.Id != category.Id)
            .Concat([category])
            .OrderBy(existing => existing.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // CategoryRecords keeps every status, but both Categories lists keep only active ones.
        // Making a category inactive therefore removes it from the dropdown lists and keeps it in
        // the records.
        _catalogContext.Categories = _catalogContext.Categories
            .Where(existing => existing.Id != category.Id)
            .Concat(string.Equals(category.Status, "active", StringComparison.OrdinalIgnoreCase) ? [category] : [])
            .OrderBy(existing => existing.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        _posContext.Categories = _posContext.Categories
            .Where(existing => existing.Id != category.Id)
            .Concat(string.Equals(category.Status, "active", StringComparison.OrdinalIgnoreCase) ? [category] : [])
            .OrderBy(existing => existing.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        ApplyCatalogContext(_catalogContext);
    }

    private void RemoveCategoryFromCatalogState(int categoryId)
    {
        // The id is removed from all three lists. An id that is not present leaves the lists
        // unchanged, but the context is still reapplied.
        _catalogContext.CategoryRecords = _catalogContext.CategoryRecords
            .Where(category => category.Id != categoryId)
            .ToList();

        _catalogContext.Categories = _catalogContext.Categories
            .Where(category => category.Id != categoryId)
            .ToList();

        _posContext.Categories = _posContext.Categories
            .Where(category => category.Id != categoryId)
            .ToList();

        // A product composer pointing at the removed category falls back to 0, so it never refers
        // to a missing entry.
        if (ProductComposer.CategoryId == categoryId)
            ProductComposer.CategoryId = 0;

        ApplyCatalogContext(_catalogContext);
    }

    /// <summary>
    /// Uses the same replace-by-id and name-sort rule as the category upsert. UnitRecords keeps
    /// every unit and Units keeps only active ones. Only the catalog context is updated here; no
    /// POS context list is changed.
    /// </summary>
    private void UpsertUnitInCatalogState(CatalogUnitDto unit)
    {
        if (unit.Id == 0) return;

        _catalogContext.UnitRecords = _catalogContext.UnitRecords
            .Where(existing => existing.Id != unit.Id)
            .Concat([unit])
            .OrderBy(existing => existing.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        _catalogContext.Units = _catalogContext.Units
            .Where(existing => existing.Id != unit.Id)
            .Concat(unit.IsActive ? [unit] : [])
            .OrderBy(existing => existing.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        ApplyCatalogContext(_catalogContext);
    }

    private void RemoveUnitFromCatalogState(int unitId)
    {
        _catalogContext.UnitRecords = _catalogContext.UnitRecords
            .Where(unit => unit.Id != unitId)
            .ToList();

        _catalogContext.Units = _catalogContext.Units
            .Where(unit => unit.Id != unitId)
            .ToList();

        // Both the product composer and the unit composer may refer to the removed unit as a base
        // unit, so each is reset to 0.
        if (ProductComposer.BaseUnitId == unitId)
            ProductComposer.BaseUnitId = 0;

        if (UnitComposer.BaseUnitId == unitId)
            UnitComposer.BaseUnitId = 0;

        ApplyCatalogContext(_catalogContext);
    }
}
