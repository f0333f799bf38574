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
    public int Id { get; set; }

    public string InvoiceNumber { get; set; } = string.Empty;

    public string CustomerName { get; set; } = string.Empty;

    public decimal TotalAmount { get; set; }

    public string CreatedAt { get; set; } = string.Empty;
}

public sealed class DashboardLowStockAlertDto
{
    public int ProductId { get; set; }

    public string ProductName { get; set; } = string.Empty;

    public decimal StockQuantity { get; set; }

    public decimal MinimumStockLevel { get; set; }
}
