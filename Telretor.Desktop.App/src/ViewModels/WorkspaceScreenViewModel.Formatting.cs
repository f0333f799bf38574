/*
 * Shared helpers for the workspace view model: batches of change notifications, locally generated
 * reference numbers, in-memory paging, date, money and CSV formatting, permission checks,
 * payment-tile brushes and the report card list. The paging helpers share one page formula, so
 * PopulatePage, CanChangePage and BuildShowingText agree on page counts and item ranges for the
 * same total and page size. The Raise methods only notify; callers change state first and then
 * call them, so bindings and command CanExecute checks re-read the new values. The reference
 * builders combine part of the device identifier with a UTC timestamp taken to the second.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Media;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Re-raises every transfer-screen property and command state in one pass. Bindings refresh
    /// only the names raised here, so a new transfer-bound property or command must be added to
    /// this list.
    /// </summary>
    private void RaiseTransferProperties()
    {
        RaisePropertyChanged(nameof(IsTransfersModule));
        RaisePropertyChanged(nameof(IsTransferListOpen));
        RaisePropertyChanged(nameof(IsTransfersLoading));
        RaisePropertyChanged(nameof(ShowTransferComposer));
        RaisePropertyChanged(nameof(IsSavingTransfer));
        RaisePropertyChanged(nameof(ShowTransferDetails));
        RaisePropertyChanged(nameof(IsLoadingTransferDetails));
        RaisePropertyChanged(nameof(IsRunningTransferAction));
        RaisePropertyChanged(nameof(SelectedTransferRow));
        RaisePropertyChanged(nameof(SelectedTransferStatusOption));
        RaisePropertyChanged(nameof(SelectedTransferSourceBranch));
        RaisePropertyChanged(nameof(SelectedTransferDestinationBranch));
        RaisePropertyChanged(nameof(SelectedTransferProduct));
        RaisePropertyChanged(nameof(ActiveTransferDetails));
        RaisePropertyChanged(nameof(ShowTransferDetailsItemsEmptyState));
        RaisePropertyChanged(nameof(HasTransferRows));
        RaisePropertyChanged(nameof(ShowTransfersEmptyState));
        RaisePropertyChanged(nameof(CanRequestTransfers));
        RaisePropertyChanged(nameof(CanSaveTransfer));
        RaisePropertyChanged(nameof(SaveTransferButtonText));
        RaisePropertyChanged(nameof(ShowSaveTransferIcon));
        RaisePropertyChanged(nameof(TransferShowingText));
        RaisePropertyChanged(nameof(TransferTotalPages));
        RaisePropertyChanged(nameof(TransferPageLabel));
        RaisePropertyChanged(nameof(CanGoPreviousTransferPage));
        RaisePropertyChanged(nameof(CanGoNextTransferPage));
        // Property notifications come first, then the commands re-query CanExecute, which can
        // depend on the same state.
        _filterTransfersCommand.RaiseCanExecuteChanged();
        _newTransferCommand.RaiseCanExecuteChanged();
        _closeTransferComposerCommand.RaiseCanExecuteChanged();
        _saveTransferCommand.RaiseCanExecuteChanged();
        _addTransferItemCommand.RaiseCanExecuteChanged();
        _removeTransferItemCommand.RaiseCanExecuteChanged();
        _viewTransferCommand.RaiseCanExecuteChanged();
        _closeTransferDetailsCommand.RaiseCanExecuteChanged();
        _transferActionCommand.RaiseCanExecuteChanged();
        _previousTransferPageCommand.RaiseCanExecuteChanged();
        _nextTransferPageCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Raised after the active module changes. IsTransfersModule and IsTransferListOpen also appear
    /// in RaiseTransferProperties, so either call refreshes them.
    /// </summary>
    private void RaiseShellProperties()
    {
        RaisePropertyChanged(nameof(CurrentModuleTitle));
        RaisePropertyChanged(nameof(CurrentModuleDescription));
        RaisePropertyChanged(nameof(IsEmbeddedModuleActive));
        RaisePropertyChanged(nameof(IsDesktopModuleActive));
        RaisePropertyChanged(nameof(ActiveDesktopModuleKey));
        RaisePropertyChanged(nameof(IsDashboardModule));
        RaisePropertyChanged(nameof(IsPosModule));
        RaisePropertyChanged(nameof(ShowStandardModuleHeader));
        RaisePropertyChanged(nameof(ShowStandardShellFooter));
        RaisePropertyChanged(nameof(IsProductsModule));
        RaisePropertyChanged(nameof(IsCategoriesModule));
        RaisePropertyChanged(nameof(IsUnitsModule));
        RaisePropertyChanged(nameof(IsInventoryLookupModule));
        RaisePropertyChanged(nameof(IsCustomersModule));
        RaisePropertyChanged(nameof(IsCustomersListOpen));
        RaisePropertyChanged(nameof(ShowCustomerStatementModule));
        RaisePropertyChanged(nameof(IsSalesHistoryModule));
        RaisePropertyChanged(nameof(IsReceiptCenterModule));
        RaisePropertyChanged(nameof(IsSyncMonitorModule));
        RaisePropertyChanged(nameof(IsActivitySummaryModule));
        RaisePropertyChanged(nameof(IsWorkstationSettingsModule));
        RaisePropertyChanged(nameof(IsAdminOverviewModule));
        RaisePropertyChanged(nameof(IsAdminUsersModule));
        RaisePropertyChanged(nameof(IsAdminSubscriptionModule));
        RaisePropertyChanged(nameof(IsAnalyticsModule));
        RaisePropertyChanged(nameof(IsPurchasesModule));
        RaisePropertyChanged(nameof(IsSuppliersModule));
        RaisePropertyChanged(nameof(IsExpensesModule));
        RaisePropertyChanged(nameof(IsPaymentsModule));
        RaisePropertyChanged(nameof(IsTransfersModule));
        RaisePropertyChanged(nameof(IsTransferListOpen));
        RaisePropertyChanged(nameof(IsReportsModule));
        RaisePropertyChanged(nameof(IsGenericNativeModule));
        RaisePropertyChanged(nameof(GenericModuleSummary));
    }

    /// <summary>
    /// Uses the device UUID with dashes removed, or a fresh random GUID in "N" form when no device
    /// is set, and keeps its first 8 characters in upper case. A UUID beginning "3f9c2a71-" gives
    /// "OFF-3F9C2A71-" plus a 14-digit UTC timestamp. The identifier must have at least 8
    /// characters after dash removal, or the range slice throws.
    /// </summary>
    private string BuildOfflineReference()
    {
        var deviceId = (Session.Device?.Uuid ?? Guid.NewGuid().ToString("N")).Replace("-", string.Empty);
        var suffix = deviceId[..8].ToUpperInvariant();
        return $"OFF-{suffix}-{DateTime.UtcNow:yyyyMMddHHmmss}";
    }

    /// <summary>
    /// Same scheme as BuildOfflineReference, but with a 6-character device part and the EXP prefix.
    /// Two calls on one device in the same second give the same text.
    /// </summary>
    private string BuildLocalExpenseReference()
    {
        var deviceId = (Session.Device?.Uuid ?? Guid.NewGuid().ToString("N")).Replace("-", string.Empty);
        var suffix = deviceId[..6].ToUpperInvariant();
        return $"EXP-{suffix}-{DateTime.UtcNow:yyyyMMddHHmmss}";
    }

    /// <summary>
    /// Incoming payments get PAY and all others get SUP. The device part and timestamp follow the
    /// other local reference builders.
    /// </summary>
    private string BuildLocalPaymentReference(bool isIncoming)
    {
        var deviceId = (Session.Device?.Uuid ?? Guid.NewGuid().ToString("N")).Replace("-", string.Empty);
        var suffix = deviceId[..6].ToUpperInvariant();
        var prefix = isIncoming ? "PAY" : "SUP";
        return $"{prefix}-{suffix}-{DateTime.UtcNow:yyyyMMddHHmmss}";
    }

    /// <summary>
    /// Transfer numbers follow the expense scheme: 6 device characters and a UTC timestamp to the
    /// second, with a TRF prefix.
    /// </summary>
    private string BuildLocalTransferNumber()
    {
        var deviceId = (Session.Device?.Uuid ?? Guid.NewGuid().ToString("N")).Replace("-", string.Empty);
        var suffix = deviceId[..6].ToUpperInvariant();
        return $"TRF-{suffix}-{DateTime.UtcNow:yyyyMMddHHmmss}";
    }

    /// <summary>
    /// Converts to local time before taking the date, so the calendar day matches the user's clock.
    /// For example, 23:30 at +00:00 becomes the next day on a UTC+1 machine.
    /// </summary>
    private static string FormatDateForApi(DateTimeOffset date)
    {
        return date.LocalDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The "all" permission grants everything. Otherwise any one match is enough, ignoring case.
    /// With no arguments and no "all", the result is false.
    /// </summary>
    private bool HasAnyPermission(params string[] permissions)
    {
        if (Session.User.Permissions.Contains("all", StringComparer.OrdinalIgnoreCase))
        {
            return true;
        }

        return permissions.Any(permission =>
            Session.User.Permissions.Contains(permission, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Blank input falls back to the fallback text. Underscores and dashes become spaces. The text
    /// is lowercased first because ToTitleCase leaves all-capital words unchanged, so
    /// "STOCK_in-out" becomes "Stock In Out".
    /// </summary>
    private static string HumanizeLabel(string value, string fallback)
    {
        var normalized = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        normalized = normalized.Replace('_', ' ').Replace('-', ' ');
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(normalized.ToLowerInvariant());
    }

    private static string? TrimToNull(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// Known types are matched after trimming and ignoring case. Anything else is humanized, so
    /// "bulk_pack" shows "Bulk Pack", and null or blank shows "Custom".
    /// </summary>
    private static string UnitTypeLabel(string value)
    {
        return (value ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "weight" => "Weight (kg, g, lb)",
            "volume" => "Volume (L, mL)",
            "count" => "Count (piece, dozen)",
            "length" => "Length (m, cm)",
            "custom" => "Custom (scoop, cup)",
            _ => HumanizeLabel(value, "Custom"),
        };
    }

    /// <summary>
    /// A null option fails the parse. Zero and negative sizes are rejected, but pageSize still
    /// holds the parsed number, so callers should use it only when true is returned.
    /// </summary>
    private static bool TryReadPageSize(CatalogOptionViewModel? option, out int pageSize)
    {
        return int.TryParse(option?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out pageSize) &&
               pageSize > 0;
    }

    /// <summary>
    /// Clamps currentPage through ref, so the caller's page stays valid after the source shrinks.
    /// With 45 items, perPage 20 and page 5: total pages is 3, the page clamps to 3, 40 items are
    /// skipped and 5 are shown. An empty source gives page 1 and an empty target.
    /// </summary>
    private static void PopulatePage<T>(IList<T> source, ObservableCollection<T> target, ref int currentPage, int perPage)
    {
        var pageSize = Math.Max(1, perPage);
        currentPage = Math.Clamp(currentPage, 1, CalculateTotalPages(source.Count, pageSize));
        var skip = (currentPage - 1) * pageSize;
        // The target is reused, so bound views see a clear followed by one add per item rather
        // than a new collection.
        target.Clear();
        foreach (var item in source.Skip(skip).Take(pageSize))
        {
            target.Add(item);
        }
    }

    /// <summary>
    /// Never less than 1, even for zero items, so page 1 always exists. 41 items at 20 per page
    /// gives ceil(2.05) = 3.
    /// </summary>
    private static int CalculateTotalPages(int total, int perPage)
    {
        return Math.Max(1, (int)Math.Ceiling(total / (double)Math.Max(1, perPage)));
    }

    /// <summary>
    /// At page 3 of 3, a delta of +1 gives 4 and returns false. At page 1, a delta of -1 gives 0
    /// and returns false.
    /// </summary>
    private static bool CanChangePage(int currentPage, int total, int perPage, int delta)
    {
        var nextPage = currentPage + delta;
        return nextPage >= 1 && nextPage <= CalculateTotalPages(total, perPage);
    }

    /// <summary>
    /// With total 45, page 3, perPage 20 and 5 visible, start = 41 and end = min(45, 45) = 45. The
    /// N0 format uses the current culture's digit grouping.
    /// </summary>
    private static string BuildShowingText(int total, int currentPage, int perPage, int visibleCount)
    {
        // If nothing is visible, the text reads zero entries even when total is above zero.
        if (total <= 0 || visibleCount <= 0)
        {
            return "Showing 0 to 0 of 0 entries";
        }

        var start = ((currentPage - 1) * Math.Max(1, perPage)) + 1;
        var end = Math.Min(total, start + visibleCount - 1);
        return $"Showing {start:N0} to {end:N0} of {total:N0} entries";
    }

    private static string NormalizeTableKey(string? tableKey)
    {
        return (tableKey ?? string.Empty).Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Checks run in a fixed order: missing From, then missing To, then From after To. Only the
    /// first failure is reported, and the outputs stay empty on failure. Time parts are dropped
    /// before comparing, so equal days pass.
    /// </summary>
    private bool TryNormalizeSalesDateRange(out string dateFrom, out string dateTo, out string message)
    {
        dateFrom = string.Empty;
        dateTo = string.Empty;
        message = string.Empty;

        if (SalesDateFrom is null)
        {
            message = "Choose a valid From date.";
            return false;
        }

        if (SalesDateTo is null)
        {
            message = "Choose a valid To date.";
            return false;
        }

        if (SalesDateFrom.Value.Date > SalesDateTo.Value.Date)
        {
            message = "From date cannot be after To date.";
            return false;
        }

        dateFrom = SalesDateFrom.Value.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        dateTo = SalesDateTo.Value.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return true;
    }

    /// <summary>
    /// Parses with the current culture. On success it shows local time on a 12-hour clock, such as
    /// "05 Mar 2023 02:15 PM"-style text. Otherwise it shows the raw text, or "-" when blank.
    /// </summary>
    private static string FormatSaleDate(string? value)
    {
        return DateTimeOffset.TryParse(value, out var parsed)
            ? parsed.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture)
            : string.IsNullOrWhiteSpace(value) ? "-" : value;
    }

    /// <summary>
    /// Doubles inner quotes and wraps the value in quotes, so He said "hi" becomes "He said
    /// ""hi""". Null becomes an empty quoted field.
    /// </summary>
    private static string Csv(string? value)
    {
        var escaped = (value ?? string.Empty).Replace("\"", "\"\"");
        return $"\"{escaped}\"";
    }

    /// <summary>
    /// Uses the invariant culture, so "1,234.50" parses to 1234.50, while "1.234,50" fails. Any
    /// unparseable input returns 0, which looks the same as a real zero.
    /// </summary>
    private static decimal ParseMoney(string? value)
    {
        return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : 0m;
    }

    /// <summary>
    /// Falls back to "NGN" when no symbol is set. No space is inserted, so 1500 shows as
    /// "NGN1,500.00".
    /// </summary>
    private string FormatMoney(decimal amount)
    {
        var symbol = string.IsNullOrWhiteSpace(_posContext.Settings.CurrencySymbol)
            ? "NGN"
            : _posContext.Settings.CurrencySymbol;
        return $"{symbol}{amount:N2}";
    }

    /// <summary>
    /// Refreshes the brushes of the four payment tiles and the paid-amount field. Call it whenever
    /// SelectedPaymentMethod changes.
    /// </summary>
    private void RaisePaymentMethodProperties()
    {
        RaisePropertyChanged(nameof(CashPaymentBackgroundBrush));
        RaisePropertyChanged(nameof(CashPaymentBorderBrush));
        RaisePropertyChanged(nameof(CashPaymentForegroundBrush));
        RaisePropertyChanged(nameof(CardPaymentBackgroundBrush));
        RaisePropertyChanged(nameof(CardPaymentBorderBrush));
        RaisePropertyChanged(nameof(CardPaymentForegroundBrush));
        RaisePropertyChanged(nameof(TransferPaymentBackgroundBrush));
        RaisePropertyChanged(nameof(TransferPaymentBorderBrush));
        RaisePropertyChanged(nameof(TransferPaymentForegroundBrush));
        RaisePropertyChanged(nameof(CreditPaymentBackgroundBrush));
        RaisePropertyChanged(nameof(CreditPaymentBorderBrush));
        RaisePropertyChanged(nameof(CreditPaymentForegroundBrush));
        RaisePropertyChanged(nameof(IsPaidAmountEnabled));
        RaisePropertyChanged(nameof(PaidAmountWatermark));
    }

    /// <summary>
    /// A selected credit tile gets the soft danger brush, which is checked first so credit never
    /// takes the primary fill. Unselected tiles use the surface brush, and the other selected tiles
    /// use primary.
    /// </summary>
    private IBrush PaymentMethodBackground(string paymentMethod)
    {
        if (string.Equals(paymentMethod, "credit", StringComparison.OrdinalIgnoreCase) &&
            string.Equals(SelectedPaymentMethod, paymentMethod, StringComparison.OrdinalIgnoreCase))
        {
            return _themePalette.SoftDangerBrush;
        }

        if (!string.Equals(SelectedPaymentMethod, paymentMethod, StringComparison.OrdinalIgnoreCase))
        {
            return _themePalette.SurfaceBrush;
        }

        return _themePalette.PrimaryBrush;
    }

    /// <summary>
    /// Mirrors PaymentMethodBackground: danger for a selected credit tile, the plain border when
    /// unselected, and primary for the other selected tiles.
    /// </summary>
    private IBrush PaymentMethodBorder(string paymentMethod)
    {
        if (string.Equals(paymentMethod, "credit", StringComparison.OrdinalIgnoreCase) &&
            string.Equals(SelectedPaymentMethod, paymentMethod, StringComparison.OrdinalIgnoreCase))
        {
            return _themePalette.DangerBrush;
        }

        if (!string.Equals(SelectedPaymentMethod, paymentMethod, StringComparison.OrdinalIgnoreCase))
        {
            return _themePalette.BorderBrush;
        }

        return _themePalette.PrimaryBrush;
    }

    /// <summary>
    /// Credit text is always the danger brush, whether selected or not. Other tiles switch to the
    /// primary foreground only when selected.
    /// </summary>
    private IBrush PaymentMethodForeground(string paymentMethod)
    {
        if (string.Equals(paymentMethod, "credit", StringComparison.OrdinalIgnoreCase))
        {
            return _themePalette.DangerBrush;
        }

        if (!string.Equals(SelectedPaymentMethod, paymentMethod, StringComparison.OrdinalIgnoreCase))
        {
            return _themePalette.TextBrush;
        }

        return _themePalette.PrimaryForegroundBrush;
    }

    /// <summary>
    /// Builds a new list and new brush instances on each call. The first constructor argument is
    /// the card key, and six cards are always present.
    /// </summary>
    private IReadOnlyList<ReportCardViewModel> BuildReportCards()
    {
        var cards = new List<ReportCardViewModel>
        {
            new("sales", "Sales Report", "View sales performance, revenue trends, and payment methods breakdown.", "trending-up", _themePalette.SoftSuccessBrush, _themePalette.SuccessBrush),
            new("inventory", "Inventory Report", "Stock levels, low stock alerts, stock valuation, and category breakdown.", "package", _themePalette.SoftInfoBrush, _themePalette.InfoBrush),
            new("expiry", "Expiry & Batch Control", "Monitor near-expiry drugs, expired stock, and batch tracking.", "calendar-x", _themePalette.SoftDangerBrush, _themePalette.DangerBrush),
            new("products", "Product Performance", "Best sellers, slow-moving products, and product profitability analysis.", "bar-chart-3", _themePalette.SoftPrimaryBrush, _themePalette.PrimaryBrush),
            new("fast_slow", "Fast/Slow Moving Drugs", "Identify fast-moving, slow-moving, and dead stock drugs to optimize reordering.", "activity", new SolidColorBrush(Color.Parse("#CCFBF1")), new SolidColorBrush(Color.Parse("#0F766E"))),
            new("users", "Cashier Performance", "User sales performance, transaction counts, and average sale values.", "users", new SolidColorBrush(Color.Parse("#FFEDD5")), new SolidColorBrush(Color.Parse("#EA580C"))),
        };

        // The consolidated card is added last, so it appears after the six fixed cards only for
        // users holding this permission or "all".
        if (HasAnyPermission("reports.company.view", "all"))
        {
            cards.Add(new ReportCardViewModel(
                "consolidated",
                "Consolidated Report",
                "Company-wide branch comparison, HQ sales totals, and inventory rollups.",
                "building-2",
                new SolidColorBrush(Color.Parse("#F1F5F9")),
                new SolidColorBrush(Color.Parse("#475569"))));
        }

        return cards;
    }
}
