// Kept out of the build (see README): nothing calls this method, and it reads an expense API
// (IExpenseService.GetListAsync, ExpenseSummaryDto) that the program does not have.
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel
{
    /// <summary>
    /// Builds one page of the expense list from a single service call. Filtering, category
    /// collection, paging and summary text are all worked out first, and only the final assignment
    /// to bound state runs on the UI thread.
    /// </summary>
    private async System.Threading.Tasks.Task LoadFullExpensesPageAsync(bool resetPage)
    {
        // The status filter is passed to the service here and is also checked again for each row
        // below.
        var envelope = await _expenseService.GetListAsync(Session, ResolveExpenseScope(), ExpenseStatusFilter).ConfigureAwait(true);
        // Categories come from every returned item, not from the filtered rows, so the category
        // list does not shrink as filters narrow. Blank categories are dropped, and
        // case-insensitive Distinct keeps the first spelling seen.
        var categories = envelope.Items
            .Select(item => item.ExpenseCategory)
            .Where(category => !string.IsNullOrWhiteSpace(category))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(category => category, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // Every filter must match. The value "all" turns off the status and category filters, and
        // a blank search turns off the text filter. Otherwise the search text may match payee,
        // reference, notes or category.
        var filteredRows = envelope.Items
            .Where(item =>
                string.Equals(ExpenseStatusFilter, "all", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Status, ExpenseStatusFilter, StringComparison.OrdinalIgnoreCase))
            .Where(item =>
                string.Equals(SelectedExpenseCategoryFilter, "all", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.ExpenseCategory, SelectedExpenseCategoryFilter, StringComparison.OrdinalIgnoreCase))
            .Where(item =>
                string.IsNullOrWhiteSpace(ExpenseSearch)
                || ContainsExpenseText(item.Payee, ExpenseSearch)
                || ContainsExpenseText(item.ReferenceNo, ExpenseSearch)
                || ContainsExpenseText(item.Notes, ExpenseSearch)
                || ContainsExpenseText(item.ExpenseCategory, ExpenseSearch))
            .ToArray();
        var totalCount = filteredRows.Length;
        var pageSize = Math.Max(1, ExpensesPageSize);
        // For example, 23 rows with a page size of 10 give ceil(2.3) = 3 pages. Zero rows still
        // give 1 page, so the later clamp always has a valid upper bound.
        var totalPages = Math.Max(1, (int)Math.Ceiling(totalCount / (double)pageSize));
        // A reset starts at page 1. Otherwise the stored page is clamped into 1..totalPages, so
        // page 5 becomes 3 when only 3 pages remain.
        var currentPage = resetPage ? 1 : Math.Min(Math.Max(1, ExpensesCurrentPage), totalPages);
        // Page 3 of 23 rows skips (3 - 1) * 10 = 20 rows and takes the last 3.
        var pageRows = filteredRows
            .Skip((currentPage - 1) * pageSize)
            .Take(pageSize)
            .ToArray();
        // A missing summary becomes an empty DTO, so the amount and count text below has values to
        // read.
        var summary = envelope.Summary ?? new ExpenseSummaryDto();
        // This counts today's expenses across all returned items, ignoring the filters. Items with
        // no date never match.
        var todayExpenseCount = envelope.Items.Count(item => item.ExpenseDate?.Date == DateTime.Today);
        var scopeText = BuildExpenseScopeText(Session.AppScope, Session.Workstation);
        var filterSummary = BuildExpenseFilterSummary();
        // Any one of these four conditions switches the header to limited mode.
        var limitedContext = !HasHostedConnection
            || IsGlobalScopeBlocked
            || !HasTrustedServerContext
            || IsOfflineOperationsMode;

        await RunOnUiThreadAsync(() =>
        {
            // The cache keeps every returned item, unfiltered. Only the page rows go to the
            // visible list.
            _loadedExpenses.Clear();
            _loadedExpenses.AddRange(envelope.Items);

            _expensesAnchoredVirtualizingList.ReplaceItems(pageRows);
            AvailableExpenseCategories.Clear();
            // The "all" entry always comes first, ahead of the sorted categories.
            AvailableExpenseCategories.Add(AllExpenseCategoryFilterValue);
            foreach (var category in categories)
            {
                AvailableExpenseCategories.Add(category);
            }

            ExpensesCurrentPage = currentPage;
            ExpensesPageSize = pageSize;
            ExpensesScopeSummary = scopeText;
            ExpensesModuleMode = limitedContext
                ? LocalizeCustomerIdDisplays("Limited mode: offline visibility only")
                : "Live expenses view";
            ExpensesFilterOverview = LocalizeCustomerIdDisplays(filterSummary);
            ExpensesTotalAmount = FormatAppCurrency(summary.TotalAmount);
            ExpensesPaidAmount = FormatAppCurrency(summary.PaidAmount);
            ExpensesLedgerSummary = todayExpenseCount > 0 || pageRows.Length > 0
                ? $"Visible expenses: {summary.TotalCount} | Today created: {todayExpenseCount} | SOX {summary.TotalAmount:N2} | Balance {FormatExpenseSignedBalance(summary.Balance)}"
                : "Visible expenses: 0 | Today created: 0";
            // An empty page reads "no match" only when the filters left zero rows in total.
            ExpensesTablePlaceholder = pageRows.Length == 0
                ? (totalCount == 0 ? "No expenses matched the current scope." : "No expenses on this page.")
                : "Expense rows loaded for the selected scope.";
            ExpensesPageSummary = BuildPaginationSummary(currentPage, totalPages, pageRows.Length);
            // Paging buttons follow the clamped page, so Previous is off on page 1 and Next is off
            // on the last page.
            CanMoveToPreviousExpensesPage = currentPage > 1;
            CanMoveToNextExpensesPage = currentPage < totalPages;
        }).ConfigureAwait(true);
    }
}
