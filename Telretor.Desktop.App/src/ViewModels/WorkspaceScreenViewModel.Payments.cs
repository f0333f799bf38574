/*
 * Drives the payments screen: listing with paging, and a composer that records customer receipts
 * or supplier payouts. LoadPaymentsAsync either reads the workstation's cached snapshot or fetches
 * a page from the payment service and caches it, falling back to the cache on errors that
 * ShouldUseLocalFallback accepts. ChangePaymentPageAsync updates the shared page counter before it
 * reloads or refilters. SavePaymentAsync builds one request from the composer and either sends it
 * or passes it to QueuePaymentLocallyAsync, which queues it for sync and resets the composer.
 * IsSavingPayment is held for the whole save, which blocks closing the composer.
 */
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Loads one page of payments with the period summary and the customer and supplier lists the
    /// composer offers, and caches it as the payment snapshot. In local-only mode, or when the
    /// server cannot be reached, the cached snapshot is shown with the queued payments on top.
    /// </summary>
    private async Task LoadPaymentsAsync(bool resetPage = true)
    {
        // Callers that omit the argument start again from page 1. Paging passes false to keep the
        // page already set.
        if (resetPage)
        {
            _paymentCurrentPage = 1;
        }

        // Local-only mode never calls the service. A missing snapshot becomes an empty successful
        // envelope, so the list simply shows no rows.
        if (ShouldStayLocalOnly)
        {
            LoadPaymentRowsFromEnvelope(await _localDatabaseService.GetPaymentSnapshotAsync(Session, Session.Branch.Id)
                ?? new PaymentListEnvelope { Success = true });
            await LoadLocalCollectionsAsync();
            RaisePaymentProperties();
            StatusMessage = "Showing cached and queued payments from this workstation.";
            return;
        }

        try
        {
            IsPaymentsLoading = true;
            // Page and page size are sent as at least 1, so a stored 0 goes out as 1.
            var envelope = await _paymentService.GetPaymentsAsync(Session, Configuration, new PaymentListQuery
            {
                Search = PaymentSearchText.Trim(),
                Page = Math.Max(1, _paymentCurrentPage),
                PerPage = Math.Max(1, _paymentPerPage)
            });

            // The server's pagination replaces the local values, so the counters follow whatever
            // page the server actually returned.
            _paymentCurrentPage = Math.Max(1, envelope.Pagination.CurrentPage);
            _paymentPerPage = Math.Max(1, envelope.Pagination.PerPage);
            LoadPaymentRowsFromEnvelope(envelope);
            // The snapshot is rewritten after each successful load, so the fallback shows the last
            // page fetched online.
            await _localDatabaseService.SavePaymentSnapshotAsync(Session, envelope);
            await LoadLocalCollectionsAsync();
            SetOperationalConnectivity(true);
            StatusMessage = $"Loaded {envelope.Pagination.TotalRecords:N0} payment(s) from the hosted workspace.";
        }
        catch (Exception exception)
        {
            // Only errors this check accepts switch to the cache. Any other failure shows a
            // notification and leaves the current rows in place.
            if (ShouldUseLocalFallback(exception))
            {
                SetOperationalConnectivity(false);
                LoadPaymentRowsFromEnvelope(await _localDatabaseService.GetPaymentSnapshotAsync(Session, Session.Branch.Id)
                    ?? new PaymentListEnvelope { Success = true });
                await LoadLocalCollectionsAsync();
                StatusMessage = "Hosted payments are unavailable. Showing cached and queued payments.";
                return;
            }

            ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "Payments could not be loaded."), "Payments unavailable");
        }
        finally
        {
            // This also runs on the early return after the fallback, so the loading flag never
            // stays set.
            IsPaymentsLoading = false;
        }
    }

    private async Task ChangePaymentPageAsync(int delta)
    {
        // Online, the starting page is the one the last loaded list reports. In local-only mode it
        // is the tracked counter.
        var nextPage = (ShouldStayLocalOnly ? _paymentCurrentPage : _paymentList.Pagination.CurrentPage) + delta;
        // A move outside 1..PaymentTotalPages does nothing, for example from page 1 with a delta
        // of -1.
        if (nextPage < 1 || nextPage > PaymentTotalPages)
        {
            return;
        }

        _paymentCurrentPage = nextPage;
        if (ShouldStayLocalOnly)
        {
            // In local-only mode the new page comes from refiltering the loaded rows, without any
            // reload.
            RefreshPaymentFilter();
            return;
        }

        // Passing false keeps the page just set, instead of resetting to 1.
        await LoadPaymentsAsync(false);
    }

    /// <summary>
    /// Opens the composer for a customer receipt ("receive") or a supplier payout
    /// ("pay_supplier"). The party list is rebuilt for that direction.
    /// </summary>
    private void OpenPaymentComposer(string direction)
    {
        // When offline, the composer opens only if this workstation may queue offline work.
        if (IsOfflineMode && !CanQueueOfflineWork())
        {
            ShowErrorNotification("Recording a payment needs online access or offline sync approval on this workstation.", "Online required");
            return;
        }

        // The reset runs first, so the party list and status text use the direction the composer
        // has just stored.
        PaymentComposer.Reset(direction);
        SyncPaymentParties(PaymentComposer.Direction);
        SelectedPaymentMethodOption = PaymentMethodOptions.FirstOrDefault();
        ShowPaymentComposer = true;
        StatusMessage = PaymentComposerSubtitle;
    }

    private void ClosePaymentComposer()
    {
        // Closing is ignored while a save is running.
        if (IsSavingPayment)
        {
            return;
        }

        ShowPaymentComposer = false;
        // After closing, the composer returns to the customer-receipt direction.
        PaymentComposer.Reset("receive");
        RaisePaymentProperties();
    }

    /// <summary>
    /// Records the payment in the composer. Offline-first mode or a network failure queues it for
    /// sync; otherwise the list is reloaded after the save, because the server does not return the
    /// new row.
    /// </summary>
    private async Task SavePaymentAsync()
    {
        var party = PaymentComposer.SelectedParty;
        // Nothing happens without a selected party or when CanSavePayment is false.
        if (!CanSavePayment || party is null)
        {
            return;
        }

        var direction = PaymentComposer.Direction;
        // Any direction other than "pay_supplier" is saved as a customer receipt.
        var paySupplier = direction == "pay_supplier";
        // Exactly one of CustomerId and SupplierId is set. A blank reference is sent as null, and
        // anything else is trimmed.
        var request = new PaymentSaveRequest
        {
            BranchId = Session.Branch.Id,
            CustomerId = paySupplier ? null : party.Id,
            SupplierId = paySupplier ? party.Id : null,
            Amount = PaymentComposer.Amount,
            PaymentMethod = PaymentComposer.PaymentMethod,
            Reference = string.IsNullOrWhiteSpace(PaymentComposer.Reference) ? null : PaymentComposer.Reference.Trim()
        };

        await RunBusyAsync(async () =>
        {
            IsSavingPayment = true;

            try
            {
                // In offline-first mode the payment is queued without any service call.
                if (ShouldSaveMutationOfflineFirst())
                {
                    await QueuePaymentLocallyAsync(request, party.Name, direction);
                    ShowSuccessNotification("Payment saved offline and will upload during sync.", "Payment queued");
                    return;
                }

                var result = paySupplier
                    ? await _paymentService.PaySupplierAsync(Session, Configuration, request)
                    : await _paymentService.ReceiveCustomerPaymentAsync(Session, Configuration, request);
                ShowPaymentComposer = false;
                PaymentComposer.Reset(direction);
                SetOperationalConnectivity(true);
                ShowSuccessNotification(result.Message ?? "Payment recorded successfully.", "Payment saved");
                // Passing false reloads the current page, so the new row appears without jumping
                // back to page 1.
                await LoadPaymentsAsync(false);
                // This is set after the reload, so it replaces the "Loaded N payment(s)" message
                // that the reload wrote.
                StatusMessage = FormatMoney(request.Amount) + (paySupplier ? " paid to " : " received from ") + party.Name + ".";
            }
            catch (Exception ex) when (ShouldUseLocalFallback(ex))
            {
                // On a network-type failure the same request is queued, so the composer input is
                // not lost.
                await QueuePaymentLocallyAsync(request, party.Name, direction);
                SetOperationalConnectivity(false);
                ShowSuccessNotification("Network unavailable, so the payment was saved offline for sync.", "Payment queued");
            }
            catch (Exception ex)
            {
                // Other failures leave the composer open with its values, so the user can retry.
                ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Payment could not be saved."), "Payment not saved");
            }
            finally
            {
                // The flag is cleared on every path, including the offline-first return.
                IsSavingPayment = false;
            }
        });
    }

    private async Task QueuePaymentLocallyAsync(PaymentSaveRequest request, string partyName, string direction)
    {
        // NextPendingEntityId supplies the local id for the queued payment.
        await QueuePaymentAsync(request, partyName, NextPendingEntityId(), direction);
        // The local collections are reloaded so the queued payment shows up in the list right
        // away.
        await LoadLocalCollectionsAsync();
        ShowPaymentComposer = false;
        PaymentComposer.Reset(direction);
        StatusMessage = "Payment of " + FormatMoney(request.Amount) + " is waiting to sync.";
    }
}
