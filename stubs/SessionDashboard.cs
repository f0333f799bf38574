// Stand-in for the back-office server: the dashboard summary, computed from the catalog, stock and sales.
using System.Globalization;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.BackOfficeStub;

public static partial class BackOffice
{
    private static void MapSessionDashboard(WebApplication app, StubState state)
    {
        app.MapGet("api/v1/dashboard/summary", (HttpContext http, int? branch_id) => WithSession(http, state, session =>
        {
            var branchId = branch_id ?? session.BranchId;
            if (!session.Membership.AllowedBranchIds.Contains(branchId))
            {
                return Fail("You do not have access to that branch.", 403);
            }

            var today = DateTime.Today;
            var sales = state.Sales.Where(sale => sale.BranchId == branchId && sale.Status != "voided").ToList();
            var todaySales = sales.Where(sale => sale.CreatedAt.LocalDateTime.Date == today).ToList();
            var stocked = state.Products.Where(product => product.Data.TrackInventory).ToList();
            var lowStock = stocked.Where(product => state.GetStock(product.Id, branchId) <= product.MinStockLevel).ToList();
            var days = Enumerable.Range(0, 7).Select(offset => today.AddDays(offset - 6)).ToList();

            return Results.Json(new DashboardSummaryEnvelope
            {
                Success = true,
                Branch = new BranchDto { Id = branchId, Name = state.BranchName(branchId) },
                Overview = new DashboardOverviewDto
                {
                    TodaySales = todaySales.Sum(sale => sale.TotalAmount),
                    TotalTransactions = todaySales.Count,
                    TotalProducts = state.Products.Count,
                    LowStockItems = lowStock.Count,
                    TotalUnits = stocked.Sum(product => state.GetStock(product.Id, branchId)),
                    InventoryValue = stocked.Sum(product => state.GetStock(product.Id, branchId) * product.CostPrice)
                },
                WeeklySales = new DashboardWeeklySalesDto
                {
                    Labels = days.Select(day => day.ToString("ddd", CultureInfo.InvariantCulture)).ToList(),
                    Values = days.Select(day => sales.Where(sale => sale.CreatedAt.LocalDateTime.Date == day).Sum(sale => sale.TotalAmount)).ToList()
                },
                RecentSales = sales
                    .OrderByDescending(sale => sale.CreatedAt)
                    .Take(5)
                    .Select(sale => new DashboardRecentSaleDto
                    {
                        InvoiceNumber = sale.InvoiceNumber,
                        CustomerName = sale.CustomerName,
                        TotalAmount = sale.TotalAmount,
                        PaymentMethod = sale.PaymentMethod,
                        CreatedAt = sale.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    })
                    .ToList(),
                LowStockAlerts = lowStock
                    .OrderBy(product => state.GetStock(product.Id, branchId))
                    .Select(product => new DashboardLowStockAlertDto
                    {
                        ProductName = product.Name,
                        Sku = product.Sku,
                        CurrentStock = state.GetStock(product.Id, branchId),
                        Shortage = product.MinStockLevel - state.GetStock(product.Id, branchId)
                    })
                    .ToList()
            });
        }));
    }
}
