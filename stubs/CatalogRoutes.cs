// Stand-in for the back-office server: catalog, POS, customer and inventory routes.
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.BackOfficeStub;

public static partial class BackOffice
{
    static partial void MapCatalog(WebApplication app, StubState state)
    {
        MapCatalogRecords(app, state);
        MapPos(app, state);
        MapSales(app, state);
    }

    /// <summary>
    /// The branch a request works in: the one it names (argument or branch_id query), else the
    /// session's branch.
    /// </summary>
    private static int BranchOf(HttpContext http, StubState state, int? given = null) =>
        given is > 0 ? given.Value
            : int.TryParse(http.Request.Query["branch_id"], out var id) && id > 0 ? id
            : state.FindSession(http)?.BranchId ?? 1;

    private static void MapCatalogRecords(WebApplication app, StubState state)
    {
        app.MapGet("api/v1/catalog/context", (HttpContext http) => Guarded(state, http, _ => Results.Json(new CatalogContextEnvelope
        {
            Success = true,
            GeneratedAt = DateTimeOffset.Now.ToString("o"),
            Categories = state.Categories.Where(c => c.Status == "active").Select(c => CategoryDto(state, c)).ToList(),
            CategoryRecords = state.Categories.Select(c => CategoryDto(state, c)).ToList(),
            Units = state.Units.Where(u => u.IsActive).ToList(),
            UnitRecords = state.Units.ToList(),
            ItemTypes = new() { ["stock_item"] = "Stock Item", ["service"] = "Service", ["consumable"] = "Consumable" },
            SerialTrackingModes = new() { ["none"] = "No serial tracking", ["optional"] = "Optional serial numbers", ["required"] = "Serial number required" }
        })));

        app.MapPost("api/v1/catalog/category", (HttpContext http, CatalogCategoryCreateRequest request) => Guarded(state, http, _ =>
            SaveCategory(state, null, request)));
        app.MapPost("api/v1/catalog/category/{id:int}/update", (HttpContext http, int id, CatalogCategoryCreateRequest request) => Guarded(state, http, _ =>
            SaveCategory(state, id, request)));
        app.MapPost("api/v1/catalog/category/{id:int}/delete", (HttpContext http, int id) => Guarded(state, http, _ =>
        {
            if (state.Products.Any(p => p.Data.CategoryId == id))
            {
                return Fail("This category still has products; move or delete them first.");
            }

            return state.Categories.RemoveAll(c => c.Id == id) > 0
                ? Results.Json(new CatalogMutationEnvelope { Success = true, Message = "Category deleted." })
                : Fail("Category not found.", 404);
        }));

        app.MapPost("api/v1/catalog/unit", (HttpContext http, CatalogUnitCreateRequest request) => Guarded(state, http, _ =>
            SaveUnit(state, null, request)));
        app.MapPost("api/v1/catalog/unit/{id:int}/update", (HttpContext http, int id, CatalogUnitCreateRequest request) => Guarded(state, http, _ =>
            SaveUnit(state, id, request)));
        app.MapPost("api/v1/catalog/unit/{id:int}/delete", (HttpContext http, int id) => Guarded(state, http, _ =>
        {
            if (state.Products.Any(p => p.Data.BaseUnitId == id) || state.Units.Any(u => u.BaseUnitId == id))
            {
                return Fail("This unit is still used by products or other units.");
            }

            return state.Units.RemoveAll(u => u.Id == id) > 0
                ? Results.Json(new CatalogMutationEnvelope { Success = true, Message = "Unit deleted." })
                : Fail("Unit not found.", 404);
        }));

        app.MapPost("api/v1/catalog/product", (HttpContext http, CatalogProductCreateRequest request) => Guarded(state, http, user =>
            SaveProduct(state, null, request, BranchOf(http, state), user)));
        app.MapPost("api/v1/catalog/product/{id:int}/update", (HttpContext http, int id, CatalogProductCreateRequest request) => Guarded(state, http, user =>
            SaveProduct(state, id, request, BranchOf(http, state), user)));
        app.MapGet("api/v1/catalog/product/{id:int}", (HttpContext http, int id) => Guarded(state, http, _ =>
        {
            var product = state.Products.FirstOrDefault(p => p.Id == id);
            if (product is null)
            {
                return Fail("Product not found.", 404);
            }

            var data = product.Data;
            return Results.Json(new CatalogProductDetailEnvelope
            {
                Success = true,
                Product = new CatalogProductDetailDto
                {
                    Id = product.Id, Name = data.Name, Sku = data.Sku, Barcode = data.Barcode, Description = data.Description,
                    CategoryId = data.CategoryId, BaseUnitId = data.BaseUnitId, ItemType = data.ItemType, SerialTrackingMode = data.SerialTrackingMode,
                    GenericName = data.GenericName, DosageForm = data.DosageForm, FundingSource = data.FundingSource,
                    DepartmentName = data.DepartmentName, ProgramName = data.ProgramName, SellingPrice = data.SellingPrice,
                    CostPrice = data.CostPrice, StockQuantity = state.GetStock(product.Id, BranchOf(http, state)), MinStockLevel = data.MinStockLevel,
                    TrackInventory = data.TrackInventory, RequiresBatch = data.RequiresBatch, AllowDecimalQty = data.AllowDecimalQty,
                    IsControlled = data.IsControlled, Status = data.Status, ImageUrl = product.ImageUrl
                }
            });
        }));
        app.MapPost("api/v1/catalog/product/{id:int}/delete", (HttpContext http, int id) => Guarded(state, http, _ =>
            state.Products.RemoveAll(p => p.Id == id) > 0
                ? Results.Json(new CatalogMutationEnvelope { Success = true, Message = "Product deleted." })
                : Fail("Product not found.", 404)));

        app.MapPost("api/v1/inventory/{productId:int}/adjust", (HttpContext http, int productId, InventoryAdjustmentRequest request) => Guarded(state, http, user =>
        {
            if (state.Products.All(p => p.Id != productId))
            {
                return Fail("Product not found.", 404);
            }

            var branchId = BranchOf(http, state, request.BranchId);
            var current = state.GetStock(productId, branchId);
            var type = request.Type.Trim().ToLowerInvariant();
            var delta = type switch
            {
                "add" => request.Quantity,
                "subtract" or "remove" => -request.Quantity,
                "set" => request.Quantity - current,
                _ => (decimal?)null
            };
            if (delta is null || request.Quantity < 0 || (type != "set" && request.Quantity == 0))
            {
                return Fail("Choose add, subtract or set and a positive quantity.");
            }

            if (current + delta < 0)
            {
                return Fail($"Only {current:0.##} in stock; the adjustment would go below zero.");
            }

            state.AddStock(productId, branchId, delta.Value, string.IsNullOrWhiteSpace(request.Reason) ? "Manual adjustment" : request.Reason.Trim(), type, user);
            return Results.Json(new InventoryAdjustmentEnvelope { Success = true, Message = "Stock adjusted." });
        }));
        app.MapGet("api/v1/inventory/{productId:int}/history", (HttpContext http, int productId) => Guarded(state, http, _ =>
        {
            var branchId = BranchOf(http, state);
            return Results.Json(new InventoryHistoryEnvelope
            {
                Success = true,
                History = state.StockMoves
                    .Where(move => move.ProductId == productId && move.BranchId == branchId)
                    .OrderByDescending(move => move.CreatedAt)
                    .Select(move => new InventoryHistoryDto
                    {
                        CreatedAt = move.CreatedAt.ToString("o"), AdjustmentType = move.Type, Quantity = move.Quantity,
                        PreviousQuantity = move.PreviousQuantity, NewQuantity = move.NewQuantity, Reason = move.Reason, UserName = move.UserName
                    })
                    .ToList()
            });
        }));
    }

