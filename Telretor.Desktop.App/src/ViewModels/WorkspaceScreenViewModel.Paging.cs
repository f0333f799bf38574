/*
 * Filters, sorts and pages the workspace's list tables, and builds the sale request from the POS
 * cart. Each Refresh...Filter method trims its search text, keeps the matching rows of a source
 * collection, sorts them, and refills a filtered collection. Where a table keeps a selection, the
 * method then reselects the same row by its key or Id, or clears the selection if that row was
 * filtered out. Paged tables go through PopulatePage, which is given the filtered collection, the
 * paged collection, the table's current-page field by reference, and its page size.
 * ChangeTablePage moves a table only after CanChangeTablePage allows it, and every page refresh
 * re-raises the labels and commands of all tables.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Rebuilds the customer table from Customers and always returns it to page 1, so a new search
    /// never starts on a page that no longer exists.
    /// </summary>
    private void RefreshCustomerFilter()
    {
        // A whitespace-only search trims to empty and is treated as no search, so every customer
        // with an Id is listed.
        var search = CustomerSearchText.Trim();
        // The page is reset before RefreshCustomerPage runs below, so the first page of the new
        // result is shown.
        _customerCurrentPage = 1;

        // Customers without an Id are always left out, even when the search is empty. Any one
        // field containing the text is enough, ignoring case; for example "ann" matches the name
        // "Joanna". Rows are sorted by name, ignoring case.
        var filtered = Customers
            .Where(customer => customer.Id.HasValue)
            .Where(customer =>
                string.IsNullOrWhiteSpace(search) ||
                customer.Name.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                customer.PhoneDisplay.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                customer.EmailDisplay.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                customer.AddressDisplay.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                customer.TypeText.Contains(search, StringComparison.OrdinalIgnoreCase))
            .OrderBy(customer => customer.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // The filtered collection is refilled in place rather than replaced, so anything already
        // bound to FilteredCustomers keeps the same instance.
        FilteredCustomers.Clear();
        foreach (var customer in filtered)
        {
            FilteredCustomers.Add(customer);
        }

        // Paging must follow the refill, because PopulatePage reads the page from
        // FilteredCustomers; the summary and empty-state flags are raised afterwards for the same
        // reason.
        RefreshCustomerPage();
        RaisePropertyChanged(nameof(HasCustomers));
        RaisePropertyChanged(nameof(ShowCustomerEmptyState));
        RaisePropertyChanged(nameof(CustomerSummary));
    }

    /// <summary>
    /// Rebuilds the receipt archive table, newest ArchivedAt first, resets it to page 1, and keeps
    /// the selected receipt only if it still matches the search.
    /// </summary>
    private void RefreshReceiptArchiveFilter()
    {
        var search = ReceiptArchiveSearchText.Trim();
        // The key is captured before the collection is cleared, because the selected record may no
        // longer be in the filtered list afterwards.
        var currentSelectionKey = SelectedReceiptArchiveRecord?.ReceiptKey;
        _receiptCurrentPage = 1;

        // InvoiceNumber may be null, so a null number counts as no match instead of being
        // searched.
        var filtered = ReceiptArchive
            .Where(receipt =>
                string.IsNullOrWhiteSpace(search) ||
                receipt.Reference.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                (receipt.InvoiceNumber?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                receipt.Status.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                receipt.PrintFormat.Contains(search, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(receipt => receipt.ArchivedAt)
            .ToList();

        FilteredReceiptArchive.Clear();
        foreach (var receipt in filtered)
        {
            FilteredReceiptArchive.Add(receipt);
        }

        // The selection is found again by ReceiptKey, ignoring case. If there was no selection, or
        // the receipt is now filtered out, the selection becomes null.
        SelectedReceiptArchiveRecord = currentSelectionKey is null
            ? null
            : FilteredReceiptArchive.FirstOrDefault(receipt => string.Equals(receipt.ReceiptKey, currentSelectionKey, StringComparison.OrdinalIgnoreCase));

        RefreshReceiptArchivePage();
        RaisePropertyChanged(nameof(HasReceiptArchiveRows));
        RaisePropertyChanged(nameof(ShowReceiptArchiveEmptyState));
        RaisePropertyChanged(nameof(SalesHistorySummary));
        // Both print commands depend on the selected receipt, which may have just changed, so
        // their CanExecute state is raised again.
        _printThermalCommand.RaiseCanExecuteChanged();
        _printPdfCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Rebuilds the pending offline sales table, most recently updated first. Unlike the customer
    /// and receipt filters it does not reset the current page, so the current-page field is passed
    /// to PopulatePage unchanged.
    /// </summary>
    private void RefreshPendingOfflineSalesFilter()
    {
        var search = PendingSyncSearchText.Trim();

        var filtered = PendingSyncItems
            .Where(item =>
                string.IsNullOrWhiteSpace(search) ||
                item.Reference.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                item.Type.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                item.Detail.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                item.StatusText.Contains(search, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(item => item.UpdatedAt)
            .ToList();

        FilteredPendingOfflineSales.Clear();
        foreach (var item in filtered)
        {
            FilteredPendingOfflineSales.Add(item);
        }

        RefreshPendingOfflineSalesPage();
        RaisePropertyChanged(nameof(HasPendingOfflineSales));
        RaisePropertyChanged(nameof(ShowPendingOfflineSalesEmptyState));
    }

    /// <summary>
    /// Rebuilds the membership table sorted by workspace name, ignoring case. Like the pending-sync
    /// filter, it keeps the current page instead of returning to page 1.
    /// </summary>
    private void RefreshMembershipFilter()
    {
        var search = MembershipSearchText.Trim();

        var filtered = Memberships
            .Where(membership =>
                string.IsNullOrWhiteSpace(search) ||
                membership.WorkspaceName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                membership.RoleName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                membership.BranchName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                membership.CurrentLabel.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                membership.Detail.Contains(search, StringComparison.OrdinalIgnoreCase))
            .OrderBy(membership => membership.WorkspaceName, StringComparer.OrdinalIgnoreCase)
            .ToList();

        FilteredMemberships.Clear();
        foreach (var membership in filtered)
        {
            FilteredMemberships.Add(membership);
        }

        RefreshMembershipPage();
        RaisePropertyChanged(nameof(HasMembershipRows));
    }

    /// <summary>
    /// Each Refresh...Page method pairs one filtered collection with its paged collection, page
    /// field and page size. The page field is passed by ref, so PopulatePage can write a new page
    /// number back into it.
    /// </summary>
    private void RefreshCatalogPage()
    {
        PopulatePage(FilteredCatalogProducts, PagedCatalogProducts, ref _catalogCurrentPage, _catalogPerPage);
        // Every table's labels are raised here, not just the catalog's, because all page refreshes
        // share RaiseTablePagingProperties.
        RaiseTablePagingProperties();
    }

    private void RefreshCategoryPage()
    {
        PopulatePage(FilteredCatalogCategories, PagedCatalogCategories, ref _categoryCurrentPage, _categoryPerPage);
        RaiseTablePagingProperties();
    }

    private void RefreshUnitPage()
    {
        PopulatePage(FilteredCatalogUnits, PagedCatalogUnits, ref _unitCurrentPage, _unitPerPage);
        RaiseTablePagingProperties();
    }

    private void RefreshCustomerPage()
    {
        PopulatePage(FilteredCustomers, PagedCustomers, ref _customerCurrentPage, _customerPerPage);
        RaiseTablePagingProperties();
    }

    private void RefreshReceiptArchivePage()
    {
        PopulatePage(FilteredReceiptArchive, PagedReceiptArchive, ref _receiptCurrentPage, _receiptPerPage);
        RaiseTablePagingProperties();
    }

    private void RefreshPendingOfflineSalesPage()
    {
        PopulatePage(FilteredPendingOfflineSales, PagedPendingOfflineSales, ref _pendingSyncCurrentPage, _pendingSyncPerPage);
        RaiseTablePagingProperties();
    }

    private void RefreshMembershipPage()
    {
        PopulatePage(FilteredMemberships, PagedMemberships, ref _membershipCurrentPage, _membershipPerPage);
        RaiseTablePagingProperties();
    }

    /// <summary>
    /// Moves one table by delta pages, where delta is signed, for example -1 for previous and +1
    /// for next. The table key is normalized before it is matched.
    /// </summary>
    private void ChangeTablePage(string tableKey, int delta)
    {
        // This check runs first, so the page field is never changed for a move that CanChangePage
        // rejects. An unknown key also returns here, because CanChangeTablePage gives false for
        // it.
        if (!CanChangeTablePage(tableKey, delta))
        {
            return;
        }

        // Each case adds delta to its own page field and then repopulates only that table. The
        // keys must match the ones in CanChangeTablePage, or a table could pass the check but
        // never move.
        switch (NormalizeTableKey(tableKey))
        {
            case "catalog":
                // For example, on page 2 with delta -1 the field becomes 1, and RefreshCatalogPage
                // shows the first page.
                _catalogCurrentPage += delta;
                RefreshCatalogPage();
                break;
            case "category":
                _categoryCurrentPage += delta;
                RefreshCategoryPage();
                break;
            case "unit":
                _unitCurrentPage += delta;
                RefreshUnitPage();
                break;
            case "customer":
                _customerCurrentPage += delta;
                RefreshCustomerPage();
                break;
            case "receipt":
                _receiptCurrentPage += delta;
                RefreshReceiptArchivePage();
                break;
            case "sync":
                _pendingSyncCurrentPage += delta;
                RefreshPendingOfflineSalesPage();
                break;
            case "membership":
                _membershipCurrentPage += delta;
                RefreshMembershipPage();
                break;
        }
    }

    /// <summary>
    /// Asks CanChangePage with the table's current page, the number of filtered rows, the page size
    /// and the delta. The result is used both as the guard in ChangeTablePage and, through the
    /// commands, to enable the paging buttons.
    /// </summary>
    private bool CanChangeTablePage(string tableKey, int delta)
    {
        return NormalizeTableKey(tableKey) switch
        {
            "catalog" => CanChangePage(_catalogCurrentPage, FilteredCatalogProducts.Count, _catalogPerPage, delta),
            "category" => CanChangePage(_categoryCurrentPage, FilteredCatalogCategories.Count, _categoryPerPage, delta),
            "unit" => CanChangePage(_unitCurrentPage, FilteredCatalogUnits.Count, _unitPerPage, delta),
            "customer" => CanChangePage(_customerCurrentPage, FilteredCustomers.Count, _customerPerPage, delta),
            "receipt" => CanChangePage(_receiptCurrentPage, FilteredReceiptArchive.Count, _receiptPerPage, delta),
            "sync" => CanChangePage(_pendingSyncCurrentPage, FilteredPendingOfflineSales.Count, _pendingSyncPerPage, delta),
            "membership" => CanChangePage(_membershipCurrentPage, FilteredMemberships.Count, _membershipPerPage, delta),
            _ => false
        };
    }

    /// <summary>
    /// Raises the showing text and page label of all seven tables, then refreshes the shared
    /// previous and next commands. Those commands serve every table, so their CanExecute must be
    /// raised after any table's page or row count changes.
    /// </summary>
    private void RaiseTablePagingProperties()
    {
        RaisePropertyChanged(nameof(CatalogShowingText));
        RaisePropertyChanged(nameof(CatalogPageLabel));
        RaisePropertyChanged(nameof(CategoryShowingText));
        RaisePropertyChanged(nameof(CategoryPageLabel));
        RaisePropertyChanged(nameof(UnitShowingText));
        RaisePropertyChanged(nameof(UnitPageLabel));
        RaisePropertyChanged(nameof(CustomerShowingText));
        RaisePropertyChanged(nameof(CustomerPageLabel));
        RaisePropertyChanged(nameof(ReceiptArchiveShowingText));
        RaisePropertyChanged(nameof(ReceiptArchivePageLabel));
        RaisePropertyChanged(nameof(PendingSyncShowingText));
        RaisePropertyChanged(nameof(PendingSyncPageLabel));
        RaisePropertyChanged(nameof(MembershipShowingText));
        RaisePropertyChanged(nameof(MembershipPageLabel));
        // These run after the labels, once the page fields already hold their new values.
        _previousTablePageCommand.RaiseCanExecuteChanged();
        _nextTablePageCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Rebuilds the sales history table, newest CreatedAt first, and reselects the previously
    /// selected sale by Id. This table has no paging step here; RaiseSalesHistoryProperties is
    /// called instead.
    /// </summary>
    private void RefreshSalesHistoryFilter()
    {
        var search = SalesHistoryTableSearchText.Trim();
        // The Id is read before the clear; if that sale does not pass the new search, the
        // selection becomes null below.
        var currentSelectionId = SelectedSaleHistoryRow?.Id;

        var filtered = SalesHistoryRows
            .Where(sale =>
                string.IsNullOrWhiteSpace(search) ||
                sale.InvoiceNumber.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                sale.CustomerName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                sale.CashierName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                sale.StatusText.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                sale.PaymentStatusText.Contains(search, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(sale => sale.CreatedAt)
            .ToList();

        FilteredSalesHistoryRows.Clear();
        foreach (var sale in filtered)
        {
            FilteredSalesHistoryRows.Add(sale);
        }

        SelectedSaleHistoryRow = currentSelectionId.HasValue
            ? FilteredSalesHistoryRows.FirstOrDefault(sale => sale.Id == currentSelectionId.Value)
            : null;

        RaiseSalesHistoryProperties();
    }

    /// <summary>
    /// Rebuilds the purchase table, sorted by SortDate with the newest first, and keeps the
    /// selected purchase by Id when it still matches the search.
    /// </summary>
    private void RefreshPurchaseFilter()
    {
        var search = PurchaseTableSearchText.Trim();
        var currentSelectionId = SelectedPurchaseRow?.Id;

        var filtered = PurchaseRows
            .Where(purchase =>
                string.IsNullOrWhiteSpace(search) ||
                purchase.Reference.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                purchase.SupplierName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                purchase.PaymentStatusText.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                purchase.StatusText.Contains(search, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(purchase => purchase.SortDate)
            .ToList();

        FilteredPurchaseRows.Clear();
        foreach (var purchase in filtered)
        {
            FilteredPurchaseRows.Add(purchase);
        }

        SelectedPurchaseRow = currentSelectionId.HasValue
            ? FilteredPurchaseRows.FirstOrDefault(purchase => purchase.Id == currentSelectionId.Value)
            : null;

        RaisePurchaseProperties();
    }

    /// <summary>
    /// Filters suppliers by two searches at once, the page search and the table search. A row must
    /// pass both, and an empty search passes every row.
    /// </summary>
    private void RefreshSupplierFilter()
    {
        var pageSearch = SupplierSearchText.Trim();
        var tableSearch = SupplierTableSearchText.Trim();
        var currentSelectionId = SelectedSupplierRow?.Id;

        // The table search also checks StatusText, which the page search does not. For example, a
        // page search "acme" and a table search "active" keep only suppliers matching both.
        var filtered = SupplierRows
            .Where(supplier =>
                (string.IsNullOrWhiteSpace(pageSearch) ||
                 supplier.Name.Contains(pageSearch, StringComparison.OrdinalIgnoreCase) ||
                 supplier.ContactPerson.Contains(pageSearch, StringComparison.OrdinalIgnoreCase) ||
                 supplier.Phone.Contains(pageSearch, StringComparison.OrdinalIgnoreCase) ||
                 supplier.Email.Contains(pageSearch, StringComparison.OrdinalIgnoreCase)) &&
                (string.IsNullOrWhiteSpace(tableSearch) ||
                 supplier.Name.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 supplier.ContactPerson.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 supplier.Phone.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 supplier.Email.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 supplier.StatusText.Contains(tableSearch, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(supplier => supplier.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        FilteredSupplierRows.Clear();
        foreach (var supplier in filtered)
        {
            FilteredSupplierRows.Add(supplier);
        }

        // Selection follows the supplier Id and is cleared when that supplier is filtered out.
        SelectedSupplierRow = currentSelectionId.HasValue
            ? FilteredSupplierRows.FirstOrDefault(supplier => supplier.Id == currentSelectionId.Value)
            : null;

        RaiseSupplierProperties();
    }

    /// <summary>
    /// Applies the expense page search and table search together; both check the same four fields.
    /// The results are sorted by SortDate, newest first.
    /// </summary>
    private void RefreshExpenseFilter()
    {
        var pageSearch = ExpenseSearchText.Trim();
        var tableSearch = ExpenseTableSearchText.Trim();
        var currentSelectionId = SelectedExpenseRow?.Id;

        var filtered = ExpenseRows
            .Where(expense =>
                (string.IsNullOrWhiteSpace(pageSearch) ||
                 expense.Reference.Contains(pageSearch, StringComparison.OrdinalIgnoreCase) ||
                 expense.Category.Contains(pageSearch, StringComparison.OrdinalIgnoreCase) ||
                 expense.Description.Contains(pageSearch, StringComparison.OrdinalIgnoreCase) ||
                 expense.UserName.Contains(pageSearch, StringComparison.OrdinalIgnoreCase)) &&
                (string.IsNullOrWhiteSpace(tableSearch) ||
                 expense.Reference.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 expense.Category.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 expense.Description.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 expense.UserName.Contains(tableSearch, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(expense => expense.SortDate)
            .ToList();

        FilteredExpenseRows.Clear();
        foreach (var expense in filtered)
        {
            FilteredExpenseRows.Add(expense);
        }

        SelectedExpenseRow = currentSelectionId.HasValue
            ? FilteredExpenseRows.FirstOrDefault(expense => expense.Id == currentSelectionId.Value)
            : null;

        RaiseExpenseProperties();
    }

    /// <summary>
    /// Applies the payment page search and table search together. Only the table search also
    /// matches MethodText, so a method name typed into the page search finds nothing by method
    /// alone.
    /// </summary>
    private void RefreshPaymentFilter()
    {
        var pageSearch = PaymentSearchText.Trim();
        var tableSearch = PaymentTableSearchText.Trim();
        var currentSelectionId = SelectedPaymentRow?.Id;

        var filtered = PaymentRows
            .Where(payment =>
                (string.IsNullOrWhiteSpace(pageSearch) ||
                 payment.Reference.Contains(pageSearch, StringComparison.OrdinalIgnoreCase) ||
                 payment.PartyName.Contains(pageSearch, StringComparison.OrdinalIgnoreCase) ||
                 payment.TypeText.Contains(pageSearch, StringComparison.OrdinalIgnoreCase)) &&
                (string.IsNullOrWhiteSpace(tableSearch) ||
                 payment.Reference.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 payment.PartyName.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 payment.MethodText.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 payment.TypeText.Contains(tableSearch, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(payment => payment.SortDate)
            .ToList();

        FilteredPaymentRows.Clear();
        foreach (var payment in filtered)
        {
            FilteredPaymentRows.Add(payment);
        }

        SelectedPaymentRow = currentSelectionId.HasValue
            ? FilteredPaymentRows.FirstOrDefault(payment => payment.Id == currentSelectionId.Value)
            : null;

        RaisePaymentProperties();
    }

    /// <summary>
    /// Filters transfers by status, page search and table search, all of which must pass, and sorts
    /// them by SortDate with the newest first.
    /// </summary>
    private void RefreshTransferFilter()
    {
        var pageSearch = TransferSearchText.Trim();
        var tableSearch = TransferTableSearchText.Trim();
        // If no status option is selected or its Value is blank, statusFilter is empty and the
        // status test passes every transfer.
        var statusFilter = SelectedTransferStatusOption?.Value ?? string.Empty;
        var currentSelectionId = SelectedTransferRow?.Id;

        // The status is an exact match, ignoring case, on StatusValue, while the searches are
        // substring matches; the table search also checks StatusText.
        var filtered = TransferRows
            .Where(transfer =>
                (string.IsNullOrWhiteSpace(statusFilter) || transfer.StatusValue.Equals(statusFilter, StringComparison.OrdinalIgnoreCase)) &&
                (string.IsNullOrWhiteSpace(pageSearch) ||
                 transfer.TransferNumber.Contains(pageSearch, StringComparison.OrdinalIgnoreCase) ||
                 transfer.RouteDisplay.Contains(pageSearch, StringComparison.OrdinalIgnoreCase) ||
                 transfer.RequestedByName.Contains(pageSearch, StringComparison.OrdinalIgnoreCase)) &&
                (string.IsNullOrWhiteSpace(tableSearch) ||
                 transfer.TransferNumber.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 transfer.RouteDisplay.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 transfer.RequestedByName.Contains(tableSearch, StringComparison.OrdinalIgnoreCase) ||
                 transfer.StatusText.Contains(tableSearch, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(transfer => transfer.SortDate)
            .ToList();

        FilteredTransferRows.Clear();
        foreach (var transfer in filtered)
        {
            FilteredTransferRows.Add(transfer);
        }

        // Selection is restored by Id only after the refill, so it can only point at a row that is
        // still listed.
        SelectedTransferRow = currentSelectionId.HasValue
            ? FilteredTransferRows.FirstOrDefault(transfer => transfer.Id == currentSelectionId.Value)
            : null;

        RaiseTransferProperties();
    }

    /// <summary>
    /// Builds the product pick list for the transfer composer from its own search text, matching
    /// name or SKU.
    /// </summary>
    private void RefreshTransferProductFilter()
    {
        var search = TransferComposer.ProductSearchText.Trim();

        // Take(50) runs after sorting by name, so at most the first 50 matches in alphabetical
        // order are offered and the user must narrow the search to reach any others.
        var filtered = TransferProducts
            .Where(product =>
                string.IsNullOrWhiteSpace(search) ||
                product.Name.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                product.Sku.Contains(search, StringComparison.OrdinalIgnoreCase))
            .OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
            .Take(50)
            .ToList();

        FilteredTransferProducts.Clear();
        foreach (var product in filtered)
        {
            FilteredTransferProducts.Add(product);
        }

        RaiseTransferProperties();
    }

    /// <summary>
    /// Builds the purchase product pick list, matching name, SKU or barcode, sorted by name and
    /// capped at 50 rows like the transfer list.
    /// </summary>
    private void RefreshPurchaseProductFilter()
    {
        var search = PurchaseProductSearchText.Trim();

        var filtered = PurchaseProducts
            .Where(product =>
                string.IsNullOrWhiteSpace(search) ||
                product.Name.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                product.Sku.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                product.Barcode.Contains(search, StringComparison.OrdinalIgnoreCase))
            .OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
            .Take(50)
            .ToList();

        FilteredPurchaseProducts.Clear();
        foreach (var product in filtered)
        {
            FilteredPurchaseProducts.Add(product);
        }

        RaisePurchaseProperties();
    }

    /// <summary>
    /// Turns the current cart and payment inputs into a PosSaleRequest; it only reads state and
    /// changes nothing in the view model.
    /// </summary>
    private PosSaleRequest BuildSaleRequest()
    {
        // A negative paid amount is sent as 0, and the payment status is chosen from this clamped
        // value, not from the raw input.
        var normalizedPaidAmount = Math.Max(0M, PaidAmount);
        // With a GrandTotal of 100, paying 100 or more gives "paid", 40 gives "partial", and 0 or
        // -5 gives "unpaid". When GrandTotal is 0, a payment of 0 already counts as "paid".
        var paymentStatus = normalizedPaidAmount >= GrandTotal
            ? "paid"
            : normalizedPaidAmount > 0M
                ? "partial"
                : "unpaid";

        // CustomerId is null when no customer is selected. Each cart line sends only product, unit
        // and quantity; no price is included.
        return new PosSaleRequest
        {
            BranchId = Session.Branch.Id,
            CustomerId = SelectedCustomer?.Id,
            Items = Cart.Select(line => new PosSaleLineRequest
            {
                ProductId = line.ProductId,
                ProductUnitId = line.ProductUnitId,
                Quantity = line.Quantity
            }).ToList(),
            DiscountType = DiscountType,
            DiscountValue = DiscountValue,
            PaymentMethod = SelectedPaymentMethod,
            PaymentStatus = paymentStatus,
            PaidAmount = normalizedPaidAmount,
            TaxEnabled = TaxEnabled
        };
    }
}
