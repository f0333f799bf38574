namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// Query for api/v1/payments. A null search is sent as an empty value; the service floors Page at
/// 1 and clamps PerPage to 5..100.
/// </summary>
public sealed class PaymentListQuery
{
    public string Search { get; set; } = string.Empty;

    public int Page { get; set; } = 1;

    public int PerPage { get; set; } = 20;
}

/// <summary>
/// One page of payments with the customers and suppliers a payment can be recorded against, and
/// the branch's money summary. Also stored as the branch's payment snapshot.
/// </summary>
public sealed class PaymentListEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public List<PaymentRowDto> Payments { get; set; } = new();

    public List<PaymentPartyDto> Customers { get; set; } = new();

    public List<PaymentPartyDto> Suppliers { get; set; } = new();

    public PaymentPaginationDto Pagination { get; set; } = new();

    public PaymentSummaryDto Summary { get; set; } = new();
}

public sealed class PaymentPaginationDto
{
    public int CurrentPage { get; set; } = 1;

    public int PerPage { get; set; } = 20;

    public int TotalRecords { get; set; }

    public int TotalPages { get; set; } = 1;
}

/// <summary>
/// Money summary over RangeFrom..RangeTo (ISO dates, either may be missing).
/// </summary>
public sealed class PaymentSummaryDto
{
    public string? RangeFrom { get; set; }

    public string? RangeTo { get; set; }

    public decimal SupplierPayments { get; set; }

    public decimal Expenses { get; set; }

    public decimal RevenueAfterSupplierPayments { get; set; }

    public decimal NetProfitAfterExpenses { get; set; }
}

/// <summary>
/// A customer receipt (IsIncoming) or a supplier payment.
/// </summary>
public sealed class PaymentRowDto
{
    public int Id { get; set; }

    public string? Uuid { get; set; }

    public string Reference { get; set; } = string.Empty;

    public string? SaleReference { get; set; }

    public string? PurchaseReference { get; set; }

    public string? Type { get; set; }

    public string? PartyName { get; set; }

    public string? PaymentMethod { get; set; }

    public decimal Amount { get; set; }

    public bool IsIncoming { get; set; }

    public bool IsVoided { get; set; }

    public string? CreatedAt { get; set; }
}

/// <summary>
/// A customer or supplier that can be picked as the other party of a payment.
/// </summary>
public sealed class PaymentPartyDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string? Phone { get; set; }

    public string? Email { get; set; }
}

/// <summary>
/// Body of POST api/v1/payments/receive (CustomerId) and api/v1/payments/pay (SupplierId).
/// BranchId is always overwritten with the session branch.
/// </summary>
public sealed class PaymentSaveRequest
{
    public int BranchId { get; set; }

    public int? CustomerId { get; set; }

    public int? SupplierId { get; set; }

    public decimal Amount { get; set; }

    public string PaymentMethod { get; set; } = string.Empty;

    public string? Reference { get; set; }
}

public sealed class PaymentMutationEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }
}
