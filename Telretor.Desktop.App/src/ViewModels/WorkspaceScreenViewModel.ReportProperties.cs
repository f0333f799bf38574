/*
 * Exposes the computed, bindable properties of the workspace screen: report table headers, titles
 * and chart data, dashboard and admin summaries, catalog composer labels, inventory counters, and
 * purchase and supplier list state. Nearly every getter recomputes from shared state on each read,
 * with nothing cached: Products, the dashboard summary, the shell's admin summary, the purchase
 * list pagination and the paging fields. The few setters go through SetProperty and, only when the
 * value changed, call a grouped purchase or supplier raise method. Dashboard money and transaction
 * figures add pending offline sales to the overview, while inventory figures prefer the loaded
 * Products list. Purchase paging switches between local counters and server pagination according
 * to ShouldStayLocalOnly.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Globalization;
using System.Text.Json;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Infrastructure.Http;
using LiveChartsCore;
using LiveChartsCore.Measure;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using SkiaSharp;
using Telretor.Desktop.App.Services;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Each header getter calls GetReportTableHeaders again on every read and indexes a fixed slot,
    /// so the array for every table kind must hold at least six entries or the getter throws; the
    /// ordinal in the name maps to a zero-based index, so Four reads [3].
    /// </summary>
    public string ReportPrimaryColumnFourHeader => GetReportTableHeaders(ReportTableKind.Primary)[3];
    public string ReportPrimaryColumnFiveHeader => GetReportTableHeaders(ReportTableKind.Primary)[4];
    public string ReportPrimaryColumnSixHeader => GetReportTableHeaders(ReportTableKind.Primary)[5];
    public string ReportSecondaryColumnOneHeader => GetReportTableHeaders(ReportTableKind.Secondary)[0];
    public string ReportSecondaryColumnTwoHeader => GetReportTableHeaders(ReportTableKind.Secondary)[1];
    public string ReportSecondaryColumnThreeHeader => GetReportTableHeaders(ReportTableKind.Secondary)[2];
    public string ReportSecondaryColumnFourHeader => GetReportTableHeaders(ReportTableKind.Secondary)[3];
    public string ReportSecondaryColumnFiveHeader => GetReportTableHeaders(ReportTableKind.Secondary)[4];
    public string ReportSecondaryColumnSixHeader => GetReportTableHeaders(ReportTableKind.Secondary)[5];
    public string ReportTertiaryColumnOneHeader => GetReportTableHeaders(ReportTableKind.Tertiary)[0];
    public string ReportTertiaryColumnTwoHeader => GetReportTableHeaders(ReportTableKind.Tertiary)[1];
    public string ReportTertiaryColumnThreeHeader => GetReportTableHeaders(ReportTableKind.Tertiary)[2];
    public string ReportTertiaryColumnFourHeader => GetReportTableHeaders(ReportTableKind.Tertiary)[3];
    public string ReportTertiaryColumnFiveHeader => GetReportTableHeaders(ReportTableKind.Tertiary)[4];
    public string ReportTertiaryColumnSixHeader => GetReportTableHeaders(ReportTableKind.Tertiary)[5];
    /// <summary>
    /// The badge flag decides whether a table's sixth column renders as a status badge, and the
    /// plain-sixth-column flags below are its exact negation, so only one of the two column
    /// templates is visible per table.
    /// </summary>
    public bool ShowReportPrimaryStatusBadge => ShouldShowReportStatusBadge(ReportTableKind.Primary);
    public bool ShowReportSecondaryStatusBadge => ShouldShowReportStatusBadge(ReportTableKind.Secondary);
    public bool ShowReportTertiaryStatusBadge => ShouldShowReportStatusBadge(ReportTableKind.Tertiary);
    public bool ShowReportPrimaryPlainSixthColumn => !ShowReportPrimaryStatusBadge;
    public bool ShowReportSecondaryPlainSixthColumn => !ShowReportSecondaryStatusBadge;
    public bool ShowReportTertiaryPlainSixthColumn => !ShowReportTertiaryStatusBadge;
    /// <summary>
    /// The title is chosen by ActiveReportKey, and any unlisted key, including null, falls to the
    /// discard arm. For "fast_slow" the selected day range label is embedded, with "Last 30 days"
    /// used when no option is selected.
    /// </summary>
    public string ReportPrimaryTableTitle =>
        ActiveReportKey switch
        {
            "sales" => "Sales by Period",
            "inventory" => "Low Stock Items",
            "expiry" => "Expiring and Batch-Controlled Products",
            "products" => "Product Performance",
            "fast_slow" => $"Drug Movement Analysis - {(SelectedReportDaysOption?.Label ?? "Last 30 days")}",
            "users" => "User Performance",
            "consolidated" => "Branch Sales Breakdown",
            _ => "Report Details"
        };

    /// <summary>
    /// Only the inventory and consolidated reports have their own second-table titles; every other
    /// key gets "Breakdown".
    /// </summary>
    public string ReportSecondaryTableTitle =>
        ActiveReportKey switch
        {
            "inventory" => "Out of Stock Items",
            "consolidated" => "Inventory Summary By Branch",
            _ => "Breakdown"
        };

    /// <summary>
    /// Only the inventory report names its third table; all other keys share the generic title.
    /// </summary>
    public string ReportTertiaryTableTitle =>
        ActiveReportKey switch
        {
            "inventory" => "Stock by Category",
            _ => "Additional Details"
        };

    /// <summary>
    /// These build new series and axis arrays on every read, so a property-changed notification
    /// after the data changes hands the chart current values. The Y axes reuse the dashboard
    /// transaction axis builder.
    /// </summary>
    public ISeries[] ReportSalesTrendSeries => BuildReportSalesTrendSeries();
    public ISeries[] ReportPaymentMethodSeries => BuildReportPaymentMethodSeries();
    public Axis[] ReportSalesTrendXAxes => BuildReportSalesTrendXAxes();
    public Axis[] ReportSalesTrendYAxes => BuildDashboardTransactionYAxes();

    /// <summary>
    /// Pending offline sales are totalled here so the dashboard figures below can add them on top
    /// of the overview values.
    /// </summary>
    private decimal PendingOfflineSalesTotal => PendingOfflineSales.Sum(sale => sale.TotalAmount);
    private int PendingOfflineSalesCount => PendingOfflineSales.Count;

    /// <summary>
    /// The Visible* values use the loaded Products list whenever it has at least one entry and fall
    /// back to the dashboard overview only when it is empty. With a single product whose StockValue
    /// is 12.5, the result is 12.5 whatever the overview says.
    /// </summary>
    private decimal VisibleInventoryValue =>
        Products.Count > 0
            ? Products.Sum(product => product.StockValue)
            : _dashboardSummary.Overview.InventoryValue;

    private int VisibleProductCount =>
        Products.Count > 0
            ? Products.Count
            : _dashboardSummary.Overview.TotalProducts;

    /// <summary>
    /// Low stock here uses a fixed threshold strictly between 0 and 5. A quantity of 4.99 counts,
    /// while 5 and 0 do not. InventoryLowStockValue instead compares against each product's
    /// MinimumStockLevel, so the two counts can differ.
    /// </summary>
    private int VisibleLowStockCount =>
        Products.Count > 0
            ? Products.Count(product => product.StockQuantity > 0 && product.StockQuantity < 5m)
            : _dashboardSummary.Overview.LowStockItems;

    private decimal VisibleTotalUnits =>
        Products.Count > 0
            ? Products.Sum(product => product.StockQuantity)
            : _dashboardSummary.Overview.TotalUnits;

    /// <summary>
    /// Both money and transaction count include pending offline sales. For example, an overview
    /// TodaySales of 100 with queued sales of 20 and 30 shows 150, and the transaction count rises
    /// by 2.
    /// </summary>
    public string DashboardSummaryText =>
        $"{FormatMoney(_dashboardSummary.Overview.TodaySales + PendingOfflineSalesTotal)} today / {_dashboardSummary.Overview.TotalTransactions + PendingOfflineSalesCount} transactions / {VisibleLowStockCount} low stock";
    public string TodaySalesValue => FormatMoney(_dashboardSummary.Overview.TodaySales + PendingOfflineSalesTotal);
    public string InventoryValueValue => FormatMoney(VisibleInventoryValue);
    /// <summary>
    /// Counts use "N0" under the invariant culture, so grouping is always a comma whatever the
    /// user's locale (1234 becomes "1,234"). TotalUnitsValue uses "N2" because quantities are
    /// decimal.
    /// </summary>
    public string TransactionsValue => (_dashboardSummary.Overview.TotalTransactions + PendingOfflineSalesCount).ToString("N0", CultureInfo.InvariantCulture);
    public string ProductsValue => VisibleProductCount.ToString("N0", CultureInfo.InvariantCulture);
    public string LowStockValue => VisibleLowStockCount.ToString("N0", CultureInfo.InvariantCulture);
    public string TotalUnitsValue => VisibleTotalUnits.ToString("N2", CultureInfo.InvariantCulture);
    public string QueueCountValue => _localDatabaseStatus.PendingQueueCount.ToString("N0", CultureInfo.InvariantCulture);
    public string ReceiptArchiveValue => _localDatabaseStatus.ReceiptArchiveCount.ToString("N0", CultureInfo.InvariantCulture);
    public string SyncSummary => $"Schema v{_localDatabaseStatus.SchemaVersion} / pending {_localDatabaseStatus.PendingQueueCount} / receipts {_localDatabaseStatus.ReceiptArchiveCount}";
    /// <summary>
    /// OfflinePolicy stays null until the session loads it, so the summary guards before reading
    /// its fields.
    /// </summary>
    public string OfflinePolicySummary => Session.OfflinePolicy is null
        ? "Offline policy not loaded yet."
        : $"{Session.OfflinePolicy.SessionHours}h session / poll {Session.OfflinePolicy.SyncPollSeconds}s / retention {Session.OfflinePolicy.QueueRetentionDays}d";
    public string AdminOverviewSummary => $"{_shell.AdminSummary.Users} users / {_shell.AdminSummary.Branches} branches / {_shell.AdminSummary.Roles} roles / {_shell.AdminSummary.Products} products";
    public string AdminUsersCount => _shell.AdminSummary.Users.ToString("N0", CultureInfo.InvariantCulture);
    public string AdminBranchesCount => _shell.AdminSummary.Branches.ToString("N0", CultureInfo.InvariantCulture);
    public string AdminRolesCount => _shell.AdminSummary.Roles.ToString("N0", CultureInfo.InvariantCulture);
    public string AdminProductsCount => _shell.AdminSummary.Products.ToString("N0", CultureInfo.InvariantCulture);
    public string ActivePairingCodesValue => _shell.AdminSummary.ActivePairingCodes.ToString("N0", CultureInfo.InvariantCulture);
    /// <summary>
    /// The plan name is shown only when it has non-whitespace text, and the null-forgiving operator
    /// relies on that check.
    /// </summary>
    public string SubscriptionPlanSummary =>
        !string.IsNullOrWhiteSpace(_shell.AdminSummary.Subscription.PlanName)
            ? _shell.AdminSummary.Subscription.PlanName!
            : "Workspace plan not available";
    public string SubscriptionStatusSummary => HumanizeLabel(_shell.AdminSummary.Subscription.Status, "Unknown");
    public string SubscriptionIntervalLabel => HumanizeLabel(_shell.AdminSummary.Subscription.BillingInterval, "Monthly");
    public string TopbarPlanMeta => $"{SubscriptionStatusSummary} / {SubscriptionIntervalLabel} billing";
    public string SubscriptionBillingSummary
    {
        get
        {
            // The next billing date is appended only when ParseDate yields a value. It is
            // converted to local time and formatted with the current culture's short "g" pattern.
            var nextBillingAt = ParseDate(_shell.AdminSummary.Subscription.NextBillingAt);
            return nextBillingAt.HasValue
                ? $"Billing interval / {SubscriptionIntervalLabel} / next billing {nextBillingAt.Value.LocalDateTime:g}"
                : $"Billing interval / {SubscriptionIntervalLabel}";
        }
    }
    public string DesktopReadinessSummary => _shell.AdminSummary.Subscription.DesktopClient
        ? "Desktop client included for this workspace."
        : "Desktop client is not enabled for this workspace.";
    /// <summary>
    /// The raw OfflineSync value is normalized before matching. Anything other than the three
    /// recognized values shows the not-enabled text.
    /// </summary>
    public string OfflineReadinessSummary => FeatureAvailability.Normalize(_shell.AdminSummary.Subscription.OfflineSync) switch
    {
        "addon" => "Offline sync is available as an add-on.",
        "advanced" => "Offline sync needs advanced setup.",
        "enabled" => "Offline sync is enabled for approved desktop flows.",
        _ => "Offline sync is not enabled for this workspace."
    };
    /// <summary>
    /// The count is shown only when positive; zero or a negative value selects the no-codes
    /// message.
    /// </summary>
    public string PairingSummary => _shell.AdminSummary.ActivePairingCodes > 0
        ? $"{_shell.AdminSummary.ActivePairingCodes} active pairing code(s) currently available."
        : "No active desktop pairing codes are open right now.";
    public string GenericModuleSummary =>
        SelectedModule is null
            ? "Choose a module from the desktop navigation."
            : $"{SelectedModule.Label} now opens inside the native desktop shell. The active workspace, permissions, and theme already follow this Telretor session, while deeper workflow parity for this area is the next native slice.";

    /// <summary>
    /// Each Has flag reads a filtered collection, and its empty-state flag is the negation. A
    /// search or filter that hides every row therefore shows the empty state even when unfiltered
    /// data exists.
    /// </summary>
    public bool HasPendingOfflineSales => FilteredPendingOfflineSales.Count > 0;
    public bool ShowPendingOfflineSalesEmptyState => !HasPendingOfflineSales;
    public bool HasCatalogProducts => FilteredCatalogProducts.Count > 0;
    public bool ShowProductCatalogEmptyState => !HasCatalogProducts;
    public bool HasCatalogCategories => FilteredCatalogCategories.Count > 0;
    public bool ShowCatalogCategoriesEmptyState => !HasCatalogCategories;
    public bool HasCatalogUnits => FilteredCatalogUnits.Count > 0;
    public bool ShowCatalogUnitsEmptyState => !HasCatalogUnits;
    /// <summary>
    /// Product permissions pass with either the specific permission or "all". Creation goes through
    /// the private HasProductCreatePermission.
    /// </summary>
    public bool CanCreateProducts => HasProductCreatePermission;
    public bool CanEditProducts => HasAnyPermission("products.update", "all");
    public bool CanDeleteProducts => HasAnyPermission("products.delete", "all");
    private bool HasProductCreatePermission => HasAnyPermission("products.create", "all");
    /// <summary>
    /// Advanced metadata fields appear if either the catalog context or the configuration
    /// capability enables them.
    /// </summary>
    public bool ShowAdvancedCatalogMetadata => _catalogContext.AdvancedCatalogMetadataEnabled || Configuration.Capabilities.AdvancedCatalogMetadata;
    public string ProductComposerTitle => IsEditingProduct ? "Edit Product" : "Add Product";
    public string ProductComposerSubtitle =>
        IsEditingProduct
            ? "Update pricing, stock controls, image, and operational details for this product."
            : "Create a product with the same Telretor catalog structure you use on the web workspace.";
    /// <summary>
    /// The text picks one of four labels from the saving and editing flags, so it changes both
    /// while a save runs and between add and edit mode.
    /// </summary>
    public string SaveProductButtonText =>
        IsSavingProduct
            ? (IsEditingProduct ? "Saving changes..." : "Saving product...")
            : (IsEditingProduct ? "Save Changes" : "Save Product");
    /// <summary>
    /// The category and unit composers treat a null editing id as add mode and any id as edit mode.
    /// Titles, subtitles and button texts all key off that same null check.
    /// </summary>
    public string CategoryComposerTitle => _editingCategoryId is null ? "Add Category" : "Edit Category";
    public string CategoryComposerSubtitle =>
        _editingCategoryId is null
            ? "Create a category without leaving the desktop catalog."
            : "Update this category and refresh every product selector immediately.";
    public string SaveCategoryButtonText =>
        IsSavingCategory
            ? (_editingCategoryId is null ? "Saving category..." : "Saving changes...")
            : (_editingCategoryId is null ? "Save Category" : "Save Changes");
    public string UnitComposerTitle => _editingUnitId is null ? "Add Unit" : "Edit Unit";
    public string UnitComposerSubtitle =>
        _editingUnitId is null
            ? "Manage measurement units for products."
            : "Update this measurement unit and refresh product forms immediately.";
    public string SaveUnitButtonText =>
        IsSavingUnit
            ? (_editingUnitId is null ? "Saving unit..." : "Saving changes...")
            : (_editingUnitId is null ? "Save Unit" : "Save Changes");
    public string DeleteCategoryButtonText => IsDeletingCategory ? "Deleting category..." : "Delete Category";
    public string DeleteUnitButtonText => IsDeletingUnit ? "Deleting unit..." : "Delete Unit";
    /// <summary>
    /// The delete icons are hidden while a delete runs, leaving only the progress text on the
    /// button.
    /// </summary>
    public bool ShowDeleteCategoryIcon => !IsDeletingCategory;
    public bool ShowDeleteUnitIcon => !IsDeletingUnit;
    /// <summary>
    /// The summary uses the filtered count and the selected category's name, falling back to "All
    /// Categories" when no filter is selected.
    /// </summary>
    public string ProductCatalogSummary =>
        $"{FilteredCatalogProducts.Count} product(s) / {(SelectedProductCategoryFilter?.Name ?? "All Categories")}";
    public string CatalogMutationModeSummary =>
        IsOfflineMode
            ? "Catalog setup is online-only on desktop right now. Reconnect to create or update categories, units, and products."
            : "Catalog setup saves directly to the hosted workspace and appears on the web immediately.";
    public string InventoryLookupSummary =>
        $"{FilteredCatalogProducts.Count} cached stock item(s) ready for branch lookup.";
    public string InventoryTotalProductsValue => Products.Count.ToString("N0", CultureInfo.InvariantCulture);
    /// <summary>
    /// Inventory low stock compares each product with its own MinimumStockLevel, inclusive, and
    /// excludes zero stock. Out of stock counts zero and negative quantities alike.
    /// </summary>
    public string InventoryLowStockValue => Products.Count(product => product.StockQuantity > 0 && product.StockQuantity <= product.MinimumStockLevel).ToString("N0", CultureInfo.InvariantCulture);
    public string InventoryOutOfStockValue => Products.Count(product => product.StockQuantity <= 0).ToString("N0", CultureInfo.InvariantCulture);
    public string InventoryStockValue => FormatMoney(Products.Sum(product => product.StockValue));
    /// <summary>
    /// The purchase list shows only inside the purchases module while neither the create form nor
    /// the details view is open.
    /// </summary>
    public bool IsPurchaseListOpen => IsPurchasesModule && !IsPurchaseCreateOpen && !IsPurchaseDetailsOpen;
    public bool IsPurchaseCreateOpen => _isPurchaseCreateOpen;
    public bool IsPurchaseDetailsOpen => _isPurchaseDetailsOpen;
    /// <summary>
    /// The loading and saving setters are private and raise RaisePurchaseProperties only when
    /// SetProperty reports a change, so assigning the same value again notifies nothing.
    /// </summary>
    public bool IsPurchasesLoading
    {
        get => _isPurchasesLoading;
        private set
        {
            if (SetProperty(ref _isPurchasesLoading, value))
            {
                RaisePurchaseProperties();
            }
        }
    }
    public bool IsSavingPurchase
    {
        get => _isSavingPurchase;
        private set
        {
            if (SetProperty(ref _isSavingPurchase, value))
            {
                RaisePurchaseProperties();
            }
        }
    }
    public bool IsReceivingPurchase
    {
        get => _isReceivingPurchase;
        private set
        {
            if (SetProperty(ref _isReceivingPurchase, value))
            {
                RaisePurchaseProperties();
            }
        }
    }
    /// <summary>
    /// Unlike the other purchase state, the selected row raises only its own change and no grouped
    /// notification.
    /// </summary>
    public PurchaseRowViewModel? SelectedPurchaseRow
    {
        get => _selectedPurchaseRow;
        set => SetProperty(ref _selectedPurchaseRow, value);
    }
    /// <summary>
    /// Replacing the active details also triggers the grouped purchase notifications, but only on
    /// an actual change.
    /// </summary>
    public PurchaseDetailsViewModel? ActivePurchaseDetails
    {
        get => _activePurchaseDetails;
        private set
        {
            if (SetProperty(ref _activePurchaseDetails, value))
            {
                RaisePurchaseProperties();
            }
        }
    }
    public bool HasPurchaseRows => FilteredPurchaseRows.Count > 0;
    /// <summary>
    /// The empty state is suppressed while loading, so an in-flight fetch does not show the
    /// no-purchases message.
    /// </summary>
    public bool ShowPurchasesEmptyState => !IsPurchasesLoading && !HasPurchaseRows;
    /// <summary>
    /// Total orders come from the server's pagination record count, while the amount, paid and due
    /// totals sum only the rows currently loaded in PurchaseRows.
    /// </summary>
    public string PurchaseTotalOrdersValue => _purchaseList.Pagination.TotalRecords.ToString("N0", CultureInfo.InvariantCulture);
    public string PurchaseTotalAmountValue => FormatMoney(PurchaseRows.Sum(purchase => purchase.TotalAmount));
    public string PurchaseTotalPaidValue => FormatMoney(PurchaseRows.Sum(purchase => purchase.PaidAmount));
    public string PurchaseTotalDueValue => FormatMoney(PurchaseRows.Sum(purchase => purchase.BalanceDue));
    public decimal PurchaseOrderTotal => PurchaseOrderItems.Sum(item => item.Subtotal);
    public string PurchaseOrderTotalDisplay => FormatMoney(PurchaseOrderTotal);
    public int PurchaseOrderItemCount => PurchaseOrderItems.Count;
    public string PurchaseOrderItemCountDisplay => PurchaseOrderItemCount.ToString("N0", CultureInfo.InvariantCulture);
    /// <summary>
    /// The paid amount is parsed from the input text on every read. The balance is clamped at zero,
    /// so a total of 100 with 120 paid shows 0.
    /// </summary>
    public decimal PurchasePaidAmount => ParseMoney(PurchaseAmountPaidText);
    public string PurchaseBalanceDueDisplay => FormatMoney(Math.Max(0m, PurchaseOrderTotal - PurchasePaidAmount));
    /// <summary>
    /// Saving needs the screen idle, no save in progress, a selected supplier and at least one
    /// order item.
    /// </summary>
    public bool CanSavePurchaseOrder => !IsBusy && !IsSavingPurchase && SelectedPurchaseSupplier is not null && PurchaseOrderItems.Count > 0;
    public string SavePurchaseOrderButtonText => IsSavingPurchase ? "Publishing..." : "Place Order";

    public string PurchaseShowingText
    {
        get
        {
            // In local-only mode the entry count is the filtered row count. Otherwise it is the
            // larger of the server total and the filtered count, so the reported total never falls
            // below the rows on screen.
            var entries = ShouldStayLocalOnly
                ? FilteredPurchaseRows.Count
                : Math.Max(_purchaseList.Pagination.TotalRecords, FilteredPurchaseRows.Count);
            // With no entries or nothing visible, the fixed zero text avoids a range like "1 to
            // 0".
            if (entries <= 0 || FilteredPurchaseRows.Count == 0)
            {
                return "Showing 0 to 0 of 0 entries";
            }

            var currentPage = ShouldStayLocalOnly ? _purchaseCurrentPage : _purchaseList.Pagination.CurrentPage;
            // The local page size is clamped to at least 1, while the server's PerPage is used as
            // given.
            var perPage = ShouldStayLocalOnly ? Math.Max(1, _purchasePerPage) : _purchaseList.Pagination.PerPage;
            // Example: page 3, 20 per page, 15 visible rows and 55 entries gives from = 2 × 20 + 1
            // = 41 and to = min(55, 41 + 15 − 1) = 55, shown as "Showing 41 to 55 of 55 entries".
            var from = ((currentPage - 1) * perPage) + 1;
            var to = Math.Min(entries, from + FilteredPurchaseRows.Count - 1);
            return $"Showing {from:N0} to {to:N0} of {entries:N0} entries";
        }
    }

    /// <summary>
    /// Local paging rounds up, so 45 rows at 20 per page gives 3 pages. Both modes return at least
    /// 1, so an empty list still reports one page and the next-page check stays false.
    /// </summary>
    public int PurchaseTotalPages => ShouldStayLocalOnly
        ? Math.Max(1, (int)Math.Ceiling(FilteredPurchaseRows.Count / (double)Math.Max(1, _purchasePerPage)))
        : Math.Max(1, _purchaseList.Pagination.TotalPages);
    public string PurchasePageLabel => (ShouldStayLocalOnly ? _purchaseCurrentPage : _purchaseList.Pagination.CurrentPage).ToString("N0", CultureInfo.InvariantCulture);
    /// <summary>
    /// The previous and next flags are false while busy or loading. Otherwise they compare the
    /// mode's current page against 1 and against PurchaseTotalPages.
    /// </summary>
    public bool CanGoPreviousPurchasePage => !IsBusy && !IsPurchasesLoading && (ShouldStayLocalOnly ? _purchaseCurrentPage : _purchaseList.Pagination.CurrentPage) > 1;
    public bool CanGoNextPurchasePage => !IsBusy && !IsPurchasesLoading && (ShouldStayLocalOnly ? _purchaseCurrentPage : _purchaseList.Pagination.CurrentPage) < PurchaseTotalPages;
    /// <summary>
    /// The supplier list shows only inside the suppliers module while no supplier statement is
    /// open.
    /// </summary>
    public bool IsSuppliersListOpen => IsSuppliersModule && !IsSupplierStatementOpen;
    /// <summary>
    /// Supplier setters follow the purchase pattern: private, and calling RaiseSupplierProperties
    /// only when SetProperty reports a change.
    /// </summary>
    public bool IsSuppliersLoading
    {
        get => _isSuppliersLoading;
        private set
        {
            if (SetProperty(ref _isSuppliersLoading, value))
            {
                RaiseSupplierProperties();
            }
        }
    }
    public SupplierRowViewModel? SelectedSupplierRow
    {
        get => _selectedSupplierRow;
        set => SetProperty(ref _selectedSupplierRow, value);
    }
    public SupplierStatementViewModel? ActiveSupplierStatement
    {
        get => _activeSupplierStatement;
        private set
        {
            if (SetProperty(ref _activeSupplierStatement, value))
            {
                RaiseSupplierProperties();
            }
        }
    }
    public bool HasSupplierRows => FilteredSupplierRows.Count > 0;
    public bool ShowSuppliersEmptyState => !IsSuppliersLoading && !HasSupplierRows;
    /// <summary>
    /// Any one of the purchase create, purchase update, payment or "all" permissions is enough to
    /// manage suppliers.
    /// </summary>
    public bool CanManageSuppliers => HasAnyPermission("purchases.create", "purchases.update", "payments.pay", "all");
    public bool IsEditingSupplier => _editingSupplier is not null;
    public string SupplierComposerTitle => IsEditingSupplier ? "Edit Supplier" : "Add Supplier";
    public string SupplierComposerSubtitle =>
        IsEditingSupplier
            ? "Update supplier contact details for purchase orders and statements."
            : "Create a supplier record for purchase orders, payments, and stock receiving.";
    /// <summary>
    /// Saving also requires a composer name containing at least one non-whitespace character.
    /// </summary>
    public bool CanSaveSupplier => CanManageSuppliers
        && !IsBusy
        && !IsSavingSupplier
        && !string.IsNullOrWhiteSpace(SupplierComposer.Name);
    public string SaveSupplierButtonText => IsSavingSupplier
        ? (IsEditingSupplier ? "Saving changes..." : "Saving supplier...")
        : (IsEditingSupplier ? "Save Changes" : "Create Supplier");
    public bool ShowSaveSupplierIcon => !IsSavingSupplier;
    /// <summary>
    /// This holds the row awaiting delete confirmation, and the delete title and message below read
    /// from it.
    /// </summary>
    public SupplierRowViewModel? PendingDeleteSupplier
    {
        get => _pendingDeleteSupplier;
        private set
        {
            if (SetProperty(ref _pendingDeleteSupplier, value))
            {
                RaiseSupplierProperties();
            }
        }
    }

    public string DeleteSupplierTitle => PendingDeleteSupplier is null ? "Delete Supplier?" : $"Delete {PendingDeleteSupplier.Name}?";
    /// <summary>
    /// The message is chosen in order. A row still pending sync gets the queue-removal text even
    /// when offline-first saving is active. Otherwise, offline-first mode gets the local delete and
    /// queued sync text, and the direct removal text is used only when neither applies.
    /// </summary>
    public string DeleteSupplierMessage =>
        PendingDeleteSupplier is null
            ? "This supplier will be removed from the active workspace."
            : PendingDeleteSupplier.IsPendingSync
                ? $"This will remove {PendingDeleteSupplier.Name} from the offline queue. It will not be uploaded to the web workspace."
                : ShouldSaveMutationOfflineFirst()
                    ? $"This will remove {PendingDeleteSupplier.Name} locally now and queue the delete for sync."
                    : $"This will remove {PendingDeleteSupplier.Name} from the active workspace.";
    /// <summary>
    /// The button text switches to a progress label while a delete runs, and the icon is hidden
    /// during the same period.
    /// </summary>
    public string DeleteSupplierButtonText => IsDeletingSupplier ? "Deleting supplier..." : "Delete Supplier";
    public bool ShowDeleteSupplierIcon => !IsDeletingSupplier;
}
