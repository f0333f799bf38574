// Stand-in for the back-office server: catalog, stock, customers and sales data with their seed.
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.BackOfficeStub;

/// <summary>
/// A product with its stock per branch (kept in StubState.Stock, read through GetStock).
/// </summary>
public sealed class StubProduct
{
    public int Id { get; set; }

    public CatalogProductCreateRequest Data { get; set; } = new();

    public string Name => Data.Name;

    public string Sku => Data.Sku ?? string.Empty;

    public decimal SellingPrice => Data.SellingPrice;

    public decimal CostPrice => Data.CostPrice;

    public decimal MinStockLevel => Data.MinStockLevel;

    public string? ImageUrl { get; set; }
}

/// <summary>
/// One stock movement of a product in a branch.
/// </summary>
public sealed record StubStockMove(
    int ProductId,
    int BranchId,
    DateTimeOffset CreatedAt,
    string Type,
    decimal Quantity,
    decimal PreviousQuantity,
    decimal NewQuantity,
    string Reason,
    string? UserName);

public sealed record StubSaleItem(
    int ProductId,
    string ProductName,
    string UnitName,
    decimal Quantity,
    decimal UnitPrice,
    decimal CostPrice)
{
    public decimal TotalPrice => Quantity * UnitPrice;
}

/// <summary>
/// A completed (or voided) sale. PaidAmount is what was kept against the total, never above it.
/// </summary>
public sealed class StubSale
{
    public int Id { get; set; }

    public string InvoiceNumber { get; set; } = string.Empty;

    public string? ClientSaleUuid { get; set; }

    public int BranchId { get; set; }

    public int? CustomerId { get; set; }

    public string CustomerName { get; set; } = "Walk-in Customer";

    public string UserName { get; set; } = string.Empty;

    public DateTimeOffset CreatedAt { get; set; }

    /// <summary>
    /// "completed" or "voided".
    /// </summary>
    public string Status { get; set; } = "completed";

    public string PaymentMethod { get; set; } = "cash";

    public List<StubSaleItem> Items { get; set; } = [];

    public decimal Subtotal { get; set; }

    public decimal DiscountAmount { get; set; }

    public decimal TaxAmount { get; set; }

    public decimal TotalAmount { get; set; }

    public decimal PaidAmount { get; set; }

    public decimal ChangeAmount { get; set; }

    public decimal Balance => Math.Max(0m, TotalAmount - PaidAmount);

    public string PaymentStatus => PaidAmount >= TotalAmount ? "paid" : PaidAmount > 0m ? "partial" : "unpaid";

    public decimal Profit => Subtotal - DiscountAmount - Items.Sum(item => item.CostPrice * item.Quantity);
}

/// <summary>
/// Money received from a customer: against a sale (SaleId) or on account (payments/receive).
/// </summary>
public sealed class StubCustomerPayment
{
    public int Id { get; set; }

    public int BranchId { get; set; }

    public int? CustomerId { get; set; }

    public int? SaleId { get; set; }

    public string Reference { get; set; } = string.Empty;

    public decimal Amount { get; set; }

    public string Method { get; set; } = "cash";

    public bool IsVoided { get; set; }

    public string? UserName { get; set; }

    public DateTimeOffset CreatedAt { get; set; }
}

public sealed partial class StubState
{
    public List<PosCategoryDto> Categories { get; } = [];

    public List<CatalogUnitDto> Units { get; } = [];

    public List<StubProduct> Products { get; } = [];

    /// <summary>
    /// Stock per (product id, branch id); a missing pair is zero.
    /// </summary>
    public Dictionary<(int ProductId, int BranchId), decimal> Stock { get; } = [];

    public List<StubStockMove> StockMoves { get; } = [];

    public List<PosCustomerDto> Customers { get; } = [];

    public List<StubSale> Sales { get; } = [];

    public List<StubCustomerPayment> CustomerPayments { get; } = [];

