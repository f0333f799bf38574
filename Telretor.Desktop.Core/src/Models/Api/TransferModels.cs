namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// Query for api/v1/transfers. Null search and status are sent as empty values; the service floors
/// Page at 1 and clamps PerPage to 5..100.
/// </summary>
public sealed class TransferListQuery
{
    public string Search { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    public int Page { get; set; } = 1;

    public int PerPage { get; set; } = 20;
}

/// <summary>
/// One page of transfers with the branches and products a new transfer can use. Also stored as the
/// branch's transfer snapshot.
/// </summary>
public sealed class TransferListEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public List<TransferRowDto> Transfers { get; set; } = new();

    public List<TransferBranchDto> Branches { get; set; } = new();

    public List<TransferProductDto> Products { get; set; } = new();

    public TransferPaginationDto Pagination { get; set; } = new();
}

public sealed class TransferPaginationDto
{
    public int CurrentPage { get; set; } = 1;

    public int PerPage { get; set; } = 20;

    public int TotalRecords { get; set; }

    public int TotalPages { get; set; } = 1;
}

/// <summary>
/// Transfer as listed. Status is requested, approved, dispatched, received, cancelled or
/// discrepancy.
/// </summary>
public sealed class TransferRowDto
{
    public int Id { get; set; }

    public string? Uuid { get; set; }

    public string TransferNumber { get; set; } = string.Empty;

    public int SourceBranchId { get; set; }

    public int DestinationBranchId { get; set; }

    public string SourceBranchName { get; set; } = string.Empty;

    public string DestinationBranchName { get; set; } = string.Empty;

    public string RequestedByName { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    public string? Notes { get; set; }

    public string? CreatedAt { get; set; }
}

public sealed class TransferBranchDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;
}

public sealed class TransferProductDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string? Sku { get; set; }

    public decimal StockQuantity { get; set; }
}

/// <summary>
/// Body of POST api/v1/transfers. BranchId is always overwritten with the session branch.
/// </summary>
public sealed class TransferCreateRequest
{
    public int BranchId { get; set; }

    public int SourceBranchId { get; set; }

    public int DestinationBranchId { get; set; }

    public string? Notes { get; set; }

    public List<TransferCreateItemRequest> Items { get; set; } = new();
}

public sealed class TransferCreateItemRequest
{
    public int ProductId { get; set; }

    public decimal Quantity { get; set; }
}

/// <summary>
/// Body of the approve, dispatch, receive and cancel calls. BranchId is always overwritten with the
/// session branch.
/// </summary>
public sealed class TransferActionRequest
{
    public int BranchId { get; set; }
}

/// <summary>
/// Result of create and the four actions. Transfer carries the server id of a created transfer,
/// which sync uses to map a temporary local id.
/// </summary>
public sealed class TransferMutationEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public TransferRowDto? Transfer { get; set; }
}

public sealed class TransferDetailsEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public TransferDetailsDto? Transfer { get; set; }
}

/// <summary>
/// One transfer with its lines and event history.
/// </summary>
public sealed class TransferDetailsDto
{
    public int Id { get; set; }

    public string TransferNumber { get; set; } = string.Empty;

    public string SourceBranchName { get; set; } = string.Empty;

    public string DestinationBranchName { get; set; } = string.Empty;

    public string RequestedByName { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    public string? Notes { get; set; }

    public string? CreatedAt { get; set; }

    public List<TransferItemDto> Items { get; set; } = new();

    public List<TransferEventDto> Events { get; set; } = new();
}

public sealed class TransferItemDto
{
    public string ProductName { get; set; } = string.Empty;

    public string? Sku { get; set; }

    public decimal RequestedQuantity { get; set; }

    public decimal ApprovedQuantity { get; set; }

    public decimal DispatchedQuantity { get; set; }

    public decimal ReceivedQuantity { get; set; }
}

public sealed class TransferEventDto
{
    public string? EventType { get; set; }

    public string? EventByName { get; set; }

    public string? BranchName { get; set; }

    public string? Notes { get; set; }

    public string? CreatedAt { get; set; }
}
