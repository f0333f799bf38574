// Stand-in for the back-office server: sales history, sale payments and voids, sale print and sync push.
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.BackOfficeStub;

public static partial class BackOffice
{
    /// <summary>
    /// Body of api/v1/sync/push: offline sales to replay like api/v1/pos/sale.
    /// </summary>
    private sealed class SyncPushRequest
    {
        public List<PosSaleRequest> Sales { get; set; } = [];
    }

    private static void MapSales(WebApplication app, StubState state)
    {
        app.MapGet("api/v1/sales/history", (HttpContext http) => Guarded(state, http, _ =>
        {
            var query = http.Request.Query;
            var branchId = BranchOf(http, state);
            var search = query["search"].ToString().Trim();
            var status = query["status"].ToString().Trim();
            var from = DateTime.TryParse(query["date_from"], out var fromDate) ? fromDate.Date : DateTime.MinValue;
            var to = DateTime.TryParse(query["date_to"], out var toDate) ? toDate.Date : DateTime.MaxValue.Date;
            var page = int.TryParse(query["page"], out var p) ? Math.Max(1, p) : 1;
            var perPage = int.TryParse(query["per_page"], out var pp) ? Math.Clamp(pp, 5, 100) : 20;
            var sales = state.Sales
                .Where(s => s.BranchId == branchId
                    && s.CreatedAt.LocalDateTime.Date >= from && s.CreatedAt.LocalDateTime.Date <= to
                    && (status.Length == 0 || string.Equals(s.Status, status, StringComparison.OrdinalIgnoreCase))
                    && (search.Length == 0 || s.InvoiceNumber.Contains(search, StringComparison.OrdinalIgnoreCase)
                        || s.CustomerName.Contains(search, StringComparison.OrdinalIgnoreCase)
                        || s.UserName.Contains(search, StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(s => s.CreatedAt)
                .ToList();
            var counted = sales.Where(s => s.Status == "completed").ToList();
            return Results.Json(new SalesHistoryEnvelope
            {
                Success = true,
                Sales = sales.Skip((page - 1) * perPage).Take(perPage).Select(s => new SalesHistoryRowDto
                {
                    Id = s.Id, InvoiceNumber = s.InvoiceNumber, CreatedAt = s.CreatedAt.ToString("o"), CustomerName = s.CustomerName,
                    UserName = s.UserName, ItemCount = s.Items.Count, TotalAmount = s.TotalAmount, PaidAmount = s.PaidAmount,
                    ProfitAmount = s.Profit, Status = s.Status, PaymentStatus = s.PaymentStatus, PaymentMethod = s.PaymentMethod
                }).ToList(),
                Summary = new SalesHistorySummaryDto
                {
                    Count = sales.Count,
                    CollectedCash = counted.Sum(s => s.PaidAmount),
                    Discount = counted.Sum(s => s.DiscountAmount),
                    Tax = counted.Sum(s => s.TaxAmount),
                    NetProfitGross = counted.Sum(s => s.Profit)
                },
                Pagination = new SalesHistoryPaginationDto
                {
                    CurrentPage = page,
                    PerPage = perPage,
                    TotalRecords = sales.Count,
                    TotalPages = Math.Max(1, (sales.Count + perPage - 1) / perPage)
                }
            });
        }));

        app.MapGet("api/v1/sales/{saleId:int}", (HttpContext http, int saleId) => Guarded(state, http, _ =>
            state.Sales.FirstOrDefault(s => s.Id == saleId) is { } sale
                ? Results.Json(new SaleDetailsEnvelope { Success = true, Sale = SaleDetails(state, sale) })
                : Fail("Sale not found.", 404)));

        app.MapPost("api/v1/sales/{saleId:int}/payment", (HttpContext http, int saleId, SalePaymentRequest request) => Guarded(state, http, user =>
        {
            var sale = state.Sales.FirstOrDefault(s => s.Id == saleId);
            if (sale is null)
            {
                return Fail("Sale not found.", 404);
            }

            if (sale.Status != "completed" || request.Amount <= 0 || request.Amount > sale.Balance)
            {
                return Fail(sale.Status != "completed"
                    ? "A voided sale takes no payments."
                    : $"Enter an amount above zero and no more than the balance of {sale.Balance:0.00}.");
            }

            state.AddCustomerPayment(sale.BranchId, sale.CustomerId, sale, request.Amount, request.Method, request.Reference, user);
            return Results.Json(new SaleDetailsEnvelope { Success = true, Message = "Payment recorded.", Sale = SaleDetails(state, sale) });
        }));

        app.MapPost("api/v1/sales/{saleId:int}/void", (HttpContext http, int saleId) => Guarded(state, http, user =>
        {
            var sale = state.Sales.FirstOrDefault(s => s.Id == saleId);
            if (sale is null || sale.Status != "completed")
            {
                return Fail(sale is null ? "Sale not found." : "This sale is already voided.", sale is null ? 404 : 422);
            }

            sale.Status = "voided";
            foreach (var item in sale.Items)
            {
                state.AddStock(item.ProductId, sale.BranchId, item.Quantity, $"Void of {sale.InvoiceNumber}", "void", user);
            }

            foreach (var payment in state.CustomerPayments.Where(p => p.SaleId == sale.Id))
            {
                payment.IsVoided = true;
            }

            return Results.Json(new SaleVoidEnvelope { Success = true, Message = "Sale voided; stock restored.", Sale = SaleDetails(state, sale) });
        }));

        app.MapGet("api/v1/print/sale/{id:int}", (HttpContext http, int id) => Guarded(state, http, _ =>
        {
            var sale = state.Sales.FirstOrDefault(s => s.Id == id);
            if (sale is null)
            {
                return Fail("Sale not found.", 404);
            }

            return Results.Json(new SalePrintPayloadEnvelope
            {
                Success = true,
                Payload = new SalePrintPayload
                {
                    Sale = new SalePrintSaleDto
                    {
                        Id = sale.Id, InvoiceNumber = sale.InvoiceNumber, CustomerName = sale.CustomerName, CashierName = sale.UserName,
                        BranchName = state.BranchName(sale.BranchId),
                        CreatedAt = sale.CreatedAt.ToString("o"), Subtotal = sale.Subtotal, DiscountAmount = sale.DiscountAmount,
                        TaxAmount = sale.TaxAmount, TotalAmount = sale.TotalAmount, PaidAmount = sale.PaidAmount, ChangeAmount = sale.ChangeAmount,
                        PaymentMethod = sale.PaymentMethod, PaymentStatus = sale.PaymentStatus
                    },
                    Items = sale.Items.Select(item => new SalePrintItemDto
                    {
                        ProductName = item.ProductName, Quantity = item.Quantity, UnitPrice = item.UnitPrice, TotalPrice = item.TotalPrice
                    }).ToList(),
                    Settings = new SalePrintSettingsDto
                    {
                        CompanyName = state.Company.Name,
                        CompanyPhone = state.CompanySettings.GetValueOrDefault("company_phone", string.Empty),
                        CompanyAddress = state.CompanySettings.GetValueOrDefault("company_address"),
                        CurrencySymbol = state.CompanySettings.GetValueOrDefault("currency_symbol"),
                        ReceiptHeader = state.Company.Name,
                        ReceiptFooterEffective = "Thank you for shopping with us.",
                        ReceiptPoweredByText = "Powered by Telretor"
                    }
                }
            });
        }));

        // The program replays offline work through the normal routes; this takes a batch of sales.
        app.MapPost("api/v1/sync/push", (HttpContext http, SyncPushRequest request) => Guarded(state, http, user =>
            Results.Json(new
            {
                success = true,
                results = request.Sales.Select(saleRequest =>
                {
                    var existing = state.Sales.FirstOrDefault(s => !string.IsNullOrWhiteSpace(saleRequest.ClientSaleUuid) && s.ClientSaleUuid == saleRequest.ClientSaleUuid);
                    var error = existing is null ? state.TryRecordSale(saleRequest, BranchOf(http, state, saleRequest.BranchId), user, out existing) : null;
                    return new
                    {
                        clientSaleUuid = saleRequest.ClientSaleUuid,
                        success = error is null,
                        message = error,
                        sale = error is null ? new PosSaleResultDto { Id = existing.Id, InvoiceNumber = existing.InvoiceNumber } : null
                    };
                }).ToList()
            })));
    }

    private static SaleDetailsDto SaleDetails(StubState state, StubSale sale) => new()
    {
        Id = sale.Id,
        InvoiceNumber = sale.InvoiceNumber,
        CreatedAt = sale.CreatedAt.ToString("o"),
        UserName = sale.UserName,
        CustomerName = sale.CustomerName,
        Status = sale.Status,
        PaymentStatus = sale.PaymentStatus,
        PaymentMethod = sale.PaymentMethod,
        Subtotal = sale.Subtotal,
        DiscountAmount = sale.DiscountAmount,
        TaxAmount = sale.TaxAmount,
        TotalAmount = sale.TotalAmount,
        PaidAmount = sale.PaidAmount,
        ChangeAmount = sale.ChangeAmount,
        Items = sale.Items.Select(item => new SaleDetailsItemDto
        {
            ProductName = item.ProductName, UnitName = item.UnitName, Quantity = item.Quantity, UnitPrice = item.UnitPrice, TotalPrice = item.TotalPrice
        }).ToList(),
        Payments = state.CustomerPayments.Where(p => p.SaleId == sale.Id).Select(p => new SaleDetailsPaymentDto
        {
            PaymentMethod = p.Method, Amount = p.Amount, Reference = p.Reference
        }).ToList()
    };
}
