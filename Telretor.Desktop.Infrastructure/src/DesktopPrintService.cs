/*
 * Prints and previews sales, purchase orders, reports and a test receipt on Windows printers, and
 * lists the installed printers. Sale and purchase requests first fetch a print payload from the
 * API through the injected client, then pick the document name and check the platform. They then
 * hand the payload to NativeSalePrinter or NativePurchasePrinter on a thread-pool task. Reports
 * and the test receipt skip the API and go straight to the native printers. Preview methods return
 * a PrintPreviewDocument that carries only a name and a format label with no pages, because the
 * native dialog does the rendering. The API client is the only instance state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

/// <summary>
/// Implements IPrintService. The public methods are thin entry points that fix the layout or
/// document kind and delegate to the private helpers below.
/// </summary>
public sealed class DesktopPrintService : IPrintService
{
    /// <summary>
    /// Used only to fetch sale and purchase print payloads. Reports and test receipts never touch
    /// it.
    /// </summary>
    private readonly IApiClient _apiClient;

    public DesktopPrintService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    /// <summary>
    /// Runs synchronously and returns an already completed task, and the cancellation token is not
    /// consulted. Blank names are dropped, the rest are trimmed and de-duplicated
    /// case-insensitively, keeping the first spelling seen, then sorted. For example, " HP " and
    /// "hp" yield a single "HP" entry when " HP " comes first. Off Windows the list is empty rather
    /// than an error.
    /// </summary>
    public Task<IReadOnlyList<PrinterDeviceOption>> GetAvailablePrintersAsync(CancellationToken cancellationToken = default)
    {
        if (!OperatingSystem.IsWindows())
        {
            return Task.FromResult<IReadOnlyList<PrinterDeviceOption>>(Array.Empty<PrinterDeviceOption>());
        }

        // May be null when no default printer can be resolved. In that case no entry is marked
        // IsDefault and every entry gets the "Installed Windows printer" summary.
        var defaultPrinterName = ResolveDefaultPrinterName();

        return Task.FromResult<IReadOnlyList<PrinterDeviceOption>>(System.Drawing.Printing.PrinterSettings.InstalledPrinters
            .Cast<string>()
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Select(name => name.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
            .Select(name => new PrinterDeviceOption
            {
                PrinterName = name,
                DisplayName = name,
                IsDefault = string.Equals(name, defaultPrinterName, StringComparison.OrdinalIgnoreCase),
                Summary = string.Equals(name, defaultPrinterName, StringComparison.OrdinalIgnoreCase)
                    ? "Windows default printer"
                    : "Installed Windows printer",
            })
            .ToList());
    }

    /// <summary>
    /// Previews a sale using the thermal receipt layout. OpenSalePdfInvoiceAsync below differs only
    /// in passing the A4 invoice layout.
    /// </summary>
    public async Task<PrintPreviewDocument> OpenSaleThermalReceiptAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        string invoiceNumber,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default)
    {
        return await ShowSalePreviewAsync(session, configuration, saleId, invoiceNumber, NativeSalePrintLayout.ThermalReceipt, profileOverride, cancellationToken);
    }

    public async Task<PrintPreviewDocument> OpenSalePdfInvoiceAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        string invoiceNumber,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default)
    {
        return await ShowSalePreviewAsync(session, configuration, saleId, invoiceNumber, NativeSalePrintLayout.A4Invoice, profileOverride, cancellationToken);
    }

    /// <summary>
    /// Prints a sale as a thermal receipt. The PDF invoice variant below passes the A4 layout
    /// instead.
    /// </summary>
    public async Task PrintSaleThermalReceiptAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        string invoiceNumber,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default)
    {
        await PrintSaleAsync(session, configuration, saleId, invoiceNumber, NativeSalePrintLayout.ThermalReceipt, profileOverride, cancellationToken);
    }

    public async Task PrintSalePdfInvoiceAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        string invoiceNumber,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default)
    {
        await PrintSaleAsync(session, configuration, saleId, invoiceNumber, NativeSalePrintLayout.A4Invoice, profileOverride, cancellationToken);
    }

    /// <summary>
    /// Purchase orders have a single layout, so no layout argument is passed on.
    /// </summary>
    public async Task<PrintPreviewDocument> OpenPurchasePdfOrderAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        string reference,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default)
    {
        return await ShowPurchasePreviewAsync(session, configuration, purchaseId, reference, profileOverride, cancellationToken);
    }

    public async Task PrintPurchasePdfOrderAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        string reference,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default)
    {
        await PrintPurchaseAsync(session, configuration, purchaseId, reference, profileOverride, cancellationToken);
    }

    /// <summary>
    /// Not async, so on non-Windows systems the exception is thrown directly from this call rather
    /// than stored in a returned task.
    /// </summary>
    public Task<PrintPreviewDocument> OpenReportPdfAsync(
        ReportPrintDocument report,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new DesktopApiException("Native desktop report preview is currently available on Windows workstations only.");
        }

        return ShowReportPreviewAsync(report, profileOverride, cancellationToken);
    }

    /// <summary>
    /// Checks the platform synchronously, just as the preview entry point does, before starting the
    /// print task.
    /// </summary>
    public Task PrintReportPdfAsync(
        ReportPrintDocument report,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new DesktopApiException("Native desktop report printing is currently available on Windows workstations only.");
        }

        return PrintNativeReportAsync(report, profileOverride, cancellationToken);
    }

    /// <summary>
    /// Builds the payload locally with no API call, and always uses the thermal receipt layout with
    /// the fixed name "TEST-PRINT".
    /// </summary>
    public Task PrintTestReceiptAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        WorkstationPrinterProfile? profileOverride = null,
        CancellationToken cancellationToken = default)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new DesktopApiException("Native desktop printing is currently available on Windows workstations only.");
        }

        return PrintNativeAsync(
            BuildTestPayload(session, configuration),
            "TEST-PRINT",
            NativeSalePrintLayout.ThermalReceipt,
            profileOverride,
            cancellationToken);
    }

    /// <summary>
    /// Loads the payload before the platform check, so on other systems the API request still runs
    /// and its errors surface first. The returned document has no pages.
    /// </summary>
    private async Task<PrintPreviewDocument> ShowSalePreviewAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        string invoiceNumber,
        NativeSalePrintLayout layout,
        WorkstationPrinterProfile? profileOverride,
        CancellationToken cancellationToken)
    {
        var payload = await LoadSalePayloadAsync(session, configuration, saleId, cancellationToken);
        // A null, empty or whitespace-only invoice number falls back to the number in the payload.
        // For example, "  " becomes payload.Sale.InvoiceNumber, and "INV-9" is kept as given.
        var resolvedInvoice = string.IsNullOrWhiteSpace(invoiceNumber) ? payload.Sale.InvoiceNumber : invoiceNumber;

        if (!OperatingSystem.IsWindows())
        {
            throw new DesktopApiException("Native desktop print preview is currently available on Windows workstations only.");
        }

        await ShowNativePreviewAsync(payload, resolvedInvoice, layout, profileOverride, cancellationToken);

        // The format label is "Thermal receipt" only for the thermal layout. Every other layout
        // reports "PDF invoice".
        return new PrintPreviewDocument
        {
            DocumentName = resolvedInvoice,
            FormatLabel = layout == NativeSalePrintLayout.ThermalReceipt ? "Thermal receipt" : "PDF invoice",
            Pages = Array.Empty<PrintPreviewPage>(),
        };
    }

    /// <summary>
    /// Same sequence as the preview path: fetch the payload, resolve the invoice number, check the
    /// platform, then print on a background task.
    /// </summary>
    private async Task PrintSaleAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        string invoiceNumber,
        NativeSalePrintLayout layout,
        WorkstationPrinterProfile? profileOverride,
        CancellationToken cancellationToken)
    {
        var payload = await LoadSalePayloadAsync(session, configuration, saleId, cancellationToken);
        var resolvedInvoice = string.IsNullOrWhiteSpace(invoiceNumber) ? payload.Sale.InvoiceNumber : invoiceNumber;

        if (!OperatingSystem.IsWindows())
        {
            throw new DesktopApiException("Native desktop printing is currently available on Windows workstations only.");
        }

        await PrintNativeAsync(payload, resolvedInvoice, layout, profileOverride, cancellationToken);
    }

    /// <summary>
    /// The document name gets a "PO_" prefix. For example, a resolved reference of "R-17" yields
    /// "PO_R-17".
    /// </summary>
    private async Task<PrintPreviewDocument> ShowPurchasePreviewAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        string reference,
        WorkstationPrinterProfile? profileOverride,
        CancellationToken cancellationToken)
    {
        var payload = await LoadPurchasePayloadAsync(session, configuration, purchaseId, cancellationToken);
        // A blank reference falls back to the purchase reference carried in the payload.
        var resolvedReference = string.IsNullOrWhiteSpace(reference) ? payload.Purchase.Reference : reference;

        if (!OperatingSystem.IsWindows())
        {
            throw new DesktopApiException("Native desktop purchase order preview is currently available on Windows workstations only.");
        }

        await ShowNativePurchasePreviewAsync(payload, resolvedReference, profileOverride, cancellationToken);

        return new PrintPreviewDocument
        {
            DocumentName = $"PO_{resolvedReference}",
            FormatLabel = "PDF purchase order",
            Pages = Array.Empty<PrintPreviewPage>(),
        };
    }

    /// <summary>
    /// Mirrors ShowPurchasePreviewAsync but prints directly, so the API fetch again happens before
    /// the platform check.
    /// </summary>
    private async Task PrintPurchaseAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        string reference,
        WorkstationPrinterProfile? profileOverride,
        CancellationToken cancellationToken)
    {
        var payload = await LoadPurchasePayloadAsync(session, configuration, purchaseId, cancellationToken);
        var resolvedReference = string.IsNullOrWhiteSpace(reference) ? payload.Purchase.Reference : reference;

        if (!OperatingSystem.IsWindows())
        {
            throw new DesktopApiException("Native desktop purchase order printing is currently available on Windows workstations only.");
        }

        await PrintNativePurchaseAsync(payload, resolvedReference, profileOverride, cancellationToken);
    }

    /// <summary>
    /// Has no platform check of its own. It relies on OpenReportPdfAsync having done it. The name
    /// computed here matches the one passed to the native preview.
    /// </summary>
    private async Task<PrintPreviewDocument> ShowReportPreviewAsync(
        ReportPrintDocument report,
        WorkstationPrinterProfile? profileOverride,
        CancellationToken cancellationToken)
    {
        await ShowNativeReportPreviewAsync(report, profileOverride, cancellationToken);

        return new PrintPreviewDocument
        {
            DocumentName = BuildSafeReportDocumentName(report),
            FormatLabel = "PDF report",
            Pages = Array.Empty<PrintPreviewPage>(),
        };
    }

    /// <summary>
    /// Builds the print URL from configuration or the default path and substitutes the id
    /// case-insensitively. It then adds format=payload with '?' or '&amp;' depending on whether a
    /// query string is already present. For example, saleId 42 with no configured endpoint gives
    /// "api/v1/print/sale/42?format=payload", while a configured "print/{ID}?copy=1" gives
    /// "print/42?copy=1&amp;format=payload".
    /// </summary>
    private async Task<SalePrintPayload> LoadSalePayloadAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int saleId,
        CancellationToken cancellationToken)
    {
        // Invariant culture keeps the id as plain digits whatever the workstation's culture.
        var printEndpoint = ResolveEndpoint(configuration.Endpoints.PrintSale, "api/v1/print/sale/{id}")
            .Replace("{id}", saleId.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        printEndpoint += printEndpoint.Contains('?') ? "&format=payload" : "?format=payload";

        // Only the first element of the returned tuple, the deserialized envelope, is used.
        var response = (await _apiClient.ResolveGetAsync<SalePrintPayloadEnvelope>(
            session.BaseUrl,
            printEndpoint,
            session.AccessToken,
            cancellationToken)).Item1;

        // A response marked unsuccessful, or one with no payload, becomes a DesktopApiException.
        // The server's message is used when present, otherwise a fixed text.
        if (!response.Success || response.Payload is null)
        {
            throw new DesktopApiException(response.Message ?? "Receipt data could not be loaded for printing.");
        }

        return response.Payload;
    }

    /// <summary>
    /// Same URL building and error handling as the sale loader, using the purchase endpoint and
    /// default path.
    /// </summary>
    private async Task<PurchasePrintPayload> LoadPurchasePayloadAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int purchaseId,
        CancellationToken cancellationToken)
    {
        var printEndpoint = ResolveEndpoint(configuration.Endpoints.PrintPurchase, "api/v1/print/purchase/{id}")
            .Replace("{id}", purchaseId.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        printEndpoint += printEndpoint.Contains('?') ? "&format=payload" : "?format=payload";

        var response = (await _apiClient.ResolveGetAsync<PurchasePrintPayloadEnvelope>(
            session.BaseUrl,
            printEndpoint,
            session.AccessToken,
            cancellationToken)).Item1;

        if (!response.Success || response.Payload is null)
        {
            throw new DesktopApiException(response.Message ?? "Purchase order data could not be loaded for printing.");
        }

        return response.Payload;
    }

    /// <summary>
    /// A null, empty or whitespace-only configured endpoint selects the fallback. A non-blank
    /// configured value is returned untrimmed.
    /// </summary>
    private static string ResolveEndpoint(string? configuredEndpoint, string fallback)
    {
        if (!string.IsNullOrWhiteSpace(configuredEndpoint))
        {
            return configuredEndpoint;
        }

        return fallback;
    }

    /// <summary>
    /// The token only stops the task from starting if it is already cancelled. Once
    /// NativeSalePrinter.Print is running, cancellation does not interrupt it.
    /// </summary>
    private static Task PrintNativeAsync(SalePrintPayload payload, string invoiceNumber, NativeSalePrintLayout layout, WorkstationPrinterProfile? profileOverride, CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            NativeSalePrinter.Print(payload, invoiceNumber, layout, profileOverride);
        }, cancellationToken);
    }

    private static Task<PrintPreviewDocument> BuildPreviewAsync(SalePrintPayload payload, string invoiceNumber, NativeSalePrintLayout layout, WorkstationPrinterProfile? profileOverride, CancellationToken cancellationToken)
    {
        return Task.Run(() => NativeSalePrinter.BuildPreview(payload, invoiceNumber, layout, profileOverride), cancellationToken);
    }

    /// <summary>
    /// Runs the sale preview off the caller's thread. The returned task completes when
    /// NativeSalePrinter.ShowPreview returns.
    /// </summary>
    private static Task ShowNativePreviewAsync(SalePrintPayload payload, string invoiceNumber, NativeSalePrintLayout layout, WorkstationPrinterProfile? profileOverride, CancellationToken cancellationToken)
    {
        return Task.Run(() => NativeSalePrinter.ShowPreview(payload, invoiceNumber, layout, profileOverride), cancellationToken);
    }

    private static Task PrintNativePurchaseAsync(PurchasePrintPayload payload, string reference, WorkstationPrinterProfile? profileOverride, CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            NativePurchasePrinter.Print(payload, reference, profileOverride);
        }, cancellationToken);
    }

    private static Task ShowNativePurchasePreviewAsync(PurchasePrintPayload payload, string reference, WorkstationPrinterProfile? profileOverride, CancellationToken cancellationToken)
    {
        return Task.Run(() => NativePurchasePrinter.ShowPreview(payload, reference, profileOverride), cancellationToken);
    }

    /// <summary>
    /// Recomputes the sanitized document name inside the task, so the print job name follows the
    /// same rule as the preview result.
    /// </summary>
    private static Task PrintNativeReportAsync(ReportPrintDocument report, WorkstationPrinterProfile? profileOverride, CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            NativeReportPrinter.Print(report, BuildSafeReportDocumentName(report), profileOverride);
        }, cancellationToken);
    }

    private static Task ShowNativeReportPreviewAsync(ReportPrintDocument report, WorkstationPrinterProfile? profileOverride, CancellationToken cancellationToken)
    {
        return Task.Run(() => NativeReportPrinter.ShowPreview(report, BuildSafeReportDocumentName(report), profileOverride), cancellationToken);
    }

    /// <summary>
    /// Uses DocumentName, falling back to Title when DocumentName is blank. It then trims, swaps
    /// characters invalid in file names for '_' and turns spaces into '_'. For example, a null
    /// DocumentName with Title " Sales: Q1 " becomes "Sales: Q1", then "Sales_ Q1", then
    /// "Sales__Q1". When both are blank the name is "Telretor_Report".
    /// </summary>
    private static string BuildSafeReportDocumentName(ReportPrintDocument report)
    {
        var source = string.IsNullOrWhiteSpace(report.DocumentName) ? report.Title : report.DocumentName;
        var fallback = string.IsNullOrWhiteSpace(source) ? "Telretor_Report" : source.Trim();
        var invalid = System.IO.Path.GetInvalidFileNameChars();
        var cleaned = new string(fallback.Select(ch => invalid.Contains(ch) ? '_' : ch).ToArray());
        return cleaned.Replace(' ', '_');
    }

    /// <summary>
    /// A PrinterSettings created without a printer name targets the system default printer. Any
    /// exception, or an invalid default, yields null instead of failing the printer listing.
    /// </summary>
    private static string? ResolveDefaultPrinterName()
    {
        try
        {
            var settings = new System.Drawing.Printing.PrinterSettings();
            return settings.IsValid ? settings.PrinterName : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The amounts agree with each other: one item at 2500 gives subtotal, total and paid of 2500,
    /// with zero change, discount and tax. Missing "currency_symbol" or "company_address" settings
    /// leave those fields at their default value.
    /// </summary>
    private static SalePrintPayload BuildTestPayload(DesktopSession session, PublicConfigEnvelope configuration)
    {
        configuration.Settings.TryGetValue("currency_symbol", out var currency);
        configuration.Settings.TryGetValue("company_address", out var address);
        return new SalePrintPayload
        {
            Sale = new SalePrintSaleDto
            {
                Id = 0,
                InvoiceNumber = "TEST-PRINT",
                CustomerName = "Thermal Test Receipt",
                CashierName = session.User.Name,
                BranchName = session.Branch.Name,
                CreatedAt = DateTimeOffset.Now.ToString("O"),
                Subtotal = 2500m,
                DiscountAmount = 0m,
                TaxAmount = 0m,
                TotalAmount = 2500m,
                PaidAmount = 2500m,
                ChangeAmount = 0m,
                PaymentMethod = "cash",
                PaymentStatus = "paid",
            },
            Items =
            [
                new SalePrintItemDto
                {
                    // The receipt footer uses the branding footer text, or the "powered by" text
                    // when the footer is blank.
                    ProductName = "Telretor Printer Test Item",
                    Quantity = 1m,
                    UnitPrice = 2500m,
                    TotalPrice = 2500m,
                },
            ],
            Settings = new SalePrintSettingsDto
            {
                CompanyName = configuration.Branding.CompanyName,
                CompanyPhone = configuration.Branding.SupportPhone,
                CompanyAddress = address,
                CurrencySymbol = currency,
                ReceiptHeader = configuration.Branding.CompanyName,
                ReceiptFooterEffective = string.IsNullOrWhiteSpace(configuration.Branding.FooterText)
                    ? configuration.DocumentBranding.ReceiptPoweredByText
                    : configuration.Branding.FooterText,
                ReceiptPoweredByText = configuration.DocumentBranding.ReceiptPoweredByText,
            },
        };
    }
}
