/*
 * Computed, bindable state for the workspace's back-office screens: suppliers, expenses, payments,
 * transfers, customers, inventory, catalog lists, memberships and sales history. Most list screens
 * branch on ShouldStayLocalOnly, using the in-memory filtered rows with the view model's own page
 * fields in one case and the server's Pagination block from the matching _xxxList or _salesHistory
 * field in the other. Flag properties such as the loading, composer and saving flags go through
 * SetProperty and, only when the value really changes, call the matching Raise…Properties method
 * so their derived properties are refreshed. Permission-gated properties rely on HasAnyPermission.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Infrastructure.Services;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Builds the "Showing X to Y of Z" footer for suppliers. Example in server mode: page 3, 25
    /// per page, 10 filtered rows and 60 total records give start 51 and end min(60, 60) = 60.
    /// </summary>
    public string SupplierShowingText
    {
        get
        {
            // Unlike the expense, payment and transfer footers, the server total is used as it
            // stands, not raised to at least the number of visible rows.
            var total = ShouldStayLocalOnly ? FilteredSupplierRows.Count : _supplierList.Pagination.TotalRecords;
            // An empty visible page yields the zero text even when the server reports records, so
            // filtering away every row reads as 0 of 0.
            if (total <= 0 || FilteredSupplierRows.Count == 0)
            {
                return "Showing 0 to 0 of 0 entries";
            }

            // In local-only mode the page is fixed at 1 here, so the start number is always 1
            // regardless of _supplierCurrentPage.
            var currentPage = ShouldStayLocalOnly ? 1 : _supplierList.Pagination.CurrentPage;
            var perPage = ShouldStayLocalOnly ? Math.Max(1, _supplierPerPage) : _supplierList.Pagination.PerPage;
            var start = ((currentPage - 1) * perPage) + 1;
            // Clamps the end number so a short last page never reports past the total.
            var end = Math.Min(total, start + FilteredSupplierRows.Count - 1);
            return $"Showing {start:N0} to {end:N0} of {total:N0} entries";
        }
    }

    /// <summary>
    /// Local-only pages are counted from the filtered rows. For example, 23 rows at 10 per page
    /// gives Ceiling(2.3) = 3. Both Max(1, …) calls keep the result at least 1 and avoid dividing
    /// by zero when the per-page value is 0.
    /// </summary>
    public int SupplierTotalPages => ShouldStayLocalOnly ? Math.Max(1, (int)Math.Ceiling(FilteredSupplierRows.Count / (double)Math.Max(1, _supplierPerPage))) : Math.Max(1, _supplierList.Pagination.TotalPages);
    /// <summary>
    /// Formats with the invariant culture so the page number uses the same digits and grouping on
    /// every machine, for example 1234 becomes "1,234".
    /// </summary>
    public string SupplierPageLabel => (ShouldStayLocalOnly ? _supplierCurrentPage : _supplierList.Pagination.CurrentPage).ToString("N0", CultureInfo.InvariantCulture);
    /// <summary>
    /// Paging is blocked while any global or supplier load runs, so a second page request cannot
    /// start mid-load.
    /// </summary>
    public bool CanGoPreviousSupplierPage => !IsBusy && !IsSuppliersLoading && (ShouldStayLocalOnly ? _supplierCurrentPage > 1 : _supplierList.Pagination.CurrentPage > 1);
    public bool CanGoNextSupplierPage => !IsBusy && !IsSuppliersLoading && (ShouldStayLocalOnly ? _supplierCurrentPage < SupplierTotalPages : _supplierList.Pagination.CurrentPage < SupplierTotalPages);

    /// <summary>
    /// Each setter below raises the expense-dependent properties only when SetProperty reports a
    /// real change, so assigning the same value causes no refresh.
    /// </summary>
    public bool IsExpensesLoading { get => _isExpensesLoading; private set { if (SetProperty(ref _isExpensesLoading, value)) RaiseExpenseProperties(); } }
    public bool ShowExpenseComposer { get => _showExpenseComposer; private set { if (SetProperty(ref _showExpenseComposer, value)) RaiseExpenseProperties(); } }
    public bool ShowDeleteExpenseConfirmation { get => _showDeleteExpenseConfirmation; private set { if (SetProperty(ref _showDeleteExpenseConfirmation, value)) RaiseExpenseProperties(); } }
    public bool IsSavingExpense { get => _isSavingExpense; private set { if (SetProperty(ref _isSavingExpense, value)) RaiseExpenseProperties(); } }
    public bool IsDeletingExpense { get => _isDeletingExpense; private set { if (SetProperty(ref _isDeletingExpense, value)) RaiseExpenseProperties(); } }
    /// <summary>
    /// Selection uses plain SetProperty and triggers no refresh of the derived expense properties.
    /// </summary>
    public ExpenseRowViewModel SelectedExpenseRow { get => _selectedExpenseRow; set => SetProperty(ref _selectedExpenseRow, value); }
    public ExpenseRowViewModel PendingDeleteExpense { get => _pendingDeleteExpense; private set { if (SetProperty(ref _pendingDeleteExpense, value)) RaiseExpenseProperties(); } }
    public bool HasExpenseRows => FilteredExpenseRows.Count > 0;
    public bool ShowExpensesEmptyState => !IsExpensesLoading && !HasExpenseRows;
    /// <summary>
    /// Any one of the listed permission keys is enough.
    /// </summary>
    public bool CanManageExpenses => HasAnyPermission("payments.create", "payments.view", "reports.branch.view", "reports.company.view", "all");
    /// <summary>
    /// Local-only mode sums the amounts of the currently filtered rows, while server mode shows the
    /// total the server reported for the whole period, not just the visible page.
    /// </summary>
    public decimal ExpensePeriodTotal => ShouldStayLocalOnly ? FilteredExpenseRows.Sum(expense => expense.Amount) : _expenseList.TotalExpenses;
    public string ExpensePeriodTotalDisplay => FormatMoney(ExpensePeriodTotal);
    public string SaveExpenseButtonText => IsSavingExpense ? "Saving expense..." : "Save Expense";
    public bool ShowSaveExpenseIcon => !IsSavingExpense;
    public string DeleteExpenseTitle => PendingDeleteExpense is null ? "Delete Expense?" : $"Delete {PendingDeleteExpense.Reference}?";
    /// <summary>
    /// Arms are tested in order. A row pending sync matches first, then a non-null row when
    /// mutations are saved offline first, then any other non-null row. A null pending delete falls
    /// through to the generic text.
    /// </summary>
    public string DeleteExpenseMessage => PendingDeleteExpense switch
    {
        { IsPendingSync: true } => $"This will remove {PendingDeleteExpense.Reference} from the offline queue. It will not be uploaded to the web workspace.",
        not null when ShouldSaveMutationOfflineFirst() => $"This will remove {PendingDeleteExpense.Reference} locally now and queue the delete for sync.",
        not null => $"This will remove {PendingDeleteExpense.Reference} from the active workspace.",
        _ => "This expense will be removed from this workspace.",
    };
    public string DeleteExpenseButtonText => IsDeletingExpense ? "Deleting expense..." : "Delete Expense";
    public bool ShowDeleteExpenseIcon => !IsDeletingExpense;

    public string ExpenseShowingText
    {
        get
        {
            // In server mode the total is raised to at least the visible row count. If the server
            // reports 0 records but 5 rows are shown, the footer says 5 instead of hiding them.
            var total = ShouldStayLocalOnly ? FilteredExpenseRows.Count : Math.Max(_expenseList.Pagination.TotalRecords, FilteredExpenseRows.Count);
            if (total <= 0 || FilteredExpenseRows.Count == 0)
            {
                return "Showing 0 to 0 of 0 entries";
            }

            // Unlike suppliers, local-only mode uses the tracked _expenseCurrentPage, so start
            // moves with client-side paging. Page 2 at 10 per page starts at 11.
            var currentPage = ShouldStayLocalOnly ? _expenseCurrentPage : _expenseList.Pagination.CurrentPage;
            var perPage = ShouldStayLocalOnly ? Math.Max(1, _expensePerPage) : _expenseList.Pagination.PerPage;
            var start = ((currentPage - 1) * perPage) + 1;
            var end = Math.Min(total, start + FilteredExpenseRows.Count - 1);
            return $"Showing {start:N0} to {end:N0} of {total:N0} entries";
        }
    }

    /// <summary>
    /// Same page count rule as suppliers: the filtered count divided by the per-page value, rounded
    /// up, and never below 1.
    /// </summary>
    public int ExpenseTotalPages => ShouldStayLocalOnly ? Math.Max(1, (int)Math.Ceiling(FilteredExpenseRows.Count / (double)Math.Max(1, _expensePerPage))) : Math.Max(1, _expenseList.Pagination.TotalPages);
    public string ExpensePageLabel => (ShouldStayLocalOnly ? _expenseCurrentPage : _expenseList.Pagination.CurrentPage).ToString("N0", CultureInfo.InvariantCulture);
    /// <summary>
    /// The ternary only picks which current page to compare, and the comparison applies to both
    /// modes.
    /// </summary>
    public bool CanGoPreviousExpensePage => !IsBusy && !IsExpensesLoading && (ShouldStayLocalOnly ? _expenseCurrentPage : _expenseList.Pagination.CurrentPage) > 1;
    public bool CanGoNextExpensePage => !IsBusy && !IsExpensesLoading && (ShouldStayLocalOnly ? _expenseCurrentPage : _expenseList.Pagination.CurrentPage) < ExpenseTotalPages;

    /// <summary>
    /// Payment flags follow the same rule: derived payment properties are raised only when the
    /// value changes.
    /// </summary>
    public bool IsPaymentsLoading { get => _isPaymentsLoading; private set { if (SetProperty(ref _isPaymentsLoading, value)) RaisePaymentProperties(); } }
    public bool ShowPaymentComposer { get => _showPaymentComposer; private set { if (SetProperty(ref _showPaymentComposer, value)) RaisePaymentProperties(); } }
    public bool IsSavingPayment { get => _isSavingPayment; private set { if (SetProperty(ref _isSavingPayment, value)) RaisePaymentProperties(); } }
    public PaymentRowViewModel SelectedPaymentRow { get => _selectedPaymentRow; set => SetProperty(ref _selectedPaymentRow, value); }
    public bool HasPaymentRows => FilteredPaymentRows.Count > 0;
    public bool ShowPaymentsEmptyState => !IsPaymentsLoading && !HasPaymentRows;
    public bool CanManagePayments => HasAnyPermission("payments.create", "payments.receive", "payments.pay", "payments.view", "all");
    /// <summary>
    /// Only the exact string "pay_supplier" selects the supplier wording. Any other direction,
    /// including null, shows the receive wording.
    /// </summary>
    public string PaymentComposerTitle => PaymentComposer.Direction == "pay_supplier" ? "Pay Supplier" : "Receive Payment";
    public string PaymentComposerSubtitle => PaymentComposer.Direction == "pay_supplier" ? "Record a supplier payout for this workspace." : "Record a customer payment for this workspace.";
    /// <summary>
    /// Saving needs permission, no busy or saving state, a strictly positive amount and a chosen
    /// party. An amount of 0 or a missing party keeps the button disabled.
    /// </summary>
    public bool CanSavePayment => CanManagePayments && !IsBusy && !IsSavingPayment && PaymentComposer.Amount > 0m && PaymentComposer.SelectedParty is not null;
    public string SavePaymentButtonText => IsSavingPayment ? "Saving payment..." : "Save Payment";
    public bool ShowSavePaymentIcon => !IsSavingPayment;
    /// <summary>
    /// The summary values below come straight from the last loaded payment list's Summary and are
    /// formatted by FormatMoney.
    /// </summary>
    public string SupplierPaymentsValue => FormatMoney(_paymentList.Summary.SupplierPayments);
    /// <summary>
    /// Both range ends must parse, and the { } pattern only matches non-null results. If either is
    /// missing or unparsable, the subtitle drops the dates and reads only "Month to date". Parsed
    /// dates are shown in local time.
    /// </summary>
    public string SupplierPaymentsSubtitle => ParseDate(_paymentList.Summary.RangeFrom) is { } from && ParseDate(_paymentList.Summary.RangeTo) is { } to
        ? $"Month to date {from.LocalDateTime:dd MMM yyyy} - {to.LocalDateTime:dd MMM yyyy}"
        : "Month to date";
    public string PaymentExpensesValue => FormatMoney(_paymentList.Summary.Expenses);
    public string RevenueAfterSupplierValue => FormatMoney(_paymentList.Summary.RevenueAfterSupplierPayments);
    public string ProfitAfterExpensesValue => FormatMoney(_paymentList.Summary.NetProfitAfterExpenses);

    public string PaymentShowingText
    {
        get
        {
            // Same footer logic as expenses. Server mode never reports fewer entries than are on
            // screen.
            var total = ShouldStayLocalOnly ? FilteredPaymentRows.Count : Math.Max(_paymentList.Pagination.TotalRecords, FilteredPaymentRows.Count);
            if (total <= 0 || FilteredPaymentRows.Count == 0)
            {
                return "Showing 0 to 0 of 0 entries";
            }

            // Local-only mode uses _paymentCurrentPage, while server mode uses the page the server
            // returned.
            var currentPage = ShouldStayLocalOnly ? _paymentCurrentPage : _paymentList.Pagination.CurrentPage;
            var perPage = ShouldStayLocalOnly ? Math.Max(1, _paymentPerPage) : _paymentList.Pagination.PerPage;
            var start = ((currentPage - 1) * perPage) + 1;
            var end = Math.Min(total, start + FilteredPaymentRows.Count - 1);
            return $"Showing {start:N0} to {end:N0} of {total:N0} entries";
        }
    }

    /// <summary>
    /// At least 1 page, computed from the filtered rows in local-only mode or taken from the server
    /// otherwise.
    /// </summary>
    public int PaymentTotalPages => ShouldStayLocalOnly ? Math.Max(1, (int)Math.Ceiling(FilteredPaymentRows.Count / (double)Math.Max(1, _paymentPerPage))) : Math.Max(1, _paymentList.Pagination.TotalPages);
    public string PaymentPageLabel => (ShouldStayLocalOnly ? _paymentCurrentPage : _paymentList.Pagination.CurrentPage).ToString("N0", CultureInfo.InvariantCulture);
    public bool CanGoPreviousPaymentPage => !IsBusy && !IsPaymentsLoading && (ShouldStayLocalOnly ? _paymentCurrentPage : _paymentList.Pagination.CurrentPage) > 1;
    public bool CanGoNextPaymentPage => !IsBusy && !IsPaymentsLoading && (ShouldStayLocalOnly ? _paymentCurrentPage : _paymentList.Pagination.CurrentPage) < PaymentTotalPages;

    /// <summary>
    /// Transfer flags raise the transfer-dependent properties only on a real change.
    /// </summary>
    public bool IsTransfersLoading { get => _isTransfersLoading; private set { if (SetProperty(ref _isTransfersLoading, value)) RaiseTransferProperties(); } }
    public bool ShowTransferComposer { get => _showTransferComposer; private set { if (SetProperty(ref _showTransferComposer, value)) RaiseTransferProperties(); } }
    public bool IsSavingTransfer { get => _isSavingTransfer; private set { if (SetProperty(ref _isSavingTransfer, value)) RaiseTransferProperties(); } }
    /// <summary>
    /// Opening or closing transfer details also refreshes the shell properties, because the details
    /// view changes more than the transfer panel.
    /// </summary>
    public bool ShowTransferDetails { get => _showTransferDetails; private set { if (SetProperty(ref _showTransferDetails, value)) { RaiseTransferProperties(); RaiseShellProperties(); } } }
    public bool IsLoadingTransferDetails { get => _isLoadingTransferDetails; private set { if (SetProperty(ref _isLoadingTransferDetails, value)) RaiseTransferProperties(); } }
    public bool IsRunningTransferAction { get => _isRunningTransferAction; private set { if (SetProperty(ref _isRunningTransferAction, value)) RaiseTransferProperties(); } }
    public TransferRowViewModel SelectedTransferRow { get => _selectedTransferRow; set => SetProperty(ref _selectedTransferRow, value); }
    /// <summary>
    /// A plain auto-property with no change notification, so bindings see a new value only when
    /// some later raise covers the properties that read it.
    /// </summary>
    public TransferDetailsViewModel? ActiveTransferDetails { get; private set; }
    /// <summary>
    /// The transfer list shows only inside the transfers module and while neither the composer nor
    /// the details view is open.
    /// </summary>
    public bool IsTransferListOpen => IsTransfersModule && !ShowTransferComposer && !ShowTransferDetails;
    /// <summary>
    /// The empty-items message needs open details with a loaded details object that has no items.
    /// While details are still null it stays hidden.
    /// </summary>
    public bool ShowTransferDetailsItemsEmptyState => ShowTransferDetails && ActiveTransferDetails is not null && !ActiveTransferDetails.HasItems;
    public bool HasTransferRows => FilteredTransferRows.Count > 0;
    public bool ShowTransfersEmptyState => !IsTransfersLoading && !HasTransferRows;
    public bool CanRequestTransfers => HasAnyPermission("transfers.create", "inventory.transfer", "all");
    /// <summary>
    /// A transfer is savable only when both branches are chosen and differ, and there is at least
    /// one item. The Count check matters because All returns true for an empty list. Every quantity
    /// must also be strictly positive.
    /// </summary>
    public bool CanSaveTransfer => CanRequestTransfers && !IsBusy && !IsSavingTransfer
        && SelectedTransferSourceBranch is not null
        && SelectedTransferDestinationBranch is not null
        && SelectedTransferSourceBranch.Id != SelectedTransferDestinationBranch.Id
        && TransferItems.Count > 0
        && TransferItems.All(item => item.Quantity > 0m);
    public string SaveTransferButtonText => IsSavingTransfer ? "Saving transfer..." : "Request Transfer";
    public bool ShowSaveTransferIcon => !IsSavingTransfer;

    public string TransferShowingText
    {
        get
        {
            // Same footer rule as payments and expenses, applied to transfer rows and transfer
            // pagination.
            var total = ShouldStayLocalOnly ? FilteredTransferRows.Count : Math.Max(_transferList.Pagination.TotalRecords, FilteredTransferRows.Count);
            if (total <= 0 || FilteredTransferRows.Count == 0)
            {
                return "Showing 0 to 0 of 0 entries";
            }

            var currentPage = ShouldStayLocalOnly ? _transferCurrentPage : _transferList.Pagination.CurrentPage;
            var perPage = ShouldStayLocalOnly ? Math.Max(1, _transferPerPage) : _transferList.Pagination.PerPage;
            var start = ((currentPage - 1) * perPage) + 1;
            var end = Math.Min(total, start + FilteredTransferRows.Count - 1);
            return $"Showing {start:N0} to {end:N0} of {total:N0} entries";
        }
    }

    /// <summary>
    /// Page count for transfers follows the same rounding-up rule with a floor of 1.
    /// </summary>
    public int TransferTotalPages => ShouldStayLocalOnly ? Math.Max(1, (int)Math.Ceiling(FilteredTransferRows.Count / (double)Math.Max(1, _transferPerPage))) : Math.Max(1, _transferList.Pagination.TotalPages);
    public string TransferPageLabel => (ShouldStayLocalOnly ? _transferCurrentPage : _transferList.Pagination.CurrentPage).ToString("N0", CultureInfo.InvariantCulture);
    /// <summary>
    /// Both page buttons are disabled during a global busy state or a transfer load.
    /// </summary>
    public bool CanGoPreviousTransferPage => !IsBusy && !IsTransfersLoading && (ShouldStayLocalOnly ? _transferCurrentPage : _transferList.Pagination.CurrentPage) > 1;
    public bool CanGoNextTransferPage => !IsBusy && !IsTransfersLoading && (ShouldStayLocalOnly ? _transferCurrentPage : _transferList.Pagination.CurrentPage) < TransferTotalPages;

    public bool HasCustomers => FilteredCustomers.Count > 0;
    public bool ShowCustomerEmptyState => !HasCustomers;
    /// <summary>
    /// The customer list and the statement view are mutually exclusive within the customers module,
    /// switched by IsCustomerStatementOpen.
    /// </summary>
    public bool IsCustomersListOpen => IsCustomersModule && !IsCustomerStatementOpen;
    public bool ShowCustomerStatementModule => IsCustomersModule && IsCustomerStatementOpen;
    public string CustomerSummary => $"{FilteredCustomers.Count} customer record(s) available for this workspace.";
    /// <summary>
    /// Editing is also blocked in offline mode, but deleting below checks permission only.
    /// </summary>
    public bool CanEditCustomers => !IsOfflineMode && HasAnyPermission("customers.update", "all");
    public bool CanDeleteCustomers => HasAnyPermission("customers.delete", "all");
    /// <summary>
    /// With no statement loaded, the null-conditional makes the comparison false, so this reports
    /// no transactions.
    /// </summary>
    public bool HasCustomerStatementTransactions => ActiveCustomerStatement?.Transactions.Count > 0;
    public bool ShowCustomerStatementEmptyState => IsCustomerStatementOpen && !IsLoadingCustomerStatement && !HasCustomerStatementTransactions;
    /// <summary>
    /// Statements are not paged. The footer always spans the whole transaction list, from 1 to the
    /// count.
    /// </summary>
    public string CustomerStatementShowingText => ActiveCustomerStatement?.Transactions.Count > 0
        ? $"Showing 1 to {ActiveCustomerStatement.Transactions.Count:N0} of {ActiveCustomerStatement.Transactions.Count:N0} entries"
        : "Showing 0 to 0 of 0 entries";
    /// <summary>
    /// A negative Id selects the "Cancel" wording, matching the offline-queue message below.
    /// </summary>
    public string DeleteCustomerTitle => PendingDeleteCustomer is null
        ? "Delete Customer"
        : PendingDeleteCustomer.Id < 0
            ? $"Cancel {PendingDeleteCustomer.Name}?"
            : $"Delete {PendingDeleteCustomer.Name}?";
    /// <summary>
    /// For a non-negative Id, offline-first mode describes a local removal plus a queued delete.
    /// Otherwise the message warns that a linked sale prevents deletion.
    /// </summary>
    public string DeleteCustomerMessage => PendingDeleteCustomer is null
        ? "This customer will be removed from the active workspace."
        : PendingDeleteCustomer.Id < 0
            ? $"This will remove {PendingDeleteCustomer.Name} from the offline queue. It will not be uploaded to the web workspace."
            : ShouldSaveMutationOfflineFirst()
                ? $"This will remove {PendingDeleteCustomer.Name} locally now and queue the delete for sync."
                : $"This will delete {PendingDeleteCustomer.Name} from the active workspace if no sales are linked to the customer.";

    public bool CanAdjustInventory => HasAnyPermission("inventory.adjust", "all");
    public bool HasInventoryHistoryRows => InventoryHistoryRows.Count > 0;
    public bool ShowInventoryHistoryEmptyState => !IsInventoryHistoryLoading && !HasInventoryHistoryRows;
    public string InventoryAdjustmentTitle => ActiveInventoryProduct is null ? "Adjust Stock" : $"Adjust Stock - {ActiveInventoryProduct.Name}";
    /// <summary>
    /// The stock label comes from the active product and the branch name from BranchName, both read
    /// at binding time.
    /// </summary>
    public string InventoryAdjustmentSubtitle => ActiveInventoryProduct is null
        ? "Record a branch stock adjustment."
        : $"{ActiveInventoryProduct.StockLabel} currently available in {BranchName}.";
    public string InventoryHistoryTitle => ActiveInventoryProduct is null ? "Stock History" : $"Stock History - {ActiveInventoryProduct.Name}";
    public string InventoryHistorySubtitle => ActiveInventoryProduct is null
        ? "Recent stock movement for this product."
        : $"{ActiveInventoryProduct.CategoryLabel} / {ActiveInventoryProduct.Sku}";

    /// <summary>
    /// The footers below page purely in memory. BuildShowingText receives the filtered total, the
    /// current page, the per-page size and the number of rows on the current page.
    /// </summary>
    public bool HasMembershipRows => FilteredMemberships.Count > 0;
    public bool HasReceiptArchiveRows => FilteredReceiptArchive.Count > 0;
    public bool ShowReceiptArchiveEmptyState => !HasReceiptArchiveRows;
    public string SalesHistorySummary => $"{FilteredReceiptArchive.Count} receipt record(s) available on this workstation.";
    public string CatalogShowingText => BuildShowingText(FilteredCatalogProducts.Count, _catalogCurrentPage, _catalogPerPage, PagedCatalogProducts.Count);
    public string CatalogPageLabel => _catalogCurrentPage.ToString("N0", CultureInfo.InvariantCulture);
    public string CategoryShowingText => BuildShowingText(FilteredCatalogCategories.Count, _categoryCurrentPage, _categoryPerPage, PagedCatalogCategories.Count);
    public string CategoryPageLabel => _categoryCurrentPage.ToString("N0", CultureInfo.InvariantCulture);
    public string UnitShowingText => BuildShowingText(FilteredCatalogUnits.Count, _unitCurrentPage, _unitPerPage, PagedCatalogUnits.Count);
    public string UnitPageLabel => _unitCurrentPage.ToString("N0", CultureInfo.InvariantCulture);
    public string CustomerShowingText => BuildShowingText(FilteredCustomers.Count, _customerCurrentPage, _customerPerPage, PagedCustomers.Count);
    public string CustomerPageLabel => _customerCurrentPage.ToString("N0", CultureInfo.InvariantCulture);
    public string ReceiptArchiveShowingText => BuildShowingText(FilteredReceiptArchive.Count, _receiptCurrentPage, _receiptPerPage, PagedReceiptArchive.Count);
    public string ReceiptArchivePageLabel => _receiptCurrentPage.ToString("N0", CultureInfo.InvariantCulture);
    public string PendingSyncShowingText => BuildShowingText(FilteredPendingOfflineSales.Count, _pendingSyncCurrentPage, _pendingSyncPerPage, PagedPendingOfflineSales.Count);
    public string PendingSyncPageLabel => _pendingSyncCurrentPage.ToString("N0", CultureInfo.InvariantCulture);
    public string MembershipShowingText => BuildShowingText(FilteredMemberships.Count, _membershipCurrentPage, _membershipPerPage, PagedMemberships.Count);
    public string MembershipPageLabel => _membershipCurrentPage.ToString("N0", CultureInfo.InvariantCulture);

    public bool HasSalesHistoryRows => FilteredSalesHistoryRows.Count > 0;
    public bool ShowSalesHistoryEmptyState => !IsSalesHistoryLoading && !HasSalesHistoryRows;
    /// <summary>
    /// Changing the loading flag refreshes the sales-history properties, including the empty-state
    /// flag that depends on it.
    /// </summary>
    public bool IsSalesHistoryLoading
    {
        get => _isSalesHistoryLoading;
        private set
        {
            if (SetProperty(ref _isSalesHistoryLoading, value))
            {
                RaiseSalesHistoryProperties();
            }
        }
    }

    /// <summary>
    /// Opening or closing sale details refreshes both the sales-history properties and the shell
    /// properties.
    /// </summary>
    public bool IsSaleDetailsOpen
    {
        get => _isSaleDetailsOpen;
        private set
        {
            if (SetProperty(ref _isSaleDetailsOpen, value))
            {
                RaiseSalesHistoryProperties();
                RaiseShellProperties();
            }
        }
    }

    /// <summary>
    /// The history list is shown exactly when sale details are closed, with no module check.
    /// </summary>
    public bool IsSalesHistoryListOpen => !IsSaleDetailsOpen;
    public SalesHistoryRowViewModel? SelectedSaleHistoryRow { get => _selectedSaleHistoryRow; set => SetProperty(ref _selectedSaleHistoryRow, value); }
    /// <summary>
    /// Replacing the details object refreshes the sales-history properties only when a different
    /// instance is assigned.
    /// </summary>
    public SaleDetailsViewModel? ActiveSaleDetails { get => _activeSaleDetails; private set { if (SetProperty(ref _activeSaleDetails, value)) RaiseSalesHistoryProperties(); } }
    /// <summary>
    /// The summary tiles show server-side totals for the loaded history query, not sums over the
    /// visible rows.
    /// </summary>
    public string SalesHistoryTransactionsValue => _salesHistory.Summary.Count.ToString("N0", CultureInfo.InvariantCulture);
    public string SalesHistoryRevenueValue => FormatMoney(_salesHistory.Summary.CollectedCash);
    public string SalesHistoryDiscountValue => FormatMoney(_salesHistory.Summary.Discount);
    public string SalesHistoryProfitValue => FormatMoney(_salesHistory.Summary.NetProfitGross);
    public string VoidSaleTitle => PendingVoidSale is null ? "Void Sale?" : $"Void {PendingVoidSale.InvoiceNumber}?";
    /// <summary>
    /// The message changes only in naming the invoice. Both forms state that stock is restored.
    /// </summary>
    public string VoidSaleMessage => PendingVoidSale is null
        ? "This will void the transaction and restore stock."
        : $"This will void {PendingVoidSale.InvoiceNumber}, restore stock, and update the sale history immediately.";

    /// <summary>
    /// Sales history has no local-only branch and always uses server pagination. Example: page 2,
    /// 50 per page and 30 rows with 80 total give "Showing 51 to 80 of 80 entries".
    /// </summary>
    public string SalesHistoryShowingText
    {
        get
        {
            var total = _salesHistory.Pagination.TotalRecords;
            // As with suppliers, the server total is used unchanged, and an empty filtered page
            // shows the zero text.
            if (total <= 0 || FilteredSalesHistoryRows.Count == 0)
            {
                return "Showing 0 to 0 of 0 entries";
            }

            var start = ((_salesHistory.Pagination.CurrentPage - 1) * _salesHistory.Pagination.PerPage) + 1;
            var end = Math.Min(total, start + FilteredSalesHistoryRows.Count - 1);
            return $"Showing {start:N0} to {end:N0} of {total:N0} entries";
        }
    }

    public string SalesHistoryPageLabel => _salesHistory.Pagination.CurrentPage.ToString("N0", CultureInfo.InvariantCulture);
    public string SalesHistoryEntriesLabel => _salesHistory.Pagination.PerPage.ToString("N0", CultureInfo.InvariantCulture);
    /// <summary>
    /// Floors the server's page count at 1 so an empty result still shows one page.
    /// </summary>
    public int SalesHistoryTotalPages => Math.Max(1, _salesHistory.Pagination.TotalPages);
    public bool CanGoPreviousSalesHistoryPage => !IsBusy && !IsSalesHistoryLoading && _salesHistory.Pagination.CurrentPage > 1;
    public bool CanGoNextSalesHistoryPage => !IsBusy && !IsSalesHistoryLoading && _salesHistory.Pagination.CurrentPage < SalesHistoryTotalPages;
    /// <summary>
    /// These lists pass through the last loaded dashboard summary without copying or filtering.
    /// </summary>
    public IReadOnlyList<DashboardRecentSaleDto> RecentSales => _dashboardSummary.RecentSales;
    public IReadOnlyList<DashboardLowStockAlertDto> LowStockAlerts => _dashboardSummary.LowStockAlerts;
}
