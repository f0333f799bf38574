/*
 * Turns the workspace's live state into values the screen binds to, and runs startup, navigation,
 * the guided tour and report printing. Weekly sales bars and analytics texts come from the
 * dashboard summary. Checkout totals chain from the cart: subtotal, discount, taxable amount, tax,
 * grand total, then change or remaining balance. Nearly every property is computed fresh on each
 * read, so after state changes the Raise* helpers must announce the derived names for the view to
 * update. SelectModule is the hub that navigation, startup and the tour all go through, and it
 * starts background loads for the chosen module.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Telretor.Desktop.App.Services;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Infrastructure.Services;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using Avalonia.Media;
using Telretor.Desktop.App.Localization;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Builds a new bar list on every read from the summary's parallel label and value lists. The
    /// length is the longer of the two: a missing label becomes "Day n" and a missing value becomes
    /// 0. Bars scale to a 176-unit height with an 18-unit floor, so values [50, 200] give heights
    /// 44 and 176.
    /// </summary>
    public IReadOnlyList<DashboardSalesBarViewModel> WeeklySalesBars
    {
        get
        {
            var labels = _dashboardSummary.WeeklySales.Labels;
            var values = _dashboardSummary.WeeklySales.Values;
            var count = Math.Max(labels.Count, values.Count);
            if (count == 0)
            {
                return Array.Empty<DashboardSalesBarViewModel>();
            }

            // Max() would throw on an empty list, so no values means a max of 0, and then every
            // bar gets the 18-unit floor.
            var maxValue = values.Count == 0 ? 0m : values.Max();
            // IndexOf returns the first position of the maximum, so on ties only the earliest bar
            // gets the accent brush. With no positive value, -1 means no bar is highlighted.
            var peakIndex = maxValue > 0 ? values.IndexOf(maxValue) : -1;
            var result = new List<DashboardSalesBarViewModel>(count);
            for (var index = 0; index < count; index++)
            {
                var label = index < labels.Count ? labels[index] : $"Day {index + 1}";
                var value = index < values.Count ? values[index] : 0m;
                result.Add(new DashboardSalesBarViewModel
                {
                    Label = label,
                    Value = value,
                    ValueLabel = FormatMoney(value),
                    BarHeight = maxValue <= 0 ? 18 : Math.Max(18, (double)(value / maxValue) * 176),
                    FillBrush = index == peakIndex ? _themePalette.AccentBrush : _themePalette.PrimaryBrush
                });
            }

            return result;
        }
    }

    /// <summary>
    /// Reads WeeklySalesBars twice, directly and through AnalyticsPeakLabel, so the bar list is
    /// rebuilt twice per read.
    /// </summary>
    public string AnalyticsSummary
        => $"Weekly sales / {WeeklySalesBars.Count} points / peak {AnalyticsPeakLabel}";

    /// <summary>
    /// Sums only the raw values, so padded "Day n" bars add nothing, and an empty list formats as
    /// zero.
    /// </summary>
    public string AnalyticsTotalSalesValue
        => FormatMoney(_dashboardSummary.WeeklySales.Values.Sum());

    public string AnalyticsAverageSalesValue
    {
        get
        {
            var values = _dashboardSummary.WeeklySales.Values;
            // Average() throws on an empty sequence, which is why the empty case formats 0
            // explicitly.
            return values.Count == 0 ? FormatMoney(0m) : FormatMoney(values.Average());
        }
    }

    public string AnalyticsPeakLabel
    {
        get
        {
            // OrderByDescending is a stable sort, so among equal values the earliest bar wins. The
            // fallback text appears only when there are no bars at all; all-zero data still names
            // the first bar.
            var peak = WeeklySalesBars.OrderByDescending(bar => bar.Value).FirstOrDefault();
            return peak is null ? "No trend data yet" : $"{peak.Label} / {peak.ValueLabel}";
        }
    }

    public string AnalyticsLowStockSummary
        => $"{LowStockAlerts.Count} low-stock alert(s) in the current branch.";

    public bool CanUseCreditPayments => _posContext.Access.CanUseCredit;

    public bool HasCartLines => Cart.Count > 0;

    public bool ShowCartEmptyState => !HasCartLines;

    public int CartLineCount => Cart.Count;

    public string CartSummary
        => HasCartLines
            ? $"{CartLineCount} line item(s) ready for checkout."
            : "Add products from the catalog to start a transaction.";

    public bool IsPaidAmountEnabled => true;

    /// <summary>
    /// Any casing of "credit" switches the hint to the partial-payment wording.
    /// </summary>
    public string PaidAmountWatermark
        => string.Equals(SelectedPaymentMethod, "credit", StringComparison.OrdinalIgnoreCase)
            ? "Amount paid now / leave 0 for unpaid credit"
            : "Amount Tendered";

    /// <summary>
    /// The chart series and axis arrays are rebuilt on each read. The analytics axes below reuse
    /// the dashboard axis builders, so both charts share one axis layout.
    /// </summary>
    public LiveChartsCore.ISeries[] DashboardTransactionSeries => BuildDashboardTransactionSeries();

    public LiveChartsCore.SkiaSharpView.Axis[] DashboardTransactionXAxes => BuildDashboardTransactionXAxes();

    public LiveChartsCore.SkiaSharpView.Axis[] DashboardTransactionYAxes => BuildDashboardTransactionYAxes();

    public LiveChartsCore.ISeries[] AnalyticsTransactionSeries => BuildAnalyticsTransactionSeries();

    public LiveChartsCore.SkiaSharpView.Axis[] AnalyticsTransactionXAxes => BuildDashboardTransactionXAxes();

    public LiveChartsCore.SkiaSharpView.Axis[] AnalyticsTransactionYAxes => BuildDashboardTransactionYAxes();

    public string ProductDetailsTitle => ActiveProductDetail?.Name ?? "Product details";

    /// <summary>
    /// Granted by the specific product permission or by the broad "all" permission.
    /// </summary>
    public bool CanEditCatalogSetup => HasAnyPermission("products.update", "all");

    public bool CanDeleteCatalogSetup => HasAnyPermission("products.delete", "all");

    public string DeleteCategoryTitle => PendingDeleteCategory is null ? "Delete category" : "Delete " + PendingDeleteCategory.Name + "?";

    public string DeleteCategoryMessage
        => PendingDeleteCategory is null
            ? "This category will be removed from the workspace catalog."
            : "This will remove " + PendingDeleteCategory.Name + ". Existing products in this category will become uncategorized.";

    public string DeleteUnitTitle => PendingDeleteUnit is null ? "Delete unit" : "Delete " + PendingDeleteUnit.Name + "?";

    public string DeleteUnitMessage
        => PendingDeleteUnit is null
            ? "This unit will be removed from the workspace catalog."
            : "This will remove " + PendingDeleteUnit.Label + ". Units already in use cannot be deleted.";

    /// <summary>
    /// A product still waiting for sync is only dropped from the offline queue, so the title says
    /// Cancel instead of Delete.
    /// </summary>
    public string DeleteProductTitle => PendingDeleteProduct is null ? "Delete product" : PendingDeleteProduct.IsPendingSync ? "Cancel " + PendingDeleteProduct.Name + "?" : "Delete " + PendingDeleteProduct.Name + "?";

    /// <summary>
    /// Picks one of three texts: a queued item is removed from the queue, offline-first mode
    /// deletes locally and queues the delete, and otherwise the delete goes straight to the hosted
    /// catalog.
    /// </summary>
    public string DeleteProductMessage
        => PendingDeleteProduct is null
            ? "This product will be removed from the workspace catalog."
            : PendingDeleteProduct.IsPendingSync
                ? "This will remove " + PendingDeleteProduct.Name + " from the offline queue. It will not be uploaded to the web workspace."
                : ShouldSaveMutationOfflineFirst()
                    ? "This will remove " + PendingDeleteProduct.Name + " locally now and queue the catalog delete for sync."
                    : "This will permanently remove " + PendingDeleteProduct.Name + " from the active workspace catalog. This action cannot be undone.";

    /// <summary>
    /// Recomputed from every cart line on each read; an empty cart gives 0.
    /// </summary>
    public decimal Subtotal => Cart.Sum(line => line.LineTotal);

    public string SubtotalDisplay => FormatMoney(Subtotal);

    /// <summary>
    /// Parsed from the free-text field on each read, so every value below that depends on the
    /// discount follows the text as it is typed.
    /// </summary>
    public decimal DiscountValue => ParseMoney(DiscountValueText);

    /// <summary>
    /// A percentage discount is a share of the subtotal; any other type is a fixed amount. Both are
    /// capped at the subtotal, and a zero or negative entry gives no discount. For a subtotal of
    /// 80: 25 percent gives 20, a fixed 100 gives 80, and 150 percent also gives 80.
    /// </summary>
    public decimal DiscountAmount
    {
        get
        {
            // The type check is a case-sensitive match against "percentage"; any other spelling
            // falls through to the fixed-amount rule.
            if (DiscountType == "percentage" && DiscountValue > 0)
            {
                return Math.Min(Subtotal, Subtotal * (DiscountValue / 100m));
            }

            return DiscountValue > 0 ? Math.Min(Subtotal, DiscountValue) : 0m;
        }
    }

    public string DiscountAmountDisplay => FormatMoney(DiscountAmount);

    public string TaxToggleLabel => $"Apply {_posContext.Settings.TaxName} ({_posContext.Settings.TaxRate:N1}%)";

    /// <summary>
    /// Offline state takes priority: either offline flag shows the offline title even when queued
    /// actions exist. Pending work is reported only when both flags are off.
    /// </summary>
    public string PosNetworkStatusTitle => IsOfflineMode || OfflineSaveModeEnabled ? "Offline mode active" : _localDatabaseStatus.PendingQueueCount > 0 ? "Online with pending sync" : "Online and synced";

    public string PosNetworkStatusSummary => $"{_localDatabaseStatus.PendingQueueCount:N0} pending offline actions";

    public IBrush PosNetworkDotBrush => IsOfflineMode || OfflineSaveModeEnabled || _localDatabaseStatus.PendingQueueCount > 0 ? _themePalette.WarningBrush : _themePalette.SuccessBrush;

    /// <summary>
    /// Floors at zero so tax never applies to a negative amount, even though the discount is
    /// already capped at the subtotal.
    /// </summary>
    public decimal TaxableAmount => Math.Max(0m, Subtotal - DiscountAmount);

    public decimal TaxAmount
    {
        get
        {
            if (!TaxEnabled)
            {
                return 0m;
            }

            // Tax applies after the discount. For a subtotal of 80, a discount of 20 and a rate of
            // 7.5: 60 × 0.075 = 4.5, so the grand total is 64.5.
            return TaxableAmount * (_posContext.Settings.TaxRate / 100m);
        }
    }

    public string TaxAmountDisplay => FormatMoney(TaxAmount);

    public decimal GrandTotal => TaxableAmount + TaxAmount;

    public string GrandTotalDisplay => FormatMoney(GrandTotal);

    public decimal PaidAmount => ParseMoney(PaidAmountText);

    /// <summary>
    /// Change and remaining balance exclude each other: against 64.5, paying 70 gives change 5.5
    /// and remaining 0, and paying 50 gives change 0 and remaining 14.5.
    /// </summary>
    public decimal ChangeAmount => Math.Max(0m, PaidAmount - GrandTotal);

    public string ChangeAmountDisplay => FormatMoney(ChangeAmount);

    public decimal RemainingBalance => Math.Max(0m, GrandTotal - PaidAmount);

    public string RemainingBalanceDisplay => FormatMoney(RemainingBalance);

    /// <summary>
    /// Loads local state first (printer settings, cached catalog context, local collections) so the
    /// screen works with no network. Hosted refresh and the forced catalog reload run only when the
    /// workstation is not local-only and hosted calls are allowed.
    /// </summary>
    public async Task InitializeAsync()
    {
        await LoadWorkstationPrinterSettingsAsync();
        await ApplyCachedOrFallbackCatalogContextAsync();
        await LoadLocalCollectionsAsync();

        if (!ShouldStayLocalOnly && CanAttemptHostedOperations())
        {
            await RefreshAsync();
            await EnsureCatalogContextLoadedAsync(force: true);
        }

        // The heartbeat also needs a registered device on the session, on top of the hosted-mode
        // conditions.
        if (Session.Device is not null && !ShouldStayLocalOnly && CanAttemptHostedOperations())
        {
            await RefreshHeartbeatAsync();
        }

        // One automatic probe replaces the start text of the connection status; in local-only mode
        // it reports the offline state without a network call.
        await ProbeHostedConnectionAsync();
    }

    private void BuildShellCollections()
    {
        NavigationSections.Clear();
        // Rebuilds both collections from the shell, skipping null sections and memberships and
        // replacing missing keys or labels with empty strings.
        foreach (var section in (_shell.Navigation ?? new List<DesktopShellSectionDto>()).Where(section => section is not null))
        {
            var viewModel = new DesktopShellSectionViewModel(section.Key ?? string.Empty, section.Label ?? string.Empty, _languageCode);
            // Keeps only items whose Visible flag is true; null items drop out through the
            // null-conditional check.
            foreach (var item in section.Items.Where(item => item?.Visible == true))
            {
                viewModel.Items.Add(new DesktopShellItemViewModel(item, _themePalette, _languageCode));
            }

            NavigationSections.Add(viewModel);
        }

        Memberships.Clear();
        foreach (var membership in (_shell.Memberships ?? new List<WorkspaceMembershipChoiceDto>()).Where(membership => membership is not null))
        {
            Memberships.Add(new WorkspaceMembershipBadgeViewModel(membership));
        }

        // Re-applied after the membership list is rebuilt so the filter matches the new entries.
        RefreshMembershipFilter();
    }

    private string T(string key, string fallback)
        => TelretorLocalization.T(_languageCode, key, fallback);

    /// <summary>
    /// Option labels are translated into the current UI language, while the values stay the fixed
    /// codes "en" and "ha".
    /// </summary>
    private ObservableCollection<CatalogOptionViewModel> BuildLanguageOptions()
        => new(
        [
            new CatalogOptionViewModel("en", TelretorLocalization.T(_languageCode, "language.english", "English")),
            new CatalogOptionViewModel("ha", TelretorLocalization.T(_languageCode, "language.hausa", "Hausa"))
        ]);

    private void RefreshLanguageOptions()
    {
        LanguageOptions.Clear();
        foreach (var option in BuildLanguageOptions())
        {
            LanguageOptions.Add(option);
        }

        // Sets the backing field directly, then raises the change by hand. It becomes null when
        // the current code matches no option.
        _selectedLanguageOption = LanguageOptions.FirstOrDefault(option => string.Equals(option.Value, _languageCode, StringComparison.OrdinalIgnoreCase));
        RaisePropertyChanged(nameof(SelectedLanguageOption));
    }

    /// <summary>
    /// Pushes the current language into every navigation section and item. It then refreshes the
    /// status text from the selected module, whose description may now be translated, and
    /// re-announces the language-dependent labels.
    /// </summary>
    private void ApplyCurrentLanguage()
    {
        foreach (var section in NavigationSections)
        {
            section.ApplyLanguage(_languageCode);
            foreach (var item in section.Items)
            {
                item.ApplyLanguage(_languageCode);
            }
        }

        if (SelectedModule is not null)
        {
            StatusMessage = SelectedModule.Description;
        }

        WorkstationSettingsStatus = T("language.settings.saved", "Desktop language updated.");
        RaiseLanguageProperties();
    }

    /// <summary>
    /// These labels are computed from the language code, so the view only re-reads them when these
    /// notifications fire after a language change.
    /// </summary>
    private void RaiseLanguageProperties()
    {
        RaisePropertyChanged(nameof(HostModeSummary));
        RaisePropertyChanged(nameof(LanguageSettingsTitle));
        RaisePropertyChanged(nameof(CurrentLanguageLabel));
        RaisePropertyChanged(nameof(LanguageSettingsHelp));
        RaisePropertyChanged(nameof(DeviceIdentityLabel));
        RaisePropertyChanged(nameof(WorkspaceContextLabel));
        RaisePropertyChanged(nameof(PrinterDefaultsLabel));
        RaisePropertyChanged(nameof(PrinterDefaultsHelp));
        RaisePropertyChanged(nameof(WindowsPrinterLabel));
        RaisePropertyChanged(nameof(ReceiptWidthLabel));
        RaisePropertyChanged(nameof(AutoPrintLabel));
        RaisePropertyChanged(nameof(RefreshPrintersLabel));
        RaisePropertyChanged(nameof(NoPrinterDetectedLabel));
        RaisePropertyChanged(nameof(NoPrinterDetectedHelp));
        RaisePropertyChanged(nameof(SelectedPrinterLabel));
        RaisePropertyChanged(nameof(BluetoothNativePrintLabel));
        RaisePropertyChanged(nameof(PrintingHelpText));
        RaisePropertyChanged(nameof(OperationalReadinessLabel));
        RaisePropertyChanged(nameof(SwitchWorkspaceLabel));
        RaisePropertyChanged(nameof(TourLabel));
        RaisePropertyChanged(nameof(SignOutLabel));
        RaisePropertyChanged(nameof(SelectedPrinterSummary));
        RaisePropertyChanged(nameof(SelectedPrinterDetailSummary));
        RaisePropertyChanged(nameof(ReceiptWidthSummary));
        RaisePropertyChanged(nameof(AutoPrintSummary));
        RaisePropertyChanged(nameof(PrinterPairingSummary));
        RaisePropertyChanged(nameof(SaveWorkstationSettingsButtonText));
        RaisePropertyChanged(nameof(PrintWorkstationTestButtonText));
        RaisePropertyChanged(nameof(AboutDesktopTitle));
        RaisePropertyChanged(nameof(AboutDesktopHelp));
        RaisePropertyChanged(nameof(AboutVersionLabel));
        RaisePropertyChanged(nameof(CheckForUpdatesTitle));
        RaisePropertyChanged(nameof(CheckForUpdatesHelp));
        RaisePropertyChanged(nameof(CheckForUpdatesButtonText));
        RaisePropertyChanged(nameof(UpdateBadgeText));
    }

    /// <summary>
    /// Raised after an update check so the badge, button text, icon and download details are
    /// re-read together.
    /// </summary>
    private void RaiseUpdateProperties()
    {
        RaisePropertyChanged(nameof(LatestUpdateVersionText));
        RaisePropertyChanged(nameof(UpdateDownloadUrl));
        RaisePropertyChanged(nameof(UpdateReleaseNotes));
        RaisePropertyChanged(nameof(HasUpdateDownloadUrl));
        RaisePropertyChanged(nameof(HasUpdateReleaseNotes));
        RaisePropertyChanged(nameof(UpdateBadgeText));
        RaisePropertyChanged(nameof(CheckForUpdatesButtonText));
        RaisePropertyChanged(nameof(ShowCheckForUpdatesIcon));
    }

    private void SelectInitialModule()
    {
        // A blank default key falls back to "dashboard". If that key is not visible either, the
        // first item of the first section is used, and nothing is selected when there are no
        // items.
        var requestedKey = string.IsNullOrWhiteSpace(_shell.DefaultModuleKey) ? "dashboard" : _shell.DefaultModuleKey;
        var fallback = NavigationSections.SelectMany(section => section.Items).FirstOrDefault();
        var initial = NavigationSections.SelectMany(section => section.Items)
                          .FirstOrDefault(item => string.Equals(item.Key, requestedKey, StringComparison.OrdinalIgnoreCase))
            ?? fallback;

        if (initial is not null)
        {
            SelectModule(initial);
        }
    }

    /// <summary>
    /// The central navigation step, used by startup, the tour and user clicks. Null is ignored.
    /// Each list-based module then starts its load without awaiting, asking for a page reset only
    /// while its rows are still empty.
    /// </summary>
    private void SelectModule(DesktopShellItemViewModel? item)
    {
        if (item is null)
        {
            return;
        }

        foreach (var entry in NavigationSections.SelectMany(section => section.Items))
        {
            // Reference equality marks exactly the passed instance as selected and clears all the
            // others.
            entry.IsSelected = ReferenceEquals(entry, item);
        }

        SelectedModule = item;
        StatusMessage = item.Description;

        if (IsSalesHistoryModule && !IsSaleDetailsOpen)
        {
            // The task is discarded, so the module switch returns at once while the history loads
            // in the background.
            _ = LoadSalesHistoryAsync(SalesHistoryRows.Count == 0);
        }

        if (IsPurchasesModule && IsPurchaseListOpen)
        {
            _ = LoadPurchasesAsync(PurchaseRows.Count == 0);
        }

        if (IsSuppliersModule && IsSuppliersListOpen)
        {
            _ = LoadSuppliersAsync(SupplierRows.Count == 0);
        }

        if (IsExpensesModule)
        {
            _ = LoadExpensesAsync(ExpenseRows.Count == 0);
        }

        if (IsPaymentsModule)
        {
            _ = LoadPaymentsAsync(PaymentRows.Count == 0);
        }

        if (IsTransfersModule && IsTransferListOpen)
        {
            _ = LoadTransfersAsync(TransferRows.Count == 0);
        }

        if (IsReportsModule)
        {
            // Reports and catalog loads fetch sources only when the workstation is not local-only.
            _ = RefreshReportsAsync(!ShouldStayLocalOnly);
        }

        if (IsProductsModule || IsCategoriesModule || IsUnitsModule)
        {
            _ = EnsureCatalogContextLoadedAsync(!ShouldStayLocalOnly);
        }
    }

    /// <summary>
    /// Always starts with a welcome step whose module key is empty. Each later step is added only
    /// when its module is visible to this role, in the fixed order listed.
    /// </summary>
    private void BuildTourSteps()
    {
        _tourSteps.Clear();
        _tourSteps.Add(new TourStepViewModel("Welcome to Telretor", "This tour will guide you through the key daily-operation areas. Use Next to continue or Skip to exit anytime.", "compass", string.Empty));

        AddTourStepIfModuleExists(
            "dashboard",
            "Dashboard",
            "Start here for today’s sales, readiness, sync state, stock alerts, and branch visibility.",
            "layout-dashboard");
        AddTourStepIfModuleExists(
            "pos",
            "POS (Point of Sale)",
            "Use POS to serve customers, scan products, capture tender, hold sales, and print receipts quickly.",
            "shopping-cart");
        AddTourStepIfModuleExists(
            "sales_history",
            "Sales",
            "Review invoices, record payments, print receipts, and void sales when your role is allowed.",
            "receipt");
        AddTourStepIfModuleExists(
            "products",
            "Products",
            "Add products, prices, barcodes, categories, units, and keep the POS catalog accurate.",
            "package");
        AddTourStepIfModuleExists(
            "inventory_lookup",
            "Inventory",
            "Check stock, view movement history, adjust stock where permitted, and spot low-stock items.",
            "store");
        AddTourStepIfModuleExists(
            "reports",
            "Reports",
            "Open sales, inventory, product, cashier, and consolidated reports, then print or export them.",
            "trending-up");
        AddTourStepIfModuleExists(
            "sync_monitor",
            "Sync Center",
            "Track queued offline work, upload/download changes, retry failures, and confirm the workstation is in sync.",
            "refresh-cw");
        AddTourStepIfModuleExists(
            "workstation_settings",
            "Settings",
            "Set printer defaults, receipt width, scanner behavior, offline preference, and workstation details.",
            "settings-2");
    }

    private void AddTourStepIfModuleExists(string moduleKey, string title, string text, string icon)
    {
        if (FindNavigationItem(moduleKey) is null)
        {
            return;
        }

        _tourSteps.Add(new TourStepViewModel(title, text, icon, moduleKey));
    }

    /// <summary>
    /// Case-insensitive key lookup across all sections that returns the first match, or null.
    /// </summary>
    private DesktopShellItemViewModel? FindNavigationItem(string moduleKey)
        => NavigationSections.SelectMany(section => section.Items)
            .FirstOrDefault(item => string.Equals(item.Key, moduleKey, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Steps are built on the first start and reused by later tours.
    /// </summary>
    private void StartWorkspaceTour()
    {
        if (_tourSteps.Count == 0)
        {
            BuildTourSteps();
        }

        if (_tourSteps.Count == 0)
        {
            ShowErrorNotification("No visible workstation modules are available for this role.", "Tour unavailable");
            return;
        }

        // Every start restarts at the first step, whatever step the last tour reached.
        _tourStepIndex = 0;
        ShowWorkspaceTour = true;
        ApplyCurrentTourStep();
    }

    private void PreviousTourStep()
    {
        if (!ShowWorkspaceTour || _tourStepIndex <= 0)
        {
            return;
        }

        _tourStepIndex--;
        ApplyCurrentTourStep();
    }

    private void NextTourStep()
    {
        if (!ShowWorkspaceTour)
        {
            return;
        }

        // On the last step, Next closes the tour instead of advancing, which keeps the index
        // inside the step list.
        if (_tourStepIndex >= _tourSteps.Count - 1)
        {
            CloseWorkspaceTour();
            return;
        }

        _tourStepIndex++;
        ApplyCurrentTourStep();
    }

    private void CloseWorkspaceTour()
    {
        ShowWorkspaceTour = false;
    }

    /// <summary>
    /// The welcome step has an empty key, so it leaves the current module alone. Other steps
    /// navigate through SelectModule, which also starts that module's data loads.
    /// </summary>
    private void ApplyCurrentTourStep()
    {
        var moduleKey = CurrentTourStep.ModuleKey;
        if (!string.IsNullOrWhiteSpace(moduleKey))
        {
            SelectModule(FindNavigationItem(moduleKey));
        }

        RaiseTourProperties();
    }

    /// <summary>
    /// Besides the bound properties, the three tour commands must re-check CanExecute so the
    /// buttons enable and disable with the new index.
    /// </summary>
    private void RaiseTourProperties()
    {
        RaisePropertyChanged(nameof(CurrentTourStep));
        RaisePropertyChanged(nameof(TourProgressText));
        RaisePropertyChanged(nameof(TourProgressPercent));
        RaisePropertyChanged(nameof(CanGoPreviousTourStep));
        RaisePropertyChanged(nameof(TourPrimaryButtonText));
        _previousTourCommand.RaiseCanExecuteChanged();
        _nextTourCommand.RaiseCanExecuteChanged();
        _skipTourCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Opening a card sets the active key before refreshing, so the refresh status names the opened
    /// report.
    /// </summary>
    private async Task OpenReportAsync(ReportCardViewModel? report)
    {
        if (report is null)
        {
            return;
        }

        ActiveReportKey = report.Key;
        await RefreshReportsAsync(!ShouldStayLocalOnly);
    }

    private void BackToReports()
    {
        // An empty key returns the view to the report list.
        ActiveReportKey = string.Empty;
        StatusMessage = "Choose a report to open.";
    }

    /// <summary>
    /// In hosted mode this awaits each source in turn, loading only the collections that are still
    /// empty, so data already loaded is reused. It then fills in a default category filter and
    /// re-announces the report values.
    /// </summary>
    private async Task RefreshReportsAsync(bool loadSources)
    {
        try
        {
            if (loadSources && !ShouldStayLocalOnly && CanAttemptHostedOperations())
            {
                await EnsureCatalogContextLoadedAsync(force: false);

                if (SalesHistoryRows.Count == 0)
                {
                    await LoadSalesHistoryAsync(resetPage: true);
                }

                if (ExpenseRows.Count == 0)
                {
                    await LoadExpensesAsync(resetPage: true);
                }

                if (PaymentRows.Count == 0)
                {
                    await LoadPaymentsAsync(resetPage: true);
                }

                if (PurchaseRows.Count == 0)
                {
                    await LoadPurchasesAsync(resetPage: true);
                }

                if (SupplierRows.Count == 0)
                {
                    await LoadSuppliersAsync(resetPage: true);
                }
            }

            // Defaults the category filter to the first option only when none is chosen, so the
            // user's choice is kept.
            if (SelectedReportCategoryFilter is null && ProductCategoryFilters.Count > 0)
            {
                SelectedReportCategoryFilter = ProductCategoryFilters.FirstOrDefault();
            }

            RaiseReportProperties();
            StatusMessage = string.IsNullOrWhiteSpace(ActiveReportKey)
                ? "Reports are ready from cached workstation data."
                : ActiveReportTitle + " refreshed from " + (ShouldStayLocalOnly ? "local cache" : "available workspace data") + ".";
        }
        catch (Exception exception)
        {
            // Failures that count as the hosted server being unreachable switch the workstation to
            // offline and keep showing cached data. Any other failure shows an error notification.
            if (ShouldUseLocalFallback(exception))
            {
                SetOperationalConnectivity(false);
                RaiseReportProperties();
                StatusMessage = "Reports are using cached workstation data because the hosted server is unavailable.";
                return;
            }

            ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "Reports could not be refreshed."), "Reports unavailable");
        }
    }

    /// <summary>
    /// Does nothing unless a report detail is open. The busy flag is set before the document is
    /// built and cleared in finally, so it resets even when the preview fails.
    /// </summary>
    private async Task PrintActiveReportAsync()
    {
        if (!IsReportDetailOpen)
        {
            return;
        }

        try
        {
            IsPreparingPrintPreview = true;
            var document = BuildActiveReportPrintDocument();
            await _printService.OpenReportPdfAsync(
                document,
                CreateCurrentPrinterProfile());
            StatusMessage = ActiveReportTitle + " print preview opened.";
        }
        catch (Exception exception)
        {
            ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "The report print preview could not be opened."), "Report print unavailable");
        }
        finally
        {
            IsPreparingPrintPreview = false;
        }
    }

    private ReportPrintDocument BuildActiveReportPrintDocument()
    {
        // The primary table is always included, even with no rows. The secondary and tertiary
        // tables are added only when they have rows.
        var tables = new List<ReportPrintTable>
        {
            BuildReportPrintTable(ReportTableKind.Primary, ReportPrimaryTableTitle, ReportRows)
        };

        if (ReportSecondaryRows.Count > 0)
        {
            tables.Add(BuildReportPrintTable(ReportTableKind.Secondary, ReportSecondaryTableTitle, ReportSecondaryRows));
        }

        if (ReportTertiaryRows.Count > 0)
        {
            tables.Add(BuildReportPrintTable(ReportTableKind.Tertiary, ReportTertiaryTableTitle, ReportTertiaryRows));
        }

        var companyAddress = string.Empty;
        // TryGetValue sets the out value to null when the key is missing, which is why the result
        // is coalesced to an empty string below.
        Configuration.Settings.TryGetValue("company_address", out companyAddress);

        // The document name carries a local timestamp to the minute. The generated-at text uses
        // the invariant culture, so day and month names stay English whatever the machine's
        // culture. The report metrics are copied into print metrics.
        return new ReportPrintDocument
        {
            DocumentName = $"{WorkspaceName}_{ActiveReportTitle}_{DateTime.Now:yyyyMMdd_HHmm}",
            Title = ActiveReportTitle,
            Subtitle = $"{CurrentWorkspaceSummary} / {ReportFilterSummary}",
            WorkspaceName = WorkspaceName,
            BranchName = BranchName,
            GeneratedBy = UserDisplayName,
            GeneratedAt = DateTime.Now.ToString("ddd, MMM d, yyyy hh:mm tt", CultureInfo.InvariantCulture),
            CompanyName = WorkspaceName,
            CompanyAddress = companyAddress ?? string.Empty,
            CompanyPhone = Configuration.Branding.SupportPhone ?? string.Empty,
            FooterText = FooterText,
            PoweredByText = Configuration.DocumentBranding.ReceiptPoweredByText,
            Metrics = ReportMetrics
                .Select(metric => new ReportPrintMetric
                {
                    Label = metric.Label,
                    Value = metric.Value
                })
                .ToList(),
            Tables = tables
        };
    }
}