    private static PosCategoryDto CategoryDto(StubState state, PosCategoryDto category) => new()
    {
        Id = category.Id,
        Name = category.Name,
        Slug = category.Slug,
        Description = category.Description,
        Status = category.Status,
        ProductCount = state.Products.Count(p => p.Data.CategoryId == category.Id)
    };

    private static IResult SaveCategory(StubState state, int? id, CatalogCategoryCreateRequest request)
    {
        var name = request.Name.Trim();
        if (name.Length == 0)
        {
            return Fail("The category name is required.");
        }

        if (state.Categories.Any(c => c.Id != id && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
        {
            return Fail("A category with this name already exists.");
        }

        var index = state.Categories.FindIndex(c => c.Id == id);
        if (id is not null && index < 0)
        {
            return Fail("Category not found.", 404);
        }

        var category = new PosCategoryDto
        {
            Id = id ?? state.NextId(),
            Name = name,
            Slug = StubState.Slug(name),
            Description = request.Description,
            Status = request.Status == "inactive" ? "inactive" : "active"
        };
        if (index < 0)
        {
            state.Categories.Add(category);
        }
        else
        {
            state.Categories[index] = category;
        }

        return Results.Json(new CatalogMutationEnvelope { Success = true, Message = "Category saved.", Category = CategoryDto(state, category) });
    }

    private static IResult SaveUnit(StubState state, int? id, CatalogUnitCreateRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Name) || string.IsNullOrWhiteSpace(request.Symbol))
        {
            return Fail("The unit name and symbol are required.");
        }

        if (request.BaseUnitId is not null && (request.BaseUnitId == id || state.Units.All(u => u.Id != request.BaseUnitId) || request.ConversionFactor <= 0))
        {
            return Fail("Choose an existing base unit and a conversion factor above zero.");
        }

        var index = state.Units.FindIndex(u => u.Id == id);
        if (id is not null && index < 0)
        {
            return Fail("Unit not found.", 404);
        }

        var unit = new CatalogUnitDto
        {
            Id = id ?? state.NextId(),
            Name = request.Name.Trim(),
            Symbol = request.Symbol.Trim(),
            UnitType = string.IsNullOrWhiteSpace(request.UnitType) ? "general" : request.UnitType,
            BaseUnitId = request.BaseUnitId,
            ConversionFactor = request.BaseUnitId is null ? 1m : request.ConversionFactor,
            IsActive = request.IsActive
        };
        if (index < 0)
        {
            state.Units.Add(unit);
        }
        else
        {
            state.Units[index] = unit;
        }

        return Results.Json(new CatalogMutationEnvelope { Success = true, Message = "Unit saved.", Unit = unit });
    }

