namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// Query for api/v1/suppliers. A null search is sent as an empty value; the service floors Page at
/// 1 and clamps PerPage to 5..100.
/// </summary>
public sealed class SupplierListQuery
{
    public string Search { get; set; } = string.Empty;

    public int Page { get; set; } = 1;

    public int PerPage { get; set; } = 20;
}

/// <summary>
/// One page of suppliers. Also stored as the branch's supplier snapshot, so it must round-trip
/// through JSON.
/// </summary>
public sealed class SupplierListEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public List<SupplierRowDto> Suppliers { get; set; } = new();

    public SupplierPaginationDto Pagination { get; set; } = new();
}

public sealed class SupplierPaginationDto
{
    public int CurrentPage { get; set; } = 1;

    public int PerPage { get; set; } = 20;

    public int TotalRecords { get; set; }

    public int TotalPages { get; set; } = 1;
}

/// <summary>
/// Supplier as listed. Balance is what the branch still owes the supplier; Status is "active",
/// "inactive" or, for a local preview, "pending sync".
/// </summary>
public sealed class SupplierRowDto
{
    public int Id { get; set; }

    public string Uuid { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string ContactPerson { get; set; } = string.Empty;

    public string Phone { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string Address { get; set; } = string.Empty;

    public decimal Balance { get; set; }

    public string Status { get; set; } = string.Empty;

    public string? CreatedAt { get; set; }
}

/// <summary>
/// Body of the supplier create and update calls. BranchId is always overwritten with the session
/// branch by the service.
/// </summary>
public sealed class SupplierSaveRequest
{
    public int BranchId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string? ContactPerson { get; set; }

    public string? Phone { get; set; }

    public string? Email { get; set; }

    public string? Address { get; set; }
}

/// <summary>
/// Result of create, update and delete. Supplier carries the server id of a created supplier,
/// which sync uses to map a temporary local id.
/// </summary>
public sealed class SupplierMutationEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public SupplierRowDto? Supplier { get; set; }
}

/// <summary>
/// Statement of one supplier for the session branch.
/// </summary>
public sealed class SupplierStatementEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public SupplierRowDto? Supplier { get; set; }

    public decimal CurrentBalance { get; set; }

    public List<SupplierStatementTransactionDto> Transactions { get; set; } = new();
}

/// <summary>
/// One statement entry. Type is "debit"/"purchase" or "credit"/"payment"; Date is an ISO string.
/// </summary>
public sealed class SupplierStatementTransactionDto
{
    public string Date { get; set; } = string.Empty;

    public string? Reference { get; set; }

    public string? Description { get; set; }

    public string? Type { get; set; }

    public decimal Amount { get; set; }
}
