/*
 * Handles purchase orders: it loads rows from a list envelope, places orders from the composer,
 * opens order details, receives pending orders and opens print previews. Placing an order or
 * receiving one either calls the purchase service or queues the change in the local sync queue.
 * After queuing, it reloads the local collections so the queued work shows in the list. The create
 * and details panels are switched through private fields and announced together by
 * RaisePurchaseProperties. The IsSavingPurchase, IsReceivingPurchase and IsPreparingPrintPreview
 * flags are set around each operation and cleared in finally blocks.
 */
using System.Globalization;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Replaces the stored envelope and rebuilds every row from it, so rows from an earlier load
    /// are dropped. The filter runs last, so the visible list only ever reflects the new rows.
    /// </summary>
    private void LoadPurchaseRowsFromEnvelope(PurchaseListEnvelope envelope)
    {
        _purchaseList = envelope;
        PurchaseRows.Clear();
        foreach (var purchase in envelope.Purchases)
        {
            PurchaseRows.Add(new PurchaseRowViewModel(purchase, FormatMoney, _themePalette));
        }

        RefreshPurchaseFilter();
    }

    /// <summary>
    /// Publishes the purchase order in the composer. Offline-first mode, a supplier that exists
    /// only in the local queue (negative id) or a network failure queues the order for sync.
    /// </summary>
    private async Task SavePurchaseOrderAsync()
    {
        // Checks run in a fixed order: supplier and lines first, then quantities, then batch
        // numbers. Only the first failure is reported, and the order is not sent.
        var supplier = SelectedPurchaseSupplier;
        if (supplier is null || PurchaseOrderItems.Count == 0)
        {
            ShowErrorNotification("Choose a supplier and add at least one product before placing the order.", "Order incomplete");
            return;
        }

        // FirstOrDefault stops at the first offending line. With two lines at quantity 0, only the
        // first product is named, and the second is reported after the first is fixed.
        if (PurchaseOrderItems.FirstOrDefault(item => item.Quantity <= 0m) is { } emptyItem)
        {
            ShowErrorNotification("Enter a quantity above zero for " + emptyItem.ProductName + ".", "Quantity required");
            return;
        }

        if (PurchaseOrderItems.FirstOrDefault(item => item.RequiresBatch && string.IsNullOrWhiteSpace(item.BatchNumber)) is { } batchItem)
        {
            ShowErrorNotification("Enter a batch number for " + batchItem.ProductName + ".", "Batch required");
            return;
        }

        // The request is built once, before any network work, so the hosted call and both queue
        // paths send the same payload. With no date picked, today's local date is used, in
        // year-month-day form with the invariant culture. Blank text becomes null and other text
        // is trimmed. The status defaults to "pending". A paid amount of -50 is sent as 0.
        var request = new PurchaseCreateRequest
        {
            BranchId = Session.Branch.Id,
            SupplierId = supplier.Id,
            Date = (PurchaseDate ?? new DateTimeOffset(DateTime.Today)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            Reference = string.IsNullOrWhiteSpace(PurchaseReferenceText) ? null : PurchaseReferenceText.Trim(),
            Status = SelectedPurchaseStatusOption?.Value ?? "pending",
            PaidAmount = Math.Max(0m, PurchasePaidAmount),
            PaymentMethod = SelectedPurchasePaymentMethodOption?.Value,
            Notes = string.IsNullOrWhiteSpace(PurchaseNotesText) ? null : PurchaseNotesText.Trim(),
            Items = PurchaseOrderItems.Select(item => new PurchaseCreateItemRequest
            {
                ProductId = item.ProductId,
                BatchNumber = string.IsNullOrWhiteSpace(item.BatchNumber) ? null : item.BatchNumber.Trim(),
                ExpiryDate = string.IsNullOrWhiteSpace(item.ExpiryDateText) ? null : item.ExpiryDateText.Trim(),
                UnitPrice = item.UnitCost,
                Quantity = item.Quantity
            }).ToList()
        };

        // IsSavingPurchase is set inside the busy wrapper and cleared in the finally block, so it
        // is reset on success, on early return and on error.
        await RunBusyAsync(async () =>
        {
            IsSavingPurchase = true;

            try
            {
                // A negative supplier id means the supplier itself is still only queued locally,
                // so the server could not resolve it; the order is queued under a fresh pending id
                // instead.
                if (ShouldSaveMutationOfflineFirst() || request.SupplierId < 0)
                {
                    await QueuePurchaseCreateAsync(request, supplier.Name, NextPendingEntityId());
                    // Reloading the local collections projects the queued order onto the list
                    // before the composer is closed.
                    await LoadLocalCollectionsAsync();
                    CompletePurchaseSave();
                    ShowSuccessNotification("Purchase order saved offline and will upload during sync.", "Purchase queued");
                    StatusMessage = "Purchase order for " + supplier.Name + " is waiting to sync.";
                    return;
                }

                var result = await _purchaseService.CreatePurchaseAsync(Session, Configuration, request);
                // Only a returned purchase with a positive id is merged into the rows. The
                // LoadPurchasesAsync call below refreshes the whole list either way.
                if (result.Purchase is { Id: > 0 } createdPurchase)
                {
                    AddOrUpdatePurchase(new PurchaseRowViewModel(createdPurchase, FormatMoney, _themePalette));
                }

                CompletePurchaseSave();
                SetOperationalConnectivity(true);
                ShowSuccessNotification(result.Message ?? "Purchase order placed successfully.", "Purchase saved");
                StatusMessage = "Purchase order for " + supplier.Name + " was published to the hosted workspace.";
                await LoadPurchasesAsync();
            }
            catch (Exception ex) when (ShouldUseLocalFallback(ex))
            {
                // Network-type failures take the same queue path as offline-first mode, and they
                // also mark the workspace as disconnected.
                await QueuePurchaseCreateAsync(request, supplier.Name, NextPendingEntityId());
                await LoadLocalCollectionsAsync();
                CompletePurchaseSave();
                SetOperationalConnectivity(false);
                ShowSuccessNotification("Network unavailable, so the purchase order was saved offline for sync.", "Purchase queued");
                StatusMessage = "Purchase order for " + supplier.Name + " is waiting to sync.";
            }
            catch (Exception ex)
            {
                // The composer stays open with its lines so the order can be retried.
                ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Purchase order could not be saved."), "Purchase not saved");
            }
            finally
            {
                IsSavingPurchase = false;
            }
        });
    }

    /// <summary>
    /// The panel flags are private fields rather than properties, so RaisePurchaseProperties must
    /// follow, or bindings would keep showing the composer.
    /// </summary>
    private void CompletePurchaseSave()
    {
        ResetPurchaseComposer();
        _isPurchaseCreateOpen = false;
        _isPurchaseDetailsOpen = false;
        RaisePurchaseProperties();
    }

    /// <summary>
    /// Opens the details of a purchase. Pending local purchases, local-only mode and an unreachable
    /// server show details built from the row alone.
    /// </summary>
    private async Task OpenPurchaseDetailsAsync(PurchaseRowViewModel? purchase)
    {
        if (purchase is null)
        {
            return;
        }

        // The row is selected before any loading, so the selection follows the click even if
        // loading the details fails.
        SelectedPurchaseRow = purchase;

        // Ids of zero or below are purchases the server has no record of, so no request is made
        // and the details come from the row.
        if (purchase.Id <= 0 || ShouldStayLocalOnly)
        {
            ShowPurchaseDetails(CreateLocalPurchaseDetails(purchase));
            return;
        }

        try
        {
            // The loading flag is set inside the try block, so the finally block clears it on the
            // not-found return as well.
            IsPurchasesLoading = true;
            var envelope = await _purchaseService.GetPurchaseAsync(Session, Configuration, purchase.Id);
            // A response without a purchase leaves the details panel closed and the selection
            // unchanged.
            if (envelope.Purchase is null)
            {
                ShowErrorNotification("The selected purchase order could not be found.", "Purchase not found");
                return;
            }

            ShowPurchaseDetails(new PurchaseDetailsViewModel(envelope.Purchase, FormatMoney, _themePalette));
            SetOperationalConnectivity(true);
        }
        catch (Exception ex) when (ShouldUseLocalFallback(ex))
        {
            // On a network-type failure the row-based details are shown, as for local purchases,
            // and connectivity is marked offline.
            SetOperationalConnectivity(false);
            ShowPurchaseDetails(CreateLocalPurchaseDetails(purchase));
        }
        catch (Exception ex)
        {
            ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Purchase details could not be loaded."), "Purchase unavailable");
        }
        finally
        {
            IsPurchasesLoading = false;
        }
    }

    /// <summary>
    /// Opening details always closes the composer, so at most one of the two panels is open after
    /// this call.
    /// </summary>
    private void ShowPurchaseDetails(PurchaseDetailsViewModel details)
    {
        ActivePurchaseDetails = details;
        _isPurchaseCreateOpen = false;
        _isPurchaseDetailsOpen = true;
        RaisePurchaseProperties();
        StatusMessage = "Viewing purchase order " + details.Reference + ".";
    }

    /// <summary>
    /// Only a pending order can be received, one at a time.
    /// </summary>
    private bool CanReceivePurchase(PurchaseRowViewModel? purchase)
    {
        // CanReceive comes from the row. IsBusy also blocks a receipt while any other busy
        // operation runs.
        return !IsBusy && !IsReceivingPurchase && purchase is { CanReceive: true };
    }

    /// <summary>
    /// Marks a pending order as received, which adds its stock. A purchase that exists only in the
    /// local queue, offline-first mode or a network failure queue the receipt for sync and show it
    /// on the row at once.
    /// </summary>
    private async Task ReceivePurchaseAsync(PurchaseRowViewModel? purchase)
    {
        // The guard is checked again here because the method can be reached without the command's
        // can-execute check.
        if (purchase is null || !CanReceivePurchase(purchase))
        {
            return;
        }

        await RunBusyAsync(async () =>
        {
            IsReceivingPurchase = true;

            try
            {
                // A negative purchase id is an order still in the local queue, so its receipt must
                // be queued as well.
                if (ShouldSaveMutationOfflineFirst() || purchase.Id < 0)
                {
                    await QueuePurchaseReceiveLocallyAsync(purchase);
                    ShowSuccessNotification("Purchase receipt saved offline and will upload during sync.", "Receipt queued");
                    return;
                }

                var result = await _purchaseService.ReceivePurchaseAsync(Session, Configuration, purchase.Id);
                if (result.Purchase is { Id: > 0 } receivedPurchase)
                {
                    AddOrUpdatePurchase(new PurchaseRowViewModel(receivedPurchase, FormatMoney, _themePalette));
                }

                SetOperationalConnectivity(true);
                ShowSuccessNotification(result.Message ?? "Purchase order received and stock updated.", "Purchase received");
                StatusMessage = purchase.Reference + " was received.";

                // The details are fetched again only when the open panel shows this purchase, so
                // its lines and status match the received order.
                if (IsPurchaseDetailsOpen && ActivePurchaseDetails?.Id == purchase.Id)
                {
                    var details = await _purchaseService.GetPurchaseAsync(Session, Configuration, purchase.Id);
                    if (details.Purchase is not null)
                    {
                        ActivePurchaseDetails = new PurchaseDetailsViewModel(details.Purchase, FormatMoney, _themePalette);
                    }
                }
            }
            catch (Exception ex) when (ShouldUseLocalFallback(ex))
            {
                await QueuePurchaseReceiveLocallyAsync(purchase);
                SetOperationalConnectivity(false);
                ShowSuccessNotification("Network unavailable, so the purchase receipt was saved offline for sync.", "Receipt queued");
            }
            catch (Exception ex)
            {
                ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Purchase order could not be received."), "Receive failed");
            }
            finally
            {
                IsReceivingPurchase = false;
            }
        });
    }

    /// <summary>
    /// Queues the receipt and then marks the row with the returned queue id, so the row shows as
    /// received before sync.
    /// </summary>
    private async Task QueuePurchaseReceiveLocallyAsync(PurchaseRowViewModel purchase)
    {
        var queueUuid = await QueuePurchaseReceiveAsync(purchase.Id, purchase.Reference);
        MarkPurchaseReceivedLocally(purchase.Id, queueUuid);
        await LoadLocalCollectionsAsync();
        // The row is looked up again by id after the reload, because the reload may replace the
        // row objects. The details are rebuilt from the new row.
        if (IsPurchaseDetailsOpen && ActivePurchaseDetails?.Id == purchase.Id
            && PurchaseRows.FirstOrDefault(row => row.Id == purchase.Id) is { } updatedRow)
        {
            ActivePurchaseDetails = CreateLocalPurchaseDetails(updatedRow);
        }

        StatusMessage = purchase.Reference + " receipt is waiting to sync.";
    }

    private bool CanPrintPurchaseOrder(PurchaseDetailsViewModel? purchase)
    {
        // Only purchases with a positive id can be printed, because the preview payload is loaded
        // from the hosted workspace.
        return !IsBusy && !IsPreparingPrintPreview && purchase is { Id: > 0 };
    }

    /// <summary>
    /// Opens the native A4 purchase-order preview, which loads its payload from the hosted
    /// workspace.
    /// </summary>
    private async Task PrintPurchaseOrderAsync(PurchaseDetailsViewModel? purchase)
    {
        if (!CanPrintPurchaseOrder(purchase))
        {
            return;
        }

        try
        {
            IsPreparingPrintPreview = true;
            // CanPrintPurchaseOrder returned false for null, so purchase is non-null here.
            // Printing has no offline path: any failure only shows an error.
            await _printService.OpenPurchasePdfOrderAsync(
                Session,
                Configuration,
                purchase!.Id,
                purchase.Reference,
                CreateCurrentPrinterProfile());
            StatusMessage = purchase.Title + " print preview opened.";
        }
        catch (Exception ex)
        {
            ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "The purchase order print preview could not be opened."), "Purchase print unavailable");
        }
        finally
        {
            // Cleared in finally so a failed preview does not leave printing disabled.
            IsPreparingPrintPreview = false;
        }
    }
}
