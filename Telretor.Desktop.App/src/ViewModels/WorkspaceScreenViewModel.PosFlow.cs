using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel
{
    private bool ShouldSavePosOfflineFirst()
        => ShouldSaveMutationOfflineFirst();

    private bool CanCompleteSale()
        => !IsBusy && !_isCompletingSale && !_isHoldingSale && Cart.Count > 0;

    private bool CanHoldSale()
        => !IsBusy && !_isCompletingSale && !_isHoldingSale && Cart.Count > 0;

    /// <summary>
    /// Returns the reason the current cart cannot be checked out, or null when it can.
    /// </summary>
    private string? ValidateSaleSubmission()
    {
        if (Cart.Count == 0)
        {
            return "Add at least one product to the cart before completing the sale.";
        }

        if (Cart.Any(line => line.Quantity <= 0))
        {
            return "Every cart line needs a quantity above zero.";
        }

        if (string.Equals(SelectedPaymentMethod, "credit", StringComparison.OrdinalIgnoreCase))
        {
            if (!CanUseCreditPayments)
            {
                return "Credit sales are not enabled for this account.";
            }

            if (SelectedCustomer?.Id is not > 0)
            {
                return "Choose a registered customer for a credit sale.";
            }
        }

        return null;
    }

    /// <summary>
    /// Sends the sale to the hosted POS. Returns false when the server cannot be reached and the
    /// sale may be queued instead. Any other failure is shown and rethrown, so the caller keeps
    /// the cart.
    /// </summary>
    private async Task<bool> TryCompleteSaleOnlineAsync(PosSaleRequest request)
    {
        PosSaleResultEnvelope result;
        try
        {
            result = await _posService.CompleteSaleAsync(Session, Configuration, request);
        }
        catch (Exception exception) when (ShouldUseQueuedOfflineFallback(exception))
        {
            SetOperationalConnectivity(false);
            return false;
        }
        catch (Exception exception)
        {
            ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "The sale could not be completed."), "Sale not completed");
            throw;
        }

        SetOperationalConnectivity(true);
        var sale = result.Sale;
        _lastSaleId = sale?.Id;
        _lastInvoiceNumber = sale?.InvoiceNumber ?? string.Empty;
        if (sale is not null)
        {
            await _localDatabaseService.SaveReceiptArchiveAsync(Session, new ReceiptArchiveRecord
            {
                ReceiptKey = Guid.NewGuid().ToString(),
                BaseUrl = Session.BaseUrl,
                Email = Session.User.Email,
                BranchId = Session.Branch.Id,
                Reference = sale.InvoiceNumber,
                SaleId = sale.Id,
                InvoiceNumber = sale.InvoiceNumber,
                PrintFormat = "thermal",
                Status = "synced",
                ArchivedAt = DateTimeOffset.UtcNow
            });
        }

        // Stock moved on the server, so the POS context is reloaded. A failed reload leaves the
        // completed sale in place and only marks the screen offline.
        try
        {
            _posContext = await _posService.GetContextAsync(Session, Configuration, Session.Branch.Id);
            ApplyPosContext(_posContext);
        }
        catch (Exception exception) when (ShouldUseLocalFallback(exception))
        {
            SetOperationalConnectivity(false);
        }

        ShowSuccessNotification(result.Message ?? $"Sale {_lastInvoiceNumber} completed successfully.", "Sale completed");
        StatusMessage = string.IsNullOrWhiteSpace(_lastInvoiceNumber)
            ? "Sale completed successfully."
            : $"Sale completed successfully / {_lastInvoiceNumber}.";
        if (AutoPrintEnabled)
        {
            await TryAutoPrintLatestSaleAsync();
        }
        else
        {
            PromptLatestSalePrintChoice();
        }

        return true;
    }

    /// <summary>
    /// Saves the sale in the local offline queue with the totals shown on screen. The sale uuid
    /// doubles as the receipt key, which the sync pass later marks as synced.
    /// </summary>
    private async Task QueueSaleOfflineAsync(PosSaleRequest request, string? reasonPrefix, bool forceOffline)
    {
        var saleUuid = Guid.NewGuid().ToString();
        var localReference = BuildLocalSaleReference();
        request.ClientSaleUuid = saleUuid;
        request.LocalReference = localReference;
        var now = DateTimeOffset.UtcNow;
        var customerName = SelectedCustomer?.Id is > 0 ? SelectedCustomer.Name : "Walk-in Customer";
        await _localDatabaseService.SaveOfflineSaleAsync(Session, new OfflineSaleRecord
        {
            SaleUuid = saleUuid,
            QueueUuid = Guid.NewGuid().ToString(),
            BranchId = Session.Branch.Id,
            CustomerId = request.CustomerId,
            CustomerName = customerName,
            PaymentMethod = request.PaymentMethod,
            PaymentStatus = request.PaymentStatus,
            TotalAmount = GrandTotal,
            PaidAmount = request.PaidAmount,
            ChangeAmount = ChangeAmount,
            ItemCount = Cart.Count,
            LocalReference = localReference,
            Request = request,
            Status = "pending",
            CreatedAt = now,
            UpdatedAt = now
        });
        await _localDatabaseService.SaveReceiptArchiveAsync(Session, new ReceiptArchiveRecord
        {
            ReceiptKey = saleUuid,
            BaseUrl = Session.BaseUrl,
            Email = Session.User.Email,
            BranchId = Session.Branch.Id,
            Reference = localReference,
            PrintFormat = "thermal",
            Status = "pending",
            ArchivedAt = now
        });

        if (forceOffline)
        {
            SetOperationalConnectivity(false);
        }

        _lastSaleId = null;
        _lastInvoiceNumber = localReference;
        ShowSuccessNotification($"{reasonPrefix}Sale {localReference} was saved on this workstation and will upload during sync.", "Sale saved offline");
        StatusMessage = $"{reasonPrefix}Sale {localReference} is waiting to sync.";
    }

    /// <summary>
    /// Parks the current cart as a held sale on the server. Returns false when the server cannot
    /// be reached and the hold may be kept locally instead.
    /// </summary>
    private async Task<bool> TryHoldSaleOnlineAsync()
    {
        try
        {
            var result = await _posService.HoldTransactionAsync(Session, Configuration, new PosHoldRequest
            {
                BranchId = Session.Branch.Id,
                ClientHeldUuid = Guid.NewGuid().ToString(),
                CustomerId = SelectedCustomer?.Id,
                Cart = BuildCartLineRequests()
            });
            SetOperationalConnectivity(true);
            try
            {
                _posContext = await _posService.GetContextAsync(Session, Configuration, Session.Branch.Id);
                ApplyPosContext(_posContext);
            }
            catch (Exception exception) when (ShouldUseLocalFallback(exception))
            {
                SetOperationalConnectivity(false);
            }

            ShowSuccessNotification(result.Message ?? "Sale held on the hosted workspace.", "Sale held");
            StatusMessage = "Sale held. Recall it from the held sales list.";
            return true;
        }
        catch (Exception exception) when (ShouldUseQueuedOfflineFallback(exception))
        {
            SetOperationalConnectivity(false);
            return false;
        }
        catch (Exception exception)
        {
            ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "The sale could not be held."), "Sale not held");
            throw;
        }
    }

    /// <summary>
    /// Keeps the current cart as a held sale on this workstation. The sync pass uploads it as a
    /// server hold later.
    /// </summary>
    private async Task StoreHeldSaleOfflineAsync(string? reasonPrefix, bool forceOffline)
    {
        await _localDatabaseService.SaveHeldSaleSnapshotAsync(Session, new HeldSaleSnapshotRecord
        {
            HeldUuid = Guid.NewGuid().ToString(),
            CustomerId = SelectedCustomer?.Id,
            CustomerName = SelectedCustomer?.Id is > 0 ? SelectedCustomer.Name : "Walk-in Customer",
            Cart = BuildCartLineRequests(),
            SavedAt = DateTimeOffset.UtcNow
        });

        if (forceOffline)
        {
            SetOperationalConnectivity(false);
        }

        ShowSuccessNotification($"{reasonPrefix}The held sale was saved on this workstation.", "Sale held offline");
        StatusMessage = $"{reasonPrefix}Held sale saved locally. It will upload during sync.";
    }

    /// <summary>
    /// Replaces the cart with the given lines. Names, units and prices come from the loaded
    /// products; a line whose product is no longer listed is left out and reported.
    /// </summary>
    private void RestoreCart(IEnumerable<PosSaleLineRequest> lines)
    {
        Cart.Clear();
        var skipped = 0;
        foreach (var line in lines)
        {
            var product = Products.FirstOrDefault(item => item.ProductId == line.ProductId && item.ProductUnitId == line.ProductUnitId)
                ?? Products.FirstOrDefault(item => item.ProductId == line.ProductId);
            if (product is null || line.Quantity <= 0)
            {
                skipped++;
                continue;
            }

            Cart.Add(new CartLineViewModel
            {
                ProductId = product.ProductId,
                ProductUnitId = line.ProductUnitId > 0 ? line.ProductUnitId : product.ProductUnitId,
                ProductName = product.Name,
                UnitLabel = product.UnitLabel,
                Quantity = line.Quantity,
                UnitPrice = product.UnitPrice,
                MoneyFormatter = FormatMoney
            });
        }

        RaiseMoneyProperties();
        _completeSaleCommand.RaiseCanExecuteChanged();
        _holdSaleCommand.RaiseCanExecuteChanged();
        if (skipped > 0)
        {
            ShowErrorNotification($"{skipped} held line(s) could not be restored because the product is no longer available.", "Cart partly restored");
        }
    }

    private List<PosSaleLineRequest> BuildCartLineRequests()
        => Cart.Select(line => new PosSaleLineRequest
        {
            ProductId = line.ProductId,
            ProductUnitId = line.ProductUnitId,
            Quantity = line.Quantity
        }).ToList();

    /// <summary>
    /// "OFF-" plus six characters of the device id and the UTC time to the second, in the style of
    /// the other local references.
    /// </summary>
    private string BuildLocalSaleReference()
    {
        var deviceId = (Session.Device?.Uuid ?? Guid.NewGuid().ToString("N")).Replace("-", string.Empty);
        var suffix = deviceId[..6].ToUpperInvariant();
        return $"OFF-{suffix}-{DateTime.UtcNow:yyyyMMddHHmmss}";
    }
}
