/*
 * Holds the bindable selection, filter, date and page-size state for the workspace's sales,
 * purchase, supplier, expense, payment, transfer, catalog and report screens, plus the module and
 * report flags the shell binds to. Most setters store through SetProperty and, only when it
 * reports a change, call out to refresh, load or Raise...Properties methods elsewhere in the
 * class. That way one UI edit fans out into local re-filtering, a server reload or re-notification
 * of computed bindings. Page-size setters parse the chosen option, reset to page 1, and then
 * either reload from the server or filter locally, depending on ShouldStayLocalOnly, the loading
 * flag and whether the list has records. Module flags all derive from SelectedModule.Key and
 * report flags from ActiveReportKey, so changes to those two must be followed by the raise methods
 * that re-notify their dependents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// The transfer table is re-filtered only when the text actually changes, so assigning the same
    /// search string again does no work.
    /// </summary>
    public string TransferTableSearchText
    {
        get => _transferTableSearchText;
        set
        {
            if (SetProperty(ref _transferTableSearchText, value))
            {
                RefreshTransferFilter();
            }
        }
    }

    /// <summary>
    /// Stored only, with no side effects; the notes are read later by whatever submits the
    /// transfer.
    /// </summary>
    public string TransferNotesText
    {
        get => _transferNotesText;
        set => SetProperty(ref _transferNotesText, value);
    }

    public string PurchaseReferenceText
    {
        get => _purchaseReferenceText;
        set => SetProperty(ref _purchaseReferenceText, value);
    }

    /// <summary>
    /// Raising the purchase properties lets computed purchase bindings re-read the new paid amount
    /// while it is still raw text.
    /// </summary>
    public string PurchaseAmountPaidText
    {
        get => _purchaseAmountPaidText;
        set
        {
            if (SetProperty(ref _purchaseAmountPaidText, value))
            {
                RaisePurchaseProperties();
            }
        }
    }

    public string PurchaseNotesText
    {
        get => _purchaseNotesText;
        set => SetProperty(ref _purchaseNotesText, value);
    }

    /// <summary>
    /// Each real change to the search text re-runs the purchase product filter immediately.
    /// </summary>
    public string PurchaseProductSearchText
    {
        get => _purchaseProductSearchText;
        set
        {
            if (SetProperty(ref _purchaseProductSearchText, value))
            {
                RefreshPurchaseProductFilter();
            }
        }
    }

    /// <summary>
    /// These date bounds are only stored; changing them does not reload or re-filter anything by
    /// itself.
    /// </summary>
    public DateTimeOffset? SalesDateFrom
    {
        get => _salesDateFrom;
        set => SetProperty(ref _salesDateFrom, value);
    }

    public DateTimeOffset? SalesDateTo
    {
        get => _salesDateTo;
        set => SetProperty(ref _salesDateTo, value);
    }

    public DateTimeOffset? PurchaseDate
    {
        get => _purchaseDate;
        set => SetProperty(ref _purchaseDate, value);
    }

    public DateTimeOffset? ExpenseDateFrom
    {
        get => _expenseDateFrom;
        set => SetProperty(ref _expenseDateFrom, value);
    }

    public DateTimeOffset? ExpenseDateTo
    {
        get => _expenseDateTo;
        set => SetProperty(ref _expenseDateTo, value);
    }

    public CatalogOptionViewModel? SelectedSalesStatusFilter
    {
        get => _selectedSalesStatusFilter;
        set => SetProperty(ref _selectedSalesStatusFilter, value);
    }

    public PurchaseSupplierViewModel? SelectedPurchaseSupplier
    {
        get => _selectedPurchaseSupplier;
        set => SetProperty(ref _selectedPurchaseSupplier, value);
    }

    /// <summary>
    /// The add-purchase-item command is re-queried so its enabled state follows the product
    /// selection.
    /// </summary>
    public PurchaseProductViewModel? SelectedPurchaseProduct
    {
        get => _selectedPurchaseProduct;
        set
        {
            if (SetProperty(ref _selectedPurchaseProduct, value))
            {
                _addPurchaseItemCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public CatalogOptionViewModel? SelectedPurchaseStatusOption
    {
        get => _selectedPurchaseStatusOption;
        set => SetProperty(ref _selectedPurchaseStatusOption, value);
    }

    public CatalogOptionViewModel? SelectedPurchasePaymentMethodOption
    {
        get => _selectedPurchasePaymentMethodOption;
        set => SetProperty(ref _selectedPurchasePaymentMethodOption, value);
    }

    /// <summary>
    /// Writes the option's value through to SupplierComposer.Status, falling back to "active" when
    /// the option is cleared or its Value is null.
    /// </summary>
    public CatalogOptionViewModel? SelectedSupplierStatusOption
    {
        get => _selectedSupplierStatusOption;
        set
        {
            if (SetProperty(ref _selectedSupplierStatusOption, value))
            {
                SupplierComposer.Status = value?.Value ?? "active";
            }
        }
    }

    /// <summary>
    /// Example: choosing an option whose Value is "25" sets 25 rows per page and resets to page 1.
    /// If the app is online, no load is running, the list is open and the server reported records,
    /// a fresh page is fetched; otherwise the cached rows are re-filtered. A non-numeric, zero or
    /// negative value keeps the old page size but still raises the purchase properties.
    /// </summary>
    public CatalogOptionViewModel? SelectedPurchasePageSizeOption
    {
        get => _selectedPurchasePageSizeOption;
        set
        {
            if (!SetProperty(ref _selectedPurchasePageSizeOption, value))
            {
                return;
            }

            // Invariant-culture integer parsing makes the option text read the same under any UI
            // culture; the pageSize > 0 guard stops a zero or negative size from reaching the
            // paging state.
            if (int.TryParse(value?.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var pageSize) && pageSize > 0)
            {
                _purchasePerPage = pageSize;
                _purchaseCurrentPage = 1;
                if (!ShouldStayLocalOnly && !IsPurchasesLoading && IsPurchaseListOpen && _purchaseList.Pagination.TotalRecords > 0)
                {
                    // The returned task is discarded, so the setter returns before the reload
                    // finishes.
                    _ = LoadPurchasesAsync(false);
                }
                else
                {
                    RefreshPurchaseFilter();
                }
            }

            RaisePurchaseProperties();
        }
    }

    /// <summary>
    /// Follows the purchase page-size pattern; a server reload happens only while the suppliers
    /// list is open and has records, otherwise the supplier rows are filtered locally.
    /// </summary>
    public CatalogOptionViewModel? SelectedSupplierPageSizeOption
    {
        get => _selectedSupplierPageSizeOption;
        set
        {
            if (!SetProperty(ref _selectedSupplierPageSizeOption, value))
            {
                return;
            }

            if (int.TryParse(value?.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var pageSize) && pageSize > 0)
            {
                _supplierPerPage = pageSize;
                _supplierCurrentPage = 1;
                if (!ShouldStayLocalOnly && !IsSuppliersLoading && IsSuppliersListOpen && _supplierList.Pagination.TotalRecords > 0)
                {
                    _ = LoadSuppliersAsync(false);
                }
                else
                {
                    RefreshSupplierFilter();
                }
            }

            RaiseSupplierProperties();
        }
    }

    /// <summary>
    /// Same pattern as the other page sizes, but the reload is gated on the expenses module being
    /// active rather than on a list being open.
    /// </summary>
    public CatalogOptionViewModel? SelectedExpensePageSizeOption
    {
        get => _selectedExpensePageSizeOption;
        set
        {
            if (!SetProperty(ref _selectedExpensePageSizeOption, value))
            {
                return;
            }

            if (int.TryParse(value?.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var pageSize) && pageSize > 0)
            {
                _expensePerPage = pageSize;
                _expenseCurrentPage = 1;
                if (!ShouldStayLocalOnly && !IsExpensesLoading && IsExpensesModule && _expenseList.Pagination.TotalRecords > 0)
                {
                    _ = LoadExpensesAsync(false);
                }
                else
                {
                    RefreshExpenseFilter();
                }
            }

            RaiseExpenseProperties();
        }
    }

    /// <summary>
    /// Payments follow the expenses rule: a reload needs the payments module active, no load
    /// running, online mode and existing records; otherwise the rows are filtered locally.
    /// </summary>
    public CatalogOptionViewModel? SelectedPaymentPageSizeOption
    {
        get => _selectedPaymentPageSizeOption;
        set
        {
            if (!SetProperty(ref _selectedPaymentPageSizeOption, value))
            {
                return;
            }

            if (int.TryParse(value?.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var pageSize) && pageSize > 0)
            {
                _paymentPerPage = pageSize;
                _paymentCurrentPage = 1;
                if (!ShouldStayLocalOnly && !IsPaymentsLoading && IsPaymentsModule && _paymentList.Pagination.TotalRecords > 0)
                {
                    _ = LoadPaymentsAsync(false);
                }
                else
                {
                    RefreshPaymentFilter();
                }
            }

            RaisePaymentProperties();
        }
    }

    /// <summary>
    /// Transfers use the same gating as payments; either branch starts again from page 1.
    /// </summary>
    public CatalogOptionViewModel? SelectedTransferPageSizeOption
    {
        get => _selectedTransferPageSizeOption;
        set
        {
            if (!SetProperty(ref _selectedTransferPageSizeOption, value))
            {
                return;
            }

            if (int.TryParse(value?.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var pageSize) && pageSize > 0)
            {
                _transferPerPage = pageSize;
                _transferCurrentPage = 1;
                if (!ShouldStayLocalOnly && !IsTransfersLoading && IsTransfersModule && _transferList.Pagination.TotalRecords > 0)
                {
                    _ = LoadTransfersAsync(false);
                }
                else
                {
                    RefreshTransferFilter();
                }
            }

            RaiseTransferProperties();
        }
    }

    /// <summary>
    /// Mirrors the choice into PaymentComposer.PaymentMethod, with "cash" when the option or its
    /// Value is null, then re-raises the payment bindings.
    /// </summary>
    public CatalogOptionViewModel? SelectedPaymentMethodOption
    {
        get => _selectedPaymentMethodOption;
        set
        {
            if (SetProperty(ref _selectedPaymentMethodOption, value))
            {
                PaymentComposer.PaymentMethod = value?.Value ?? "cash";
                RaisePaymentProperties();
            }
        }
    }

    /// <summary>
    /// The filter is applied only while the transfers module is shown and idle; a change made
    /// during a load is stored but does not trigger anything. Offline it re-filters locally, and
    /// online it resets to page 1 and reloads.
    /// </summary>
    public CatalogOptionViewModel? SelectedTransferStatusOption
    {
        get => _selectedTransferStatusOption;
        set
        {
            if (SetProperty(ref _selectedTransferStatusOption, value) && IsTransfersModule && !IsTransfersLoading)
            {
                if (ShouldStayLocalOnly)
                {
                    RefreshTransferFilter();
                }
                else
                {
                    _transferCurrentPage = 1;
                    _ = LoadTransfersAsync(false);
                }
            }
        }
    }

    /// <summary>
    /// Has no backing field: the composer owns the selected party. Reference equality skips
    /// redundant writes, and the change notification is raised by hand because SetProperty is not
    /// used.
    /// </summary>
    public PaymentPartyViewModel? SelectedPaymentParty
    {
        get => PaymentComposer.SelectedParty;
        set
        {
            if (ReferenceEquals(PaymentComposer.SelectedParty, value))
            {
                return;
            }

            PaymentComposer.SelectedParty = value;
            RaisePropertyChanged(nameof(SelectedPaymentParty));
            RaisePaymentProperties();
        }
    }

    /// <summary>
    /// Source and destination branch both re-raise the transfer properties, so anything computed
    /// from the pair re-evaluates when either side changes.
    /// </summary>
    public TransferBranchOptionViewModel? SelectedTransferSourceBranch
    {
        get => _selectedTransferSourceBranch;
        set
        {
            if (SetProperty(ref _selectedTransferSourceBranch, value))
            {
                RaiseTransferProperties();
            }
        }
    }

    public TransferBranchOptionViewModel? SelectedTransferDestinationBranch
    {
        get => _selectedTransferDestinationBranch;
        set
        {
            if (SetProperty(ref _selectedTransferDestinationBranch, value))
            {
                RaiseTransferProperties();
            }
        }
    }

    /// <summary>
    /// The add-transfer-item command is re-queried so its enabled state tracks whether a product is
    /// picked.
    /// </summary>
    public TransferProductOptionViewModel? SelectedTransferProduct
    {
        get => _selectedTransferProduct;
        set
        {
            if (SetProperty(ref _selectedTransferProduct, value))
            {
                _addTransferItemCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Unlike the other server-backed lists, there is no local re-filter fallback here. When the
    /// reload conditions fail, only the page size and page number change and the properties are
    /// raised.
    /// </summary>
    public CatalogOptionViewModel? SelectedSalesPageSizeOption
    {
        get => _selectedSalesPageSizeOption;
        set
        {
            if (!SetProperty(ref _selectedSalesPageSizeOption, value))
            {
                return;
            }

            if (int.TryParse(value?.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var pageSize) && pageSize > 0)
            {
                _salesHistoryPerPage = pageSize;
                _salesHistoryCurrentPage = 1;
                if (!ShouldStayLocalOnly && !IsSalesHistoryLoading && IsSalesHistoryListOpen && _salesHistory.Pagination.TotalRecords > 0)
                {
                    _ = LoadSalesHistoryAsync(false);
                }
            }

            RaiseSalesHistoryProperties();
        }
    }

    /// <summary>
    /// The field itself is passed as the out argument, so TryReadPageSize writes _catalogPerPage
    /// whether or not it succeeds. The page reset and refresh run only when it returns true and the
    /// option really changed.
    /// </summary>
    public CatalogOptionViewModel? SelectedCatalogPageSizeOption
    {
        get => _selectedCatalogPageSizeOption;
        set
        {
            if (SetProperty(ref _selectedCatalogPageSizeOption, value) && TryReadPageSize(value, out _catalogPerPage))
            {
                _catalogCurrentPage = 1;
                RefreshCatalogPage();
            }
        }
    }

    /// <summary>
    /// Same local-only paging pattern as the catalog: parse into the per-page field, return to page
    /// 1, rebuild the visible category page.
    /// </summary>
    public CatalogOptionViewModel? SelectedCategoryPageSizeOption
    {
        get => _selectedCategoryPageSizeOption;
        set
        {
            if (SetProperty(ref _selectedCategoryPageSizeOption, value) && TryReadPageSize(value, out _categoryPerPage))
            {
                _categoryCurrentPage = 1;
                RefreshCategoryPage();
            }
        }
    }

    /// <summary>
    /// Units page locally: a valid size resets to page 1 and rebuilds the unit page, with no server
    /// call.
    /// </summary>
    public CatalogOptionViewModel? SelectedUnitPageSizeOption
    {
        get => _selectedUnitPageSizeOption;
        set
        {
            if (SetProperty(ref _selectedUnitPageSizeOption, value) && TryReadPageSize(value, out _unitPerPage))
            {
                _unitCurrentPage = 1;
                RefreshUnitPage();
            }
        }
    }

    /// <summary>
    /// Customers page locally in the same way, through RefreshCustomerPage.
    /// </summary>
    public CatalogOptionViewModel? SelectedCustomerPageSizeOption
    {
        get => _selectedCustomerPageSizeOption;
        set
        {
            if (SetProperty(ref _selectedCustomerPageSizeOption, value) && TryReadPageSize(value, out _customerPerPage))
            {
                _customerCurrentPage = 1;
                RefreshCustomerPage();
            }
        }
    }

    /// <summary>
    /// The receipt archive is paged locally; a valid size restarts at page 1.
    /// </summary>
    public CatalogOptionViewModel? SelectedReceiptPageSizeOption
    {
        get => _selectedReceiptPageSizeOption;
        set
        {
            if (SetProperty(ref _selectedReceiptPageSizeOption, value) && TryReadPageSize(value, out _receiptPerPage))
            {
                _receiptCurrentPage = 1;
                RefreshReceiptArchivePage();
            }
        }
    }

    /// <summary>
    /// Pending offline sales are paged locally; a valid size restarts at page 1 and rebuilds that
    /// page.
    /// </summary>
    public CatalogOptionViewModel? SelectedPendingSyncPageSizeOption
    {
        get => _selectedPendingSyncPageSizeOption;
        set
        {
            if (SetProperty(ref _selectedPendingSyncPageSizeOption, value) && TryReadPageSize(value, out _pendingSyncPerPage))
            {
                _pendingSyncCurrentPage = 1;
                RefreshPendingOfflineSalesPage();
            }
        }
    }

    /// <summary>
    /// Membership rows are paged locally with the same reset-to-first-page rule.
    /// </summary>
    public CatalogOptionViewModel? SelectedMembershipPageSizeOption
    {
        get => _selectedMembershipPageSizeOption;
        set
        {
            if (SetProperty(ref _selectedMembershipPageSizeOption, value) && TryReadPageSize(value, out _membershipPerPage))
            {
                _membershipCurrentPage = 1;
                RefreshMembershipPage();
            }
        }
    }

    /// <summary>
    /// A category change drives three views: the chip highlight states, the product filter and the
    /// catalog filter. ProductCatalogSummary is then re-raised because its text depends on the
    /// filtered result.
    /// </summary>
    public ProductCategoryFilterViewModel? SelectedProductCategoryFilter
    {
        get => _selectedProductCategoryFilter;
        set
        {
            if (SetProperty(ref _selectedProductCategoryFilter, value))
            {
                RefreshProductCategoryChipStates();
                RefreshProductFilter();
                RefreshCatalogFilter();
                RaisePropertyChanged(nameof(ProductCatalogSummary));
            }
        }
    }

    /// <summary>
    /// SelectedDiscountTypeOption is derived from this string, so it is re-raised along with the
    /// money totals that depend on the discount type.
    /// </summary>
    public string DiscountType
    {
        get => _discountType;
        set
        {
            if (SetProperty(ref _discountType, value))
            {
                RaisePropertyChanged(nameof(SelectedDiscountTypeOption));
                RaiseMoneyProperties();
            }
        }
    }

    /// <summary>
    /// Has no backing field: the getter finds the option whose Value matches DiscountType ignoring
    /// case, for example "FIXED" matches an option valued "fixed", and returns null when none
    /// matches. The setter falls back to "fixed" on null and raises again even if DiscountType did
    /// not change, so the bound selector re-syncs.
    /// </summary>
    public CatalogOptionViewModel? SelectedDiscountTypeOption
    {
        get => DiscountTypeOptions.FirstOrDefault(option => string.Equals(option.Value, DiscountType, StringComparison.OrdinalIgnoreCase));
        set
        {
            DiscountType = value?.Value ?? "fixed";
            RaisePropertyChanged(nameof(SelectedDiscountTypeOption));
        }
    }

    /// <summary>
    /// Completing a sale is re-evaluated whenever the customer changes, since the command's enabled
    /// state is re-queried here.
    /// </summary>
    public CustomerChoiceViewModel? SelectedCustomer
    {
        get => _selectedCustomer;
        set
        {
            if (SetProperty(ref _selectedCustomer, value))
            {
                _completeSaleCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Discount text is kept raw. Each change recomputes the money bindings and re-queries whether
    /// the sale can be completed.
    /// </summary>
    public string DiscountValueText
    {
        get => _discountValueText;
        set
        {
            if (SetProperty(ref _discountValueText, value))
            {
                RaiseMoneyProperties();
                _completeSaleCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Payment-method dependent bindings are raised first, then the complete-sale command is
    /// re-queried.
    /// </summary>
    public string SelectedPaymentMethod
    {
        get => _selectedPaymentMethod;
        set
        {
            if (SetProperty(ref _selectedPaymentMethod, value))
            {
                RaisePaymentMethodProperties();
                _completeSaleCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// The paid amount drives both the money bindings and the complete-sale command's availability,
    /// like the discount text.
    /// </summary>
    public string PaidAmountText
    {
        get => _paidAmountText;
        set
        {
            if (SetProperty(ref _paidAmountText, value))
            {
                RaiseMoneyProperties();
                _completeSaleCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Toggling tax only re-raises the money bindings; it does not affect the complete-sale command
    /// here.
    /// </summary>
    public bool TaxEnabled
    {
        get => _taxEnabled;
        set
        {
            if (SetProperty(ref _taxEnabled, value))
            {
                RaiseMoneyProperties();
            }
        }
    }

    /// <summary>
    /// The private setter means module switching happens inside the class. RaiseShellProperties is
    /// needed because every Is*Module flag and the titles are computed from this value.
    /// </summary>
    public DesktopShellItemViewModel? SelectedModule
    {
        get => _selectedModule;
        private set
        {
            if (SetProperty(ref _selectedModule, value))
            {
                RaiseShellProperties();
            }
        }
    }

    /// <summary>
    /// Precedence is: sale details inside sales history, then an open report detail, then the
    /// module's label, and "Workspace" when no module is selected.
    /// </summary>
    public string CurrentModuleTitle =>
        IsSalesHistoryModule && IsSaleDetailsOpen
            ? "Sale Details"
            : IsReportsModule && IsReportDetailOpen
                ? ActiveReportTitle
                : SelectedModule?.Label ?? "Workspace";

    /// <summary>
    /// Both detail views show "workspace / branch" instead of the module description; with no
    /// module the fixed shell text is used.
    /// </summary>
    public string CurrentModuleDescription =>
        IsSalesHistoryModule && IsSaleDetailsOpen
            ? $"{WorkspaceName} / {BranchName}"
            : IsReportsModule && IsReportDetailOpen
                ? $"{WorkspaceName} / {BranchName}"
                : SelectedModule?.Description ?? "Telretor Desktop shell";

    /// <summary>
    /// Fixed values that do not depend on the selected module.
    /// </summary>
    public bool IsEmbeddedModuleActive => false;

    public bool IsDesktopModuleActive => true;

    /// <summary>
    /// An empty key when no module is selected makes every specific module flag false and
    /// IsGenericNativeModule true.
    /// </summary>
    public string ActiveDesktopModuleKey => SelectedModule?.Key ?? string.Empty;

    /// <summary>
    /// Module keys use ordinal, case-sensitive equality, unlike the report keys below, which ignore
    /// case.
    /// </summary>
    public bool IsDashboardModule => ActiveDesktopModuleKey == "dashboard";

    public bool IsPosModule => ActiveDesktopModuleKey == "pos";

    /// <summary>
    /// Only the POS module hides the standard header and footer.
    /// </summary>
    public bool ShowStandardModuleHeader => !IsPosModule;

    public bool ShowStandardShellFooter => !IsPosModule;

    public bool IsProductsModule => ActiveDesktopModuleKey == "products";

    public bool IsCategoriesModule => ActiveDesktopModuleKey == "categories";

    public bool IsUnitsModule => ActiveDesktopModuleKey == "units";

    public bool IsInventoryLookupModule => ActiveDesktopModuleKey == "inventory_lookup";

    public bool IsCustomersModule => ActiveDesktopModuleKey == "customers";

    public bool IsSalesHistoryModule => ActiveDesktopModuleKey == "sales_history";

    public bool IsReceiptCenterModule => ActiveDesktopModuleKey == "receipt_center";

    public bool IsSyncMonitorModule => ActiveDesktopModuleKey == "sync_monitor";

    public bool IsActivitySummaryModule => ActiveDesktopModuleKey == "activity_summary";

    public bool IsWorkstationSettingsModule => ActiveDesktopModuleKey == "workstation_settings";

    public bool IsAdminOverviewModule => ActiveDesktopModuleKey == "admin_overview";

    public bool IsAdminUsersModule => ActiveDesktopModuleKey == "admin_users";

    public bool IsAdminSubscriptionModule => ActiveDesktopModuleKey == "admin_subscription";

    public bool IsAnalyticsModule => ActiveDesktopModuleKey == "analytics";

    public bool IsPurchasesModule => ActiveDesktopModuleKey == "purchases";

    public bool IsSuppliersModule => ActiveDesktopModuleKey == "suppliers";

    public bool IsExpensesModule => ActiveDesktopModuleKey == "expenses";

    public bool IsPaymentsModule => ActiveDesktopModuleKey == "payments";

    public bool IsTransfersModule => ActiveDesktopModuleKey == "transfers";

    public bool IsReportsModule => ActiveDesktopModuleKey == "reports";

    /// <summary>
    /// True only when the key matches none of the 22 keys tested above, including the empty key.
    /// Adding a new dedicated module flag requires adding it to this chain too.
    /// </summary>
    public bool IsGenericNativeModule =>
        !IsDashboardModule &&
        !IsPosModule &&
        !IsProductsModule &&
        !IsCategoriesModule &&
        !IsUnitsModule &&
        !IsInventoryLookupModule &&
        !IsCustomersModule &&
        !IsSalesHistoryModule &&
        !IsReceiptCenterModule &&
        !IsSyncMonitorModule &&
        !IsActivitySummaryModule &&
        !IsWorkstationSettingsModule &&
        !IsAdminOverviewModule &&
        !IsAdminUsersModule &&
        !IsAdminSubscriptionModule &&
        !IsAnalyticsModule &&
        !IsPurchasesModule &&
        !IsSuppliersModule &&
        !IsExpensesModule &&
        !IsPaymentsModule &&
        !IsTransfersModule &&
        !IsReportsModule;

    /// <summary>
    /// An empty or whitespace report key means the reports index is shown; any other key inside the
    /// reports module means a detail view.
    /// </summary>
    public bool IsReportsIndexOpen => IsReportsModule && string.IsNullOrWhiteSpace(ActiveReportKey);

    public bool IsReportDetailOpen => IsReportsModule && !string.IsNullOrWhiteSpace(ActiveReportKey);

    /// <summary>
    /// These detail flags ignore case and do not check IsReportsModule, so they can be true while
    /// another module is active.
    /// </summary>
    public bool IsSalesReportDetail => string.Equals(ActiveReportKey, "sales", StringComparison.OrdinalIgnoreCase);

    public bool IsInventoryReportDetail => string.Equals(ActiveReportKey, "inventory", StringComparison.OrdinalIgnoreCase);

    public bool IsExpiryReportDetail => string.Equals(ActiveReportKey, "expiry", StringComparison.OrdinalIgnoreCase);

    public bool IsProductReportDetail => string.Equals(ActiveReportKey, "products", StringComparison.OrdinalIgnoreCase);

    public bool IsFastSlowReportDetail => string.Equals(ActiveReportKey, "fast_slow", StringComparison.OrdinalIgnoreCase);

    public bool IsCashierReportDetail => string.Equals(ActiveReportKey, "users", StringComparison.OrdinalIgnoreCase);

    public bool IsConsolidatedReportDetail => string.Equals(ActiveReportKey, "consolidated", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The key drives the report flags, the title and the description and also the shell title, so
    /// both raise groups are needed on change.
    /// </summary>
    public string ActiveReportKey
    {
        get => _activeReportKey;
        private set
        {
            if (SetProperty(ref _activeReportKey, value))
            {
                RaiseReportProperties();
                RaiseShellProperties();
            }
        }
    }

    /// <summary>
    /// Each report filter setter only re-raises the report properties; because the report rows are
    /// rebuilt on every read, that is enough to refresh the tables.
    /// </summary>
    public DateTimeOffset? ReportDateFrom
    {
        get => _reportDateFrom;
        set
        {
            if (SetProperty(ref _reportDateFrom, value))
            {
                RaiseReportProperties();
            }
        }
    }

    public DateTimeOffset? ReportDateTo
    {
        get => _reportDateTo;
        set
        {
            if (SetProperty(ref _reportDateTo, value))
            {
                RaiseReportProperties();
            }
        }
    }

    /// <summary>
    /// Group choice only matters for the sales detail, where ShowReportGroupFilter exposes it.
    /// </summary>
    public CatalogOptionViewModel? SelectedReportGroupOption
    {
        get => _selectedReportGroupOption;
        set
        {
            if (SetProperty(ref _selectedReportGroupOption, value))
            {
                RaiseReportProperties();
            }
        }
    }

    public CatalogOptionViewModel? SelectedReportDaysOption
    {
        get => _selectedReportDaysOption;
        set
        {
            if (SetProperty(ref _selectedReportDaysOption, value))
            {
                RaiseReportProperties();
            }
        }
    }

    public CatalogOptionViewModel? SelectedReportBranchOption
    {
        get => _selectedReportBranchOption;
        set
        {
            if (SetProperty(ref _selectedReportBranchOption, value))
            {
                RaiseReportProperties();
            }
        }
    }

    public ProductCategoryFilterViewModel? SelectedReportCategoryFilter
    {
        get => _selectedReportCategoryFilter;
        set
        {
            if (SetProperty(ref _selectedReportCategoryFilter, value))
            {
                RaiseReportProperties();
            }
        }
    }

    /// <summary>
    /// Built anew on every read, so each binding refresh recomputes the cards.
    /// </summary>
    public IReadOnlyList<ReportCardViewModel> ReportCards => BuildReportCards();

    /// <summary>
    /// Matching is exact and case-sensitive; any other key, including empty, gives the generic
    /// title.
    /// </summary>
    public string ActiveReportTitle =>
        ActiveReportKey switch
        {
            "sales" => "Sales Report",
            "inventory" => "Inventory Report",
            "expiry" => "Expiry & Batch Control",
            "products" => "Product Performance",
            "fast_slow" => "Fast/Slow Moving Drugs",
            "users" => "Cashier Performance",
            "consolidated" => "Consolidated Report",
            _ => "Reports & Analytics"
        };

    public string ActiveReportDescription =>
        ActiveReportKey switch
        {
            "sales" => "View sales performance, revenue trends, and payment methods breakdown.",
            "inventory" => "Stock levels, low stock alerts, stock valuation, and category breakdown.",
            "expiry" => "Monitor near-expiry drugs, expired stock, and batch tracking.",
            "products" => "Best sellers, slow-moving products, and product profitability analysis.",
            "fast_slow" => "Identify fast-moving, slow-moving, and dead stock drugs to optimize reordering.",
            "users" => "User sales performance, transaction counts, and average sale values.",
            "consolidated" => "Company-wide branch comparison, HQ sales totals, and inventory rollups.",
            _ => "Choose a report to inspect from cached desktop data or the latest hosted snapshots."
        };

    /// <summary>
    /// Example: with no branch chosen (or a blank Value) while local-only, this yields "All Allowed
    /// / Offline cache"; with a branch chosen online it yields "&lt;branch label&gt; / Online
    /// snapshot".
    /// </summary>
    public string ReportFilterSummary
    {
        get
        {
            var branch = SelectedReportBranchOption is null || string.IsNullOrWhiteSpace(SelectedReportBranchOption.Value)
                ? "All Allowed"
                : SelectedReportBranchOption.Label;
            var source = ShouldStayLocalOnly ? "Offline cache" : "Online snapshot";
            return $"{branch} / {source}";
        }
    }

    /// <summary>
    /// Date range filters apply to the sales, products, cashier ("users") and consolidated reports
    /// only.
    /// </summary>
    public bool ShowReportDateFilters =>
        IsSalesReportDetail || IsProductReportDetail || IsCashierReportDetail || IsConsolidatedReportDetail;

    public bool ShowReportGroupFilter => IsSalesReportDetail;

    public bool ShowReportCategoryFilter => IsProductReportDetail || IsFastSlowReportDetail;

    /// <summary>
    /// The days filter is shared by the fast/slow and expiry reports.
    /// </summary>
    public bool ShowReportDaysFilter => IsFastSlowReportDetail || IsExpiryReportDetail;

    public bool ShowReportCharts => IsSalesReportDetail;

    /// <summary>
    /// The inventory report always shows its secondary and tertiary tables, even when empty. Other
    /// reports show them only if rows exist, which means building the rows to count them.
    /// </summary>
    public bool ShowReportSecondaryTable => IsInventoryReportDetail || ReportSecondaryRows.Count > 0;

    public bool ShowReportTertiaryTable => IsInventoryReportDetail || ReportTertiaryRows.Count > 0;

    /// <summary>
    /// Metrics and all three row sets are rebuilt on each read, so repeated bindings such as
    /// HasReportRows and ReportRows each do a full build.
    /// </summary>
    public IReadOnlyList<ReportMetricViewModel> ReportMetrics => BuildReportMetrics();

    public IReadOnlyList<ReportTableRowViewModel> ReportRows => BuildPrimaryReportRows();

    public IReadOnlyList<ReportTableRowViewModel> ReportSecondaryRows => BuildSecondaryReportRows();

    public IReadOnlyList<ReportTableRowViewModel> ReportTertiaryRows => BuildTertiaryReportRows();

    public bool HasReportRows => ReportRows.Count > 0;

    /// <summary>
    /// The empty-state flags are simply the negation of the row checks, so exactly one of table or
    /// empty state is visible.
    /// </summary>
    public bool ShowReportPrimaryEmptyState => !HasReportRows;

    public bool HasReportSecondaryRows => ReportSecondaryRows.Count > 0;

    public bool ShowReportSecondaryEmptyState => !HasReportSecondaryRows;

    public bool HasReportTertiaryRows => ReportTertiaryRows.Count > 0;

    public bool ShowReportTertiaryEmptyState => !HasReportTertiaryRows;

    /// <summary>
    /// The headers list must have at least three entries or these indexers throw; each header read
    /// calls GetReportTableHeaders again.
    /// </summary>
    public string ReportPrimaryColumnOneHeader => GetReportTableHeaders(ReportTableKind.Primary)[0];

    public string ReportPrimaryColumnTwoHeader => GetReportTableHeaders(ReportTableKind.Primary)[1];

    public string ReportPrimaryColumnThreeHeader => GetReportTableHeaders(ReportTableKind.Primary)[2];
}
