namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// Response of api/v1/print/sale/{id}?format=payload. A successful response without a payload is
/// treated as a failure by the print service.
/// </summary>
public sealed class SalePrintPayloadEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public SalePrintPayload? Payload { get; set; }
}

/// <summary>
/// Everything the thermal receipt and A4 invoice layouts draw: the sale, its lines and the
/// receipt settings.
/// </summary>
public sealed class SalePrintPayload
{
    public SalePrintSaleDto Sale { get; set; } = new();

    public List<SalePrintItemDto> Items { get; set; } = [];

    public SalePrintSettingsDto Settings { get; set; } = new();
}

/// <summary>
/// The sale header and totals. CreatedAt is an ISO string.
/// </summary>
public sealed class SalePrintSaleDto
{
    public int Id { get; set; }

    public string InvoiceNumber { get; set; } = string.Empty;

    public string CustomerName { get; set; } = string.Empty;

    public string CashierName { get; set; } = string.Empty;

    public string BranchName { get; set; } = string.Empty;

    public string CreatedAt { get; set; } = string.Empty;

    public decimal Subtotal { get; set; }

    public decimal DiscountAmount { get; set; }

    public decimal TaxAmount { get; set; }

    public decimal TotalAmount { get; set; }

    public decimal PaidAmount { get; set; }

    public decimal ChangeAmount { get; set; }

    public string PaymentMethod { get; set; } = string.Empty;

    public string PaymentStatus { get; set; } = string.Empty;
}

public sealed class SalePrintItemDto
{
    public string ProductName { get; set; } = string.Empty;

    public decimal Quantity { get; set; }

    public decimal UnitPrice { get; set; }

    public decimal TotalPrice { get; set; }
}

/// <summary>
/// Receipt settings of the workspace. ReceiptHeader wins over CompanyName as the title; a blank
/// CurrencySymbol prints the default symbol.
/// </summary>
public sealed class SalePrintSettingsDto
{
    public string CompanyName { get; set; } = string.Empty;

    public string CompanyPhone { get; set; } = string.Empty;

    public string? CompanyAddress { get; set; }

    public string? CurrencySymbol { get; set; }

    public string ReceiptHeader { get; set; } = string.Empty;

    /// <summary>
    /// The footer text as configured, or the powered-by line when no footer is set.
    /// </summary>
    public string ReceiptFooterEffective { get; set; } = string.Empty;

    public string ReceiptPoweredByText { get; set; } = string.Empty;
}