    /// <summary>
    /// Carts parked on the server, with their branch and the client key of an uploaded offline hold.
    /// </summary>
    public List<(int BranchId, string? ClientHeldUuid, PosHeldTransactionDto Held)> HeldSales { get; } = [];

    /// <summary>
    /// Tax settings of the till; the currency symbol comes from CompanySettings.
    /// </summary>
    public PosSettingsDto PosSettings { get; } = new() { TaxEnabled = true, TaxName = "VAT", TaxRate = 7.5m };

    private int _nextId = 100;

    /// <summary>
    /// One id sequence for every record created at run time (seed ids stay below 100).
    /// </summary>
    public int NextId() => ++_nextId;

    public decimal GetStock(int productId, int branchId) => Stock.GetValueOrDefault((productId, branchId));

    /// <summary>
    /// Changes a product's stock in a branch and records the movement in the inventory history.
    /// An empty type is "add" or "remove" by the sign of delta. Call inside lock (Lock).
    /// </summary>
    public void AddStock(int productId, int branchId, decimal delta, string reason, string type = "", string? userName = null)
    {
        var previous = GetStock(productId, branchId);
        Stock[(productId, branchId)] = previous + delta;
        StockMoves.Add(new StubStockMove(
            productId,
            branchId,
            DateTimeOffset.Now,
            type.Length > 0 ? type : delta >= 0 ? "add" : "remove",
            Math.Abs(delta),
            previous,
            previous + delta,
            reason,
            userName));
    }

    /// <summary>
    /// Records a customer payment and, when it is against a sale, raises the sale's paid amount.
    /// Call inside lock (Lock).
    /// </summary>
    public StubCustomerPayment AddCustomerPayment(int branchId, int? customerId, StubSale? sale, decimal amount, string method, string? reference, string? userName)
    {
        var payment = new StubCustomerPayment
        {
            Id = NextId(),
            BranchId = branchId,
            CustomerId = customerId,
            SaleId = sale?.Id,
            Amount = amount,
            Method = string.IsNullOrWhiteSpace(method) ? "cash" : method.Trim().ToLowerInvariant(),
            UserName = userName,
            CreatedAt = DateTimeOffset.Now
        };
        payment.Reference = string.IsNullOrWhiteSpace(reference) ? $"RCP-{payment.Id:D6}" : reference.Trim();
        if (sale is not null)
        {
            sale.PaidAmount += amount;
        }

        CustomerPayments.Add(payment);
        return payment;
    }

