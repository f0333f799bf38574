// Stand-in for the back-office server: purchases, suppliers, expenses, payments and transfers data and seed.
namespace Telretor.BackOfficeStub;

public sealed class StubSupplier
{
    public int Id { get; set; }
    public string Uuid { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
    public string ContactPerson { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public decimal OpeningBalance { get; set; }
    public decimal Balance { get; set; }
    public bool Deleted { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class StubPurchaseItem
{
    public int ProductId { get; set; }
    public string? BatchNumber { get; set; }
    public string? ExpiryDate { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
}

public sealed class StubPurchase
{
    public int Id { get; set; }
    public int BranchId { get; set; }
    public int SupplierId { get; set; }
    public string Reference { get; set; } = string.Empty;
    public string Date { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string Status { get; set; } = "pending";
    public string PaymentStrategy { get; set; } = "Pay later";
    public string? Notes { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public List<StubPurchaseItem> Items { get; } = new();
}

public sealed class StubExpense
{
    public int Id { get; set; }
    public string Uuid { get; set; } = Guid.NewGuid().ToString();
    public int BranchId { get; set; }
    public string Reference { get; set; } = string.Empty;
    public string Date { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}

/// <summary>
/// A payment to a supplier, against a purchase or on account. Customer receipts are StubCustomerPayment.
/// </summary>
public sealed class StubSupplierPayment
{
    public int Id { get; set; }
    public string Uuid { get; set; } = Guid.NewGuid().ToString();
    public int BranchId { get; set; }
    public string Reference { get; set; } = string.Empty;
    public int SupplierId { get; set; }
    public int? PurchaseId { get; set; }
    public string PaymentMethod { get; set; } = "cash";
    public decimal Amount { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class StubTransferItem
{
    public int ProductId { get; set; }
    public decimal RequestedQuantity { get; set; }
    public decimal ApprovedQuantity { get; set; }
    public decimal DispatchedQuantity { get; set; }
    public decimal ReceivedQuantity { get; set; }
}

public sealed class StubTransferEvent
{
    public string EventType { get; set; } = string.Empty;
    public string EventByName { get; set; } = string.Empty;
    public int BranchId { get; set; }
    public string? Notes { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class StubTransfer
{
    public int Id { get; set; }
    public string Uuid { get; set; } = Guid.NewGuid().ToString();
    public string TransferNumber { get; set; } = string.Empty;
    public int SourceBranchId { get; set; }
    public int DestinationBranchId { get; set; }
    public string RequestedByName { get; set; } = string.Empty;
    public string Status { get; set; } = "requested";
    public string? Notes { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public List<StubTransferItem> Items { get; } = new();
    public List<StubTransferEvent> Events { get; } = new();
}

public sealed partial class StubState
{
    public List<StubSupplier> Suppliers { get; } = new();
    public List<StubPurchase> Purchases { get; } = new();
    public List<StubExpense> Expenses { get; } = new();
    public List<StubSupplierPayment> SupplierPayments { get; } = new();
    public List<StubTransfer> Transfers { get; } = new();

    /// <summary>
    /// Creates a purchase order: the supplier owes grow by the total, any paid amount is recorded as a
    /// payment, and a "received" order puts its lines into the branch stock at once.
    /// </summary>
    public StubPurchase AddPurchase(int branchId, StubSupplier supplier, string userName, string status, string date,
        string? reference, string? notes, decimal paidAmount, string? paymentMethod, IEnumerable<StubPurchaseItem> items)
    {
        var purchase = new StubPurchase
        {
            Id = NextId(),
            BranchId = branchId,
            SupplierId = supplier.Id,
            Date = string.IsNullOrWhiteSpace(date) ? DateTime.UtcNow.ToString("yyyy-MM-dd") : date,
            UserName = userName,
            Status = status == "received" ? "received" : "pending",
            Notes = notes
        };
        purchase.Reference = string.IsNullOrWhiteSpace(reference) ? $"PO-{purchase.Id:D6}" : reference.Trim();
        purchase.Items.AddRange(items);
        purchase.TotalAmount = purchase.Items.Sum(item => item.Quantity * item.UnitPrice);
        Purchases.Add(purchase);
        supplier.Balance += purchase.TotalAmount;
        if (purchase.Status == "received")
        {
            ReceivePurchaseStock(purchase);
        }

        purchase.PaymentStrategy = paidAmount >= purchase.TotalAmount ? "Pay now" : paidAmount > 0m ? "Part payment" : "Pay later";
        if (paidAmount > 0)
        {
            PayPurchase(purchase, supplier, Math.Min(paidAmount, purchase.TotalAmount), paymentMethod);
        }

        return purchase;
    }

    public void ReceivePurchaseStock(StubPurchase purchase)
    {
        foreach (var item in purchase.Items)
        {
            AddStock(item.ProductId, purchase.BranchId, item.Quantity, $"Purchase {purchase.Reference} received", "purchase", purchase.UserName);
        }

        purchase.Status = "received";
    }

    public StubSupplierPayment PayPurchase(StubPurchase purchase, StubSupplier supplier, decimal amount, string? method)
    {
        purchase.PaidAmount += amount;
        return AddSupplierPayment(purchase.BranchId, supplier, amount, method, null, purchase.Id);
    }

    public StubSupplierPayment AddSupplierPayment(int branchId, StubSupplier supplier, decimal amount, string? method, string? reference, int? purchaseId)
    {
        supplier.Balance -= amount;
        var id = NextId();
        var payment = new StubSupplierPayment
        {
            Id = id,
            BranchId = branchId,
            Reference = string.IsNullOrWhiteSpace(reference) ? $"PAY-{id:D6}" : reference.Trim(),
            SupplierId = supplier.Id,
            PurchaseId = purchaseId,
            PaymentMethod = string.IsNullOrWhiteSpace(method) ? "cash" : method.Trim().ToLowerInvariant(),
            Amount = amount
        };
        SupplierPayments.Add(payment);
        return payment;
    }

    public StubExpense AddExpense(int branchId, string userName, string date, string category, string? description, decimal amount, string? reference)
    {
        var id = NextId();
        var expense = new StubExpense
        {
            Id = id,
            BranchId = branchId,
            Reference = string.IsNullOrWhiteSpace(reference) ? $"EXP-{id:D6}" : reference.Trim(),
            Date = string.IsNullOrWhiteSpace(date) ? DateTime.UtcNow.ToString("yyyy-MM-dd") : date,
            Category = category,
            Description = description ?? string.Empty,
            UserName = userName,
            Amount = amount
        };
        Expenses.Add(expense);
        return expense;
    }

    public StubTransfer AddTransfer(int sourceBranchId, int destinationBranchId, string userName, string? notes, IEnumerable<StubTransferItem> items)
    {
        var transfer = new StubTransfer
        {
            Id = NextId(),
            SourceBranchId = sourceBranchId,
            DestinationBranchId = destinationBranchId,
            RequestedByName = userName,
            Notes = notes
        };
        transfer.TransferNumber = $"TRF-{transfer.Id:D6}";
        transfer.Items.AddRange(items);
        transfer.Events.Add(new StubTransferEvent { EventType = "requested", EventByName = userName, BranchId = sourceBranchId, Notes = notes });
        Transfers.Add(transfer);
        return transfer;
    }

    partial void SeedBackOffice()
    {
        var seedSuppliers = new (string Name, string Contact, string Phone, string Email, string Address, decimal Opening)[]
        {
            ("Fresh Farm Foods", "Amina Yusuf", "+234 801 555 0101", "orders@freshfarm.example", "12 Market Road", 150m),
            ("City Beverages Ltd", "John Okafor", "+234 802 555 0202", "sales@citybev.example", "5 Harbour Street", 0m),
            ("Prime Household Supplies", "Grace Bello", "+234 803 555 0303", "hello@primehouse.example", "88 Industrial Avenue", 420m)
        };
        foreach (var (name, contact, phone, email, address, opening) in seedSuppliers)
        {
            Suppliers.Add(new StubSupplier
            {
                Id = Suppliers.Count + 1,
                Name = name,
                ContactPerson = contact,
                Phone = phone,
                Email = email,
                Address = address,
                OpeningBalance = opening,
                Balance = opening,
                CreatedAt = DateTimeOffset.UtcNow.AddDays(-60)
            });
        }

        var products = Products.Take(3).ToList();
        var today = DateTime.UtcNow;
        if (products.Count > 0)
        {
            var received = AddPurchase(1, Suppliers[0], "Store Admin", "received", today.AddDays(-10).ToString("yyyy-MM-dd"), null, "Weekly restock", 40m, "cash",
                products.Select((product, index) => new StubPurchaseItem { ProductId = product.Id, Quantity = 24 + index * 12, UnitPrice = product.CostPrice }));
            received.CreatedAt = DateTimeOffset.UtcNow.AddDays(-10);
            SupplierPayments.ForEach(payment => payment.CreatedAt = received.CreatedAt);
            var pending = AddPurchase(1, Suppliers[1], "Store Admin", "pending", today.AddDays(-2).ToString("yyyy-MM-dd"), null, "Awaiting delivery", 0m, null,
                products.Take(2).Select(product => new StubPurchaseItem { ProductId = product.Id, Quantity = 12, UnitPrice = product.CostPrice }));
            pending.CreatedAt = DateTimeOffset.UtcNow.AddDays(-2);
            var transfer = AddTransfer(1, 2, "Store Admin", "Top up the second branch",
                products.Take(2).Select(product => new StubTransferItem { ProductId = product.Id, RequestedQuantity = 4 }));
            transfer.CreatedAt = transfer.Events[0].CreatedAt = DateTimeOffset.UtcNow.AddDays(-1);
        }

        AddExpense(1, "Store Admin", today.AddDays(-7).ToString("yyyy-MM-dd"), "Utilities", "Electricity bill", 85m, null);
        AddExpense(1, "Store Admin", today.AddDays(-3).ToString("yyyy-MM-dd"), "Transport", "Delivery van fuel", 40m, null);
        AddExpense(2, "Store Admin", today.AddDays(-1).ToString("yyyy-MM-dd"), "Rent", "Shop rent", 300m, null);
        AddSupplierPayment(1, Suppliers[2], 120m, "transfer", null, null).CreatedAt = DateTimeOffset.UtcNow.AddDays(-5);
    }
}
