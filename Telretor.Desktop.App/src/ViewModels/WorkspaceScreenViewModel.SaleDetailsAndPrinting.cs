/*
 * Backs the workspace screen's transfer, sales-history, receipt-printing and catalog actions: it
 * rebuilds option lists from server envelopes or local fallbacks, and it opens, prints and exports
 * sales. Printing runs in two stages that share state. A completed sale is first copied into
 * pending print-choice fields, and the chosen preview then fills the preview fields that the
 * confirm command checks before it prints. Each async action catches its own exceptions and shows
 * a notification instead of rethrowing. Busy and preview flags are reset in finally blocks, so
 * command states recover after a failure.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Rebuilds the transfer branch list and then the report branch list from it, keeping the
    /// user's source and destination choices where the same branch IDs still exist.
    /// </summary>
    private void SyncTransferBranchesFromEnvelope(TransferListEnvelope envelope)
    {
        // The IDs are captured before Clear because the rebuilt list holds new option instances,
        // so selections are matched again by ID rather than by reference.
        var selectedSourceId = SelectedTransferSourceBranch?.Id;
        var selectedDestinationId = SelectedTransferDestinationBranch?.Id;

        TransferBranches.Clear();

        // An empty branch list from the server still leaves one usable option: the session's own
        // branch.
        var branches = envelope.Branches.Count > 0
            ? envelope.Branches
            : [new TransferBranchDto { Id = Session.Branch.Id, Name = Session.Branch.Name }];

        // Sorting ignores case, so "north" and "North" sort together, and the list order does not
        // depend on the order the server returns.
        foreach (var branch in branches.OrderBy(branch => branch.Name, StringComparer.OrdinalIgnoreCase))
        {
            TransferBranches.Add(new TransferBranchOptionViewModel(branch));
        }

        // With no earlier choice, the source defaults to the session branch, or to the first
        // branch if that one is absent. An earlier choice that has vanished falls back to the
        // session branch, which can be null when the server list omits it.
        SelectedTransferSourceBranch = selectedSourceId is null
            ? TransferBranches.FirstOrDefault(branch => branch.Id == Session.Branch.Id) ?? TransferBranches.FirstOrDefault()
            : TransferBranches.FirstOrDefault(branch => branch.Id == selectedSourceId.Value) ?? TransferBranches.FirstOrDefault(branch => branch.Id == Session.Branch.Id);

        // With no earlier choice, the destination is the first branch that differs from the
        // source. For example, with Central(1) and North(2), session branch 1 and nothing
        // selected, the source is Central and the destination is North.
        SelectedTransferDestinationBranch = selectedDestinationId is null
            ? TransferBranches.FirstOrDefault(branch => branch.Id != SelectedTransferSourceBranch?.Id)
            : TransferBranches.FirstOrDefault(branch => branch.Id == selectedDestinationId.Value);

        // Must run after TransferBranches is filled, because the report options are derived from
        // it.
        SyncReportBranchOptions();
    }

    /// <summary>
    /// Rebuilds the report branch filter with a leading "All Allowed" entry followed by the
    /// distinct branches. It restores the earlier choice by value, or falls back to the first
    /// entry.
    /// </summary>
    private void SyncReportBranchOptions()
    {
        // A missing selection is treated as the empty value, which is the value the "All Allowed"
        // entry carries, so it matches that entry.
        var selectedValue = SelectedReportBranchOption?.Value ?? string.Empty;
        ReportBranchOptions.Clear();
        ReportBranchOptions.Add(new CatalogOptionViewModel(string.Empty, "All Allowed"));

        // Falls back to the session branch when no transfer branches are loaded. In that case the
        // label is the view model's BranchName and not a server DTO name.
        var availableBranches = TransferBranches.Count > 0
            ? TransferBranches.Select(branch => new CatalogOptionViewModel(branch.Id.ToString(CultureInfo.InvariantCulture), branch.Name))
            : [new CatalogOptionViewModel(Session.Branch.Id.ToString(CultureInfo.InvariantCulture), BranchName)];

        // Grouping by Value keeps only the first option for each branch ID, so duplicate IDs in
        // the source list add one entry. Sorting applies only to the branches, so "All Allowed"
        // stays first.
        foreach (var option in availableBranches
                     .GroupBy(branch => branch.Value)
                     .Select(group => group.First())
                     .OrderBy(branch => branch.Label, StringComparer.OrdinalIgnoreCase))
        {
            ReportBranchOptions.Add(option);
        }

        // A branch that is no longer offered falls back to the first entry, "All Allowed".
        SelectedReportBranchOption = ReportBranchOptions.FirstOrDefault(option => option.Value == selectedValue)
            ?? ReportBranchOptions.FirstOrDefault();

        // Notifies the report-related bindings, since the option list and selection have just
        // changed.
        RaiseReportProperties();
    }

    /// <summary>
    /// Rebuilds the transfer product list from the envelope, or from the local catalog when the
    /// envelope has no products, and then reapplies the product filter.
    /// </summary>
    private void SyncTransferProductsFromEnvelope(TransferListEnvelope envelope)
    {
        var selectedId = SelectedTransferProduct?.Id;

        TransferProducts.Clear();

        // The local fallback takes only products that already have a server ID (ProductId > 0) and
        // are not waiting to sync. Transfers refer to products by server ID.
        var products = envelope.Products.Count > 0
            ? envelope.Products
            : Products
                .Where(product => product.ProductId > 0 && !product.IsPendingSync)
                .Select(product => new TransferProductDto
                {
                    Id = product.ProductId,
                    Name = product.Name,
                    Sku = product.Sku,
                    StockQuantity = product.StockQuantity
                })
                .ToList();

        foreach (var product in products.OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase))
        {
            TransferProducts.Add(new TransferProductOptionViewModel(product));
        }

        // Unlike branches, a product selection is never defaulted. It is restored by ID or left
        // null.
        SelectedTransferProduct = selectedId is null
            ? null
            : TransferProducts.FirstOrDefault(product => product.Id == selectedId.Value);

        // Runs last so the filtered view is computed from the rebuilt list.
        RefreshTransferProductFilter();
    }

    /// <summary>
    /// Shows a transfer action in the list right away, before the server confirms it. The row is
    /// replaced with a copy that carries the new status and a pending-sync marker.
    /// </summary>
    private void MarkTransferActionLocally(int transferId, string action, string? queueUuid = null)
    {
        var existing = TransferRows.FirstOrDefault(transfer => transfer.Id == transferId);
        // If the transfer is not in the current list, nothing changes locally.
        if (existing is null)
        {
            return;
        }

        // Maps the action verb to the resulting status, for example "dispatch" becomes
        // "dispatched". An unknown action keeps the row's current status but still marks it
        // pending.
        var updatedStatus = action switch
        {
            "approve" => "approved",
            "dispatch" => "dispatched",
            "receive" => "received",
            "cancel" => "cancelled",
            _ => existing.StatusValue
        };

        // A new row view model is built instead of editing the old one. The given queue UUID takes
        // precedence, and otherwise the row keeps its existing queue reference.
        var updated = new TransferRowViewModel(new TransferRowDto
        {
            Id = existing.Id,
            TransferNumber = existing.TransferNumber,
            SourceBranchId = existing.SourceBranchId,
            DestinationBranchId = existing.DestinationBranchId,
            SourceBranchName = existing.SourceBranchName,
            DestinationBranchName = existing.DestinationBranchName,
            RequestedByName = existing.RequestedByName,
            Status = updatedStatus,
            Notes = existing.Notes,
            CreatedAt = existing.CreatedAtIso
        }, _themePalette, isPendingSync: true, pendingSyncQueueUuid: queueUuid ?? existing.PendingSyncQueueUuid);

        AddOrUpdateTransfer(updated);

        // When the same transfer is open in the details panel, the panel is rebuilt from the
        // updated row so it shows the new status too.
        if (ActiveTransferDetails?.Id == transferId)
        {
            ActiveTransferDetails = TransferDetailsViewModel.FromRow(updated, _themePalette);
            RaisePropertyChanged(nameof(ActiveTransferDetails));
        }
    }

    /// <summary>
    /// Builds an offline purchase reference from the first eight characters of the device UUID with
    /// dashes removed, upper-cased, plus a UTC timestamp. The result has the shape
    /// PO-OFF-XXXXXXXX-yyyyMMddHHmmss.
    /// </summary>
    private string BuildLocalPurchaseReference()
    {
        // Without a device UUID, a fresh GUID in "N" format (32 hex digits, no dashes) provides
        // the eight characters, so the prefix then differs on every call.
        var shortUuid = (Session.Device?.Uuid ?? Guid.NewGuid().ToString("N"))
            .Replace("-", string.Empty)[..8]
            .ToUpperInvariant();

        return $"PO-OFF-{shortUuid}-{DateTime.UtcNow:yyyyMMddHHmmss}";
    }

    /// <summary>
    /// Moves the sales history by delta pages, measured from the page reported in the last loaded
    /// result, and ignores moves outside 1..SalesHistoryTotalPages.
    /// </summary>
    private async Task ChangeSalesHistoryPageAsync(int delta)
    {
        var nextPage = _salesHistory.Pagination.CurrentPage + delta;
        // For example, on page 3 of 3 with delta +1, nextPage is 4, which is above the total, so
        // nothing loads.
        if (nextPage < 1 || nextPage > SalesHistoryTotalPages)
        {
            return;
        }

        // The target page is stored before loading because LoadSalesHistoryAsync reads the page
        // from this field.
        _salesHistoryCurrentPage = nextPage;
        await LoadSalesHistoryAsync(false);
    }

    /// <summary>
    /// Loads one sale from the server by row ID and opens the details view. It marks the connection
    /// online on success, and offline only for failures that ShouldUseLocalFallback accepts.
    /// </summary>
    private async Task OpenSaleDetailsAsync(object? parameter)
    {
        if (parameter is not SalesHistoryRowViewModel row)
        {
            return;
        }

        // Rows that are still local have no server sale to fetch, so the request is refused before
        // any network call.
        if (row.IsLocalPending)
        {
            ShowErrorNotification("Sync this offline sale first before opening full sale details.", "Sale pending sync");
            return;
        }

        try
        {
            IsSalesHistoryLoading = true;
            // The row is selected before the fetch, so it stays selected even when loading fails.
            SelectedSaleHistoryRow = row;

            var envelope = await _salesHistoryService.GetSaleAsync(Session, Configuration, row.Id);
            // A missing sale returns early, but the finally block still clears the loading flag.
            if (envelope.Sale is null)
            {
                ShowErrorNotification("The selected sale could not be found.", "Sale not found");
                return;
            }

            ApplyActiveSaleDetails(envelope.Sale);
            IsSaleDetailsOpen = true;
            SetOperationalConnectivity(true);
            StatusMessage = $"Viewing sale {envelope.Sale.InvoiceNumber}.";
        }
        catch (Exception ex)
        {
            // Only errors that call for the local fallback switch the connectivity state. Every
            // failure still shows a notification.
            if (ShouldUseLocalFallback(ex))
            {
                SetOperationalConnectivity(false);
            }

            ShowErrorNotification(
                NormalizeDesktopMessage(ex.Message, "Sale details could not be loaded."),
                "Sale details unavailable");
        }
        finally
        {
            IsSalesHistoryLoading = false;
        }
    }

    /// <summary>
    /// Replaces the active sale and rebuilds its item and payment collections. It then asks the
    /// record-payment, void and print commands to re-evaluate against the new sale.
    /// </summary>
    private void ApplyActiveSaleDetails(SaleDetailsDto sale)
    {
        ActiveSaleDetails = new SaleDetailsViewModel(sale, FormatMoney, _themePalette);

        SaleDetailItems.Clear();
        foreach (var item in sale.Items)
        {
            SaleDetailItems.Add(new SaleDetailItemViewModel(item, FormatMoney));
        }

        SaleDetailPayments.Clear();
        foreach (var payment in sale.Payments)
        {
            SaleDetailPayments.Add(new SaleDetailPaymentViewModel(payment, FormatMoney));
        }

        _recordSalePaymentCommand.RaiseCanExecuteChanged();
        _voidActiveSaleCommand.RaiseCanExecuteChanged();
        _printActiveSaleCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Leaves the details view and drops all of the active sale's data, so the next sale opened
    /// starts from empty collections.
    /// </summary>
    private void BackToSalesHistory()
    {
        IsSaleDetailsOpen = false;
        ActiveSaleDetails = null;
        SaleDetailItems.Clear();
        SaleDetailPayments.Clear();
        StatusMessage = "Back to sales history.";
    }

    /// <summary>
    /// Opens the thermal receipt preview for a history row. Pending local sales are refused because
    /// the receipt is generated from the server sale ID.
    /// </summary>
    private async Task PrintSaleFromHistoryAsync(object? parameter)
    {
        if (parameter is not SalesHistoryRowViewModel row)
        {
            return;
        }

        if (row.IsLocalPending)
        {
            ShowErrorNotification("Sync this offline sale first before printing the server receipt.", "Sale pending sync");
            return;
        }

        await OpenSaleThermalPreviewAsync(row.Id, row.InvoiceNumber);
    }

    /// <summary>
    /// Previews the receipt for the sale currently open in details. It does nothing when no sale is
    /// open.
    /// </summary>
    private async Task PrintActiveSaleAsync()
    {
        if (ActiveSaleDetails is null)
        {
            return;
        }

        await OpenSaleThermalPreviewAsync(ActiveSaleDetails.Id, ActiveSaleDetails.InvoiceNumber);
    }

    /// <summary>
    /// Shared preview path for history and details. The preparing flag is cleared in finally, so a
    /// failed preview does not leave the flag set.
    /// </summary>
    private async Task OpenSaleThermalPreviewAsync(int saleId, string invoiceNumber)
    {
        try
        {
            IsPreparingPrintPreview = true;
            // The printer profile is built at call time, so the preview reflects the printer
            // settings current at that moment.
            await _printService.OpenSaleThermalReceiptAsync(Session, Configuration, saleId, invoiceNumber, CreateCurrentPrinterProfile());
        }
        catch (Exception ex)
        {
            ShowErrorNotification(
                NormalizeDesktopMessage(ex.Message, "The receipt preview could not be opened."),
                "Preview unavailable");
        }
        finally
        {
            IsPreparingPrintPreview = false;
        }
    }

    /// <summary>
    /// Writes the currently filtered sales-history rows to a CSV file and reports the full path on
    /// success.
    /// </summary>
    private async Task ExportSalesHistoryAsync()
    {
        if (!HasSalesHistoryRows)
        {
            return;
        }

        try
        {
            // Exports go to Documents/Telretor/Exports. CreateDirectory does nothing when the
            // folder already exists.
            var exportFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "Telretor",
                "Exports");
            Directory.CreateDirectory(exportFolder);
            // The file name uses local time to the second. A second export within the same second
            // gets the same name, and WriteAllTextAsync overwrites the file.
            var filePath = Path.Combine(exportFolder, $"sales-history-{DateTime.Now:yyyyMMdd-HHmmss}.csv");

            var builder = new StringBuilder();
            // The header is written first and lists the columns in the same order as the values
            // joined for each row below.
            builder.AppendLine("Invoice,Date,Customer,Cashier,Items,Total,Paid,Profit,Status,Payment Status");

            // Uses the filtered rows, so the file matches the current filters rather than every
            // loaded sale.
            foreach (var row in FilteredSalesHistoryRows)
            {
                builder.AppendLine(string.Join(",",
                    Csv(row.InvoiceNumber),
                    Csv(row.DateDisplay),
                    Csv(row.CustomerName),
                    Csv(row.CashierName),
                    Csv(row.ItemCountDisplay),
                    Csv(row.TotalDisplay),
                    Csv(row.PaidDisplay),
                    Csv(row.ProfitDisplay),
                    Csv(row.StatusText),
                    Csv(row.PaymentStatusText)));
            }

            await File.WriteAllTextAsync(filePath, builder.ToString());
            ShowSuccessNotification($"Sales history exported to {filePath}.", "Export complete");
        }
        catch (Exception ex)
        {
            ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Sales history could not be exported."), "Export failed");
        }
    }

    /// <summary>
    /// Opens a thermal preview for the selected receipt archive record, or for the first filtered
    /// record when none is selected.
    /// </summary>
    private async Task PrintThermalAsync()
    {
        var record = SelectedReceiptArchiveRecord ?? FilteredReceiptArchive.FirstOrDefault();
        if (record is null)
        {
            return;
        }

        // A null or non-positive SaleId means the receipt has no server sale yet, so there is
        // nothing the print service can fetch.
        if (record.SaleId is null or <= 0)
        {
            ShowErrorNotification(
                "This receipt is still pending sync on the desktop. Sync it to the web workspace first, then print it again.",
                "Receipt pending sync");
            return;
        }

        try
        {
            // Falls back to the record's Reference when it has no invoice number. This path sets
            // no busy or preview flag.
            await _printService.OpenSaleThermalReceiptAsync(
                Session,
                Configuration,
                record.SaleId.Value,
                record.InvoiceNumber ?? record.Reference,
                CreateCurrentPrinterProfile());
        }
        catch (Exception ex)
        {
            ShowErrorNotification(
                NormalizeDesktopMessage(ex.Message, "The receipt preview could not be opened."),
                "Preview unavailable");
        }
    }

    /// <summary>
    /// Same selection and pending-sync rules as the thermal path, but opens the PDF invoice
    /// instead.
    /// </summary>
    private async Task PrintPdfAsync()
    {
        var record = SelectedReceiptArchiveRecord ?? FilteredReceiptArchive.FirstOrDefault();
        if (record is null)
        {
            return;
        }

        if (record.SaleId is null or <= 0)
        {
            ShowErrorNotification(
                "This receipt is still pending sync on the desktop. Sync it to the web workspace first, then print it again.",
                "Receipt pending sync");
            return;
        }

        try
        {
            await _printService.OpenSalePdfInvoiceAsync(
                Session,
                Configuration,
                record.SaleId.Value,
                record.InvoiceNumber ?? record.Reference,
                CreateCurrentPrinterProfile());
        }
        catch (Exception ex)
        {
            ShowErrorNotification(
                NormalizeDesktopMessage(ex.Message, "The receipt preview could not be opened."),
                "Preview unavailable");
        }
    }

    /// <summary>
    /// Sends the latest sale's receipt straight to the printer, without a preview, when auto-print
    /// is on, a saved sale ID exists and a printer is selected.
    /// </summary>
    private async Task TryAutoPrintLatestSaleAsync()
    {
        if (!AutoPrintEnabled || _lastSaleId is null or <= 0 || SelectedInstalledPrinter is null)
        {
            return;
        }

        try
        {
            await _printService.PrintSaleThermalReceiptAsync(
                Session,
                Configuration,
                _lastSaleId.Value,
                _lastInvoiceNumber,
                CreateCurrentPrinterProfile());

            // The status line names the printer that was chosen when the guard was checked.
            StatusMessage = $"Sale completed successfully / {_lastInvoiceNumber} / receipt sent to {SelectedInstalledPrinter.DisplayName}.";
        }
        catch (Exception ex)
        {
            // Failures are reported but not rethrown, because the sale itself is already saved.
            ShowErrorNotification(
                NormalizeDesktopMessage(ex.Message, "The sale was saved but the receipt could not be printed automatically."),
                "Auto-print failed");
        }
    }

    /// <summary>
    /// Enables the print-choice preview buttons only while nothing is busy or preparing and a
    /// positive pending sale ID exists. A null ID makes `is &gt; 0` false.
    /// </summary>
    private bool CanPreviewLatestCompletedSale()
    {
        return !IsBusy && !IsPreparingPrintPreview && _pendingPrintChoiceSaleId is > 0;
    }

    /// <summary>
    /// Enables the confirm-print button only when a preview has been loaded, which sets both the
    /// sale ID and the mode, and no print is already running.
    /// </summary>
    private bool CanPrintCurrentPreview()
    {
        return !IsBusy && !IsPrintingPreviewDocument && _previewSaleId is > 0 && _previewMode is not null;
    }

    /// <summary>
    /// Closes the print-choice dialog and opens the preview for the pending sale. Thermal mode uses
    /// the receipt, and any other mode uses the PDF invoice.
    /// </summary>
    private async Task PreviewLatestCompletedSaleAsync(ReceiptPrintMode mode)
    {
        // Guards against a call after the pending choice has been cleared or was never set.
        if (_pendingPrintChoiceSaleId is not > 0)
        {
            return;
        }

        try
        {
            IsPreparingPrintPreview = true;
            // Commands are refreshed both before and after the preview, so the buttons turn off
            // while it loads and back on once it finishes.
            RaisePrintPreviewCommandStates();
            ShowSalePrintChoiceDialog = false;

            if (mode == ReceiptPrintMode.Thermal)
            {
                await _printService.OpenSaleThermalReceiptAsync(
                    Session,
                    Configuration,
                    _pendingPrintChoiceSaleId.Value,
                    _pendingPrintChoiceInvoiceNumber,
                    CreateCurrentPrinterProfile());
            }
            else
            {
                await _printService.OpenSalePdfInvoiceAsync(
                    Session,
                    Configuration,
                    _pendingPrintChoiceSaleId.Value,
                    _pendingPrintChoiceInvoiceNumber,
                    CreateCurrentPrinterProfile());
            }
        }
        catch (Exception ex)
        {
            ShowErrorNotification(
                NormalizeDesktopMessage(ex.Message, "The print preview could not be opened."),
                "Preview unavailable");
        }
        finally
        {
            IsPreparingPrintPreview = false;
            RaisePrintPreviewCommandStates();
        }
    }

    /// <summary>
    /// Sends the loaded preview's sale to the printer in the preview's mode. It closes the dialog
    /// only on success, so after a failure the preview stays open for another attempt.
    /// </summary>
    private async Task PrintPreviewAsync()
    {
        if (_previewSaleId is not > 0 || _previewMode is null)
        {
            return;
        }

        try
        {
            // The printing flag is raised before the commands refresh, so CanPrintCurrentPreview
            // turns false and a second click cannot start another print.
            IsPrintingPreviewDocument = true;
            RaisePrintPreviewCommandStates();

            if (_previewMode == ReceiptPrintMode.Thermal)
            {
                await _printService.PrintSaleThermalReceiptAsync(
                    Session,
                    Configuration,
                    _previewSaleId.Value,
                    _previewInvoiceNumber,
                    CreateCurrentPrinterProfile());
            }
            else
            {
                await _printService.PrintSalePdfInvoiceAsync(
                    Session,
                    Configuration,
                    _previewSaleId.Value,
                    _previewInvoiceNumber,
                    CreateCurrentPrinterProfile());
            }

            ShowSuccessNotification(
                $"{_previewInvoiceNumber} was sent to {SelectedInstalledPrinter?.DisplayName ?? "the selected printer"}.",
                "Print started");
            ClosePrintPreviewDialog();
        }
        catch (Exception ex)
        {
            ShowErrorNotification(
                NormalizeDesktopMessage(ex.Message, "The document could not be sent to the printer."),
                "Print failed");
        }
        finally
        {
            IsPrintingPreviewDocument = false;
            RaisePrintPreviewCommandStates();
        }
    }

    /// <summary>
    /// Fills the preview dialog from a rendered document. It decodes each page image into a bitmap
    /// and stores the sale, invoice and mode that PrintPreviewAsync later uses.
    /// </summary>
    private void ApplyPrintPreview(PrintPreviewDocument preview, int saleId, string invoiceNumber, ReceiptPrintMode mode)
    {
        // Disposes and clears any earlier pages first, so pages from two documents never mix.
        ResetPrintPreviewPages();

        foreach (var page in preview.Pages)
        {
            using var stream = new MemoryStream(page.ImageBytes, writable: false);
            PrintPreviewPages.Add(new PrintPreviewPageViewModel(page.PageNumber, new Bitmap(stream)));
        }

        _previewSaleId = saleId;
        _previewInvoiceNumber = invoiceNumber;
        _previewMode = mode;
        PrintPreviewTitle = preview.DocumentName;
        // The subtitle combines the format label and the invoice, as in "<format label> / <invoice
        // number>".
        PrintPreviewSubtitle = $"{preview.FormatLabel} / {invoiceNumber}";
        ShowPrintPreviewDialog = true;

        RaisePropertyChanged(nameof(HasPrintPreviewPages));
        RaisePrintPreviewCommandStates();
    }

    /// <summary>
    /// Hides the choice dialog but keeps the pending sale fields, and refreshes commands so their
    /// states follow the dialog.
    /// </summary>
    private void CloseSalePrintChoiceDialog()
    {
        ShowSalePrintChoiceDialog = false;
        RaisePrintPreviewCommandStates();
    }

    /// <summary>
    /// Restores the dialog's default title and subtitle and clears the preview state. Clearing the
    /// sale ID and mode makes CanPrintCurrentPreview false again.
    /// </summary>
    private void ClosePrintPreviewDialog()
    {
        ShowPrintPreviewDialog = false;
        PrintPreviewTitle = "Print preview";
        PrintPreviewSubtitle = "Review the receipt before you send it to the printer.";
        _previewSaleId = null;
        _previewInvoiceNumber = string.Empty;
        _previewMode = null;
        ResetPrintPreviewPages();
        RaisePrintPreviewCommandStates();
    }

    /// <summary>
    /// Copies the latest sale into the pending print-choice fields. The dialog keeps its target
    /// even if _lastSaleId changes afterwards.
    /// </summary>
    private void PromptLatestSalePrintChoice()
    {
        // With no positive latest sale ID, the dialog is not shown at all.
        if (_lastSaleId is not > 0)
        {
            return;
        }

        _pendingPrintChoiceSaleId = _lastSaleId;
        _pendingPrintChoiceInvoiceNumber = _lastInvoiceNumber;
        ShowSalePrintChoiceDialog = true;
        // The summary text depends on the pending fields just set, so it is raised explicitly.
        RaisePropertyChanged(nameof(SalePrintChoiceSummary));
        RaisePrintPreviewCommandStates();
    }

    /// <summary>
    /// Disposes each page view model before clearing the list, so the bitmaps they hold are
    /// released rather than just dropped from the list.
    /// </summary>
    private void ResetPrintPreviewPages()
    {
        foreach (var page in PrintPreviewPages)
        {
            page.Dispose();
        }

        PrintPreviewPages.Clear();
        RaisePropertyChanged(nameof(HasPrintPreviewPages));
        _confirmPrintPreviewCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Re-evaluates every print-dialog command along with the status text, button text and icon
    /// visibility. Callers run it after any change to the busy, preview or dialog fields.
    /// </summary>
    private void RaisePrintPreviewCommandStates()
    {
        _closeSalePrintChoiceCommand.RaiseCanExecuteChanged();
        _previewThermalFromSaleChoiceCommand.RaiseCanExecuteChanged();
        _previewPdfFromSaleChoiceCommand.RaiseCanExecuteChanged();
        _closePrintPreviewCommand.RaiseCanExecuteChanged();
        _confirmPrintPreviewCommand.RaiseCanExecuteChanged();

        RaisePropertyChanged(nameof(PrintPreviewStatusText));
        RaisePropertyChanged(nameof(PrintPreviewPrimaryButtonText));
        RaisePropertyChanged(nameof(ShowPrintPreviewPrimaryIcon));
    }

    /// <summary>
    /// Adds one unit of a synced product to the cart. A line is matched by both product ID and unit
    /// ID, so the same product in another unit gets its own line.
    /// </summary>
    private void AddProduct(ProductChoiceViewModel? product)
    {
        if (product is null)
        {
            return;
        }

        // Products without server IDs for both the product and the unit cannot be sold, because
        // cart lines are keyed by those IDs.
        if (product.IsPendingSync || product.ProductId <= 0 || product.ProductUnitId <= 0)
        {
            ShowErrorNotification(
                "Sync this newly saved product to the web workspace before using it in POS.",
                "Product pending sync");
            return;
        }

        var existing = Cart.FirstOrDefault(line => line.ProductId == product.ProductId && line.ProductUnitId == product.ProductUnitId);
        if (existing is null)
        {
            // A new line starts at quantity 1 and takes the product's current unit price.
            Cart.Add(new CartLineViewModel
            {
                ProductId = product.ProductId,
                ProductUnitId = product.ProductUnitId,
                ProductName = product.Name,
                UnitLabel = product.UnitLabel,
                Quantity = 1m,
                UnitPrice = product.UnitPrice,
                MoneyFormatter = FormatMoney
            });
        }
        else
        {
            // An existing line only gains quantity and keeps the price it was given when it was
            // added. For example, adding the same item three times gives one line with quantity 3.
            existing.Quantity += 1m;
        }

        // Totals and the complete and hold commands depend on cart contents, so they are refreshed
        // after every add.
        RaiseMoneyProperties();
        _completeSaleCommand.RaiseCanExecuteChanged();
        _holdSaleCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Opens the product details panel before loading, so the loading state shows. It then fills
    /// the panel from local data or from the server.
    /// </summary>
    private async Task ViewCatalogProductAsync(ProductChoiceViewModel? product)
    {
        if (product is null)
        {
            return;
        }

        ShowProductDetails = true;
        ShowDeleteProductConfirmation = false;
        IsProductDetailsLoading = true;
        ActiveProductDetail = null;

        try
        {
            // Builds the details from the catalog row when the workspace stays local-only or the
            // product is not yet synced, since neither case has server data to request.
            if (ShouldStayLocalOnly || product.IsPendingSync)
            {
                ActiveProductDetail = CatalogProductDetailViewModel.FromCatalogProduct(product);
            }
            else
            {
                var envelope = await _catalogService.GetProductAsync(Session, Configuration, product.ProductId);
                ActiveProductDetail = await CatalogProductDetailViewModel.CreateAsync(
                    envelope.Product,
                    product,
                    CatalogUnits,
                    ProductItemTypes,
                    SerialTrackingModeOptions,
                    Session.BaseUrl);
            }

            StatusMessage = $"Viewing {product.Name} in the desktop catalog.";
        }
        catch (Exception ex)
        {
            // On failure the panel is closed again, so it never stays open with empty details.
            ShowProductDetails = false;
            ShowErrorNotification(
                NormalizeDesktopMessage(ex.Message, "Product details could not be loaded."),
                "View product");
        }
        finally
        {
            IsProductDetailsLoading = false;
        }
    }

    /// <summary>
    /// Loads a synced product into the product composer for editing. It runs inside RunBusyAsync
    /// after the pending-sync and permission checks pass.
    /// </summary>
    private async Task EditCatalogProductAsync(ProductChoiceViewModel? product)
    {
        if (product is null)
        {
            return;
        }

        if (product.IsPendingSync)
        {
            ShowErrorNotification(
                "Sync this product first before editing it from the desktop catalog.",
                "Product pending sync");
            return;
        }

        if (!CanEditProducts)
        {
            ShowErrorNotification(
                "Product editing is only available online for roles with catalog update permission.",
                "Edit unavailable");
            return;
        }

        await RunBusyAsync(async () =>
        {
            // Reloads the catalog context first, so the composer's units and types are current
            // before the product is loaded into it.
            await EnsureCatalogContextLoadedAsync(force: true);

            var envelope = await _catalogService.GetProductAsync(Session, Configuration, product.ProductId);
            if (envelope.Product is null)
            {
                // Throwing here stops the edit before _editingProductId or the composer is
                // touched, leaving the previous edit state as it was.
                throw new InvalidOperationException("Product details were not returned by the hosted catalog service.");
            }

            _editingProductId = product.ProductId;
            ProductComposer.LoadFrom(envelope.Product);
            // The remote image preview is loaded only when the product has a non-blank image URL.
            if (!string.IsNullOrWhiteSpace(envelope.Product.ImageUrl))
            {
                await ProductComposer.LoadRemotePreviewAsync(envelope.Product.ImageUrl, Session.BaseUrl);
            }

            RaiseComposerSelectionProperties();
            RaiseCatalogCommandStates();
            // Switches panels so only the product composer is shown.
            ShowProductDetails = false;
            ShowDeleteProductConfirmation = false;
            ShowProductComposer = true;
            ShowCategoryComposer = false;
            ShowUnitComposer = false;
            StatusMessage = $"Editing {product.Name} in the desktop catalog.";
        });
    }

    /// <summary>
    /// Stages a product for deletion and shows the confirmation. No deletion or queueing happens
    /// here.
    /// </summary>
    private void DeleteCatalogProduct(ProductChoiceViewModel? product)
    {
        if (product is null)
        {
            return;
        }

        if (!CanRequestDeleteProduct(product))
        {
            // The message depends on why the request was refused. A pending product lacks its
            // queue reference, while a synced product needs a role with delete permission.
            ShowErrorNotification(
                product.IsPendingSync
                    ? "This pending product cannot be cancelled because its local queue reference is missing."
                    : "Product deletion needs a role with catalog delete permission.",
                "Delete unavailable");
            return;
        }

        PendingDeleteProduct = product;
        ShowDeleteProductConfirmation = true;
        ShowProductDetails = false;
        RaiseCatalogCommandStates();
        // The status line names the step that confirming would take: cancelling a pending upload,
        // queueing the deletion offline, or deleting it online.
        StatusMessage = product.IsPendingSync
            ? $"Ready to cancel the pending product {product.Name}. It will not upload during sync."
            : ShouldSaveMutationOfflineFirst()
                ? $"Ready to queue deletion for {product.Name}."
                : $"Ready to delete {product.Name} from the workspace catalog.";
    }

    /// <summary>
    /// Ignored while busy, so the panel cannot close in the middle of an operation.
    /// </summary>
    private void CloseProductDetails()
    {
        if (IsBusy)
        {
            return;
        }

        ShowProductDetails = false;
        IsProductDetailsLoading = false;
    }

    /// <summary>
    /// Ignored while busy. It clears the staged product and refreshes catalog commands so the
    /// delete actions follow the cleared state.
    /// </summary>
    private void CancelDeleteProduct()
    {
        if (IsBusy)
        {
            return;
        }

        ShowDeleteProductConfirmation = false;
        PendingDeleteProduct = null;
        RaiseCatalogCommandStates();
    }
}
