namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// Everything the POS screen needs for one branch: settings, access, catalog, customers and
/// parked sales. Also stored as the branch's POS snapshot, so it must round-trip through JSON.
/// A delta response (since) carries only changed list items; DesktopPosService merges it by id.
/// </summary>
public sealed class PosContextEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    /// <summary>
    /// Server time of the response as an ISO string, saved as the next since cursor.
    /// </summary>
    public string? GeneratedAt { get; set; }

    public BranchDto Branch { get; set; } = new();

    public PosSettingsDto Settings { get; set; } = new();

    public PosAccessDto Access { get; set; } = new();

    public List<PosCategoryDto> Categories { get; set; } = [];

    public List<CatalogUnitDto> Units { get; set; } = [];

    public List<CatalogUnitDto> UnitRecords { get; set; } = [];

    public List<PosProductDto> Products { get; set; } = [];

    public List<PosCustomerDto> Customers { get; set; } = [];

    public List<PosHeldTransactionDto> HeldTransactions { get; set; } = [];
}

public sealed class PosSettingsDto
{
    public bool TaxEnabled { get; set; }

    public string TaxName { get; set; } = string.Empty;

    /// <summary>
    /// Percentage, e.g. 7.5 for 7.5%.
    /// </summary>
    public decimal TaxRate { get; set; }

    public string CurrencySymbol { get; set; } = string.Empty;
}

/// <summary>
/// What the signed-in user may do at the POS.
/// </summary>
public sealed class PosAccessDto
{
    public bool CanUseCredit { get; set; }
}

public sealed class PosCategoryDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Slug { get; set; } = string.Empty;

    public string? Description { get; set; }

    /// <summary>
    /// "active" or "inactive".
    /// </summary>
    public string Status { get; set; } = "active";

    public int ProductCount { get; set; }
}

/// <summary>
/// A sellable product with its selling unit and the branch's stock.
/// </summary>
public sealed class PosProductDto
{
    public int Id { get; set; }

    public int ProductUnitId { get; set; }

    public int? CategoryId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Sku { get; set; } = string.Empty;

    public string Barcode { get; set; } = string.Empty;

    public string? ImageUrl { get; set; }

    public decimal SellingPrice { get; set; }

    public decimal CostPrice { get; set; }

    public decimal StockQuantity { get; set; }

    public string? SellingUnitSymbol { get; set; }
}

public sealed class PosCustomerDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string? Phone { get; set; }

    public string? Email { get; set; }

    public string? Address { get; set; }

    public int TotalOrders { get; set; }

    public decimal TotalSpent { get; set; }

    public int LoyaltyPoints { get; set; }
}

/// <summary>
/// A sale parked on the server. CreatedAt is an ISO string.
/// </summary>
public sealed class PosHeldTransactionDto
{
    public int Id { get; set; }

    public string CustomerName { get; set; } = string.Empty;

    public int ItemCount { get; set; }

    public string? CreatedAt { get; set; }

    public List<PosSaleLineRequest> Cart { get; set; } = [];
}

/// <summary>
/// One cart line as sent to the server: prices and totals are worked out by the receiver.
/// </summary>
public sealed class PosSaleLineRequest
{
    public int ProductId { get; set; }

    public int ProductUnitId { get; set; }

    public decimal Quantity { get; set; }
}

/// <summary>
/// Checkout request. ClientSaleUuid and LocalReference are set when an offline sale is replayed,
/// so the server can recognise a resend.
/// </summary>
public sealed class PosSaleRequest
{
    public int? BranchId { get; set; }

    public string? ClientSaleUuid { get; set; }

    public string? LocalReference { get; set; }

    public string? PaymentReference { get; set; }

    public int? CustomerId { get; set; }

    public List<PosSaleLineRequest> Items { get; set; } = [];

    /// <summary>
    /// "fixed" or "percentage".
    /// </summary>
    public string DiscountType { get; set; } = string.Empty;

    public decimal DiscountValue { get; set; }

    public string PaymentMethod { get; set; } = string.Empty;

    /// <summary>
    /// "paid", "partial" or "unpaid".
    /// </summary>
    public string PaymentStatus { get; set; } = string.Empty;

    public decimal PaidAmount { get; set; }

    public bool TaxEnabled { get; set; }
}

public sealed class PosSaleResultEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    /// <summary>
    /// The completed sale; null when the server accepted the request without returning it.
    /// </summary>
    public PosSaleResultDto? Sale { get; set; }
}

public sealed class PosSaleResultDto
{
    public int Id { get; set; }

    public string InvoiceNumber { get; set; } = string.Empty;
}

public sealed class PosCustomerCreateRequest
{
    public int BranchId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string? Phone { get; set; }

    public string? Email { get; set; }

    public string? Address { get; set; }
}

public sealed class PosCustomerCreateResultEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public PosCustomerDto? Customer { get; set; }
}

/// <summary>
/// Result of a customer update or delete. Customer is null for a delete.
/// </summary>
public sealed class CustomerMutationEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public PosCustomerDto? Customer { get; set; }
}

public sealed class CustomerStatementEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public PosCustomerDto? Customer { get; set; }

    /// <summary>
    /// Positive when the customer owes money.
    /// </summary>
    public decimal CurrentBalance { get; set; }

    public string? GeneratedAt { get; set; }

    public List<CustomerStatementTransactionDto> Transactions { get; set; } = [];
}

/// <summary>
/// One statement line. Date is an ISO string; a Type containing "payment" or "credit" is shown as
/// a credit, anything else as a debit.
/// </summary>
public sealed class CustomerStatementTransactionDto
{
    public string? Date { get; set; }

    public string Type { get; set; } = string.Empty;

    public string? Reference { get; set; }

    public string? Description { get; set; }

    public decimal Amount { get; set; }
}

/// <summary>
/// Parks the cart on the server. ClientHeldUuid is the local held snapshot's key when an offline
/// hold is uploaded.
/// </summary>
public sealed class PosHoldRequest
{
    public int BranchId { get; set; }

    public string? ClientHeldUuid { get; set; }

    public int? CustomerId { get; set; }

    public string? Notes { get; set; }

    public List<PosSaleLineRequest> Cart { get; set; } = [];
}

public sealed class PosHoldResultEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }
}

/// <summary>
/// A recalled server hold: its cart goes back into the POS cart.
/// </summary>
public sealed class PosRecallResultEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public List<PosSaleLineRequest> Cart { get; set; } = [];
}
