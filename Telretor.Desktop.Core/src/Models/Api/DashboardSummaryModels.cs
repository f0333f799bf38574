namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// Answer of api/v1/dashboard/summary for one branch.
/// </summary>
public sealed class DashboardSummaryEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public BranchDto Branch { get; set; } = new();

    public DashboardOverviewDto Overview { get; set; } = new();

    public DashboardWeeklySalesDto WeeklySales { get; set; } = new();

    public List<DashboardRecentSaleDto> RecentSales { get; set; } = [];

    public List<DashboardLowStockAlertDto> LowStockAlerts { get; set; } = [];
}

public sealed class DashboardOverviewDto
{
    public decimal TodaySales { get; set; }

    public int TotalTransactions { get; set; }

    public int TotalProducts { get; set; }

    public int LowStockItems { get; set; }

    public decimal TotalUnits { get; set; }

    public decimal InventoryValue { get; set; }
}

/// <summary>
/// Daily sales of the last week; Labels and Values pair up by position.
/// </summary>
public sealed class DashboardWeeklySalesDto
{
    public List<string> Labels { get; set; } = [];

    public List<decimal> Values { get; set; } = [];
}

public sealed class DashboardRecentSaleDto
{
    public string InvoiceNumber { get; set; } = string.Empty;

    public string CustomerName { get; set; } = string.Empty;

    public decimal TotalAmount { get; set; }

    public string PaymentMethod { get; set; } = string.Empty;

    public string CreatedAt { get; set; } = string.Empty;
}

public sealed class DashboardLowStockAlertDto
{
    public string ProductName { get; set; } = string.Empty;

    public string Sku { get; set; } = string.Empty;

    public decimal CurrentStock { get; set; }

    /// <summary>
    /// How far the stock is below the product's low-stock level.
    /// </summary>
    public decimal Shortage { get; set; }
}
