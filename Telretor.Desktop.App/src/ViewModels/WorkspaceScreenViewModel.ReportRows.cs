/*
 * Builds the summary metric cards and the two report tables for whichever report ActiveReportKey
 * selects, from the sales rows, products, expenses and payments returned by the GetReport*
 * helpers. Each builder fetches its data first and then switches on the key; any key it does not
 * handle yields an empty list. Counts and quantities are formatted with the invariant culture, and
 * money goes through FormatMoney. Cards and table rows are created only through the Metric and
 * ReportRow helpers.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using Avalonia.Media;
using Telretor.Desktop.Core.Models.Api;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Produces the metric cards for the active report. Each card takes a title, a formatted value,
    /// an icon name, and a soft and a strong brush from _themePalette. For the "sales" key, tax and
    /// discount come from _salesHistory's Summary rather than from the report rows. Because that
    /// field is dereferenced with the null-forgiving operator, it must be set before the "sales"
    /// report is built, or a NullReferenceException follows.
    /// </summary>
    private IReadOnlyList<ReportMetricViewModel> BuildReportMetrics()
    {
        // All four sources are read before the switch, whichever report is active, so each call
        // runs even when its data goes unused.
        var salesRows = GetReportSalesRows();
        var products = GetReportProducts();
        var expenses = GetReportExpenses();
        var payments = GetReportPayments();

        // "Total Users" and "Active Users" use the same expression: distinct cashier names,
        // compared case-insensitively, with blanks and "-" left out. For example, "Ann", "ann",
        // "-" and "" count as 1. In "fast_slow" with a minimum of 5, a stock of 12 is Normal
        // (above 5, at most 20), while 25 or 0 is Slow / Dead. "Net Sales" is paid amounts minus
        // expenses minus non-incoming payments: 1000 − 200 − 150 = 650. "Expiry" cards are fixed
        // zeros. Margin per product is floored at zero before it is multiplied by stock.
        return ActiveReportKey switch
        {
            "sales" =>
            [
                Metric("Total Transactions", salesRows.Count.ToString("N0", CultureInfo.InvariantCulture), "shopping-cart", _themePalette.SoftInfoBrush, _themePalette.InfoBrush),
                Metric("Total Revenue (Collected Cash)", FormatMoney(salesRows.Sum(row => row.PaidAmount)), "banknote", _themePalette.SoftSuccessBrush, _themePalette.SuccessBrush),
                Metric("Tax Collected", FormatMoney(_salesHistory!.Summary.Tax), "receipt", _themePalette.SoftPrimaryBrush, _themePalette.PrimaryBrush),
                Metric("Discounts Given", FormatMoney(_salesHistory!.Summary.Discount), "badge-percent", _themePalette.SoftDangerBrush, _themePalette.DangerBrush)
            ],
            "users" =>
            [
                Metric("Total Users", salesRows.Select(row => row.CashierName).Where(name => !string.IsNullOrWhiteSpace(name) && name != "-").Distinct(StringComparer.OrdinalIgnoreCase).Count().ToString("N0", CultureInfo.InvariantCulture), "users", _themePalette.SoftInfoBrush, _themePalette.InfoBrush),
                Metric("Active Users", salesRows.Select(row => row.CashierName).Where(name => !string.IsNullOrWhiteSpace(name) && name != "-").Distinct(StringComparer.OrdinalIgnoreCase).Count().ToString("N0", CultureInfo.InvariantCulture), "user-check", _themePalette.SoftSuccessBrush, _themePalette.SuccessBrush),
                Metric("Total Sales", salesRows.Count.ToString("N0", CultureInfo.InvariantCulture), "shopping-cart", _themePalette.SoftPrimaryBrush, _themePalette.PrimaryBrush),
                Metric("Total Revenue", FormatMoney(salesRows.Sum(row => row.PaidAmount)), "banknote", _themePalette.SoftWarningBrush, _themePalette.WarningBrush)
            ],
            "inventory" =>
            [
                Metric("Total Products", products.Count.ToString("N0", CultureInfo.InvariantCulture), "package", _themePalette.SoftInfoBrush, _themePalette.InfoBrush),
                Metric("Out of Stock", products.Count(product => product.StockQuantity <= 0).ToString("N0", CultureInfo.InvariantCulture), "circle-x", _themePalette.SoftDangerBrush, _themePalette.DangerBrush),
                Metric("Low Stock", products.Count(IsLowStockProduct).ToString("N0", CultureInfo.InvariantCulture), "alert-triangle", _themePalette.SoftWarningBrush, _themePalette.WarningBrush),
                Metric("Stock Value", FormatMoney(products.Sum(product => GetProductStockValue(product))), "banknote", _themePalette.SoftSuccessBrush, _themePalette.SuccessBrush)
            ],
            "fast_slow" =>
            [
                Metric("Total Products", products.Count.ToString("N0", CultureInfo.InvariantCulture), "package", _themePalette.SoftInfoBrush, _themePalette.InfoBrush),
                Metric("Fast Moving", products.Count(IsLowStockProduct).ToString("N0", CultureInfo.InvariantCulture), "trending-up", _themePalette.SoftSuccessBrush, _themePalette.SuccessBrush),
                Metric("Normal", products.Count(product => product.StockQuantity > product.MinimumStockLevel && product.StockQuantity <= product.MinimumStockLevel * 4m).ToString("N0", CultureInfo.InvariantCulture), "activity", _themePalette.SoftWarningBrush, _themePalette.WarningBrush),
                Metric("Slow / Dead", products.Count(product => product.StockQuantity <= 0 || product.StockQuantity > product.MinimumStockLevel * 4m).ToString("N0", CultureInfo.InvariantCulture), "trending-down", _themePalette.SoftDangerBrush, _themePalette.DangerBrush)
            ],
            "expiry" =>
            [
                Metric("Expired", "0", "calendar-x", _themePalette.SoftDangerBrush, _themePalette.DangerBrush),
                Metric("Near Expiry (" + (SelectedReportDaysOption?.Label ?? "Last 30 days") + ")", "0", "alert-triangle", _themePalette.SoftWarningBrush, _themePalette.WarningBrush),
                Metric("Tracked Batch Value", FormatMoney(0m), "package-check", _themePalette.SoftInfoBrush, _themePalette.InfoBrush)
            ],
            "products" =>
            [
                Metric("Total Products", products.Count.ToString("N0", CultureInfo.InvariantCulture), "package", _themePalette.SoftInfoBrush, _themePalette.InfoBrush),
                Metric("Total Stock", products.Sum(product => product.StockQuantity).ToString("N2", CultureInfo.InvariantCulture), "boxes", _themePalette.SoftPrimaryBrush, _themePalette.PrimaryBrush),
                Metric("Stock Value", FormatMoney(products.Sum(product => GetProductStockValue(product))), "banknote", _themePalette.SoftSuccessBrush, _themePalette.SuccessBrush),
                Metric("Estimated Margin", FormatMoney(products.Sum(product => Math.Max(0m, product.UnitPrice - product.CostPrice) * product.StockQuantity)), "trending-up", _themePalette.SoftSuccessBrush, _themePalette.SuccessBrush)
            ],
            "consolidated" =>
            [
                Metric("Transactions", salesRows.Count.ToString("N0", CultureInfo.InvariantCulture), "shopping-cart", _themePalette.SoftInfoBrush, _themePalette.InfoBrush),
                Metric("Total Sales", FormatMoney(salesRows.Sum(row => row.PaidAmount)), "banknote", _themePalette.SoftSuccessBrush, _themePalette.SuccessBrush),
                Metric("Total Expenses", FormatMoney(expenses.Sum(row => row.Amount)), "wallet", _themePalette.SoftDangerBrush, _themePalette.DangerBrush),
                Metric("Net Sales", FormatMoney(salesRows.Sum(row => row.PaidAmount) - expenses.Sum(row => row.Amount) - payments.Where(payment => !payment.IsIncoming).Sum(payment => payment.Amount)), "trending-up", _themePalette.SoftSuccessBrush, _themePalette.SuccessBrush)
            ],
            _ => Array.Empty<ReportMetricViewModel>()
        };
    }

    /// <summary>
    /// Builds the main table for the active report. Every row has six cells, and the last cell is a
    /// status label. Keys without a case return an empty list.
    /// </summary>
    private IReadOnlyList<ReportTableRowViewModel> BuildPrimaryReportRows()
    {
        // Products are fetched even for the "sales" and "users" reports, and the "consolidated"
        // case fetches expenses through its own GetReportExpenses call.
        var salesRows = GetReportSalesRows();
        var products = GetReportProducts();

        // In "sales", rows are grouped by the period string that GetReportPeriod returns and
        // sorted by that string, ignoring case. The order is therefore lexical on the label, not
        // chronological unless the labels sort that way. A period is "Partial" when its summed
        // BalanceDue is above zero, otherwise "Collected". In "users", blank or "-" cashiers are
        // merged under "System". The grouping uses default, case-sensitive string equality, so
        // "Ann" and "ann" make two rows here, while the metric count treats them as one. Those
        // groups are sorted by paid total, highest first. "inventory" lists only low-stock
        // products, lowest stock first. "fast_slow" orders by GetMovementRank, then by name
        // ignoring case.
        return ActiveReportKey switch
        {
            "sales" =>
                salesRows.GroupBy(row => GetReportPeriod(row.CreatedAt))
                    .OrderBy(group => group.Key, StringComparer.OrdinalIgnoreCase)
                    .Select(group => ReportRow(
                        group.Key,
                        group.Count().ToString("N0", CultureInfo.InvariantCulture),
                        FormatMoney(group.Sum(row => row.TotalAmount)),
                        FormatMoney(group.Sum(row => row.PaidAmount)),
                        FormatMoney(group.Sum(row => row.BalanceDue)),
                        group.Sum(row => row.BalanceDue) > 0 ? "Partial" : "Collected"))
                    .ToList(),
            "inventory" =>
                products.Where(IsLowStockProduct)
                    .OrderBy(product => product.StockQuantity)
                    .Select(product => ReportRow(product.Name, product.CategoryLabel, product.StockLabel, product.MinimumStockLabel, FormatMoney(GetProductStockValue(product)), "Low stock"))
                    .ToList(),
            "expiry" =>
                [ReportRow("No cached batch records", "Batch expiry data is not currently included in the desktop product cache.", "-", "-", "-", "Offline ready")],
            "products" =>
                products.OrderByDescending(product => GetProductStockValue(product))
                    .Select(product => ReportRow(product.Name, product.CategoryLabel + " / " + product.Sku, product.StockLabel, FormatMoney(product.UnitPrice), FormatMoney(Math.Max(0m, product.UnitPrice - product.CostPrice) * product.StockQuantity), product.StatusText))
                    .ToList(),
            "fast_slow" =>
                products.OrderBy(GetMovementRank).ThenBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(product => ReportRow(product.Name, product.CategoryLabel + " / " + product.Sku, product.StockLabel, product.MinimumStockLabel, GetDaysOfStockLabel(product), GetMovementStatus(product)))
                    .ToList(),
            "users" =>
                salesRows.GroupBy(row => string.IsNullOrWhiteSpace(row.CashierName) || row.CashierName == "-" ? "System" : row.CashierName)
                    .OrderByDescending(group => group.Sum(row => row.PaidAmount))
                    .Select(group => ReportRow(
                        group.Key,
                        "Cashier",
                        group.Count().ToString("N0", CultureInfo.InvariantCulture),
                        FormatMoney(group.Sum(row => row.PaidAmount)),
                        FormatMoney(group.Count() == 0 ? 0m : group.Average(row => row.PaidAmount)),
                        "Active"))
                    .ToList(),
            "consolidated" =>
                [ReportRow(BranchName, WorkspaceName, salesRows.Count.ToString("N0", CultureInfo.InvariantCulture), FormatMoney(salesRows.Sum(row => row.PaidAmount)), FormatMoney(GetReportExpenses().Sum(row => row.Amount)), "Current branch")],
            _ => []
        };
    }

    /// <summary>
    /// Builds the second table. Only "inventory" and "consolidated" fill it; every other key gets
    /// an empty list.
    /// </summary>
    private IReadOnlyList<ReportTableRowViewModel> BuildSecondaryReportRows()
    {
        // This is the only source read here, so this table never depends on sales, expenses or
        // payments.
        var products = GetReportProducts();

        // The "inventory" case lists products with stock at or below zero, sorted by name ignoring
        // case. Their stock cell is always "0.00" and their value is FormatMoney(0m), even when
        // the stored quantity is negative. The "consolidated" case builds one inventory summary
        // row: product count, total stock, low-stock count and stock value. The
        // "{products.Count:N0}" interpolation formats with the current culture, unlike the other
        // counts here, which pass CultureInfo.InvariantCulture.
        return ActiveReportKey switch
        {
            "inventory" =>
                products.Where(product => product.StockQuantity <= 0)
                    .OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(product => ReportRow(product.Name, product.CategoryLabel, "0.00", product.MinimumStockLabel, FormatMoney(0m), "Out of stock"))
                    .ToList(),
            "consolidated" =>
                [ReportRow(BranchName, $"{products.Count:N0} product(s)", products.Sum(product => product.StockQuantity).ToString("N2", CultureInfo.InvariantCulture), products.Count(IsLowStockProduct).ToString("N0", CultureInfo.InvariantCulture), FormatMoney(products.Sum(product => GetProductStockValue(product))), "Inventory")],
            _ => []
        };
    }
}
