/*
 * Drives the transfer screen: loading and paging the list, composing a stock request, viewing one
 * transfer and running its approve, dispatch, receive or cancel step. Reads go to
 * _transferService, and each successful list load is saved with SaveTransferSnapshotAsync; in
 * local-only mode, or when ShouldUseLocalFallback accepts the exception, that snapshot is read
 * back instead. Writes are sent online unless ShouldSaveMutationOfflineFirst says otherwise, and
 * are queued locally in that case or on a network failure, followed by LoadLocalCollectionsAsync.
 * Opening the composer hides the details panel and opening details hides the composer, while
 * IsSavingTransfer and IsRunningTransferAction block closing or re-running during a call.
 */
using System.Globalization;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Loads one page of transfers for the chosen status, with the branch and product choices of
    /// the transfer composer, and caches it as the transfer snapshot. In local-only mode, or when
    /// the server cannot be reached, the cached snapshot is shown with the queued transfers on top.
    /// </summary>
    private async Task LoadTransfersAsync(bool resetPage = true)
    {
        // The default of true goes back to page 1; ChangeTransferPageAsync and the save path pass
        // false so the page already shown is reloaded.
        if (resetPage)
        {
            _transferCurrentPage = 1;
        }

        // Local-only mode makes no network call, and a missing snapshot becomes an empty
        // successful envelope, so the rows clear instead of the load failing.
        if (ShouldStayLocalOnly)
        {
            LoadTransferRowsFromEnvelope(await _localDatabaseService.GetTransferSnapshotAsync(Session, Session.Branch.Id)
                ?? new TransferListEnvelope { Success = true });
            await LoadLocalCollectionsAsync();
            RaiseTransferProperties();
            StatusMessage = "Showing cached and queued transfers from this workstation.";
            return;
        }

        try
        {
            IsTransfersLoading = true;
            // Page and per-page are clamped to at least 1, so a zero or negative stored value
            // never reaches the query; with no status option selected, an empty status is sent.
            var envelope = await _transferService.GetTransfersAsync(Session, Configuration, new TransferListQuery
            {
                Search = TransferSearchText.Trim(),
                Status = SelectedTransferStatusOption?.Value ?? string.Empty,
                Page = Math.Max(1, _transferCurrentPage),
                PerPage = Math.Max(1, _transferPerPage)
            });

            // The server's pagination replaces the requested values, still clamped to at least 1,
            // so later paging starts from the page the server reports.
            _transferCurrentPage = Math.Max(1, envelope.Pagination.CurrentPage);
            _transferPerPage = Math.Max(1, envelope.Pagination.PerPage);
            LoadTransferRowsFromEnvelope(envelope);
            // This snapshot is what local-only mode and the fallback path read back later.
            await _localDatabaseService.SaveTransferSnapshotAsync(Session, envelope);
            await LoadLocalCollectionsAsync();
            SetOperationalConnectivity(true);
            StatusMessage = $"Loaded {envelope.Pagination.TotalRecords:N0} transfer(s) from the hosted workspace.";
        }
        catch (Exception exception)
        {
            // Only exceptions that ShouldUseLocalFallback accepts switch to the cache; any other
            // error shows a notification and leaves the current rows in place.
            if (ShouldUseLocalFallback(exception))
            {
                SetOperationalConnectivity(false);
                LoadTransferRowsFromEnvelope(await _localDatabaseService.GetTransferSnapshotAsync(Session, Session.Branch.Id)
                    ?? new TransferListEnvelope { Success = true });
                await LoadLocalCollectionsAsync();
                StatusMessage = "Hosted transfers are unavailable. Showing cached and queued transfers.";
                return;
            }

            ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "Transfers could not be loaded."), "Transfers unavailable");
        }
        finally
        {
            // The loading flag is cleared after success, fallback and error alike; the local-only
            // branch returns before the try and never sets it.
            IsTransfersLoading = false;
        }
    }

    private async Task ChangeTransferPageAsync(int delta)
    {
        // Local-only paging counts from _transferCurrentPage, while online paging starts from the
        // last loaded envelope. For example, on page 3 of 3 a delta of +1 gives 4, which is above
        // TransferTotalPages, so nothing happens.
        var nextPage = (ShouldStayLocalOnly ? _transferCurrentPage : _transferList.Pagination.CurrentPage) + delta;
        if (nextPage < 1 || nextPage > TransferTotalPages)
        {
            return;
        }

        _transferCurrentPage = nextPage;
        if (ShouldStayLocalOnly)
        {
            // In local-only mode a page change re-filters the rows already in memory instead of
            // reloading them.
            RefreshTransferFilter();
            return;
        }

        await LoadTransfersAsync(false);
    }

    private void OpenTransferComposer()
    {
        // Offline, a request could only be queued, so the composer stays closed unless
        // CanQueueOfflineWork allows queueing.
        if (IsOfflineMode && !CanQueueOfflineWork())
        {
            ShowErrorNotification("Requesting a transfer needs online access or offline sync approval on this workstation.", "Online required");
            return;
        }

        // Branch and product choices come from the last transfer list; before any load they fall
        // back to the session branch and the local catalog.
        if (TransferBranches.Count == 0)
        {
            SyncTransferBranchesFromEnvelope(_transferList);
        }

        if (TransferProducts.Count == 0)
        {
            SyncTransferProductsFromEnvelope(_transferList);
        }

        // Each opening starts from an empty request with no product selected.
        TransferItems.Clear();
        TransferComposer.Reset();
        SelectedTransferProduct = null;
        ShowTransferDetails = false;
        ShowTransferComposer = true;
        StatusMessage = "Request stock from another branch.";
    }

    private void CloseTransferComposer()
    {
        // While a save is running the composer cannot be closed, so its items stay until the save
        // finishes.
        if (IsSavingTransfer)
        {
            return;
        }

        ShowTransferComposer = false;
        TransferItems.Clear();
        TransferComposer.Reset();
        SelectedTransferProduct = null;
        RaiseTransferProperties();
    }

    private void AddSelectedTransferItem()
    {
        if (SelectedTransferProduct is null)
        {
            return;
        }

        // Adding a product already on the request adds 1 to its quantity instead of a second line.
        var existing = TransferItems.FirstOrDefault(item => item.ProductId == SelectedTransferProduct.Id);
        if (existing is not null)
        {
            // Written back as invariant text with up to four decimals, so a quantity of 2.5
            // becomes "3.5" whatever the UI culture.
            existing.QuantityText = (existing.Quantity + 1).ToString("0.####", CultureInfo.InvariantCulture);
        }
        else
        {
            TransferItems.Add(new TransferItemViewModel(SelectedTransferProduct, RaiseTransferProperties));
        }

        // Clearing the selection and the search text leaves the picker ready for the next product.
        SelectedTransferProduct = null;
        TransferComposer.ProductSearchText = string.Empty;
        RaiseTransferProperties();
    }

    private void RemoveTransferItem(TransferItemViewModel? item)
    {
        if (item is null)
        {
            return;
        }

        TransferItems.Remove(item);
        RaiseTransferProperties();
    }

    /// <summary>
    /// Sends the transfer request. Offline-first mode or a network failure queues it for sync.
    /// </summary>
    private async Task SaveTransferAsync()
    {
        if (!CanSaveTransfer)
        {
            return;
        }

        // BranchId is the session branch making the request, kept apart from source and
        // destination; blank notes are sent as null and other notes are trimmed.
        var request = new TransferCreateRequest
        {
            BranchId = Session.Branch.Id,
            SourceBranchId = SelectedTransferSourceBranch!.Id,
            DestinationBranchId = SelectedTransferDestinationBranch!.Id,
            Notes = string.IsNullOrWhiteSpace(TransferComposer.Notes) ? null : TransferComposer.Notes.Trim(),
            Items = TransferItems.Select(item => new TransferCreateItemRequest
            {
                ProductId = item.ProductId,
                Quantity = item.Quantity
            }).ToList()
        };

        await RunBusyAsync(async () =>
        {
            // The flag is set inside the busy block, so the composer cannot be closed for the
            // whole call.
            IsSavingTransfer = true;

            try
            {
                // Offline-first saves skip the server entirely.
                if (ShouldSaveMutationOfflineFirst())
                {
                    await QueueTransferLocallyAsync(request);
                    ShowSuccessNotification("Transfer request saved offline and will upload during sync.", "Transfer queued");
                    return;
                }

                var result = await _transferService.CreateTransferAsync(Session, Configuration, request);
                // Only a returned transfer with a positive id is merged into the list now; the
                // current page is reloaded afterwards either way.
                if (result.Transfer is { Id: > 0 } createdTransfer)
                {
                    AddOrUpdateTransfer(new TransferRowViewModel(createdTransfer, _themePalette));
                }

                CompleteTransferSave();
                SetOperationalConnectivity(true);
                ShowSuccessNotification(result.Message ?? "Transfer requested successfully.", "Transfer saved");
                await LoadTransfersAsync(false);
                StatusMessage = "Transfer request was sent to the hosted workspace.";
            }
            catch (Exception ex) when (ShouldUseLocalFallback(ex))
            {
                // A network failure queues the same request built above, so nothing entered in the
                // composer is lost.
                await QueueTransferLocallyAsync(request);
                SetOperationalConnectivity(false);
                ShowSuccessNotification("Network unavailable, so the transfer request was saved offline for sync.", "Transfer queued");
            }
            catch (Exception ex)
            {
                ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Transfer could not be requested."), "Transfer not saved");
            }
            finally
            {
                IsSavingTransfer = false;
            }
        });
    }

    private async Task QueueTransferLocallyAsync(TransferCreateRequest request)
    {
        // The queued transfer is labelled "source -> destination" and gets a negative id from
        // NextPendingEntityId, the sign RunTransferActionAsync uses to tell a queued transfer from
        // a hosted one.
        await QueueTransferCreateAsync(request, SelectedTransferSourceBranch?.Name + " -> " + SelectedTransferDestinationBranch?.Name, NextPendingEntityId());
        await LoadLocalCollectionsAsync();
        CompleteTransferSave();
        StatusMessage = "Transfer request is waiting to sync.";
    }

    private void CompleteTransferSave()
    {
        ShowTransferComposer = false;
        TransferItems.Clear();
        TransferComposer.Reset();
        SelectedTransferProduct = null;
        RaiseTransferProperties();
    }

    /// <summary>
    /// Opens the details of a transfer. The row itself is shown at once; the full record with its
    /// items and events replaces it when the hosted workspace returns it. Pending local transfers
    /// and local-only mode keep the row view.
    /// </summary>
    private async Task OpenTransferDetailsAsync(TransferRowViewModel? transfer)
    {
        if (transfer is null)
        {
            return;
        }

        SelectedTransferRow = transfer;
        // The panel is filled from the row at once, so it is not empty while the full record is
        // fetched.
        ActiveTransferDetails = TransferDetailsViewModel.FromRow(transfer, _themePalette);
        ShowTransferComposer = false;
        ShowTransferDetails = true;

        // An id of zero or below has no hosted record to fetch.
        if (transfer.Id <= 0 || ShouldStayLocalOnly)
        {
            StatusMessage = "Viewing transfer " + transfer.TransferNumber + " from this workstation.";
            return;
        }

        try
        {
            IsLoadingTransferDetails = true;
            var envelope = await _transferService.GetTransferAsync(Session, Configuration, transfer.Id);
            // When the envelope carries no transfer, the row-based details stay.
            if (envelope.Transfer is not null)
            {
                ActiveTransferDetails = new TransferDetailsViewModel(envelope.Transfer, _themePalette);
            }

            SetOperationalConnectivity(true);
            StatusMessage = "Viewing transfer " + transfer.TransferNumber + ".";
        }
        catch (Exception ex) when (ShouldUseLocalFallback(ex))
        {
            // On a network failure the row-based details stay in place.
            SetOperationalConnectivity(false);
            StatusMessage = "Hosted transfer details are unavailable. Showing the cached transfer.";
        }
        catch (Exception ex)
        {
            ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Transfer details could not be loaded."), "Transfer unavailable");
        }
        finally
        {
            IsLoadingTransferDetails = false;
        }
    }

    private void CloseTransferDetails()
    {
        ShowTransferDetails = false;
        ActiveTransferDetails = null;
        RaiseTransferProperties();
    }

    /// <summary>
    /// Each action is allowed only in the transfer state that leads to it, as the details say.
    /// </summary>
    private bool CanRunTransferAction(string? action)
    {
        var details = ActiveTransferDetails;
        // An operation in flight, or no open details, disables every action.
        if (IsBusy || IsRunningTransferAction || IsLoadingTransferDetails || details is null)
        {
            return false;
        }

        // Unknown action strings return false, so RunTransferActionAsync ignores them.
        return action switch
        {
            "approve" => details.CanApprove,
            "dispatch" => details.CanDispatch,
            "receive" => details.CanReceive,
            "cancel" => details.CanCancel,
            _ => false
        };
    }

    /// <summary>
    /// Runs approve, dispatch, receive or cancel on the open transfer. A transfer that exists only
    /// in the local queue, offline-first mode or a network failure queue the action and show it on
    /// the row and details at once.
    /// </summary>
    private async Task RunTransferActionAsync(string? action)
    {
        var details = ActiveTransferDetails;
        // The check runs again here, so a call that arrives while another operation is running
        // does nothing.
        if (action is null || details is null || !CanRunTransferAction(action))
        {
            return;
        }

        // The id and the request are taken before the busy block, because ActiveTransferDetails
        // can be replaced during it.
        var transferId = details.Id;
        var request = new TransferActionRequest { BranchId = Session.Branch.Id };

        await RunBusyAsync(async () =>
        {
            IsRunningTransferAction = true;

            try
            {
                // A negative id is a transfer that exists only in the local queue, so its action
                // has to be queued as well.
                if (ShouldSaveMutationOfflineFirst() || transferId < 0)
                {
                    await QueueTransferActionLocallyAsync(transferId, action, details.TransferNumber);
                    ShowSuccessNotification("Transfer action saved offline and will upload during sync.", "Transfer action queued");
                    return;
                }

                // Every action other than the first three is sent as a cancel;
                // CanRunTransferAction has already turned away strings other than the four known
                // ones.
                var result = action switch
                {
                    "approve" => await _transferService.ApproveTransferAsync(Session, Configuration, transferId, request),
                    "dispatch" => await _transferService.DispatchTransferAsync(Session, Configuration, transferId, request),
                    "receive" => await _transferService.ReceiveTransferAsync(Session, Configuration, transferId, request),
                    _ => await _transferService.CancelTransferAsync(Session, Configuration, transferId, request)
                };

                if (result.Transfer is { Id: > 0 } updatedTransfer)
                {
                    AddOrUpdateTransfer(new TransferRowViewModel(updatedTransfer, _themePalette));
                }

                // A second call fetches the full record, so the details show the items and events
                // after the change.
                var refreshed = await _transferService.GetTransferAsync(Session, Configuration, transferId);
                if (refreshed.Transfer is not null)
                {
                    ActiveTransferDetails = new TransferDetailsViewModel(refreshed.Transfer, _themePalette);
                }

                SetOperationalConnectivity(true);
                ShowSuccessNotification(result.Message ?? "Transfer updated successfully.", "Transfer updated");
                StatusMessage = "Transfer " + details.TransferNumber + " was updated.";
            }
            catch (Exception ex) when (ShouldUseLocalFallback(ex))
            {
                await QueueTransferActionLocallyAsync(transferId, action, details.TransferNumber);
                SetOperationalConnectivity(false);
                ShowSuccessNotification("Network unavailable, so the transfer action was saved offline for sync.", "Transfer action queued");
            }
            catch (Exception ex)
            {
                ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Transfer action could not be completed."), "Transfer not updated");
            }
            finally
            {
                IsRunningTransferAction = false;
            }
        });
    }

    private async Task QueueTransferActionLocallyAsync(int transferId, string action, string transferNumber)
    {
        // The queue uuid returned here is passed on with the local status change.
        var queueUuid = await QueueTransferActionAsync(transferId, action, transferNumber);
        // The row and the open details show the new status at once.
        MarkTransferActionLocally(transferId, action, queueUuid);
        await LoadLocalCollectionsAsync();
        StatusMessage = "Transfer action is waiting to sync.";
    }
}
