// Stand-in for the back-office server: purchase, purchase print and supplier routes, and the route helpers the stand-in shares.
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.BackOfficeStub;

public static partial class BackOffice
{
    static partial void MapBackOffice(WebApplication app, StubState state)
    {
        MapPurchases(app, state);
        MapSuppliers(app, state);
        MapExpensesAndPayments(app, state);
        MapTransfers(app, state);
    }

    /// <summary>
    /// Answers 401 without a signed-in user, otherwise runs body under the state lock with the user's name.
    /// </summary>
    private static IResult Guarded(StubState state, HttpContext context, Func<string, IResult> body)
    {
        var user = state.FindUser(context);
        if (user is null)
        {
            return Results.Json(new { success = false, message = "Unauthenticated." }, statusCode: 401);
        }

        lock (state.Lock)
        {
            return body(user.Name);
        }
    }

    private static IResult Fail(string message, int statusCode = 422) =>
        Results.Json(new { success = false, message }, statusCode: statusCode);

    private static string Query(HttpRequest request, string key) => request.Query[key].ToString().Trim();

    private static int QueryInt(HttpRequest request, string key, int fallback) =>
        int.TryParse(request.Query[key].ToString(), out var value) ? value : fallback;

    private static bool Has(string? value, string search) =>
        value is not null && value.Contains(search, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Cuts one page (page, per_page from the query) out of rows.
    /// </summary>
    private static (List<T> Rows, int Page, int PerPage, int Total, int Pages) PageOf<T>(IEnumerable<T> rows, HttpRequest request)
    {
        var all = rows.ToList();
        var perPage = Math.Clamp(QueryInt(request, "per_page", 20), 1, 100);
        var pages = Math.Max(1, (all.Count + perPage - 1) / perPage);
        var page = Math.Clamp(QueryInt(request, "page", 1), 1, pages);
        return (all.Skip((page - 1) * perPage).Take(perPage).ToList(), page, perPage, all.Count, pages);
    }

    private static string Iso(DateTimeOffset value) => value.ToString("O");

    private static string PaymentStatusOf(decimal total, decimal paid) =>
        paid >= total ? "paid" : paid > 0m ? "partial" : "unpaid";

    private static PurchaseRowDto PurchaseRow(StubState state, StubPurchase purchase) => new()
    {
        Id = purchase.Id,
        Reference = purchase.Reference,
        Date = purchase.Date,
        SupplierName = state.Suppliers.FirstOrDefault(s => s.Id == purchase.SupplierId)?.Name ?? string.Empty,
        UserName = purchase.UserName,
        TotalAmount = purchase.TotalAmount,
        PaidAmount = purchase.PaidAmount,
        BalanceDue = purchase.TotalAmount - purchase.PaidAmount,
        PaymentStrategy = purchase.PaymentStrategy,
        PaymentStatus = PaymentStatusOf(purchase.TotalAmount, purchase.PaidAmount),
        Status = purchase.Status,
        Notes = purchase.Notes,
        CreatedAt = Iso(purchase.CreatedAt)
    };

    private static void MapPurchases(WebApplication app, StubState state)
    {
        app.MapGet("api/v1/purchases", (HttpContext context) => Guarded(state, context, _ =>
        {
            var branchId = BranchOf(context, state);
            var search = Query(context.Request, "search");
            var rows = state.Purchases
                .Where(p => p.BranchId == branchId)
                .OrderByDescending(p => p.CreatedAt)
                .Select(p => PurchaseRow(state, p))
                .Where(p => search.Length == 0 || Has(p.Reference, search) || Has(p.SupplierName, search) || Has(p.Status, search) || Has(p.Notes, search));
            var page = PageOf(rows, context.Request);
            return Results.Ok(new PurchaseListEnvelope
            {
                Success = true,
                Purchases = page.Rows,
                Pagination = new PurchasePaginationDto { CurrentPage = page.Page, PerPage = page.PerPage, TotalRecords = page.Total, TotalPages = page.Pages }
            });
        }));

        app.MapGet("api/v1/purchases/context", (HttpContext context) => Guarded(state, context, _ => Results.Ok(new PurchaseContextEnvelope
        {
            Success = true,
            Suppliers = state.Suppliers.Where(s => !s.Deleted).Select(s => new PurchaseSupplierDto { Id = s.Id, Name = s.Name, Uuid = s.Uuid }).ToList(),
            Products = state.Products.Select(p => new PurchaseProductDto
            {
                Id = p.Id,
                Name = p.Name,
                Sku = p.Sku,
                Barcode = p.Data.Barcode,
                RequiresBatch = p.Data.RequiresBatch,
                CostPrice = p.CostPrice,
                UnitId = p.Data.BaseUnitId,
                UnitName = state.Units.FirstOrDefault(u => u.Id == p.Data.BaseUnitId)?.Name
            }).ToList()
        })));

        app.MapPost("api/v1/purchases", (HttpContext context, PurchaseCreateRequest request) => Guarded(state, context, userName =>
        {
            var supplier = state.Suppliers.FirstOrDefault(s => s.Id == request.SupplierId && !s.Deleted);
            if (supplier is null)
            {
                return Fail("Select a valid supplier.");
            }

            if (request.Items.Count == 0 || request.Items.Any(item => item.Quantity <= 0m || item.UnitPrice < 0m || state.Products.All(p => p.Id != item.ProductId)))
            {
                return Fail("Add at least one product with a quantity above zero.");
            }

            var purchase = state.AddPurchase(request.BranchId, supplier, userName, request.Status, request.Date, request.Reference, request.Notes,
                Math.Max(0m, request.PaidAmount), request.PaymentMethod,
                request.Items.Select(item => new StubPurchaseItem
                {
                    ProductId = item.ProductId,
                    BatchNumber = item.BatchNumber,
                    ExpiryDate = item.ExpiryDate,
                    Quantity = item.Quantity,
                    UnitPrice = item.UnitPrice
                }));
            return Results.Ok(new PurchaseMutationEnvelope { Success = true, Message = $"Purchase order {purchase.Reference} created.", Purchase = PurchaseRow(state, purchase) });
        }));

        app.MapGet("api/v1/purchases/{purchaseId:int}", (HttpContext context, int purchaseId) => Guarded(state, context, _ =>
        {
            var purchase = state.Purchases.FirstOrDefault(p => p.Id == purchaseId);
            if (purchase is null)
            {
                return Fail("Purchase order not found.", 404);
            }

            var row = PurchaseRow(state, purchase);
            var supplier = state.Suppliers.FirstOrDefault(s => s.Id == purchase.SupplierId);
            return Results.Ok(new PurchaseDetailsEnvelope
            {
                Success = true,
                Purchase = new PurchaseDetailsDto
                {
                    Id = row.Id,
                    Reference = row.Reference,
                    Date = row.Date,
                    SupplierName = row.SupplierName,
                    SupplierEmail = supplier?.Email,
                    SupplierPhone = supplier?.Phone,
                    SupplierAddress = supplier?.Address,
                    UserName = row.UserName,
                    TotalAmount = row.TotalAmount,
                    PaidAmount = row.PaidAmount,
                    BalanceDue = row.BalanceDue,
                    PaymentStrategy = row.PaymentStrategy,
                    PaymentStatus = row.PaymentStatus,
                    Status = row.Status,
                    Notes = row.Notes,
                    CreatedAt = row.CreatedAt,
                    Items = purchase.Items.Select(item =>
                    {
                        var product = state.Products.FirstOrDefault(p => p.Id == item.ProductId);
                        return new PurchaseItemDto
                        {
                            ProductName = product?.Name ?? $"Product {item.ProductId}",
                            Sku = product?.Sku ?? string.Empty,
                            BatchNumber = item.BatchNumber,
                            ExpiryDate = item.ExpiryDate,
                            Quantity = item.Quantity,
                            UnitName = state.Units.FirstOrDefault(u => u.Id == product?.Data.BaseUnitId)?.Name,
                            UnitPrice = item.UnitPrice,
                            Subtotal = item.Quantity * item.UnitPrice
                        };
                    }).ToList(),
                    Payments = state.SupplierPayments.Where(p => p.PurchaseId == purchase.Id).Select(p => new PurchasePaymentDto
                    {
                        PaymentMethod = p.PaymentMethod,
                        Amount = p.Amount,
                        Reference = p.Reference,
                        CreatedAt = Iso(p.CreatedAt)
                    }).ToList()
                }
            });
        }));

        app.MapPost("api/v1/purchases/{purchaseId:int}/receive", (HttpContext context, int purchaseId) => Guarded(state, context, _ =>
        {
            var purchase = state.Purchases.FirstOrDefault(p => p.Id == purchaseId);
            if (purchase is null)
            {
                return Fail("Purchase order not found.", 404);
            }

            if (purchase.Status != "pending")
            {
                return Fail("Only a pending purchase order can be received.");
            }

            state.ReceivePurchaseStock(purchase);
            return Results.Ok(new PurchaseMutationEnvelope { Success = true, Message = "Purchase order received; stock updated.", Purchase = PurchaseRow(state, purchase) });
        }));

        app.MapPost("api/v1/purchases/{purchaseId:int}/payment", (HttpContext context, int purchaseId, PurchasePaymentRequest request) => Guarded(state, context, _ =>
        {
            var purchase = state.Purchases.FirstOrDefault(p => p.Id == purchaseId);
            var supplier = state.Suppliers.FirstOrDefault(s => s.Id == purchase?.SupplierId);
            if (purchase is null || supplier is null)
            {
                return Fail("Purchase order not found.", 404);
            }

            if (request.Amount <= 0m || request.Amount > purchase.TotalAmount - purchase.PaidAmount)
            {
                return Fail("The amount must be above zero and not more than the balance due.");
            }

            state.PayPurchase(purchase, supplier, request.Amount, "cash");
            return Results.Ok(new PurchaseMutationEnvelope { Success = true, Message = "Payment recorded.", Purchase = PurchaseRow(state, purchase) });
        }));

        app.MapGet("api/v1/print/purchase/{id:int}", (HttpContext context, int id) => Guarded(state, context, _ =>
        {
            var purchase = state.Purchases.FirstOrDefault(p => p.Id == id);
            if (purchase is null)
            {
                return Fail("Purchase order not found.", 404);
            }

            var row = PurchaseRow(state, purchase);
            var supplier = state.Suppliers.FirstOrDefault(s => s.Id == purchase.SupplierId);
            return Results.Ok(new PurchasePrintPayloadEnvelope
            {
                Success = true,
                Payload = new PurchasePrintPayload
                {
                    Settings = new SalePrintSettingsDto
                    {
                        CompanyName = state.Company.Name,
                        CompanyPhone = state.CompanySettings.GetValueOrDefault("company_phone") ?? string.Empty,
                        CompanyAddress = state.CompanySettings.GetValueOrDefault("company_address"),
                        CurrencySymbol = state.CompanySettings.GetValueOrDefault("currency_symbol"),
                        ReceiptHeader = state.Company.Name,
                        ReceiptFooterEffective = "Thank you for your business.",
                        ReceiptPoweredByText = "Powered by Telretor"
                    },
                    Purchase = new PurchasePrintPurchaseDto
                    {
                        Reference = row.Reference,
                        Date = row.Date,
                        CreatedAt = row.CreatedAt ?? string.Empty,
                        BranchName = state.BranchName(purchase.BranchId),
                        Status = row.Status,
                        SupplierName = row.SupplierName,
                        SupplierEmail = supplier?.Email ?? string.Empty,
                        SupplierPhone = supplier?.Phone ?? string.Empty,
                        SupplierAddress = supplier?.Address ?? string.Empty,
                        PaymentStatus = row.PaymentStatus,
                        TotalAmount = row.TotalAmount,
                        PaidAmount = row.PaidAmount,
                        BalanceDue = row.BalanceDue,
                        Notes = row.Notes
                    },
                    Items = purchase.Items.Select(item =>
                    {
                        var product = state.Products.FirstOrDefault(p => p.Id == item.ProductId);
                        return new PurchasePrintItemDto
                        {
                            ProductName = product?.Name ?? $"Product {item.ProductId}",
                            Sku = product?.Sku,
                            BatchNumber = item.BatchNumber,
                            ExpiryDate = item.ExpiryDate,
                            Quantity = item.Quantity,
                            UnitName = state.Units.FirstOrDefault(u => u.Id == product?.Data.BaseUnitId)?.Name,
                            UnitPrice = item.UnitPrice,
                            Subtotal = item.Quantity * item.UnitPrice
                        };
                    }).ToList()
                }
            });
        }));
    }

    private static SupplierRowDto SupplierRow(StubSupplier supplier) => new()
    {
        Id = supplier.Id,
        Uuid = supplier.Uuid,
        Name = supplier.Name,
        ContactPerson = supplier.ContactPerson,
        Phone = supplier.Phone,
        Email = supplier.Email,
        Address = supplier.Address,
        Balance = supplier.Balance,
        Status = "active",
        CreatedAt = Iso(supplier.CreatedAt)
    };

    private static void MapSuppliers(WebApplication app, StubState state)
    {
        app.MapGet("api/v1/suppliers", (HttpContext context) => Guarded(state, context, _ =>
        {
            var search = Query(context.Request, "search");
            var rows = state.Suppliers
                .Where(s => !s.Deleted && (search.Length == 0 || Has(s.Name, search) || Has(s.ContactPerson, search) || Has(s.Phone, search) || Has(s.Email, search)))
                .OrderBy(s => s.Name)
                .Select(SupplierRow);
            var page = PageOf(rows, context.Request);
            return Results.Ok(new SupplierListEnvelope
            {
                Success = true,
                Suppliers = page.Rows,
                Pagination = new SupplierPaginationDto { CurrentPage = page.Page, PerPage = page.PerPage, TotalRecords = page.Total, TotalPages = page.Pages }
            });
        }));

        app.MapPost("api/v1/suppliers", (HttpContext context, SupplierSaveRequest request) => Guarded(state, context, _ =>
        {
            if (string.IsNullOrWhiteSpace(request.Name))
            {
                return Fail("The supplier name is required.");
            }

            var supplier = new StubSupplier { Id = state.NextId() };
            ApplySupplier(supplier, request);
            state.Suppliers.Add(supplier);
            return Results.Ok(new SupplierMutationEnvelope { Success = true, Message = "Supplier created.", Supplier = SupplierRow(supplier) });
        }));

        app.MapPost("api/v1/suppliers/{supplierId:int}/update", (HttpContext context, int supplierId, SupplierSaveRequest request) => Guarded(state, context, _ =>
        {
            var supplier = state.Suppliers.FirstOrDefault(s => s.Id == supplierId && !s.Deleted);
            if (supplier is null)
            {
                return Fail("Supplier not found.", 404);
            }

            if (string.IsNullOrWhiteSpace(request.Name))
            {
                return Fail("The supplier name is required.");
            }

            ApplySupplier(supplier, request);
            return Results.Ok(new SupplierMutationEnvelope { Success = true, Message = "Supplier updated.", Supplier = SupplierRow(supplier) });
        }));

        app.MapPost("api/v1/suppliers/{supplierId:int}/delete", (HttpContext context, int supplierId) => Guarded(state, context, _ =>
        {
            var supplier = state.Suppliers.FirstOrDefault(s => s.Id == supplierId && !s.Deleted);
            if (supplier is null)
            {
                return Fail("Supplier not found.", 404);
            }

            // Kept for the purchases and payments that name it; it just leaves the lists.
            supplier.Deleted = true;
            return Results.Ok(new SupplierMutationEnvelope { Success = true, Message = "Supplier deleted.", Supplier = SupplierRow(supplier) });
        }));

        app.MapGet("api/v1/suppliers/{supplierId:int}/statement", (HttpContext context, int supplierId) => Guarded(state, context, _ =>
        {
            var supplier = state.Suppliers.FirstOrDefault(s => s.Id == supplierId);
            if (supplier is null)
            {
                return Fail("Supplier not found.", 404);
            }

            // The supplier's balance spans every branch, so the rows do too.
            var entries = new List<(DateTimeOffset At, SupplierStatementTransactionDto Row)>();
            if (supplier.OpeningBalance != 0m)
            {
                entries.Add((supplier.CreatedAt, new SupplierStatementTransactionDto { Reference = "OPENING", Description = "Opening balance", Type = "debit", Amount = supplier.OpeningBalance }));
            }

            entries.AddRange(state.Purchases.Where(p => p.SupplierId == supplierId).Select(p =>
                (p.CreatedAt, new SupplierStatementTransactionDto { Reference = p.Reference, Description = $"Purchase order ({p.Status})", Type = "purchase", Amount = p.TotalAmount })));
            entries.AddRange(state.SupplierPayments.Where(p => p.SupplierId == supplierId).Select(p =>
                (p.CreatedAt, new SupplierStatementTransactionDto
                {
                    Reference = p.Reference,
                    Description = p.PurchaseId is int purchaseId
                        ? $"Payment for {state.Purchases.FirstOrDefault(x => x.Id == purchaseId)?.Reference} ({p.PaymentMethod})"
                        : $"Payment on account ({p.PaymentMethod})",
                    Type = "payment",
                    Amount = p.Amount
                })));
            return Results.Ok(new SupplierStatementEnvelope
            {
                Success = true,
                Supplier = SupplierRow(supplier),
                CurrentBalance = supplier.Balance,
                Transactions = entries.OrderBy(e => e.At).Select(e =>
                {
                    e.Row.Date = Iso(e.At);
                    return e.Row;
                }).ToList()
            });
        }));
    }

    private static void ApplySupplier(StubSupplier supplier, SupplierSaveRequest request)
    {
        supplier.Name = request.Name.Trim();
        supplier.ContactPerson = request.ContactPerson?.Trim() ?? string.Empty;
        supplier.Phone = request.Phone?.Trim() ?? string.Empty;
        supplier.Email = request.Email?.Trim() ?? string.Empty;
        supplier.Address = request.Address?.Trim() ?? string.Empty;
    }
}
