namespace Telretor.Desktop.Core.Models;

/// <summary>
/// Which document a sale preview or reprint is for.
/// </summary>
public enum ReceiptPrintMode
{
    Thermal,
    Pdf,
}

/// <summary>
/// A rendered preview. Pages is empty when the preview was shown natively, in which case the
/// document only names and labels what was shown.
/// </summary>
public sealed class PrintPreviewDocument
{
    public string DocumentName { get; set; } = string.Empty;

    /// <summary>
    /// E.g. "Thermal receipt", "PDF invoice".
    /// </summary>
    public string FormatLabel { get; set; } = string.Empty;

    public IReadOnlyList<PrintPreviewPage> Pages { get; set; } = [];
}

/// <summary>
/// One preview page as PNG bytes. PageNumber starts at 1.
/// </summary>
public sealed class PrintPreviewPage
{
    public int PageNumber { get; set; }

    public byte[] ImageBytes { get; set; } = [];
}

/// <summary>
/// An installed printer as offered in the workstation settings.
/// </summary>
public sealed class PrinterDeviceOption
{
    public string PrinterName { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public bool IsDefault { get; set; }

    public string Summary { get; set; } = string.Empty;
}

/// <summary>
/// The workstation's saved printer choice. A null PrinterName prints to the system default
/// printer; ReceiptWidth is "58mm" or "80mm".
/// </summary>
public sealed class WorkstationPrinterProfile
{
    public string BaseUrl { get; set; } = string.Empty;

    public string DeviceUuid { get; set; } = string.Empty;

    public string ProfileName { get; set; } = string.Empty;

    public string? PrinterName { get; set; }

    public string ReceiptWidth { get; set; } = "80mm";

    public bool AutoPrint { get; set; }
}

/// <summary>
/// A report laid out for A4 printing: header texts, metric cards and tables.
/// </summary>
public sealed class ReportPrintDocument
{
    /// <summary>
    /// Used as the print job and file name; Title is used when blank.
    /// </summary>
    public string DocumentName { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public string Subtitle { get; set; } = string.Empty;

    public string WorkspaceName { get; set; } = string.Empty;

    public string BranchName { get; set; } = string.Empty;

    public string GeneratedBy { get; set; } = string.Empty;

    /// <summary>
    /// Already formatted for display.
    /// </summary>
    public string GeneratedAt { get; set; } = string.Empty;

    public string CompanyName { get; set; } = string.Empty;

    public string CompanyAddress { get; set; } = string.Empty;

    public string CompanyPhone { get; set; } = string.Empty;

    public string FooterText { get; set; } = string.Empty;

    public string PoweredByText { get; set; } = string.Empty;

    public IReadOnlyList<ReportPrintMetric> Metrics { get; set; } = [];

    public IReadOnlyList<ReportPrintTable> Tables { get; set; } = [];
}

public sealed class ReportPrintMetric
{
    public string Label { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;
}

/// <summary>
/// A printed table. Each row holds one cell per header; with no headers the renderer uses six
/// default ones.
/// </summary>
public sealed class ReportPrintTable
{
    public string Title { get; set; } = string.Empty;

    public IReadOnlyList<string> Headers { get; set; } = [];

    public IReadOnlyList<IReadOnlyList<string>> Rows { get; set; } = [];
}
