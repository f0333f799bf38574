namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// Query for api/v1/sales/history. Dates are "yyyy-MM-dd"; blank values send no filter. The
/// service floors Page at 1 and clamps PerPage to 5..100.
/// </summary>
public sealed class SalesHistoryQuery
{
    public string DateFrom { get; set; } = string.Empty;

    public string DateTo { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    public string Search { get; set; } = string.Empty;

    public int Page { get; set; } = 1;

    public int PerPage { get; set; } = 20;
}

/// <summary>
/// One page of the branch's sales with totals over the whole filtered range.
/// </summary>
public sealed class SalesHistoryEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public List<SalesHistoryRowDto> Sales { get; set; } = [];

    public SalesHistorySummaryDto Summary { get; set; } = new();

    public SalesHistoryPaginationDto Pagination { get; set; } = new();
}

public sealed class SalesHistorySummaryDto
{
    public int Count { get; set; }

    public decimal CollectedCash { get; set; }

    public decimal Discount { get; set; }

    public decimal Tax { get; set; }

    public decimal NetProfitGross { get; set; }
}

public sealed class SalesHistoryPaginationDto
{
    public int CurrentPage { get; set; } = 1;

    public int PerPage { get; set; } = 20;

    public int TotalRecords { get; set; }

    public int TotalPages { get; set; } = 1;
}

/// <summary>
/// A sale as listed. CreatedAt is an ISO string.
/// </summary>
public sealed class SalesHistoryRowDto
{
    public int Id { get; set; }

    public string InvoiceNumber { get; set; } = string.Empty;

    public string? CreatedAt { get; set; }

    public string? CustomerName { get; set; }

    public string? UserName { get; set; }

    public int ItemCount { get; set; }

    public decimal TotalAmount { get; set; }

    public decimal PaidAmount { get; set; }

    public decimal ProfitAmount { get; set; }

    public string? Status { get; set; }

    public string? PaymentStatus { get; set; }

    public string? PaymentMethod { get; set; }
}

/// <summary>
/// Returned by the sale details call and by recording a payment. Sale is null when the server
/// finds no sale.
/// </summary>
public sealed class SaleDetailsEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public SaleDetailsDto? Sale { get; set; }
}

/// <summary>
/// One sale with its lines and payments. CreatedAt is an ISO string.
/// </summary>
public sealed class SaleDetailsDto
{
    public int Id { get; set; }

    public string InvoiceNumber { get; set; } = string.Empty;

    public string? CreatedAt { get; set; }

    public string? UserName { get; set; }

    public string? CustomerName { get; set; }

    public string? Status { get; set; }

    public string? PaymentStatus { get; set; }

    public string? PaymentMethod { get; set; }

    public decimal Subtotal { get; set; }

    public decimal DiscountAmount { get; set; }

    public decimal TaxAmount { get; set; }

    public decimal TotalAmount { get; set; }

    public decimal PaidAmount { get; set; }

    public decimal ChangeAmount { get; set; }

    public string? Notes { get; set; }

    public List<SaleDetailsItemDto> Items { get; set; } = [];

    public List<SaleDetailsPaymentDto> Payments { get; set; } = [];
}

public sealed class SaleDetailsItemDto
{
    public string ProductName { get; set; } = string.Empty;

    public string UnitName { get; set; } = string.Empty;

    public decimal Quantity { get; set; }

    public decimal UnitPrice { get; set; }

    public decimal TotalPrice { get; set; }
}

public sealed class SaleDetailsPaymentDto
{
    public string? PaymentMethod { get; set; }

    public decimal Amount { get; set; }

    public string? Reference { get; set; }
}

/// <summary>
/// A payment against an existing sale. A null BranchId is filled with the session branch by the
/// service.
/// </summary>
public sealed class SalePaymentRequest
{
    public int? BranchId { get; set; }

    public decimal Amount { get; set; }

    public string Method { get; set; } = string.Empty;

    public string? Reference { get; set; }
}

/// <summary>
/// Result of voiding a sale; Sale is the voided sale when the server returns it.
/// </summary>
public sealed class SaleVoidEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public SaleDetailsDto? Sale { get; set; }
}