    /// <summary>
    /// Prices the request from the catalog, lowers stock per line and records the sale with its
    /// payment. Returns an error message instead when the request cannot be sold. Call inside lock.
    /// </summary>
    public string? TryRecordSale(PosSaleRequest request, int branchId, string userName, out StubSale sale)
    {
        sale = new StubSale();
        if (request.Items.Count == 0)
        {
            return "The cart is empty.";
        }

        var customer = request.CustomerId is > 0 ? Customers.FirstOrDefault(c => c.Id == request.CustomerId) : null;
        if (request.CustomerId is > 0 && customer is null)
        {
            return "The selected customer was not found.";
        }

        foreach (var line in request.Items.GroupBy(line => line.ProductId))
        {
            var product = Products.FirstOrDefault(p => p.Id == line.Key);
            var quantity = line.Sum(item => item.Quantity);
            if (product is null || quantity <= 0)
            {
                return "A cart line names an unknown product or a quantity of zero.";
            }

            // A replayed offline sale (ClientSaleUuid) already happened at the till, so it may oversell.
            if (product.Data.TrackInventory && string.IsNullOrWhiteSpace(request.ClientSaleUuid) && GetStock(product.Id, branchId) < quantity)
            {
                return $"Not enough stock for {product.Name}: {GetStock(product.Id, branchId):0.##} left.";
            }
        }

        var items = request.Items.Select(line =>
        {
            var product = Products.First(p => p.Id == line.ProductId);
            var unit = Units.FirstOrDefault(u => u.Id == product.Data.BaseUnitId);
            return new StubSaleItem(product.Id, product.Name, unit?.Name ?? string.Empty, line.Quantity, product.SellingPrice, product.CostPrice);
        }).ToList();
        var subtotal = items.Sum(item => item.TotalPrice);
        var discount = string.Equals(request.DiscountType, "percentage", StringComparison.OrdinalIgnoreCase)
            ? subtotal * Math.Clamp(request.DiscountValue, 0m, 100m) / 100m
            : Math.Clamp(request.DiscountValue, 0m, subtotal);
        var tax = request.TaxEnabled ? (subtotal - discount) * PosSettings.TaxRate / 100m : 0m;
        var total = Math.Round(subtotal - discount + tax, 2);
        var paid = Math.Max(0m, request.PaidAmount);
        if (paid < total && customer is null)
        {
            return "A sale on credit needs a customer.";
        }

        sale = new StubSale
        {
            Id = NextId(),
            ClientSaleUuid = request.ClientSaleUuid,
            BranchId = branchId,
            CustomerId = customer?.Id,
            CustomerName = customer?.Name ?? "Walk-in Customer",
            UserName = userName,
            CreatedAt = DateTimeOffset.Now,
            PaymentMethod = string.IsNullOrWhiteSpace(request.PaymentMethod) ? "cash" : request.PaymentMethod.Trim().ToLowerInvariant(),
            Items = items,
            Subtotal = subtotal,
            DiscountAmount = Math.Round(discount, 2),
            TaxAmount = Math.Round(tax, 2),
            TotalAmount = total,
            ChangeAmount = Math.Max(0m, paid - total)
        };
        sale.InvoiceNumber = $"INV-{sale.Id:D6}";
        foreach (var item in items)
        {
            AddStock(item.ProductId, branchId, -item.Quantity, $"Sale {sale.InvoiceNumber}", "sale", userName);
        }

        if (paid > 0m)
        {
            AddCustomerPayment(branchId, customer?.Id, sale, Math.Min(paid, total), sale.PaymentMethod, request.PaymentReference, userName);
        }

        Sales.Add(sale);
        return null;
    }

