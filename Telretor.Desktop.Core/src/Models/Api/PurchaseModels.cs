namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// Query for api/v1/purchases. A null search is sent as an empty value; the service floors Page at
/// 1 and clamps PerPage to 5..100.
/// </summary>
public sealed class PurchaseListQuery
{
    public string Search { get; set; } = string.Empty;

    public int Page { get; set; } = 1;

    public int PerPage { get; set; } = 20;
}

/// <summary>
/// One page of purchase orders for the branch. Also stored as the branch's purchase snapshot, so
/// it must round-trip through JSON.
/// </summary>
public sealed class PurchaseListEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public List<PurchaseRowDto> Purchases { get; set; } = new();

    public PurchasePaginationDto Pagination { get; set; } = new();
}

public sealed class PurchasePaginationDto
{
    public int CurrentPage { get; set; } = 1;

    public int PerPage { get; set; } = 20;

    public int TotalRecords { get; set; }

    public int TotalPages { get; set; } = 1;
}

/// <summary>
/// Purchase order as listed. Date and CreatedAt are ISO strings; a blank BalanceDue is derived by
/// the row view model from TotalAmount minus PaidAmount.
/// </summary>
public sealed class PurchaseRowDto
{
    public int Id { get; set; }

    public string Reference { get; set; } = string.Empty;

    public string Date { get; set; } = string.Empty;

    public string SupplierName { get; set; } = string.Empty;

    public string UserName { get; set; } = string.Empty;

    public decimal TotalAmount { get; set; }

    public decimal PaidAmount { get; set; }

    public decimal BalanceDue { get; set; }

    public string PaymentStrategy { get; set; } = string.Empty;

    public string PaymentStatus { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    public string? Notes { get; set; }

    public string? CreatedAt { get; set; }
}

/// <summary>
/// Setup data for the purchase composer: the suppliers and products the branch can order.
/// </summary>
public sealed class PurchaseContextEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public List<PurchaseSupplierDto> Suppliers { get; set; } = new();

    public List<PurchaseProductDto> Products { get; set; } = new();
}

public sealed class PurchaseSupplierDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Uuid { get; set; } = string.Empty;
}

public sealed class PurchaseProductDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string? Sku { get; set; }

    public string? Barcode { get; set; }

    public bool RequiresBatch { get; set; }

    public decimal CostPrice { get; set; }

    public int UnitId { get; set; }

    public string? UnitName { get; set; }
}

/// <summary>
/// Body of POST api/v1/purchases. BranchId is always overwritten with the session branch by the
/// service. A negative SupplierId is a supplier created offline and is remapped during sync.
/// </summary>
public sealed class PurchaseCreateRequest
{
    public int BranchId { get; set; }

    public int SupplierId { get; set; }

    public string Date { get; set; } = string.Empty;

    public string? Reference { get; set; }

    public string Status { get; set; } = string.Empty;

    public decimal PaidAmount { get; set; }

    public string? PaymentMethod { get; set; }

    public string? Notes { get; set; }

    public List<PurchaseCreateItemRequest> Items { get; set; } = new();
}

public sealed class PurchaseCreateItemRequest
{
    public int ProductId { get; set; }

    public string? BatchNumber { get; set; }

    public string? ExpiryDate { get; set; }

    public decimal UnitPrice { get; set; }

    public decimal Quantity { get; set; }
}

/// <summary>
/// Body of POST api/v1/purchases/{id}/payment. BranchId is overwritten with the session branch.
/// </summary>
public sealed class PurchasePaymentRequest
{
    public int BranchId { get; set; }

    public decimal Amount { get; set; }
}

/// <summary>
/// Result of create, receive and payment. Purchase carries the server id of a created order, which
/// sync uses to map a temporary local id.
/// </summary>
public sealed class PurchaseMutationEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public PurchaseRowDto? Purchase { get; set; }
}

public sealed class PurchaseDetailsEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public PurchaseDetailsDto? Purchase { get; set; }
}

/// <summary>
/// One purchase order with its supplier contact, lines and payment history.
/// </summary>
public sealed class PurchaseDetailsDto
{
    public int Id { get; set; }

    public string Reference { get; set; } = string.Empty;

    public string Date { get; set; } = string.Empty;

    public string SupplierName { get; set; } = string.Empty;

    public string? SupplierEmail { get; set; }

    public string? SupplierPhone { get; set; }

    public string? SupplierAddress { get; set; }

    public string UserName { get; set; } = string.Empty;

    public decimal TotalAmount { get; set; }

    public decimal PaidAmount { get; set; }

    public decimal BalanceDue { get; set; }

    public string PaymentStrategy { get; set; } = string.Empty;

    public string PaymentStatus { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    public string? Notes { get; set; }

    public string? CreatedAt { get; set; }

    public List<PurchaseItemDto> Items { get; set; } = new();

    public List<PurchasePaymentDto> Payments { get; set; } = new();
}

public sealed class PurchaseItemDto
{
    public string ProductName { get; set; } = string.Empty;

    public string Sku { get; set; } = string.Empty;

    public string? BatchNumber { get; set; }

    public string? ExpiryDate { get; set; }

    public decimal Quantity { get; set; }

    public string? UnitName { get; set; }

    public decimal UnitPrice { get; set; }

    public decimal Subtotal { get; set; }
}

public sealed class PurchasePaymentDto
{
    public string? PaymentMethod { get; set; }

    public decimal Amount { get; set; }

    public string? Reference { get; set; }

    public string? CreatedAt { get; set; }
}

/// <summary>
/// Response of the purchase print endpoint requested with format=payload.
/// </summary>
public sealed class PurchasePrintPayloadEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public PurchasePrintPayload? Payload { get; set; }
}

/// <summary>
/// Everything the A4 purchase order renderer draws: the receipt settings shared with sale
/// printing, the order header and its lines.
/// </summary>
public sealed class PurchasePrintPayload
{
    public SalePrintSettingsDto Settings { get; set; } = new();

    public PurchasePrintPurchaseDto Purchase { get; set; } = new();

    public List<PurchasePrintItemDto> Items { get; set; } = new();
}

/// <summary>
/// Order header for printing. Date may be missing, in which case CreatedAt is printed.
/// </summary>
public sealed class PurchasePrintPurchaseDto
{
    public string Reference { get; set; } = string.Empty;

    public string? Date { get; set; }

    public string CreatedAt { get; set; } = string.Empty;

    public string BranchName { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    public string SupplierName { get; set; } = string.Empty;

    public string SupplierEmail { get; set; } = string.Empty;

    public string SupplierPhone { get; set; } = string.Empty;

    public string SupplierAddress { get; set; } = string.Empty;

    public string PaymentStatus { get; set; } = string.Empty;

    public decimal TotalAmount { get; set; }

    public decimal PaidAmount { get; set; }

    public decimal BalanceDue { get; set; }

    public string? Notes { get; set; }
}

public sealed class PurchasePrintItemDto
{
    public string ProductName { get; set; } = string.Empty;

    public string? Sku { get; set; }

    public string? BatchNumber { get; set; }

    public string? ExpiryDate { get; set; }

    public decimal Quantity { get; set; }

    public string? UnitName { get; set; }

    public decimal UnitPrice { get; set; }

    public decimal Subtotal { get; set; }
}
