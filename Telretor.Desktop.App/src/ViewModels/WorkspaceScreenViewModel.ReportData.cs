/*
 * Builds the report card's data: filtered sales, product, expense and payment lists, the sales
 * trend and payment-method charts, inventory table rows, and stock classifications with matching
 * status colours. The GetReport* helpers filter the view model's collections by the report date
 * range (which defaults to the last 30 days through today) and by the selected category. The chart
 * builders then group the filtered sales by the period key from GetReportPeriod. The trend series
 * and its x-axis use the same grouping and ordering, so value i and label i describe the same
 * period. The stock helpers share one reorder level, which falls back to 10 when a product's
 * minimum stock level is zero or negative.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using SkiaSharp;
using Avalonia.Media;
using Telretor.Desktop.App.Services;
using Telretor.Desktop.Infrastructure.Services;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// Coordinates navigation and displayed data for the authenticated desktop workspace.
/// </summary>
public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Builds tertiary display rows for the report card.
    /// </summary>
    private IReadOnlyList<ReportTableRowViewModel> BuildTertiaryReportRows()
    {

        // These products are already narrowed to the selected category and sorted by name.
        IReadOnlyList<ProductChoiceViewModel> products = GetReportProducts();
        // Only the "inventory" key produces rows, one per category label, giving product count,
        // total stock, stock value and low-stock count; any other key yields an empty list.
        return ActiveReportKey switch
        {
            "inventory" =>
                [.. products
                    .GroupBy(product => product.CategoryLabel)
                    .OrderBy(group => group.Key, StringComparer.OrdinalIgnoreCase)
                    .Select(group => ReportRow(
                        group.Key,
                        $"{group.Count():N0} product(s)",
                        group.Sum(product => product.StockQuantity).ToString("N2", CultureInfo.InvariantCulture),
                        FormatMoney(group.Sum(product => GetProductStockValue(product))),
                        $"{group.Count(IsLowStockProduct):N0} low stock",
                        "Category"))],
            _ => []
        };
    }

    /// <summary>
    /// Builds one trend line from the selected report sales rows.
    /// </summary>
    private ISeries[] BuildReportSalesTrendSeries()
    {
        // Period keys are zero-padded and year-first, so sorting them as text also puts them in
        // time order. DefaultIfEmpty gives a single 0 point when no sales match, which pairs with
        // the single "No data" axis label.
        decimal[] values = [.. GetReportSalesRows()
            .GroupBy(row => GetReportPeriod(row.CreatedAt))
            .OrderBy(group => group.Key, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.Sum(row => row.PaidAmount))
            .DefaultIfEmpty(0m)];

        return
        [
            new LineSeries<decimal>
            {
                // Index-aligned with the labels from BuildReportSalesTrendXAxes, because both
                // group and order the rows the same way.
                Values = values,
                Stroke = CreateChartPaint(_themePalette.SuccessBrush, 4),
                Fill = CreateChartPaint(AlphaBrush(_themePalette.SuccessBrush, 0.14), 0),
                GeometryFill = CreateChartPaint(_themePalette.PrimaryBrush, 0),
                GeometryStroke = CreateChartPaint(_themePalette.SurfaceBrush, 3),
                GeometrySize = 14,
                LineSmoothness = 0.35
            }
        ];
    }

    /// <summary>
    /// Builds the payment method breakdown used on the report card.
    /// </summary>
    private ISeries[] BuildReportPaymentMethodSeries()
    {
        // Blank or whitespace payment methods are merged under "Unknown". Groups are sorted by
        // paid total, largest first, so the biggest slice takes the first colour.
        List<IGrouping<string, SalesHistoryRowViewModel>> groups =
        [
            .. GetReportSalesRows()
                .GroupBy(row => string.IsNullOrWhiteSpace(row.PaymentMethod) ? "Unknown" : row.PaymentMethod)
                .OrderByDescending(group => group.Sum(row => row.PaidAmount))
        ];

        // With no sales there are no slices to draw, so a single neutral slice of value 1 fills
        // the whole pie instead.
        if (groups.Count == 0)
        {
            return
            [
                new PieSeries<decimal>
                {
                    Name = "No data",
                    Values = new[] { 1m },
                    Fill = CreateChartPaint(_themePalette.BorderBrush, 0),
                    Stroke = null
                }
            ];
        }

        // Colours cycle by group index: a sixth method gets index 5 % 5 = 0 and reuses the first
        // colour.
        IBrush[] colors =
        [
            _themePalette.SuccessBrush,
            _themePalette.InfoBrush,
            _themePalette.WarningBrush,
            _themePalette.DangerBrush,
            _themePalette.PrimaryBrush
        ];

        // Each payment method becomes its own PieSeries holding one value, its summed paid amount,
        // so the legend shows one entry per method.
        return groups
            .Select((group, index) => new PieSeries<decimal>
            {
                Name = HumanizeLabel(group.Key, "Unknown"),
                Values = new[] { group.Sum(row => row.PaidAmount) },
                Fill = CreateChartPaint(colors[index % colors.Length], 0),
                Stroke = CreateChartPaint(_themePalette.SurfaceBrush, 2)
            })
            .Cast<ISeries>()
            .ToArray();
    }

    /// <summary>
    /// Builds the report trend axis labels from the selected report rows.
    /// </summary>
    private Axis[] BuildReportSalesTrendXAxes()
    {
        // Groups and orders the rows exactly as BuildReportSalesTrendSeries does, so there is one
        // label per plotted value.
        string[] labels =
        [
            .. GetReportSalesRows()
                .GroupBy(row => GetReportPeriod(row.CreatedAt))
                .OrderBy(group => group.Key, StringComparer.OrdinalIgnoreCase)
                .Select(group => group.Key)
                .DefaultIfEmpty("No data")
        ];

        return
        [
            new Axis
            {
                Labels = labels,
                LabelsPaint = CreateChartPaint(_themePalette.MutedBrush),
                TextSize = 12,
                SeparatorsPaint = null
            }
        ];
    }

    private IReadOnlyList<SalesHistoryRowViewModel> GetReportSalesRows()
    {
        // Keeps rows inside the report range, drops rows whose status reads "Voided" in any letter
        // case, and returns them in chronological order.
        return SalesHistoryRows
            .Where(row => IsWithinReportRange(row.CreatedAt))
            .Where(row => !row.StatusText.Equals("Voided", StringComparison.OrdinalIgnoreCase))
            .OrderBy(row => row.CreatedAt)
            .ToList();
    }

    private IReadOnlyList<ProductChoiceViewModel> GetReportProducts()
    {
        // A null filter means no category is selected, and every product is included.
        int? selectedCategoryId = SelectedReportCategoryFilter?.Id;
        return [.. Products
            .Where(product => !selectedCategoryId.HasValue || product.CategoryId == selectedCategoryId)
            .OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase)];
    }

    private IReadOnlyList<ExpenseRowViewModel> GetReportExpenses()
    {
        // Expenses are filtered by date range only.
        return ExpenseRows
            .Where(row => IsWithinReportRange(row.SortDate))
            .ToList();
    }

    private IReadOnlyList<PaymentRowViewModel> GetReportPayments()
    {
        // Payments are dropped by their IsVoided flag rather than by status text.
        return PaymentRows
            .Where(row => IsWithinReportRange(row.SortDate))
            .Where(row => !row.IsVoided)
            .ToList();
    }

    private bool IsWithinReportRange(DateTimeOffset value)
    {
        // A MinValue timestamp counts as undated, and such rows always pass the range check.
        if (value == DateTimeOffset.MinValue)
        {
            return true;
        }

        // Compares local calendar days, with both bounds inclusive. With no bounds set, a row from
        // 31 days ago is excluded and one from 30 days ago is kept.
        DateTime date = value.LocalDateTime.Date;
        DateTime from = (ReportDateFrom?.LocalDateTime.Date) ?? DateTime.Today.AddDays(-30);
        DateTime to = (ReportDateTo?.LocalDateTime.Date) ?? DateTime.Today;
        return date >= from && date <= to;
    }

    private string GetReportPeriod(DateTimeOffset value)
    {
        // Undated rows fall into the bucket for today.
        DateTime date = value == DateTimeOffset.MinValue
            ? DateTime.Today
            : value.LocalDateTime.Date;

        // The week key pairs the ISO week-numbering year with the ISO week, so the first days of
        // January can land in the previous year's last week. A null or unrecognised option groups
        // by day.
        return SelectedReportGroupOption?.Value switch
        {
            "week" => $"{ISOWeek.GetYear(date)}-W{ISOWeek.GetWeekOfYear(date):00}",
            "month" => date.ToString("yyyy-MM", CultureInfo.InvariantCulture),
            _ => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
        };
    }

    private bool IsLowStockProduct(ProductChoiceViewModel product)
    {
        // Zero or negative stock is not counted as low stock; only 0 < stock ≤ reorder level is.
        decimal reorderLevel = product.MinimumStockLevel <= 0 ? 10 : product.MinimumStockLevel;
        return product.StockQuantity > 0 && product.StockQuantity <= reorderLevel;
    }

    private decimal GetProductStockValue(ProductChoiceViewModel product)
    {
        // Cost price is preferred and unit price is used when cost is not positive. Negative stock
        // is clamped to 0 value. For example, cost 0, unit 5 and stock 3 give 15.
        decimal unitValue = product.CostPrice > 0 ? product.CostPrice : product.UnitPrice;
        return Math.Max(0m, unitValue * product.StockQuantity);
    }

    private int GetMovementRank(ProductChoiceViewModel product)
    {
        // Turns the movement status into a sort rank: Fast 0, Normal 1, Slow 2, and Dead or
        // anything else 3.
        return GetMovementStatus(product) switch
        {
            "Fast" => 0,
            "Normal" => 1,
            "Slow" => 2,
            _ => 3
        };
    }

    private string GetMovementStatus(ProductChoiceViewModel product)
    {
        decimal reorderLevel = product.MinimumStockLevel <= 0 ? 10 : product.MinimumStockLevel;
        // With a reorder level of 10, stock 0 is Dead, 7 is Fast, 25 is Normal (up to 40), and 41
        // is Slow.
        if (product.StockQuantity <= 0)
        {
            return "Dead";
        }

        if (product.StockQuantity <= reorderLevel)
        {
            return "Fast";
        }

        return product.StockQuantity <= reorderLevel * 4m ? "Normal" : "Slow";
    }

    private string GetDaysOfStockLabel(ProductChoiceViewModel product)
    {
        decimal reorderLevel = product.MinimumStockLevel <= 0 ? 10 : product.MinimumStockLevel;
        if (product.StockQuantity <= 0)
        {
            return "0 days";
        }

        // Daily use is estimated as the reorder level over 30, but never below 1. A minimum of 60
        // gives 2 per day, so stock 7 reads ceil(3.5) = 4 days. With the default level of 10, the
        // floor of 1 applies and days equal the stock rounded up.
        decimal estimatedDailyUse = Math.Max(1m, reorderLevel / 30m);
        decimal days = Math.Ceiling(product.StockQuantity / estimatedDailyUse);
        return $"{days:N0} days";
    }

    private ReportMetricViewModel Metric(string label, string value, string iconName, IBrush backgroundBrush, IBrush accentBrush)
    {
        return new ReportMetricViewModel(label, value, iconName, backgroundBrush, accentBrush);
    }

    private ReportTableRowViewModel ReportRow(
        string primary,
        string secondary,
        string metricOne,
        string metricTwo,
        string metricThree,
        string status)
    {
        // The status text alone decides both the background and foreground brushes of the row.
        return new ReportTableRowViewModel(primary, secondary, metricOne, metricTwo, metricThree, status, ResolveReportStatusBrush(status), ResolveReportStatusForeground(status));
    }

    private IBrush ResolveReportStatusBrush(string status)
    {
        // Matches lowercase substrings, and the first matching arm wins. "Slow" contains "low", so
        // it gets the warning colour. "Category" reaches the success arm.
        string value = status.ToLowerInvariant();
        return value switch
        {
            _ when value.Contains("low") || value.Contains("normal") || value.Contains("partial") => _themePalette.SoftWarningBrush,
            _ when value.Contains("out") || value.Contains("dead") || value.Contains("expired") => _themePalette.SoftDangerBrush,
            _ when value.Contains("fast") || value.Contains("collected") || value.Contains("active") || value.Contains("category") || value.Contains("current") || value.Contains("inventory") => _themePalette.SoftSuccessBrush,
            _ => _themePalette.SoftInfoBrush
        };
    }

    private IBrush ResolveReportStatusForeground(string status)
    {
        // Uses the same arms as ResolveReportStatusBrush, so any keyword change must be made in
        // both to keep foreground and background paired.
        string value = status.ToLowerInvariant();
        return value switch
        {
            _ when value.Contains("low") || value.Contains("normal") || value.Contains("partial") => _themePalette.WarningBrush,
            _ when value.Contains("out") || value.Contains("dead") || value.Contains("expired") => _themePalette.DangerBrush,
            _ when value.Contains("fast") || value.Contains("collected") || value.Contains("active") || value.Contains("category") || value.Contains("current") || value.Contains("inventory") => _themePalette.SuccessBrush,
            _ => _themePalette.InfoBrush
        };
    }

    private ISeries[] BuildDashboardTransactionSeries()
    {
        return
        [
            new ColumnSeries<decimal>
            {
                // The bar heights come from GetChartValues. Each bar is drawn with corner radii of
                // 14 and a width of at most 38.
                Values = GetChartValues(),
                Fill = CreateChartPaint(_themePalette.PrimaryBrush),
                Stroke = null,
                MaxBarWidth = 38,
                Rx = 14,
                Ry = 14
            }
        ];
    }
}