    private static IResult SaveProduct(StubState state, int? id, CatalogProductCreateRequest request, int branchId, string user)
    {
        if (string.IsNullOrWhiteSpace(request.Name) || state.Categories.All(c => c.Id != request.CategoryId) || state.Units.All(u => u.Id != request.BaseUnitId))
        {
            return Fail("Give the product a name, an existing category and an existing unit.");
        }

        if (request.SellingPrice < 0 || request.CostPrice < 0 || request.InitialStock < 0)
        {
            return Fail("Prices and stock cannot be negative.");
        }

        if (!string.IsNullOrWhiteSpace(request.Sku) && state.Products.Any(p => p.Id != id && string.Equals(p.Sku, request.Sku.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            return Fail("Another product already uses this SKU.");
        }

        var product = id is null ? new StubProduct { Id = state.NextId() } : state.Products.FirstOrDefault(p => p.Id == id);
        if (product is null)
        {
            return Fail("Product not found.", 404);
        }

        request.Name = request.Name.Trim();
        request.Sku = string.IsNullOrWhiteSpace(request.Sku) ? $"SKU-{product.Id:D4}" : request.Sku.Trim();
        product.Data = request;
        product.ImageUrl = request.RemoveImage ? null : request.ImageDataUrl ?? product.ImageUrl;
        if (id is null)
        {
            state.Products.Add(product);
            if (request.InitialStock > 0)
            {
                state.AddStock(product.Id, branchId, request.InitialStock, "Opening stock", "add", user);
            }
        }

        return Results.Json(new CatalogMutationEnvelope { Success = true, Message = "Product saved." });
    }

    private static void MapPos(WebApplication app, StubState state)
    {
        app.MapGet("api/v1/pos/context", (HttpContext http) => Guarded(state, http, _ =>
        {
            var branchId = BranchOf(http, state);
            return Results.Json(new PosContextEnvelope
            {
                Success = true,
                GeneratedAt = DateTimeOffset.Now.ToString("o"),
                Branch = new BranchDto { Id = branchId, Name = state.BranchName(branchId) },
                Settings = new PosSettingsDto
                {
                    TaxEnabled = state.PosSettings.TaxEnabled,
                    TaxName = state.PosSettings.TaxName,
                    TaxRate = state.PosSettings.TaxRate,
                    CurrencySymbol = state.CompanySettings.GetValueOrDefault("currency_symbol", "$")
                },
                Access = new PosAccessDto { CanUseCredit = true },
                Categories = state.Categories.Where(c => c.Status == "active").Select(c => CategoryDto(state, c)).ToList(),
                Units = state.Units.Where(u => u.IsActive).ToList(),
                UnitRecords = state.Units.ToList(),
                Products = state.Products.Where(p => p.Data.Status == "active").Select(p => new PosProductDto
                {
                    Id = p.Id,
                    ProductUnitId = p.Data.BaseUnitId,
                    CategoryId = p.Data.CategoryId,
                    Name = p.Name,
                    Sku = p.Sku,
                    Barcode = p.Data.Barcode ?? string.Empty,
                    ImageUrl = p.ImageUrl,
                    SellingPrice = p.SellingPrice,
                    CostPrice = p.CostPrice,
                    StockQuantity = state.GetStock(p.Id, branchId),
                    SellingUnitSymbol = state.Units.FirstOrDefault(u => u.Id == p.Data.BaseUnitId)?.Symbol
                }).ToList(),
                Customers = state.Customers.Select(c => CustomerDto(state, c)).ToList(),
                HeldTransactions = HeldIn(state, branchId)
            });
        }));

        app.MapGet("api/v1/pos/held", (HttpContext http) => Guarded(state, http, _ =>
            Results.Json(new { success = true, heldTransactions = HeldIn(state, BranchOf(http, state)) })));

        app.MapPost("api/v1/pos/hold", (HttpContext http, PosHoldRequest request) => Guarded(state, http, _ =>
        {
            if (request.Cart.Count == 0 || request.Cart.Any(line => line.Quantity <= 0 || state.Products.All(p => p.Id != line.ProductId)))
            {
                return Fail("The cart to hold is empty or names an unknown product.");
            }

            // A resent offline hold (same client key) is accepted once.
            if (!string.IsNullOrWhiteSpace(request.ClientHeldUuid) && state.HeldSales.Any(h => h.ClientHeldUuid == request.ClientHeldUuid))
            {
                return Results.Json(new PosHoldResultEnvelope { Success = true, Message = "The held sale was already saved." });
            }

            state.HeldSales.Add((BranchOf(http, state, request.BranchId), request.ClientHeldUuid, new PosHeldTransactionDto
            {
                Id = state.NextId(),
                CustomerName = state.Customers.FirstOrDefault(c => c.Id == request.CustomerId)?.Name ?? "Walk-in Customer",
                ItemCount = request.Cart.Count,
                CreatedAt = DateTimeOffset.Now.ToString("o"),
                Cart = request.Cart
            }));
            return Results.Json(new PosHoldResultEnvelope { Success = true, Message = "Sale held." });
        }));

        app.MapPost("api/v1/pos/recall/{id:int}", (HttpContext http, int id) => Guarded(state, http, _ =>
        {
            var index = state.HeldSales.FindIndex(h => h.Held.Id == id);
            if (index < 0)
            {
                return Fail("This held sale was already recalled or does not exist.", 404);
            }

            var held = state.HeldSales[index].Held;
            state.HeldSales.RemoveAt(index);
            return Results.Json(new PosRecallResultEnvelope { Success = true, Message = "Held sale recalled.", Cart = held.Cart });
        }));

        app.MapPost("api/v1/pos/sale", (HttpContext http, PosSaleRequest request) => Guarded(state, http, user =>
        {
            var replayed = string.IsNullOrWhiteSpace(request.ClientSaleUuid) ? null : state.Sales.FirstOrDefault(s => s.ClientSaleUuid == request.ClientSaleUuid);
            if (replayed is not null)
            {
                return Results.Json(new PosSaleResultEnvelope { Success = true, Message = "The sale was already recorded.", Sale = new PosSaleResultDto { Id = replayed.Id, InvoiceNumber = replayed.InvoiceNumber } });
            }

            var error = state.TryRecordSale(request, BranchOf(http, state, request.BranchId), user, out var sale);
            return error is not null
                ? Fail(error)
                : Results.Json(new PosSaleResultEnvelope { Success = true, Message = "Sale completed.", Sale = new PosSaleResultDto { Id = sale.Id, InvoiceNumber = sale.InvoiceNumber } });
        }));

        app.MapPost("api/v1/pos/customer", (HttpContext http, PosCustomerCreateRequest request) => Guarded(state, http, _ =>
        {
            if (string.IsNullOrWhiteSpace(request.Name))
            {
                return Fail("The customer name is required.");
            }

            var customer = new PosCustomerDto { Id = state.NextId() };
            CopyCustomer(request, customer);
            state.Customers.Add(customer);
            return Results.Json(new PosCustomerCreateResultEnvelope { Success = true, Message = "Customer created.", Customer = CustomerDto(state, customer) });
        }));

        app.MapPost("api/v1/customers/{customerId:int}/update", (HttpContext http, int customerId, PosCustomerCreateRequest request) => Guarded(state, http, _ =>
        {
            var index = state.Customers.FindIndex(c => c.Id == customerId);
            if (index < 0 || string.IsNullOrWhiteSpace(request.Name))
            {
                return Fail(index < 0 ? "Customer not found." : "The customer name is required.", index < 0 ? 404 : 422);
            }

            var customer = new PosCustomerDto { Id = customerId, LoyaltyPoints = state.Customers[index].LoyaltyPoints };
            CopyCustomer(request, customer);
            state.Customers[index] = customer;
            foreach (var sale in state.Sales.Where(s => s.CustomerId == customerId))
            {
                sale.CustomerName = customer.Name;
            }

            return Results.Json(new CustomerMutationEnvelope { Success = true, Message = "Customer updated.", Customer = CustomerDto(state, customer) });
        }));

        app.MapPost("api/v1/customers/{customerId:int}/delete", (HttpContext http, int customerId) => Guarded(state, http, _ =>
        {
            if (state.Sales.Any(s => s.CustomerId == customerId && s.Status == "completed" && s.Balance > 0))
            {
                return Fail("This customer still owes money and cannot be deleted.");
            }

            return state.Customers.RemoveAll(c => c.Id == customerId) > 0
                ? Results.Json(new CustomerMutationEnvelope { Success = true, Message = "Customer deleted." })
                : Fail("Customer not found.", 404);
        }));

        app.MapGet("api/v1/customers/{customerId:int}/statement", (HttpContext http, int customerId) => Guarded(state, http, _ =>
        {
            var customer = state.Customers.FirstOrDefault(c => c.Id == customerId);
            if (customer is null)
            {
                return Fail("Customer not found.", 404);
            }

            var branchId = BranchOf(http, state);
            var sales = state.Sales.Where(s => s.CustomerId == customerId && s.BranchId == branchId && s.Status == "completed").ToList();
            var payments = state.CustomerPayments.Where(p => p.CustomerId == customerId && p.BranchId == branchId && !p.IsVoided).ToList();
            var lines = sales.Select(s => (s.CreatedAt, Line: new CustomerStatementTransactionDto
                {
                    Date = s.CreatedAt.ToString("o"), Type = "sale", Reference = s.InvoiceNumber, Description = $"Sale of {s.Items.Count} item(s)", Amount = s.TotalAmount
                }))
                .Concat(payments.Select(p => (p.CreatedAt, Line: new CustomerStatementTransactionDto
                {
                    Date = p.CreatedAt.ToString("o"), Type = "payment", Reference = p.Reference,
                    Description = $"{p.Method} payment" + (p.SaleId is null ? string.Empty : $" for {state.Sales.FirstOrDefault(s => s.Id == p.SaleId)?.InvoiceNumber}"),
                    Amount = p.Amount
                })))
                .OrderBy(entry => entry.CreatedAt)
                .Select(entry => entry.Line)
                .ToList();
            return Results.Json(new CustomerStatementEnvelope
            {
                Success = true,
                Customer = CustomerDto(state, customer),
                CurrentBalance = sales.Sum(s => s.TotalAmount) - payments.Sum(p => p.Amount),
                GeneratedAt = DateTimeOffset.Now.ToString("o"),
                Transactions = lines
            });
        }));
    }

    private static List<PosHeldTransactionDto> HeldIn(StubState state, int branchId) =>
        state.HeldSales.Where(h => h.BranchId == branchId).Select(h => h.Held).ToList();

    private static void CopyCustomer(PosCustomerCreateRequest request, PosCustomerDto customer)
    {
        customer.Name = request.Name.Trim();
        customer.Phone = request.Phone;
        customer.Email = request.Email;
        customer.Address = request.Address;
    }

    /// <summary>
    /// A copy of the customer with order count and amount spent worked out from completed sales.
    /// </summary>
    private static PosCustomerDto CustomerDto(StubState state, PosCustomerDto customer)
    {
        var sales = state.Sales.Where(s => s.CustomerId == customer.Id && s.Status == "completed").ToList();
        return new PosCustomerDto
        {
            Id = customer.Id,
            Name = customer.Name,
            Phone = customer.Phone,
            Email = customer.Email,
            Address = customer.Address,
            TotalOrders = sales.Count,
            TotalSpent = sales.Sum(s => s.TotalAmount),
            LoyaltyPoints = (int)(sales.Sum(s => s.TotalAmount) / 10m)
        };
    }
}
