/*
 * Manages suppliers: it pages the hosted list, creates and edits them through the composer,
 * deletes them with a confirmation step and opens statements. Each hosted page is saved as a local
 * snapshot. In local-only mode, or on network failure, that snapshot is shown instead, with queued
 * changes projected on top by LoadLocalCollectionsAsync. Saves and deletes go to the sync queue
 * under offline-first mode, for suppliers with a negative (queue-only) id, or when the network
 * fails. Loading supplier rows also rebuilds the supplier choices used by purchase orders, so both
 * lists stay in step.
 */
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Loads one page of suppliers from the hosted workspace and caches it as the supplier
    /// snapshot. In local-only mode, or when the server cannot be reached, the cached snapshot is
    /// shown with the queued supplier changes projected on top.
    /// </summary>
    private async Task LoadSuppliersAsync(bool resetPage = true)
    {
        // ChangeSupplierPageAsync sets the page number first and then passes false, so that number
        // is kept instead of being reset to 1.
        if (resetPage)
        {
            _supplierCurrentPage = 1;
        }

        if (ShouldStayLocalOnly)
        {
            // When the branch has no cached snapshot, an empty envelope with Success set is used,
            // so the list clears instead of failing.
            LoadSupplierRowsFromEnvelope(await _localDatabaseService.GetSupplierSnapshotAsync(Session, Session.Branch.Id)
                ?? new SupplierListEnvelope { Success = true });
            await LoadLocalCollectionsAsync();
            RaiseSupplierProperties();
            StatusMessage = "Showing cached and queued suppliers from this workstation.";
            return;
        }

        try
        {
            IsSuppliersLoading = true;
            // The search text is trimmed, and page and page size are clamped to at least 1, so a
            // page of 0 is requested as page 1.
            var envelope = await _supplierService.GetSuppliersAsync(Session, Configuration, new SupplierListQuery
            {
                Search = SupplierSearchText.Trim(),
                Page = Math.Max(1, _supplierCurrentPage),
                PerPage = Math.Max(1, _supplierPerPage)
            });

            // The server's pagination replaces the local values. If the server returns a different
            // page than the one asked for, later paging starts from the server's page.
            _supplierCurrentPage = Math.Max(1, envelope.Pagination.CurrentPage);
            _supplierPerPage = Math.Max(1, envelope.Pagination.PerPage);
            LoadSupplierRowsFromEnvelope(envelope);
            // The snapshot is saved after the rows are loaded, so a later local-only load shows
            // this page.
            await _localDatabaseService.SaveSupplierSnapshotAsync(Session, envelope);
            // Queued supplier changes are projected over the fresh page, so pending rows stay
            // visible until they sync.
            await LoadLocalCollectionsAsync();
            SetOperationalConnectivity(true);
            // The total is formatted with group separators in the current culture, for example
            // 1234 as "1,234" in English cultures.
            StatusMessage = $"Loaded {envelope.Pagination.TotalRecords:N0} supplier(s) from the hosted workspace.";
        }
        catch (Exception exception)
        {
            // Any other failure only shows an error, and the rows already shown stay in place.
            if (ShouldUseLocalFallback(exception))
            {
                SetOperationalConnectivity(false);
                LoadSupplierRowsFromEnvelope(await _localDatabaseService.GetSupplierSnapshotAsync(Session, Session.Branch.Id)
                    ?? new SupplierListEnvelope { Success = true });
                await LoadLocalCollectionsAsync();
                StatusMessage = "Hosted suppliers are unavailable. Showing cached and queued suppliers.";
                return;
            }

            ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "Suppliers could not be loaded."), "Suppliers unavailable");
        }
        finally
        {
            IsSuppliersLoading = false;
        }
    }

    private void LoadSupplierRowsFromEnvelope(SupplierListEnvelope envelope)
    {
        _supplierList = envelope;
        SupplierRows.Clear();
        foreach (var supplier in envelope.Suppliers)
        {
            SupplierRows.Add(new SupplierRowViewModel(supplier, FormatMoney, _themePalette));
        }

        // The filter runs before the purchase supplier choices are rebuilt from the same fresh
        // rows.
        RefreshSupplierFilter();
        // Purchase orders pick their supplier from these rows, so that list is rebuilt as well.
        SyncPurchaseSuppliersFromSupplierRows();
    }

    private async Task ChangeSupplierPageAsync(int delta)
    {
        // In local-only mode the page field is the source, because page changes there never reload
        // the envelope. For example, page 1 with a delta of -1 gives 0, which is rejected, and
        // nothing changes.
        var nextPage = (ShouldStayLocalOnly ? _supplierCurrentPage : _supplierList.Pagination.CurrentPage) + delta;
        if (nextPage < 1 || nextPage > SupplierTotalPages)
        {
            return;
        }

        _supplierCurrentPage = nextPage;
        // No request is made in local-only mode; the filter is re-run over the rows already
        // loaded, using the new page number.
        if (ShouldStayLocalOnly)
        {
            RefreshSupplierFilter();
            return;
        }

        await LoadSuppliersAsync(false);
    }

    private void OpenSupplierComposer()
    {
        // In offline mode the composer opens only if this workstation may queue offline work.
        if (IsOfflineMode && !CanQueueOfflineWork())
        {
            ShowErrorNotification("Supplier creation needs online access or offline sync approval on this workstation.", "Online required");
            return;
        }

        // A null editing supplier puts the composer into create mode, which SaveSupplierAsync
        // reads to choose between create and update.
        _editingSupplier = null;
        SupplierComposer.Reset();
        SelectedSupplierStatusOption = SupplierStatusOptions.FirstOrDefault();
        ShowSupplierComposer = true;
        RaiseSupplierProperties();
        StatusMessage = "Add a supplier for purchase orders and payouts.";
    }

    private void CloseSupplierComposer()
    {
        // The form stays as it is while a save is still reading it.
        if (IsSavingSupplier)
        {
            return;
        }

        ShowSupplierComposer = false;
        _editingSupplier = null;
        SupplierComposer.Reset();
        RaiseSupplierProperties();
    }

    private void EditSupplier(SupplierRowViewModel? supplier)
    {
        if (supplier is null)
        {
            return;
        }

        _editingSupplier = supplier;
        SupplierComposer.LoadFrom(supplier);
        // If the composer's status matches no option, the first option is selected.
        SelectedSupplierStatusOption = SupplierStatusOptions.FirstOrDefault(option => option.Value == SupplierComposer.Status)
            ?? SupplierStatusOptions.FirstOrDefault();
        ShowSupplierComposer = true;
        RaiseSupplierProperties();
        StatusMessage = "Editing " + supplier.Name + ".";
    }

    /// <summary>
    /// Saves the composer as a create, or as an update of the supplier being edited. Offline-first
    /// mode, a supplier that exists only in the local queue (negative id) or a network failure
    /// queues the change for sync instead.
    /// </summary>
    private async Task SaveSupplierAsync()
    {
        // A name of only spaces trims to empty and is rejected.
        var name = SupplierComposer.Name.Trim();
        if (name.Length == 0)
        {
            ShowErrorNotification("Enter a supplier name before saving.", "Supplier required");
            return;
        }

        // Blank optional fields are sent as null and the other fields are trimmed.
        var request = new SupplierSaveRequest
        {
            BranchId = Session.Branch.Id,
            Name = name,
            ContactPerson = string.IsNullOrWhiteSpace(SupplierComposer.ContactPerson) ? null : SupplierComposer.ContactPerson.Trim(),
            Phone = string.IsNullOrWhiteSpace(SupplierComposer.Phone) ? null : SupplierComposer.Phone.Trim(),
            Email = string.IsNullOrWhiteSpace(SupplierComposer.Email) ? null : SupplierComposer.Email.Trim(),
            Address = string.IsNullOrWhiteSpace(SupplierComposer.Address) ? null : SupplierComposer.Address.Trim()
        };

        await RunBusyAsync(async () =>
        {
            IsSavingSupplier = true;
            // The supplier being edited is captured before any await, because CompleteSupplierSave
            // clears the field while the queue fallback still needs it.
            var editingSupplier = _editingSupplier;

            try
            {
                // A negative id is a supplier that exists only in the queue. Editing it queues an
                // update against that local id instead of calling the server.
                if (ShouldSaveMutationOfflineFirst() || editingSupplier is { Id: < 0 })
                {
                    await QueueSupplierSaveAsync(editingSupplier, request);
                    CompleteSupplierSave();
                    ShowSuccessNotification("Supplier saved offline and will upload during sync.", "Supplier queued");
                    StatusMessage = name + " was saved offline and is waiting to sync.";
                    return;
                }

                // Whether the save is a create or an update depends only on the captured supplier,
                // not on the field read later.
                var result = editingSupplier is not null
                    ? await _supplierService.UpdateSupplierAsync(Session, Configuration, editingSupplier.Id, request)
                    : await _supplierService.CreateSupplierAsync(Session, Configuration, request);

                // Only a returned supplier with a positive id is merged into the list.
                if (result.Supplier is { Id: > 0 } savedSupplier)
                {
                    AddOrUpdateSupplier(new SupplierRowViewModel(savedSupplier, FormatMoney, _themePalette));
                }

                CompleteSupplierSave();
                SetOperationalConnectivity(true);
                ShowSuccessNotification(
                    result.Message ?? (editingSupplier is not null ? "Supplier updated successfully." : "Supplier created successfully."),
                    editingSupplier is not null ? "Supplier updated" : "Supplier saved");
                StatusMessage = name + " was saved to the hosted workspace.";
            }
            catch (Exception ex) when (ShouldUseLocalFallback(ex))
            {
                await QueueSupplierSaveAsync(editingSupplier, request);
                CompleteSupplierSave();
                SetOperationalConnectivity(false);
                ShowSuccessNotification("Network unavailable, so the supplier was saved offline for sync.", "Supplier queued");
                StatusMessage = name + " was saved offline and is waiting to sync.";
            }
            catch (Exception ex)
            {
                // The composer stays open and filled in so the entry can be retried.
                ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Supplier could not be saved right now."), "Supplier not saved");
            }
            finally
            {
                IsSavingSupplier = false;
            }
        });
    }

    /// <summary>
    /// Queues an update for the supplier being edited, or a create under a new local id. The
    /// local collections are then reloaded, which projects the queued change onto the list.
    /// </summary>
    private async Task QueueSupplierSaveAsync(SupplierRowViewModel? editingSupplier, SupplierSaveRequest request)
    {
        // An update keeps the supplier's existing id, which may be a negative local id. A create
        // gets a fresh pending id from NextPendingEntityId.
        if (editingSupplier is not null)
        {
            await QueueSupplierUpdateAsync(editingSupplier.Id, request, request.Name);
        }
        else
        {
            await QueueSupplierCreateAsync(request, request.Name, NextPendingEntityId());
        }

        // The reload runs for both branches, so the queued change shows before the composer
        // closes.
        await LoadLocalCollectionsAsync();
    }

    private void CompleteSupplierSave()
    {
        ShowSupplierComposer = false;
        _editingSupplier = null;
        SupplierComposer.Reset();
        RaiseSupplierProperties();
    }

    private void DeleteSupplier(SupplierRowViewModel? supplier)
    {
        if (supplier is null)
        {
            return;
        }

        // A supplier that exists only in the queue is cancelled through its queue reference.
        if (supplier.Id < 0 && string.IsNullOrWhiteSpace(supplier.PendingSyncQueueUuid))
        {
            ShowErrorNotification("This pending supplier cannot be cancelled because its local queue reference is missing.", "Delete unavailable");
            return;
        }

        PendingDeleteSupplier = supplier;
        ShowDeleteSupplierConfirmation = true;
        RaiseSupplierProperties();
        StatusMessage = "Ready to delete " + supplier.Name + ".";
    }

    private void CancelDeleteSupplier()
    {
        // Closing the dialog is ignored while a delete runs, so PendingDeleteSupplier cannot be
        // cleared mid-delete.
        if (IsDeletingSupplier)
        {
            return;
        }

        ShowDeleteSupplierConfirmation = false;
        PendingDeleteSupplier = null;
        RaiseSupplierProperties();
    }

    /// <summary>
    /// Deletes the supplier awaiting confirmation. A supplier that exists only in the local queue
    /// has its queued create dropped instead of a delete being sent or queued.
    /// </summary>
    private async Task ConfirmDeleteSupplierAsync()
    {
        var supplier = PendingDeleteSupplier;
        // Id 0 marks a supplier that is neither hosted nor queued, so there is nothing to delete.
        if (supplier is null || supplier.Id == 0)
        {
            return;
        }

        // The flag is set outside RunBusyAsync and cleared in the outer finally block, so it
        // resets even if the wrapper itself throws.
        IsDeletingSupplier = true;

        try
        {
            await RunBusyAsync(async () =>
            {
                try
                {
                    // For a queue-only supplier the queued mutation is removed, and no delete is
                    // sent or queued.
                    if (supplier.Id < 0)
                    {
                        await _localDatabaseService.DeleteQueuedSyncMutationAsync(supplier.PendingSyncQueueUuid!);
                        RemoveSupplierFromLocalState(supplier);
                        await LoadLocalCollectionsAsync();
                        CompleteSupplierDelete();
                        ShowSuccessNotification(supplier.Name + " was removed from the offline queue.", "Supplier cancelled");
                        StatusMessage = supplier.Name + " will not be uploaded during sync.";
                        return;
                    }

                    // In offline-first mode the delete is queued and the row is removed from local
                    // state at once.
                    if (ShouldSaveMutationOfflineFirst())
                    {
                        await QueueSupplierDeleteAsync(supplier.Id, supplier.Name);
                        RemoveSupplierFromLocalState(supplier);
                        await LoadLocalCollectionsAsync();
                        CompleteSupplierDelete();
                        ShowSuccessNotification(supplier.Name + " deletion was saved offline for sync.", "Supplier delete queued");
                        StatusMessage = supplier.Name + " will be deleted from the web workspace during sync.";
                        return;
                    }

                    // The branch id is sent with the delete, as with the other supplier requests.
                    var result = await _supplierService.DeleteSupplierAsync(Session, Configuration, supplier.Id, Session.Branch.Id);
                    RemoveSupplierFromLocalState(supplier);
                    CompleteSupplierDelete();
                    ShowSuccessNotification(result.Message ?? supplier.Name + " was removed from the supplier list.", "Supplier deleted");
                    StatusMessage = supplier.Name + " was deleted from the active workspace.";
                }
                catch (Exception ex) when (ShouldUseQueuedOfflineFallback(ex))
                {
                    // This branch is chosen by ShouldUseQueuedOfflineFallback, unlike the save
                    // path. It queues the delete the same way as offline-first mode and marks the
                    // workspace as disconnected.
                    await QueueSupplierDeleteAsync(supplier.Id, supplier.Name);
                    RemoveSupplierFromLocalState(supplier);
                    await LoadLocalCollectionsAsync();
                    CompleteSupplierDelete();
                    SetOperationalConnectivity(false);
                    ShowSuccessNotification("Network unavailable, so the supplier delete was saved offline for sync.", "Supplier delete queued");
                    StatusMessage = supplier.Name + " deletion was queued for sync.";
                }
                catch (Exception ex)
                {
                    ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Supplier could not be deleted."), "Delete failed");
                }
            });
        }
        finally
        {
            IsDeletingSupplier = false;
        }
    }

    private void CompleteSupplierDelete()
    {
        ShowDeleteSupplierConfirmation = false;
        PendingDeleteSupplier = null;
        RaiseSupplierProperties();
    }

    /// <summary>
    /// Statements are read from the hosted workspace only. Offline, or when the request fails, the
    /// statement is built from the row alone: its balance and no transactions.
    /// </summary>
    private async Task OpenSupplierStatementAsync(SupplierRowViewModel? supplier)
    {
        // Statements exist only for hosted suppliers, so queue-only suppliers with negative ids
        // are ignored.
        if (supplier is null || supplier.Id <= 0)
        {
            return;
        }

        // The panel opens with the previous statement cleared, so another supplier's ledger is
        // never shown while this one loads.
        IsSupplierStatementOpen = true;
        ActiveSupplierStatement = null;

        // Without hosted access, the statement is built from the row's balance and no request is
        // made.
        if (ShouldStayLocalOnly || !CanAttemptHostedOperations())
        {
            ActiveSupplierStatement = SupplierStatementViewModel.FromSupplier(supplier, FormatMoney);
            StatusMessage = "Showing the cached balance for " + supplier.Name + ". The full ledger needs an online connection.";
            return;
        }

        IsLoadingSupplierStatement = true;
        StatusMessage = "Loading statement for " + supplier.Name + ".";

        try
        {
            var result = await _supplierService.GetSupplierStatementAsync(Session, Configuration, supplier.Id);
            ActiveSupplierStatement = new SupplierStatementViewModel(result, FormatMoney);
            SetOperationalConnectivity(true);
            StatusMessage = "Statement loaded for " + ActiveSupplierStatement.SupplierName + ".";
        }
        catch (Exception ex) when (ShouldUseLocalFallback(ex))
        {
            // Both failure branches show an error and then fall back to the row-based statement,
            // so the panel is never left empty.
            SetOperationalConnectivity(false);
            ShowErrorNotification("Supplier statement could not be loaded because the hosted workspace is unavailable.", "Statement unavailable");
            ActiveSupplierStatement = SupplierStatementViewModel.FromSupplier(supplier, FormatMoney);
        }
        catch (Exception ex)
        {
            ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Supplier statement could not be loaded."), "Statement unavailable");
            ActiveSupplierStatement = SupplierStatementViewModel.FromSupplier(supplier, FormatMoney);
        }
        finally
        {
            IsLoadingSupplierStatement = false;
        }
    }

    /// <summary>
    /// Closing the statement clears it, so reopening starts from an empty panel.
    /// </summary>
    private void BackToSuppliers()
    {
        IsSupplierStatementOpen = false;
        ActiveSupplierStatement = null;
        StatusMessage = "Supplier list ready.";
    }
}