    partial void SeedCatalog()
    {
        string[][] categories = [["Beverages", "Soft drinks, water and juice"], ["Snacks", "Biscuits, chips and sweets"], ["Household", "Cleaning and home supplies"], ["Personal Care", "Soap, toothpaste and lotion"]];
        for (var i = 0; i < categories.Length; i++)
        {
            Categories.Add(new PosCategoryDto { Id = i + 1, Name = categories[i][0], Slug = Slug(categories[i][0]), Description = categories[i][1] });
        }

        Units.Add(new CatalogUnitDto { Id = 1, Name = "Piece", Symbol = "pcs" });
        Units.Add(new CatalogUnitDto { Id = 2, Name = "Pack", Symbol = "pk", BaseUnitId = 1, ConversionFactor = 12m });
        Units.Add(new CatalogUnitDto { Id = 3, Name = "Kilogram", Symbol = "kg", UnitType = "weight" });
        Units.Add(new CatalogUnitDto { Id = 4, Name = "Litre", Symbol = "L", UnitType = "volume" });

        // name, category, unit, price, cost, min level, stock in branch 1, stock in branch 2
        object[][] products =
        [
            ["Bottled Water 75cl", 1, 1, 0.80m, 0.45m, 20m, 140m, 60m],
            ["Cola 50cl", 1, 1, 1.20m, 0.70m, 24m, 96m, 12m],
            ["Orange Juice 1L", 1, 4, 3.50m, 2.40m, 10m, 4m, 18m],
            ["Butter Biscuits", 2, 2, 2.25m, 1.50m, 15m, 45m, 30m],
            ["Potato Chips 150g", 2, 1, 1.75m, 1.10m, 20m, 8m, 25m],
            ["Milk Chocolate Bar", 2, 1, 1.50m, 0.90m, 25m, 70m, 5m],
            ["Laundry Detergent 2kg", 3, 3, 8.90m, 6.20m, 6m, 22m, 9m],
            ["Dishwashing Liquid", 3, 4, 2.95m, 1.80m, 10m, 3m, 14m],
            ["Bath Soap", 4, 1, 1.10m, 0.60m, 30m, 120m, 80m],
            ["Toothpaste 100ml", 4, 1, 2.60m, 1.70m, 12m, 35m, 2m],
        ];
        for (var i = 0; i < products.Length; i++)
        {
            var row = products[i];
            var id = i + 1;
            Products.Add(new StubProduct
            {
                Id = id,
                Data = new CatalogProductCreateRequest
                {
                    Name = (string)row[0],
                    Sku = $"SKU-{id:D4}",
                    Barcode = $"600100{id:D6}",
                    CategoryId = (int)row[1],
                    BaseUnitId = (int)row[2],
                    SellingPrice = (decimal)row[3],
                    CostPrice = (decimal)row[4],
                    MinStockLevel = (decimal)row[5]
                }
            });
            AddStock(id, 1, (decimal)row[6], "Opening stock", "add", "System");
            AddStock(id, 2, (decimal)row[7], "Opening stock", "add", "System");
        }

        string[][] customers = [["Grace Mensah", "+1 555 0101", "grace@example.com", "12 Market Road"], ["Daniel Okafor", "+1 555 0102", "daniel@example.com", "4 Harbour Street"], ["Amina Yusuf", "+1 555 0103", "", "88 Palm Avenue"], ["Corner Cafe Ltd", "+1 555 0104", "orders@cornercafe.example", "1 Station Square"]];
        for (var i = 0; i < customers.Length; i++)
        {
            Customers.Add(new PosCustomerDto { Id = i + 1, Name = customers[i][0], Phone = customers[i][1], Email = customers[i][2], Address = customers[i][3] });
        }

        // A few past sales so history, statements and the dashboard have something to show.
        (int Branch, int? Customer, int Product, decimal Quantity, bool Credit, int DaysAgo)[] sales =
        [
            (1, null, 1, 6m, false, 6), (1, 1, 7, 2m, false, 5), (1, 4, 2, 24m, true, 4), (2, null, 9, 5m, false, 3),
            (1, 2, 4, 3m, false, 2), (2, 3, 5, 4m, true, 1), (1, null, 6, 2m, false, 0), (1, 1, 10, 1m, false, 0),
        ];
        foreach (var seed in sales)
        {
            var product = Products.First(p => p.Id == seed.Product);
            var request = new PosSaleRequest
            {
                CustomerId = seed.Customer,
                Items = [new PosSaleLineRequest { ProductId = product.Id, ProductUnitId = product.Data.BaseUnitId, Quantity = seed.Quantity }],
                PaymentMethod = seed.Credit ? "credit" : "cash",
                PaidAmount = seed.Credit ? 0m : product.SellingPrice * seed.Quantity
            };
            TryRecordSale(request, seed.Branch, "Store Admin", out var sale);
            var at = DateTimeOffset.Now.AddDays(-seed.DaysAgo).AddMinutes(-seed.Product * 7);
            sale.CreatedAt = at;
            foreach (var payment in CustomerPayments.Where(p => p.SaleId == sale.Id))
            {
                payment.CreatedAt = at;
            }

            var moves = StockMoves.FindAll(move => move.Reason == $"Sale {sale.InvoiceNumber}");
            StockMoves.RemoveAll(moves.Contains);
            StockMoves.AddRange(moves.Select(move => move with { CreatedAt = at }));
        }
    }

    public static string Slug(string name) =>
        string.Join('-', name.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries));
}
