using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Core.Models;

/// <summary>
/// A sale completed offline and kept in the local store until it is replayed to the server.
/// Request is the checkout request as it will be sent; the other fields are for listing.
/// </summary>
public sealed class OfflineSaleRecord
{
    public string SaleUuid { get; set; } = string.Empty;

    public string QueueUuid { get; set; } = string.Empty;

    public int BranchId { get; set; }

    public int? CustomerId { get; set; }

    public string CustomerName { get; set; } = string.Empty;

    public string PaymentMethod { get; set; } = string.Empty;

    public string PaymentStatus { get; set; } = string.Empty;

    public decimal TotalAmount { get; set; }

    public decimal PaidAmount { get; set; }

    public decimal ChangeAmount { get; set; }

    public int ItemCount { get; set; }

    public string LocalReference { get; set; } = string.Empty;

    public PosSaleRequest Request { get; set; } = new();

    /// <summary>
    /// "pending" until synced, then "synced".
    /// </summary>
    public string Status { get; set; } = "pending";

    public int? ServerSaleId { get; set; }

    public string? ServerInvoiceNumber { get; set; }

    /// <summary>
    /// Default means "not set": the store then uses the save time.
    /// </summary>
    public DateTimeOffset CreatedAt { get; set; }

    public DateTimeOffset UpdatedAt { get; set; }
}

/// <summary>
/// A sale held (parked) on this workstation, keyed by HeldUuid, until it is uploaded as a server
/// hold.
/// </summary>
public sealed class HeldSaleSnapshotRecord
{
    public string HeldUuid { get; set; } = string.Empty;

    public int? CustomerId { get; set; }

    public string CustomerName { get; set; } = string.Empty;

    public string? Notes { get; set; }

    public List<PosSaleLineRequest> Cart { get; set; } = [];

    public DateTimeOffset SavedAt { get; set; }
}

/// <summary>
/// A change made offline, waiting to be replayed. PayloadJson holds one of the Queued*Mutation
/// payloads for Operation (e.g. "customer.create"); EntityUuid is its key.
/// </summary>
public sealed class QueuedSyncMutationRecord
{
    public string EntityType { get; set; } = string.Empty;

    public string EntityUuid { get; set; } = string.Empty;

    public string Operation { get; set; } = string.Empty;

    public string PayloadJson { get; set; } = string.Empty;

    /// <summary>
    /// "pending" until replayed, then "synced".
    /// </summary>
    public string Status { get; set; } = "pending";

    public DateTimeOffset CreatedAt { get; set; }

    public DateTimeOffset UpdatedAt { get; set; }
}

/// <summary>
/// A printed or synced receipt kept locally for the receipt center. SaleId and InvoiceNumber are
/// null until the sale exists on the server.
/// </summary>
public sealed class ReceiptArchiveRecord
{
    public string ReceiptKey { get; set; } = string.Empty;

    public string BaseUrl { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public int BranchId { get; set; }

    public string Reference { get; set; } = string.Empty;

    public int? SaleId { get; set; }

    public string? InvoiceNumber { get; set; }

    /// <summary>
    /// "thermal" or "pdf".
    /// </summary>
    public string PrintFormat { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    public DateTimeOffset ArchivedAt { get; set; }
}
