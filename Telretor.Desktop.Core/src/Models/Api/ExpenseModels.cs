namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// Query for api/v1/expenses. Null search and dates are sent as empty values; the service floors
/// Page at 1 and clamps PerPage to 5..100.
/// </summary>
public sealed class ExpenseListQuery
{
    public string Search { get; set; } = string.Empty;

    public string DateFrom { get; set; } = string.Empty;

    public string DateTo { get; set; } = string.Empty;

    public int Page { get; set; } = 1;

    public int PerPage { get; set; } = 20;
}

/// <summary>
/// One page of expenses plus the total for the whole filtered period. Also stored as the branch's
/// expense snapshot.
/// </summary>
public sealed class ExpenseListEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public List<ExpenseRowDto> Expenses { get; set; } = new();

    public ExpensePaginationDto Pagination { get; set; } = new();

    public decimal TotalExpenses { get; set; }
}

public sealed class ExpensePaginationDto
{
    public int CurrentPage { get; set; } = 1;

    public int PerPage { get; set; } = 20;

    public int TotalRecords { get; set; }

    public int TotalPages { get; set; } = 1;
}

/// <summary>
/// Expense as listed. Date is the expense date and CreatedAt the recording time, both ISO strings.
/// </summary>
public sealed class ExpenseRowDto
{
    public int Id { get; set; }

    public string? Uuid { get; set; }

    public string Reference { get; set; } = string.Empty;

    public string Date { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string UserName { get; set; } = string.Empty;

    public decimal Amount { get; set; }

    public string? CreatedAt { get; set; }
}

/// <summary>
/// Body of POST api/v1/expenses. BranchId is always overwritten with the session branch.
/// </summary>
public sealed class ExpenseSaveRequest
{
    public int BranchId { get; set; }

    public string? Reference { get; set; }

    public string Date { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    public string? Description { get; set; }

    public decimal Amount { get; set; }
}

public sealed class ExpenseMutationEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }
}
