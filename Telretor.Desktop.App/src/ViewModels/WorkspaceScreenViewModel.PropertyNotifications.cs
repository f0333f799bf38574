/*
 * Keeps the workspace screen's bindings and button states in step with its data by raising
 * property-change and can-execute notifications in named batches, one helper per screen area.
 * RunBusyAsync is the common wrapper for long-running work. It sets IsBusy, refreshes the
 * dashboard, awaits the action, and then in its finally block clears IsBusy and re-raises
 * commands. That ends in RaiseCatalogCommandStates, which fans out to the customer,
 * record-payment, sales-history, report, purchase, supplier, expense, payment and transfer
 * helpers. The batches overlap, so one pass can notify some commands and properties more than
 * once. NormalizeDesktopMessage is separate: it turns raw error text into a message fit to show,
 * with a caller-supplied fallback.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using Avalonia.Media;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Services;
using Telretor.Desktop.Infrastructure.Http;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using System.Threading.Tasks;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Re-evaluates enabled state for the commands and dependent labels across catalogue,
    /// customers, sync, workstation, sales history, printing, reports and the back-office modules
    /// (purchases, suppliers, expenses, payments, transfers). It is called after any
    /// state change that can flip a button or its busy caption, so a new command that depends on
    /// shared busy or dialog state belongs in this list.
    /// </summary>
    private void RaiseCatalogCommandStates()
    {
        // Each call asks the command to announce that its can-execute result may have changed, so
        // bound buttons query it again; a command missing from this list keeps its old enabled
        // look until some other path raises it.
        _catalogPrimaryActionCommand.RaiseCanExecuteChanged();
        _completeSaleCommand.RaiseCanExecuteChanged();
        _holdSaleCommand.RaiseCanExecuteChanged();
        // Sync open, close and run are grouped with the offline-save toggle; RunBusyAsync also
        // raises the toggle directly, so after busy work it is notified twice.
        _openSyncDialogCommand.RaiseCanExecuteChanged();
        _closeSyncDialogCommand.RaiseCanExecuteChanged();
        _runSyncCommand.RaiseCanExecuteChanged();
        _toggleOfflineSaveModeCommand.RaiseCanExecuteChanged();
        // The customer delete flow has three commands: delete to request it, then confirm and
        // cancel for the confirmation step. All three are raised so the confirmation buttons
        // follow the pending-delete state.
        _closeCustomerComposerCommand.RaiseCanExecuteChanged();
        _saveCustomerCommand.RaiseCanExecuteChanged();
        _viewCustomerStatementCommand.RaiseCanExecuteChanged();
        _backToCustomersCommand.RaiseCanExecuteChanged();
        _printCustomerStatementCommand.RaiseCanExecuteChanged();
        _editCustomerCommand.RaiseCanExecuteChanged();
        _deleteCustomerCommand.RaiseCanExecuteChanged();
        _confirmDeleteCustomerCommand.RaiseCanExecuteChanged();
        _cancelDeleteCustomerCommand.RaiseCanExecuteChanged();
        // Category and unit setup have the same shape, with seven commands each: open, close,
        // save, edit, delete, confirm delete and cancel delete.
        _openCategoryComposerCommand.RaiseCanExecuteChanged();
        _closeCategoryComposerCommand.RaiseCanExecuteChanged();
        _saveCategoryCommand.RaiseCanExecuteChanged();
        _editCategoryCommand.RaiseCanExecuteChanged();
        _deleteCategoryCommand.RaiseCanExecuteChanged();
        _confirmDeleteCategoryCommand.RaiseCanExecuteChanged();
        _cancelDeleteCategoryCommand.RaiseCanExecuteChanged();
        _openUnitComposerCommand.RaiseCanExecuteChanged();
        _closeUnitComposerCommand.RaiseCanExecuteChanged();
        _saveUnitCommand.RaiseCanExecuteChanged();
        _editUnitCommand.RaiseCanExecuteChanged();
        _deleteUnitCommand.RaiseCanExecuteChanged();
        _confirmDeleteUnitCommand.RaiseCanExecuteChanged();
        _cancelDeleteUnitCommand.RaiseCanExecuteChanged();
        // Product commands come from two places: the composer and details dialogs, and the per-row
        // catalogue actions view, edit and delete.
        _closeProductComposerCommand.RaiseCanExecuteChanged();
        _saveProductCommand.RaiseCanExecuteChanged();
        _closeProductDetailsCommand.RaiseCanExecuteChanged();
        _confirmDeleteProductCommand.RaiseCanExecuteChanged();
        _cancelDeleteProductCommand.RaiseCanExecuteChanged();
        _viewCatalogProductCommand.RaiseCanExecuteChanged();
        _editCatalogProductCommand.RaiseCanExecuteChanged();
        _deleteCatalogProductCommand.RaiseCanExecuteChanged();
        // Inventory adjustment has open, close and save; inventory history has only open and
        // close.
        _openInventoryAdjustmentCommand.RaiseCanExecuteChanged();
        _closeInventoryAdjustmentCommand.RaiseCanExecuteChanged();
        _saveInventoryAdjustmentCommand.RaiseCanExecuteChanged();
        _openInventoryHistoryCommand.RaiseCanExecuteChanged();
        _closeInventoryHistoryCommand.RaiseCanExecuteChanged();
        // These workstation, printer and update commands are also raised directly in
        // RunBusyAsync's finally block, just before this method runs.
        _saveWorkstationSettingsCommand.RaiseCanExecuteChanged();
        _refreshInstalledPrintersCommand.RaiseCanExecuteChanged();
        _printWorkstationTestCommand.RaiseCanExecuteChanged();
        _checkForUpdatesCommand.RaiseCanExecuteChanged();
        // Sales-history commands are raised here and again through RaiseSalesHistoryProperties
        // further down, so one pass notifies several of them twice.
        _filterSalesHistoryCommand.RaiseCanExecuteChanged();
        _exportSalesHistoryCommand.RaiseCanExecuteChanged();
        _previousSalesHistoryPageCommand.RaiseCanExecuteChanged();
        _nextSalesHistoryPageCommand.RaiseCanExecuteChanged();
        _viewSaleHistoryCommand.RaiseCanExecuteChanged();
        _backToSalesHistoryCommand.RaiseCanExecuteChanged();
        _printSaleHistoryRowCommand.RaiseCanExecuteChanged();
        // The record-payment trio is raised again by RaiseRecordPaymentProperties below, together
        // with the labels it depends on.
        _recordSalePaymentCommand.RaiseCanExecuteChanged();
        _closeRecordSalePaymentCommand.RaiseCanExecuteChanged();
        _confirmRecordSalePaymentCommand.RaiseCanExecuteChanged();
        // Voiding can start from a history row or from the open sale's details, and both lead to
        // the same confirm/cancel pair.
        _voidSaleHistoryCommand.RaiseCanExecuteChanged();
        _voidActiveSaleCommand.RaiseCanExecuteChanged();
        _confirmVoidSaleCommand.RaiseCanExecuteChanged();
        _cancelVoidSaleCommand.RaiseCanExecuteChanged();
        // Printing an open sale first offers a choice between thermal and PDF preview, then a
        // preview dialog with close and confirm; every step of that chain is re-queried.
        _printActiveSaleCommand.RaiseCanExecuteChanged();
        _closeSalePrintChoiceCommand.RaiseCanExecuteChanged();
        _previewThermalFromSaleChoiceCommand.RaiseCanExecuteChanged();
        _previewPdfFromSaleChoiceCommand.RaiseCanExecuteChanged();
        _closePrintPreviewCommand.RaiseCanExecuteChanged();
        _confirmPrintPreviewCommand.RaiseCanExecuteChanged();
        // Report commands go through the guarded helper, so they are skipped until
        // _reportCommandsReady is set.
        RaiseReportCommandStates();

        // The second half refreshes the text and icon properties. Most come in pairs of a caption
        // and a Show…Icon flag, so a button's label and its icon visibility change together.
        RaisePropertyChanged(nameof(CompleteSaleButtonText));
        RaisePropertyChanged(nameof(ShowCompleteSaleIcon));
        RaisePropertyChanged(nameof(HoldSaleButtonText));
        RaisePropertyChanged(nameof(ShowHoldSaleIcon));
        RaisePropertyChanged(nameof(ShowSyncActionIcon));
        RaisePropertyChanged(nameof(OfflineSaveModeLabel));
        RaisePropertyChanged(nameof(OfflineSaveModeIcon));
        RaisePropertyChanged(nameof(ProductComposerTitle));
        RaisePropertyChanged(nameof(ProductComposerSubtitle));
        // Delegates the five customer-composer bindings to their own helper, which can also be
        // called alone when only the composer changes.
        RaiseCustomerComposerProperties();
        RaisePropertyChanged(nameof(SaveProductButtonText));
        RaisePropertyChanged(nameof(ShowSaveProductIcon));
        RaisePropertyChanged(nameof(SaveCategoryButtonText));
        RaisePropertyChanged(nameof(ShowSaveCategoryIcon));
        RaisePropertyChanged(nameof(SaveUnitButtonText));
        RaisePropertyChanged(nameof(ShowSaveUnitIcon));
        RaisePropertyChanged(nameof(CategoryComposerTitle));
        RaisePropertyChanged(nameof(CategoryComposerSubtitle));
        RaisePropertyChanged(nameof(UnitComposerTitle));
        RaisePropertyChanged(nameof(UnitComposerSubtitle));
        RaisePropertyChanged(nameof(DeleteCategoryButtonText));
        RaisePropertyChanged(nameof(ShowDeleteCategoryIcon));
        RaisePropertyChanged(nameof(DeleteUnitButtonText));
        RaisePropertyChanged(nameof(ShowDeleteUnitIcon));
        RaisePropertyChanged(nameof(DeleteProductButtonText));
        RaisePropertyChanged(nameof(ShowDeleteProductIcon));
        RaisePropertyChanged(nameof(DeleteCustomerButtonText));
        RaisePropertyChanged(nameof(ShowDeleteCustomerIcon));
        RaisePropertyChanged(nameof(SaveInventoryAdjustmentButtonText));
        RaisePropertyChanged(nameof(ShowSaveInventoryAdjustmentIcon));
        RaisePropertyChanged(nameof(VoidSaleButtonText));
        RaisePropertyChanged(nameof(ShowVoidSaleIcon));
        RaisePropertyChanged(nameof(PrintReportButtonText));
        RaisePropertyChanged(nameof(ShowPrintReportIcon));
        // Raises the record-payment labels and also its three commands, which this method already
        // raised above.
        RaiseRecordPaymentProperties();
        RaisePropertyChanged(nameof(SaveWorkstationSettingsButtonText));
        RaisePropertyChanged(nameof(ShowSaveWorkstationSettingsIcon));
        RaisePropertyChanged(nameof(PrintWorkstationTestButtonText));
        RaisePropertyChanged(nameof(ShowPrintWorkstationTestIcon));
        RaisePropertyChanged(nameof(PrintPreviewStatusText));
        RaisePropertyChanged(nameof(PrintPreviewPrimaryButtonText));
        RaisePropertyChanged(nameof(ShowPrintPreviewPrimaryIcon));
        // These module helpers each raise their own properties followed by their own commands.
        // RaiseSalesHistoryProperties and RaiseReportProperties are also reached from
        // RaiseDashboardProperties.
        RaiseSalesHistoryProperties();
        RaiseReportProperties();
        RaisePurchaseProperties();
        RaiseSupplierProperties();
        RaiseExpenseProperties();
        RaisePaymentProperties();
        RaiseTransferProperties();
    }

    /// <summary>
    /// Refreshes the customer composer's edit flag together with its title, subtitle and save
    /// caption and icon, without touching any command.
    /// </summary>
    private void RaiseCustomerComposerProperties()
    {
        RaisePropertyChanged(nameof(IsEditingCustomer));
        RaisePropertyChanged(nameof(CustomerComposerTitle));
        RaisePropertyChanged(nameof(CustomerComposerSubtitle));
        RaisePropertyChanged(nameof(SaveCustomerButtonText));
        RaisePropertyChanged(nameof(ShowSaveCustomerIcon));
    }

    /// <summary>
    /// Returns fallback for null or blank input; otherwise trims the text and, when it begins with
    /// the API failure prefix, keeps only what follows the first colon. Example: "API request
    /// failed: Server: down" becomes "Server: down". "  Stock too low  " becomes "Stock too low",
    /// because text without the prefix is only trimmed.
    /// </summary>
    private static string NormalizeDesktopMessage(string? message, string fallback)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return fallback;
        }

        var normalized = message.Trim();
        // The prefix match ignores case, so "api request failed: x" is shortened too.
        if (normalized.StartsWith("API request failed", StringComparison.OrdinalIgnoreCase))
        {
            var colonIndex = normalized.IndexOf(':');
            // The first colon is used, and the cut is made only when some text follows it. For
            // "API request failed:" the colon is the last character, so the whole message is kept
            // and not replaced by an empty string.
            if (colonIndex >= 0 && colonIndex < normalized.Length - 1)
            {
                normalized = normalized[(colonIndex + 1)..].Trim();
            }
        }

        return string.IsNullOrWhiteSpace(normalized) ? fallback : normalized;
    }

    /// <summary>
    /// Runs action with IsBusy set and refreshes bindings on both sides. A call made while IsBusy
    /// is already true returns at once without running its action, so overlapping requests are
    /// dropped, not queued.
    /// </summary>
    private async Task RunBusyAsync(Func<Task> action)
    {
        // This check is the only guard against running two actions at once; the caller gets a
        // completed task and no sign that its work was skipped.
        if (IsBusy)
        {
            return;
        }

        try
        {
            // IsBusy is set before the dashboard batch so that busy-dependent properties read the
            // new value when bindings query them.
            IsBusy = true;
            RaiseDashboardProperties();
            // An exception from action is not caught here; it reaches the caller after the finally
            // block has cleared IsBusy and refreshed the commands.
            await action();
        }
        finally
        {
            // The reset runs whether action completes or throws, so the screen cannot stay stuck
            // in the busy state. On entry only dashboard properties were raised; commands are
            // re-queried here.
            IsBusy = false;
            RaiseDashboardProperties();
            // These shell-level commands (refresh, heartbeat, sign-out, server and workspace
            // switching, thermal and PDF print) are not in RaiseCatalogCommandStates, so this list
            // is their only refresh after busy work.
            _refreshCommand.RaiseCanExecuteChanged();
            _completeSaleCommand.RaiseCanExecuteChanged();
            _holdSaleCommand.RaiseCanExecuteChanged();
            _refreshHeartbeatCommand.RaiseCanExecuteChanged();
            _signOutCommand.RaiseCanExecuteChanged();
            _changeServerCommand.RaiseCanExecuteChanged();
            _switchWorkspaceCommand.RaiseCanExecuteChanged();
            _saveWorkstationSettingsCommand.RaiseCanExecuteChanged();
            _refreshInstalledPrintersCommand.RaiseCanExecuteChanged();
            _printWorkstationTestCommand.RaiseCanExecuteChanged();
            _checkForUpdatesCommand.RaiseCanExecuteChanged();
            _openCustomersModuleCommand.RaiseCanExecuteChanged();
            _toggleOfflineSaveModeCommand.RaiseCanExecuteChanged();
            _printThermalCommand.RaiseCanExecuteChanged();
            _printPdfCommand.RaiseCanExecuteChanged();
            // Print-preview and catalogue states come last, after IsBusy is false, so every
            // command they reach sees the idle state.
            RaisePrintPreviewCommandStates();
            RaiseCatalogCommandStates();
        }
    }

    /// <summary>
    /// Raises the cart's money values and their Display text counterparts as one group. With every
    /// figure, from subtotal through discount, tax, grand total, change and remaining balance,
    /// raised together, bound labels never show a mix of old and new amounts.
    /// </summary>
    private void RaiseMoneyProperties()
    {
        RaisePropertyChanged(nameof(Subtotal));
        RaisePropertyChanged(nameof(SubtotalDisplay));
        RaisePropertyChanged(nameof(DiscountValue));
        RaisePropertyChanged(nameof(DiscountAmount));
        RaisePropertyChanged(nameof(DiscountAmountDisplay));
        RaisePropertyChanged(nameof(TaxableAmount));
        RaisePropertyChanged(nameof(TaxAmount));
        RaisePropertyChanged(nameof(TaxAmountDisplay));
        RaisePropertyChanged(nameof(GrandTotal));
        RaisePropertyChanged(nameof(GrandTotalDisplay));
        RaisePropertyChanged(nameof(PaidAmount));
        RaisePropertyChanged(nameof(ChangeAmount));
        RaisePropertyChanged(nameof(ChangeAmountDisplay));
        RaisePropertyChanged(nameof(RemainingBalance));
        RaisePropertyChanged(nameof(RemainingBalanceDisplay));
        RaisePropertyChanged(nameof(TaxToggleLabel));
        // Cart line count, the empty-state flag and the summary text ride along with the totals,
        // so adding or removing a line refreshes them in the same call.
        RaisePropertyChanged(nameof(HasCartLines));
        RaisePropertyChanged(nameof(ShowCartEmptyState));
        RaisePropertyChanged(nameof(CartLineCount));
        RaisePropertyChanged(nameof(CartSummary));
    }

    /// <summary>
    /// Raises the record-payment dialog's title, balance, button caption and icon, and
    /// CanConfirmRecordPayment, then its open, close and confirm commands. The properties come
    /// first, so the commands are re-queried after bindings have the new values.
    /// </summary>
    private void RaiseRecordPaymentProperties()
    {
        RaisePropertyChanged(nameof(RecordPaymentTitle));
        RaisePropertyChanged(nameof(RecordPaymentBalanceDisplay));
        RaisePropertyChanged(nameof(RecordPaymentButtonText));
        RaisePropertyChanged(nameof(ShowRecordPaymentIcon));
        RaisePropertyChanged(nameof(CanConfirmRecordPayment));
        _recordSalePaymentCommand.RaiseCanExecuteChanged();
        _closeRecordSalePaymentCommand.RaiseCanExecuteChanged();
        _confirmRecordSalePaymentCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Raises the dashboard, analytics, subscription, readiness and network-status bindings and the
    /// catalogue permission flags. It then cascades into the sales-history and report batches, so a
    /// dashboard refresh also refreshes those modules' commands.
    /// </summary>
    private void RaiseDashboardProperties()
    {
        // IsBusy and IsOfflineMode lead the list because RunBusyAsync calls this method right
        // after changing IsBusy.
        RaisePropertyChanged(nameof(IsBusy));
        RaisePropertyChanged(nameof(IsOfflineMode));
        RaisePropertyChanged(nameof(DashboardSummaryText));
        RaisePropertyChanged(nameof(TodaySalesValue));
        RaisePropertyChanged(nameof(InventoryValueValue));
        RaisePropertyChanged(nameof(TransactionsValue));
        RaisePropertyChanged(nameof(ProductsValue));
        RaisePropertyChanged(nameof(LowStockValue));
        RaisePropertyChanged(nameof(TotalUnitsValue));
        RaisePropertyChanged(nameof(QueueCountValue));
        RaisePropertyChanged(nameof(ReceiptArchiveValue));
        RaisePropertyChanged(nameof(SyncSummary));
        RaisePropertyChanged(nameof(OfflinePolicySummary));
        RaisePropertyChanged(nameof(RecentSales));
        RaisePropertyChanged(nameof(LowStockAlerts));
        RaisePropertyChanged(nameof(WeeklySalesBars));
        RaisePropertyChanged(nameof(AnalyticsSummary));
        RaisePropertyChanged(nameof(AnalyticsTotalSalesValue));
        RaisePropertyChanged(nameof(AnalyticsAverageSalesValue));
        RaisePropertyChanged(nameof(AnalyticsPeakLabel));
        RaisePropertyChanged(nameof(AnalyticsLowStockSummary));
        // The transaction charts are raised as series plus X and Y axes together, for the
        // dashboard and analytics views alike, so a chart never pairs new series with stale axes.
        RaisePropertyChanged(nameof(DashboardTransactionSeries));
        RaisePropertyChanged(nameof(DashboardTransactionXAxes));
        RaisePropertyChanged(nameof(DashboardTransactionYAxes));
        RaisePropertyChanged(nameof(AnalyticsTransactionSeries));
        RaisePropertyChanged(nameof(AnalyticsTransactionXAxes));
        RaisePropertyChanged(nameof(AnalyticsTransactionYAxes));
        RaisePropertyChanged(nameof(AdminOverviewSummary));
        RaisePropertyChanged(nameof(SubscriptionPlanSummary));
        RaisePropertyChanged(nameof(SubscriptionStatusSummary));
        RaisePropertyChanged(nameof(SubscriptionBillingSummary));
        RaisePropertyChanged(nameof(DesktopReadinessSummary));
        RaisePropertyChanged(nameof(OfflineReadinessSummary));
        RaisePropertyChanged(nameof(PairingSummary));
        // The POS network title, summary and dot brush are refreshed as one status indicator.
        RaisePropertyChanged(nameof(PosNetworkStatusTitle));
        RaisePropertyChanged(nameof(PosNetworkStatusSummary));
        RaisePropertyChanged(nameof(PosNetworkDotBrush));
        // Product and catalogue-setup permission flags, the mutation-mode summary and
        // CanUseCreditPayments are refreshed here and not in the catalogue batch, so changes to
        // them reach the UI through dashboard refreshes.
        RaisePropertyChanged(nameof(CanCreateProducts));
        RaisePropertyChanged(nameof(CanEditProducts));
        RaisePropertyChanged(nameof(CanDeleteProducts));
        RaisePropertyChanged(nameof(CanEditCatalogSetup));
        RaisePropertyChanged(nameof(CanDeleteCatalogSetup));
        RaisePropertyChanged(nameof(CatalogMutationModeSummary));
        RaisePropertyChanged(nameof(CanUseCreditPayments));
        // Both cascades also raise commands; the report cascade does so only when
        // _reportCommandsReady is set.
        RaiseSalesHistoryProperties();
        RaiseReportProperties();
    }

    /// <summary>
    /// Raises the sales-history list and detail state, summary figures and paging labels, then the
    /// commands that depend on them, including the void, print and record-payment actions on an
    /// open sale.
    /// </summary>
    private void RaiseSalesHistoryProperties()
    {
        RaisePropertyChanged(nameof(IsSalesHistoryLoading));
        RaisePropertyChanged(nameof(IsSaleDetailsOpen));
        RaisePropertyChanged(nameof(IsSalesHistoryListOpen));
        RaisePropertyChanged(nameof(ActiveSaleDetails));
        RaisePropertyChanged(nameof(HasSalesHistoryRows));
        RaisePropertyChanged(nameof(ShowSalesHistoryEmptyState));
        RaisePropertyChanged(nameof(SalesHistoryTransactionsValue));
        RaisePropertyChanged(nameof(SalesHistoryRevenueValue));
        RaisePropertyChanged(nameof(SalesHistoryDiscountValue));
        RaisePropertyChanged(nameof(SalesHistoryProfitValue));
        RaisePropertyChanged(nameof(SalesHistoryShowingText));
        RaisePropertyChanged(nameof(SalesHistoryPageLabel));
        RaisePropertyChanged(nameof(SalesHistoryEntriesLabel));
        // The total page count is raised alongside the previous/next flags and the paging commands
        // below it, so the pager buttons re-check against the current count.
        RaisePropertyChanged(nameof(SalesHistoryTotalPages));
        RaisePropertyChanged(nameof(CanGoPreviousSalesHistoryPage));
        RaisePropertyChanged(nameof(CanGoNextSalesHistoryPage));
        _filterSalesHistoryCommand.RaiseCanExecuteChanged();
        _exportSalesHistoryCommand.RaiseCanExecuteChanged();
        _previousSalesHistoryPageCommand.RaiseCanExecuteChanged();
        _nextSalesHistoryPageCommand.RaiseCanExecuteChanged();
        _viewSaleHistoryCommand.RaiseCanExecuteChanged();
        _backToSalesHistoryCommand.RaiseCanExecuteChanged();
        _printSaleHistoryRowCommand.RaiseCanExecuteChanged();
        _printActiveSaleCommand.RaiseCanExecuteChanged();
        _voidActiveSaleCommand.RaiseCanExecuteChanged();
        _recordSalePaymentCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Notifies the four report commands only after _reportCommandsReady is set. Earlier calls do
    /// nothing and are not replayed, so the commands' state is first refreshed on a later call.
    /// </summary>
    private void RaiseReportCommandStates()
    {
        if (!_reportCommandsReady)
        {
            return;
        }

        _openReportCommand.RaiseCanExecuteChanged();
        _backToReportsCommand.RaiseCanExecuteChanged();
        _applyReportFiltersCommand.RaiseCanExecuteChanged();
        _printReportCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Raises every report binding: which view and report detail is open, the active filters,
    /// report cards and metrics, three row tables with their titles, headers and empty states, and
    /// the sales-trend and payment-method chart data. It ends with the guarded command refresh.
    /// </summary>
    private void RaiseReportProperties()
    {
        RaisePropertyChanged(nameof(IsReportsModule));
        RaisePropertyChanged(nameof(IsReportsIndexOpen));
        RaisePropertyChanged(nameof(IsReportDetailOpen));
        RaisePropertyChanged(nameof(IsSalesReportDetail));
        RaisePropertyChanged(nameof(IsInventoryReportDetail));
        RaisePropertyChanged(nameof(IsExpiryReportDetail));
        RaisePropertyChanged(nameof(IsProductReportDetail));
        RaisePropertyChanged(nameof(IsFastSlowReportDetail));
        RaisePropertyChanged(nameof(IsCashierReportDetail));
        RaisePropertyChanged(nameof(IsConsolidatedReportDetail));
        // Filter values and their visibility flags are raised together, so the filter panel and
        // the filter summary text stay in step when the active report changes.
        RaisePropertyChanged(nameof(ActiveReportKey));
        RaisePropertyChanged(nameof(ReportDateFrom));
        RaisePropertyChanged(nameof(ReportDateTo));
        RaisePropertyChanged(nameof(SelectedReportGroupOption));
        RaisePropertyChanged(nameof(SelectedReportDaysOption));
        RaisePropertyChanged(nameof(SelectedReportBranchOption));
        RaisePropertyChanged(nameof(ReportBranchOptions));
        RaisePropertyChanged(nameof(SelectedReportCategoryFilter));
        RaisePropertyChanged(nameof(ReportCards));
        RaisePropertyChanged(nameof(ActiveReportTitle));
        RaisePropertyChanged(nameof(ActiveReportDescription));
        RaisePropertyChanged(nameof(ReportFilterSummary));
        RaisePropertyChanged(nameof(ShowReportDateFilters));
        RaisePropertyChanged(nameof(ShowReportGroupFilter));
        RaisePropertyChanged(nameof(ShowReportCategoryFilter));
        RaisePropertyChanged(nameof(ShowReportDaysFilter));
        RaisePropertyChanged(nameof(ShowReportCharts));
        RaisePropertyChanged(nameof(ShowReportSecondaryTable));
        RaisePropertyChanged(nameof(ShowReportTertiaryTable));
        RaisePropertyChanged(nameof(ReportMetrics));
        RaisePropertyChanged(nameof(ReportRows));
        RaisePropertyChanged(nameof(ReportSecondaryRows));
        RaisePropertyChanged(nameof(ReportTertiaryRows));
        RaisePropertyChanged(nameof(HasReportRows));
        RaisePropertyChanged(nameof(ShowReportPrimaryEmptyState));
        RaisePropertyChanged(nameof(HasReportSecondaryRows));
        RaisePropertyChanged(nameof(ShowReportSecondaryEmptyState));
        RaisePropertyChanged(nameof(HasReportTertiaryRows));
        RaisePropertyChanged(nameof(ShowReportTertiaryEmptyState));
        RaisePropertyChanged(nameof(ReportPrimaryTableTitle));
        RaisePropertyChanged(nameof(ReportSecondaryTableTitle));
        RaisePropertyChanged(nameof(ReportTertiaryTableTitle));
        // Each of the three tables has six raised column headers, 18 in all, so switching reports
        // relabels every column.
        RaisePropertyChanged(nameof(ReportPrimaryColumnOneHeader));
        RaisePropertyChanged(nameof(ReportPrimaryColumnTwoHeader));
        RaisePropertyChanged(nameof(ReportPrimaryColumnThreeHeader));
        RaisePropertyChanged(nameof(ReportPrimaryColumnFourHeader));
        RaisePropertyChanged(nameof(ReportPrimaryColumnFiveHeader));
        RaisePropertyChanged(nameof(ReportPrimaryColumnSixHeader));
        RaisePropertyChanged(nameof(ReportSecondaryColumnOneHeader));
        RaisePropertyChanged(nameof(ReportSecondaryColumnTwoHeader));
        RaisePropertyChanged(nameof(ReportSecondaryColumnThreeHeader));
        RaisePropertyChanged(nameof(ReportSecondaryColumnFourHeader));
        RaisePropertyChanged(nameof(ReportSecondaryColumnFiveHeader));
        RaisePropertyChanged(nameof(ReportSecondaryColumnSixHeader));
        RaisePropertyChanged(nameof(ReportTertiaryColumnOneHeader));
        RaisePropertyChanged(nameof(ReportTertiaryColumnTwoHeader));
        RaisePropertyChanged(nameof(ReportTertiaryColumnThreeHeader));
        RaisePropertyChanged(nameof(ReportTertiaryColumnFourHeader));
        RaisePropertyChanged(nameof(ReportTertiaryColumnFiveHeader));
        RaisePropertyChanged(nameof(ReportTertiaryColumnSixHeader));
        // For each table there is a status-badge flag and a plain-sixth-column flag, so the sixth
        // column's display follows whichever flag the active report sets.
        RaisePropertyChanged(nameof(ShowReportPrimaryStatusBadge));
        RaisePropertyChanged(nameof(ShowReportSecondaryStatusBadge));
        RaisePropertyChanged(nameof(ShowReportTertiaryStatusBadge));
        RaisePropertyChanged(nameof(ShowReportPrimaryPlainSixthColumn));
        RaisePropertyChanged(nameof(ShowReportSecondaryPlainSixthColumn));
        RaisePropertyChanged(nameof(ShowReportTertiaryPlainSixthColumn));
        RaisePropertyChanged(nameof(ReportSalesTrendSeries));
        RaisePropertyChanged(nameof(ReportPaymentMethodSeries));
        RaisePropertyChanged(nameof(ReportSalesTrendXAxes));
        RaisePropertyChanged(nameof(ReportSalesTrendYAxes));
        // The print caption and icon are also raised by RaiseCatalogCommandStates; raising them
        // here keeps them current when only the report batch runs.
        RaisePropertyChanged(nameof(PrintReportButtonText));
        RaisePropertyChanged(nameof(ShowPrintReportIcon));
        RaiseReportCommandStates();
    }

    /// <summary>
    /// Raises the purchases module's view, loading and saving flags, list totals, draft-order
    /// totals, paging and open-details bindings, then its ten commands.
    /// </summary>
    private void RaisePurchaseProperties()
    {
        RaisePropertyChanged(nameof(IsPurchasesModule));
        RaisePropertyChanged(nameof(IsPurchaseListOpen));
        RaisePropertyChanged(nameof(IsPurchaseCreateOpen));
        RaisePropertyChanged(nameof(IsPurchaseDetailsOpen));
        RaisePropertyChanged(nameof(IsPurchasesLoading));
        RaisePropertyChanged(nameof(IsSavingPurchase));
        RaisePropertyChanged(nameof(IsReceivingPurchase));
        RaisePropertyChanged(nameof(HasPurchaseRows));
        RaisePropertyChanged(nameof(ShowPurchasesEmptyState));
        RaisePropertyChanged(nameof(PurchaseTotalOrdersValue));
        RaisePropertyChanged(nameof(PurchaseTotalAmountValue));
        RaisePropertyChanged(nameof(PurchaseTotalPaidValue));
        RaisePropertyChanged(nameof(PurchaseTotalDueValue));
        // The draft order's total, item count, paid amount and balance due are raised with
        // CanSavePurchaseOrder and the save caption, so editing a line or the paid amount
        // refreshes the save button's state.
        RaisePropertyChanged(nameof(PurchaseOrderTotal));
        RaisePropertyChanged(nameof(PurchaseOrderTotalDisplay));
        RaisePropertyChanged(nameof(PurchaseOrderItemCount));
        RaisePropertyChanged(nameof(PurchaseOrderItemCountDisplay));
        RaisePropertyChanged(nameof(PurchasePaidAmount));
        RaisePropertyChanged(nameof(PurchaseBalanceDueDisplay));
        RaisePropertyChanged(nameof(CanSavePurchaseOrder));
        RaisePropertyChanged(nameof(SavePurchaseOrderButtonText));
        RaisePropertyChanged(nameof(PurchaseShowingText));
        RaisePropertyChanged(nameof(PurchaseTotalPages));
        RaisePropertyChanged(nameof(PurchasePageLabel));
        RaisePropertyChanged(nameof(CanGoPreviousPurchasePage));
        RaisePropertyChanged(nameof(CanGoNextPurchasePage));
        RaisePropertyChanged(nameof(ActivePurchaseDetails));
        // Commands follow the properties they read, so each re-query sees the values just
        // announced.
        _filterPurchasesCommand.RaiseCanExecuteChanged();
        _newPurchaseOrderCommand.RaiseCanExecuteChanged();
        _savePurchaseOrderCommand.RaiseCanExecuteChanged();
        _addPurchaseItemCommand.RaiseCanExecuteChanged();
        _removePurchaseItemCommand.RaiseCanExecuteChanged();
        _viewPurchaseCommand.RaiseCanExecuteChanged();
        _printPurchaseOrderCommand.RaiseCanExecuteChanged();
        _receivePurchaseCommand.RaiseCanExecuteChanged();
        _previousPurchasePageCommand.RaiseCanExecuteChanged();
        _nextPurchasePageCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Raises the suppliers module's list, composer, statement and delete-confirmation bindings and
    /// paging, then its twelve commands.
    /// </summary>
    private void RaiseSupplierProperties()
    {
        RaisePropertyChanged(nameof(IsSuppliersModule));
        RaisePropertyChanged(nameof(IsSuppliersListOpen));
        RaisePropertyChanged(nameof(IsSuppliersLoading));
        RaisePropertyChanged(nameof(ShowSupplierComposer));
        RaisePropertyChanged(nameof(IsSavingSupplier));
        // The delete-confirmation flag, its busy flag, the pending supplier and the dialog's
        // title, message, caption and icon are raised together, so the dialog text matches the
        // supplier being deleted.
        RaisePropertyChanged(nameof(ShowDeleteSupplierConfirmation));
        RaisePropertyChanged(nameof(IsDeletingSupplier));
        RaisePropertyChanged(nameof(IsSupplierStatementOpen));
        RaisePropertyChanged(nameof(IsLoadingSupplierStatement));
        RaisePropertyChanged(nameof(ShowSupplierStatementContent));
        RaisePropertyChanged(nameof(ShowSupplierStatementEmptyState));
        RaisePropertyChanged(nameof(ActiveSupplierStatement));
        RaisePropertyChanged(nameof(HasSupplierRows));
        RaisePropertyChanged(nameof(ShowSuppliersEmptyState));
        RaisePropertyChanged(nameof(CanManageSuppliers));
        RaisePropertyChanged(nameof(IsEditingSupplier));
        RaisePropertyChanged(nameof(SelectedSupplierStatusOption));
        RaisePropertyChanged(nameof(SupplierComposerTitle));
        RaisePropertyChanged(nameof(SupplierComposerSubtitle));
        RaisePropertyChanged(nameof(CanSaveSupplier));
        RaisePropertyChanged(nameof(SaveSupplierButtonText));
        RaisePropertyChanged(nameof(ShowSaveSupplierIcon));
        RaisePropertyChanged(nameof(PendingDeleteSupplier));
        RaisePropertyChanged(nameof(DeleteSupplierTitle));
        RaisePropertyChanged(nameof(DeleteSupplierMessage));
        RaisePropertyChanged(nameof(DeleteSupplierButtonText));
        RaisePropertyChanged(nameof(ShowDeleteSupplierIcon));
        RaisePropertyChanged(nameof(SupplierShowingText));
        RaisePropertyChanged(nameof(SupplierTotalPages));
        RaisePropertyChanged(nameof(SupplierPageLabel));
        RaisePropertyChanged(nameof(CanGoPreviousSupplierPage));
        RaisePropertyChanged(nameof(CanGoNextSupplierPage));
        // The statement, edit and delete commands are raised with the list and paging commands in
        // the same pass.
        _filterSuppliersCommand.RaiseCanExecuteChanged();
        _newSupplierCommand.RaiseCanExecuteChanged();
        _closeSupplierComposerCommand.RaiseCanExecuteChanged();
        _saveSupplierCommand.RaiseCanExecuteChanged();
        _viewSupplierStatementCommand.RaiseCanExecuteChanged();
        _backToSuppliersCommand.RaiseCanExecuteChanged();
        _editSupplierCommand.RaiseCanExecuteChanged();
        _deleteSupplierCommand.RaiseCanExecuteChanged();
        _confirmDeleteSupplierCommand.RaiseCanExecuteChanged();
        _cancelDeleteSupplierCommand.RaiseCanExecuteChanged();
        _previousSupplierPageCommand.RaiseCanExecuteChanged();
        _nextSupplierPageCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Raises the expenses module's loading, composer and delete-confirmation state, the selected
    /// and pending-delete rows, the period total and paging, then its nine commands.
    /// </summary>
    private void RaiseExpenseProperties()
    {
        RaisePropertyChanged(nameof(IsExpensesModule));
        RaisePropertyChanged(nameof(IsExpensesLoading));
        RaisePropertyChanged(nameof(ShowExpenseComposer));
        RaisePropertyChanged(nameof(IsSavingExpense));
        RaisePropertyChanged(nameof(ShowDeleteExpenseConfirmation));
        RaisePropertyChanged(nameof(IsDeletingExpense));
        RaisePropertyChanged(nameof(SelectedExpenseRow));
        RaisePropertyChanged(nameof(PendingDeleteExpense));
        RaisePropertyChanged(nameof(HasExpenseRows));
        RaisePropertyChanged(nameof(ShowExpensesEmptyState));
        RaisePropertyChanged(nameof(CanManageExpenses));
        // The period total and its display text are raised together, so the number and its
        // formatted label always agree.
        RaisePropertyChanged(nameof(ExpensePeriodTotal));
        RaisePropertyChanged(nameof(ExpensePeriodTotalDisplay));
        RaisePropertyChanged(nameof(CanSaveExpense));
        RaisePropertyChanged(nameof(SaveExpenseButtonText));
        RaisePropertyChanged(nameof(ShowSaveExpenseIcon));
        RaisePropertyChanged(nameof(DeleteExpenseTitle));
        RaisePropertyChanged(nameof(DeleteExpenseMessage));
        RaisePropertyChanged(nameof(DeleteExpenseButtonText));
        RaisePropertyChanged(nameof(ShowDeleteExpenseIcon));
        RaisePropertyChanged(nameof(ExpenseShowingText));
        RaisePropertyChanged(nameof(ExpenseTotalPages));
        RaisePropertyChanged(nameof(ExpensePageLabel));
        RaisePropertyChanged(nameof(CanGoPreviousExpensePage));
        RaisePropertyChanged(nameof(CanGoNextExpensePage));
        // The delete confirm and cancel commands are raised with the rest, so the confirmation
        // buttons follow the pending-delete state.
        _filterExpensesCommand.RaiseCanExecuteChanged();
        _newExpenseCommand.RaiseCanExecuteChanged();
        _closeExpenseComposerCommand.RaiseCanExecuteChanged();
        _saveExpenseCommand.RaiseCanExecuteChanged();
        _deleteExpenseCommand.RaiseCanExecuteChanged();
        _confirmDeleteExpenseCommand.RaiseCanExecuteChanged();
        _cancelDeleteExpenseCommand.RaiseCanExecuteChanged();
        _previousExpensePageCommand.RaiseCanExecuteChanged();
        _nextExpensePageCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Raises the payments module's composer, selection, party and method bindings, its summary
    /// figures and paging, then its seven commands. Receiving a payment and paying a supplier have
    /// separate commands but share one composer and one save command.
    /// </summary>
    private void RaisePaymentProperties()
    {
        RaisePropertyChanged(nameof(IsPaymentsModule));
        RaisePropertyChanged(nameof(IsPaymentsLoading));
        RaisePropertyChanged(nameof(ShowPaymentComposer));
        RaisePropertyChanged(nameof(IsSavingPayment));
        RaisePropertyChanged(nameof(SelectedPaymentRow));
        RaisePropertyChanged(nameof(SelectedPaymentParty));
        RaisePropertyChanged(nameof(SelectedPaymentMethodOption));
        RaisePropertyChanged(nameof(HasPaymentRows));
        RaisePropertyChanged(nameof(ShowPaymentsEmptyState));
        RaisePropertyChanged(nameof(CanManagePayments));
        RaisePropertyChanged(nameof(CanSavePayment));
        RaisePropertyChanged(nameof(PaymentComposerTitle));
        RaisePropertyChanged(nameof(PaymentComposerSubtitle));
        RaisePropertyChanged(nameof(SavePaymentButtonText));
        RaisePropertyChanged(nameof(ShowSavePaymentIcon));
        // The supplier-payment, expense, revenue-after-supplier and profit-after-expenses figures
        // are raised in one group, so the summary cards refresh together.
        RaisePropertyChanged(nameof(SupplierPaymentsValue));
        RaisePropertyChanged(nameof(SupplierPaymentsSubtitle));
        RaisePropertyChanged(nameof(PaymentExpensesValue));
        RaisePropertyChanged(nameof(RevenueAfterSupplierValue));
        RaisePropertyChanged(nameof(ProfitAfterExpensesValue));
        RaisePropertyChanged(nameof(PaymentShowingText));
        RaisePropertyChanged(nameof(PaymentTotalPages));
        RaisePropertyChanged(nameof(PaymentPageLabel));
        RaisePropertyChanged(nameof(CanGoPreviousPaymentPage));
        RaisePropertyChanged(nameof(CanGoNextPaymentPage));
        // The page commands are raised after the page count and the previous/next flags above, so
        // the pager reflects the latest totals.
        _filterPaymentsCommand.RaiseCanExecuteChanged();
        _receivePaymentCommand.RaiseCanExecuteChanged();
        _paySupplierCommand.RaiseCanExecuteChanged();
        _closePaymentComposerCommand.RaiseCanExecuteChanged();
        _savePaymentCommand.RaiseCanExecuteChanged();
        _previousPaymentPageCommand.RaiseCanExecuteChanged();
        _nextPaymentPageCommand.RaiseCanExecuteChanged();
    }
}
