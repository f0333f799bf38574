/*
 * Prints a sale on Windows through System.Drawing printing, as either a narrow thermal receipt or
 * an A4 invoice. CreateDocument picks the printer from the workstation profile, sets paper size
 * and margins for the layout, and attaches a renderer's BeginPrint, PrintPage and EndPrint
 * handlers to a PrintDocument. Print sends that document to the printer. BuildPreview renders it
 * in memory and returns each page as PNG bytes. ShowPreview opens the WinForms preview dialog on
 * its own STA thread and blocks until the dialog closes. ThermalReceiptRenderer draws the whole
 * receipt on one page by moving a running y coordinate down from the top margin.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Infrastructure.Services;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal static partial class NativeSalePrinter
{
    /// <summary>
    /// Builds the document for the chosen layout and prints it right away on the printer that
    /// CreateDocument validated; a missing printer surfaces as the DesktopApiException thrown
    /// there.
    /// </summary>
    public static void Print(SalePrintPayload payload, string invoiceNumber, NativeSalePrintLayout layout, WorkstationPrinterProfile? profile)
    {
        using var document = CreateDocument(payload, invoiceNumber, layout, profile);
        // The controller is set explicitly so that output goes to the printer's device rather than
        // to preview images.
        document.PrintController = new StandardPrintController();
        document.Print();
    }

    /// <summary>
    /// Runs the same document through a PreviewPrintController, which captures each page as an
    /// image instead of printing it. Each page is then converted to PNG and numbered from 1.
    /// </summary>
    public static PrintPreviewDocument BuildPreview(SalePrintPayload payload, string invoiceNumber, NativeSalePrintLayout layout, WorkstationPrinterProfile? profile)
    {
        using var document = CreateDocument(payload, invoiceNumber, layout, profile);
        var previewController = new PreviewPrintController();
        document.PrintController = previewController;
        document.Print();

        var pages = new List<PrintPreviewPage>();
        // The preview controller only holds pages after Print has run, so this call must follow
        // document.Print().
        var previewInfos = previewController.GetPreviewPageInfo();
        for (var index = 0; index < previewInfos.Length; index++)
        {
            var previewInfo = previewInfos[index];
            pages.Add(new PrintPreviewPage
            {
                PageNumber = index + 1,
                ImageBytes = ConvertPreviewPageToPng(previewInfo.Image)
            });
            // The PNG bytes are a separate copy, so each source image can be freed as soon as it
            // has been converted.
            previewInfo.Image.Dispose();
        }

        // A renderer that produced no page would otherwise yield an empty preview, so that case is
        // raised as an error.
        if (pages.Count == 0)
        {
            throw new DesktopApiException("Print preview could not be generated for this receipt.");
        }

        return new PrintPreviewDocument
        {
            DocumentName = BuildDocumentName(invoiceNumber, layout),
            FormatLabel = layout == NativeSalePrintLayout.ThermalReceipt ? "Thermal receipt" : "PDF invoice",
            Pages = pages
        };
    }

    /// <summary>
    /// WinForms dialogs need a single-threaded apartment, so the preview runs on a new STA thread
    /// while the calling thread waits on the event. An exception from the dialog thread is stored
    /// and rethrown here on the caller's thread.
    /// </summary>
    public static void ShowPreview(SalePrintPayload payload, string invoiceNumber, NativeSalePrintLayout layout, WorkstationPrinterProfile? profile)
    {
        Exception? previewException = null;

        using var completed = new ManualResetEventSlim(false);
        var thread = new Thread(() =>
        {
            try
            {
                ShowPreviewCore(payload, invoiceNumber, layout, profile);
            }
            catch (Exception ex)
            {
                previewException = ex;
            }
            finally
            {
                // Set in finally so the Wait below returns even when the preview fails.
                completed.Set();
            }
        });
        // The apartment state must be set before Start; it cannot be changed once the thread is
        // running.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        completed.Wait();

        if (previewException is not null)
        {
            throw previewException;
        }
    }

    /// <summary>
    /// A blank or missing profile printer name falls back to the Windows default printer. If the
    /// resolved printer is not valid, a DesktopApiException is thrown, and its message depends on
    /// whether a printer name was selected.
    /// </summary>
    private static PrintDocument CreateDocument(SalePrintPayload payload, string invoiceNumber, NativeSalePrintLayout layout, WorkstationPrinterProfile? profile)
    {
        var selectedPrinterName = profile?.PrinterName?.Trim();
        var printerSettings = string.IsNullOrWhiteSpace(selectedPrinterName)
            ? new PrinterSettings()
            : new PrinterSettings { PrinterName = selectedPrinterName };
        if (!printerSettings.IsValid)
        {
            throw new DesktopApiException(
                string.IsNullOrWhiteSpace(selectedPrinterName)
                    ? "No Windows printer is available. Pair or install a printer first, then try printing again."
                    : $"The selected printer '{selectedPrinterName}' is not available. Reconnect it or choose another Windows printer.");
        }

        var document = new PrintDocument
        {
            PrinterSettings = printerSettings,
            DocumentName = BuildDocumentName(invoiceNumber, layout)
        };

        // Paper sizes and margins are in hundredths of an inch, so each thermal margin is 0.12 in.
        // The paper height grows with the number of items, which keeps the receipt on a single
        // page.
        if (layout == NativeSalePrintLayout.ThermalReceipt)
        {
            document.DefaultPageSettings.Margins = new Margins(12, 12, 12, 12);
            document.DefaultPageSettings.Landscape = false;
            document.DefaultPageSettings.PaperSize = new PaperSize(
                name: $"Thermal {profile?.ReceiptWidth ?? "80mm"}",
                width: ResolveThermalWidth(profile?.ReceiptWidth),
                height: EstimateThermalPaperHeight(payload));
            var renderer = new ThermalReceiptRenderer(payload);
            document.BeginPrint += renderer.BeginPrint;
            document.PrintPage += renderer.PrintPage;
            document.EndPrint += renderer.EndPrint;
        }
        else
        {
            document.DefaultPageSettings.Margins = new Margins(45, 45, 45, 45);
            document.DefaultPageSettings.Landscape = false;
            // 827 by 1169 hundredths of an inch is 8.27 by 11.69 in, the A4 sheet.
            document.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
            var renderer = new A4InvoiceRenderer(payload);
            document.BeginPrint += renderer.BeginPrint;
            document.PrintPage += renderer.PrintPage;
            document.EndPrint += renderer.EndPrint;
        }

        return document;
    }

    /// <summary>
    /// Turns '/', '\' and ':' into underscores; for example "A/12:3" with the thermal layout
    /// becomes "Receipt_A_12_3". A blank number uses "sale", giving "Receipt_sale" or
    /// "Invoice_sale".
    /// </summary>
    private static string BuildDocumentName(string invoiceNumber, NativeSalePrintLayout layout)
    {
        var safeNumber = string.IsNullOrWhiteSpace(invoiceNumber)
            ? "sale"
            : invoiceNumber.Replace('/', '_').Replace('\\', '_').Replace(':', '_');
        return layout == NativeSalePrintLayout.ThermalReceipt
            ? $"Receipt_{safeNumber}"
            : $"Invoice_{safeNumber}";
    }

    /// <summary>
    /// Counts 18 fixed lines, plus the non-blank footer lines, plus each item's name wrapped at 26
    /// characters and one detail line per item. It then multiplies by 18 hundredths of an inch and
    /// adds 120. For example, two items with 10- and 30-character names and a two-line footer give
    /// 25 lines, so 25*18+120=570, which is clamped up to 700. Twenty short names give 58 lines and
    /// 1164.
    /// </summary>
    private static int EstimateThermalPaperHeight(SalePrintPayload payload)
    {
        var footerLines = CountLines(PrintValueFormatter.Footer(payload.Settings.ReceiptFooterEffective, payload.Settings.ReceiptPoweredByText));
        var itemLines = payload.Items.Sum(item => Math.Max(1, EstimateWrappedLines(item.ProductName, 26)) + 1);
        var height = 18 + footerLines + itemLines;
        return Math.Clamp(height * 18 + 120, 700, 4000);
    }

    /// <summary>
    /// Null or whitespace gives 0, and blank lines are not counted, so "a\n\nb" counts as 2.
    /// </summary>
    private static int CountLines(string? value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? 0
            : value.Split(["\r\n", "\n"], StringSplitOptions.None).Count(line => !string.IsNullOrWhiteSpace(line));
    }

    /// <summary>
    /// A blank value still counts as one line, so every item reserves at least one name row. For
    /// example, a 53-character name at 26 per line gives ceiling(2.04) = 3.
    /// </summary>
    private static int EstimateWrappedLines(string? value, int charsPerLine)
    {
        if (string.IsNullOrWhiteSpace(value) || charsPerLine <= 0)
        {
            return 1;
        }

        return (int)Math.Ceiling(value.Trim().Length / (double)charsPerLine);
    }

    /// <summary>
    /// Only "58mm", compared case-insensitively, gives 228 (2.28 in, about 58 mm). Any other value,
    /// including null, gives 315 (3.15 in, about 80 mm).
    /// </summary>
    private static int ResolveThermalWidth(string? receiptWidth)
    {
        return string.Equals(receiptWidth, "58mm", StringComparison.OrdinalIgnoreCase) ? 228 : 315;
    }

    /// <summary>
    /// ShowDialog blocks this STA thread until the user closes the preview, and only then are the
    /// dialog and the document disposed.
    /// </summary>
    private static void ShowPreviewCore(SalePrintPayload payload, string invoiceNumber, NativeSalePrintLayout layout, WorkstationPrinterProfile? profile)
    {
        using var document = CreateDocument(payload, invoiceNumber, layout, profile);
        using var dialog = new PrintPreviewDialog
        {
            Document = document,
            UseAntiAlias = true,
            Width = 1180,
            Height = 860,
            Text = BuildDocumentName(invoiceNumber, layout),
            StartPosition = FormStartPosition.CenterScreen,
            WindowState = FormWindowState.Maximized
        };

        // The toolbar is changed on Load because the dialog's child controls exist by then.
        dialog.Load += (_, _) => ConfigurePreviewToolbar(dialog, document);
        dialog.PrintPreviewControl.Zoom = 1.0;
        dialog.ShowDialog();
    }

    /// <summary>
    /// Hides each built-in toolbar item whose text or tooltip contains "Print". It then puts a
    /// custom Print button first, which opens a printer dialog instead of printing directly.
    /// </summary>
    private static void ConfigurePreviewToolbar(PrintPreviewDialog dialog, PrintDocument document)
    {
        var toolbar = FindChildControl<ToolStrip>(dialog);
        // If no ToolStrip is found, the dialog keeps its stock toolbar unchanged.
        if (toolbar is null)
        {
            return;
        }

        foreach (var item in toolbar.Items.Cast<ToolStripItem>())
        {
            var itemText = item.Text ?? string.Empty;
            var itemTooltip = item.ToolTipText ?? string.Empty;
            if (itemText.Contains("Print", StringComparison.OrdinalIgnoreCase)
                || itemTooltip.Contains("Print", StringComparison.OrdinalIgnoreCase))
            {
                item.Visible = false;
            }
        }

        // The check on the button's name stops a second Print button from being added if this runs
        // again for the same dialog.
        if (toolbar.Items.OfType<ToolStripItem>().Any(item => string.Equals(item.Name, "TelretorPrintButton", StringComparison.Ordinal)))
        {
            return;
        }

        var printButton = new ToolStripButton("Print")
        {
            Name = "TelretorPrintButton",
            DisplayStyle = ToolStripItemDisplayStyle.Text
        };

        printButton.Click += (_, _) => ShowPrintDialogAndPrint(dialog, document);
        toolbar.Items.Insert(0, printButton);
    }

    /// <summary>
    /// Lets the user pick a printer from the preview. Cancelling prints nothing, while OK replaces
    /// the settings chosen in CreateDocument with the user's choice.
    /// </summary>
    private static void ShowPrintDialogAndPrint(IWin32Window owner, PrintDocument document)
    {
        using var printDialog = new PrintDialog
        {
            AllowSomePages = false,
            UseEXDialog = true,
            Document = document
        };

        if (printDialog.ShowDialog(owner) != DialogResult.OK)
        {
            return;
        }

        document.PrinterSettings = printDialog.PrinterSettings;
        // The document was last run by the preview dialog's controller, so a standard controller
        // is set again to send pages to the printer.
        document.PrintController = new StandardPrintController();
        document.Print();
    }

    /// <summary>
    /// Draws the preview page onto a white bitmap of the same size before saving, so areas the page
    /// leaves uncovered come out white in the PNG instead of transparent.
    /// </summary>
    private static byte[] ConvertPreviewPageToPng(Image image)
    {
        using var normalizedImage = new Bitmap(image.Width, image.Height);
        using (var graphics = Graphics.FromImage(normalizedImage))
        {
            graphics.Clear(Color.White);
            graphics.DrawImage(image, 0, 0, image.Width, image.Height);
        }

        using var stream = new MemoryStream();
        normalizedImage.Save(stream, ImageFormat.Png);
        return stream.ToArray();
    }
}

/// <summary>
/// Draws the receipt on a single page. BeginPrint and EndPrint do nothing, but they exist so
/// CreateDocument can attach the same three handlers for either layout.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal sealed class ThermalReceiptRenderer
{
    private readonly SalePrintPayload _payload;

    public ThermalReceiptRenderer(SalePrintPayload payload)
    {
        _payload = payload;
    }

    public void BeginPrint(object? sender, PrintEventArgs e) { }

    public void EndPrint(object? sender, PrintEventArgs e) { }

    /// <summary>
    /// Every draw call below uses the running y to place its block and returns the y where the next
    /// block starts. HasMorePages is always left false, so content beyond the estimated paper
    /// height is not carried onto a second page.
    /// </summary>
    public void PrintPage(object? sender, PrintPageEventArgs e)
    {
        if (e.Graphics is null)
        {
            e.HasMorePages = false;
            return;
        }

        var graphics = e.Graphics;
        // In Display units on a printer, one unit is a hundredth of an inch, which matches
        // MarginBounds and the paper size set in CreateDocument.
        graphics.PageUnit = GraphicsUnit.Display;
        using var textBrush = new SolidBrush(Color.Black);
        using var rulerPen = new Pen(Color.Black, 1);
        using var headerFont = new Font("Segoe UI", 11, FontStyle.Bold);
        using var bodyFont = new Font("Segoe UI", 8.5f, FontStyle.Regular);
        using var labelFont = new Font("Segoe UI", 8.5f, FontStyle.Bold);
        using var smallFont = new Font("Segoe UI", 7.5f, FontStyle.Regular);

        var bounds = e.MarginBounds;
        var y = bounds.Top;
        var width = bounds.Width;
        var currencySymbol = PrintValueFormatter.CurrencySymbol(_payload.Settings.CurrencySymbol);

        y = DrawCenteredText(graphics, PrintValueFormatter.HeaderTitle(_payload.Settings), headerFont, textBrush, bounds.Left, y, width);
        y = DrawCenteredText(graphics, _payload.Settings.CompanyAddress, smallFont, textBrush, bounds.Left, y + 2, width);
        y = DrawCenteredText(graphics, _payload.Settings.CompanyPhone, smallFont, textBrush, bounds.Left, y, width);
        y += 6;
        DrawRule(graphics, rulerPen, bounds.Left, y, bounds.Right);
        y += 8;

        y = DrawLabelValue(graphics, "Ref", _payload.Sale.InvoiceNumber, bodyFont, labelFont, textBrush, bounds.Left, y, width);
        y = DrawLabelValue(graphics, "Date", PrintValueFormatter.DisplayDate(_payload.Sale.CreatedAt, "dd/MM/yyyy HH:mm"), bodyFont, labelFont, textBrush, bounds.Left, y, width);
        y = DrawLabelValue(graphics, "Cashier", PrintValueFormatter.Fallback(_payload.Sale.CashierName, "System"), bodyFont, labelFont, textBrush, bounds.Left, y, width);
        y = DrawLabelValue(graphics, "Branch", PrintValueFormatter.Fallback(_payload.Sale.BranchName, "Main"), bodyFont, labelFont, textBrush, bounds.Left, y, width);
        y = DrawLabelValue(graphics, "Customer", PrintValueFormatter.Fallback(_payload.Sale.CustomerName, "Walk-in Customer"), bodyFont, labelFont, textBrush, bounds.Left, y, width);
        y += 4;
        DrawRule(graphics, rulerPen, bounds.Left, y, bounds.Right);
        y += 8;

        // The columns split the width 55/15/30 for item, quantity and total. The item rows below
        // reuse the same split so that the values line up under the headings.
        graphics.DrawString("Item", labelFont, textBrush, new RectangleF(bounds.Left, y, width * 0.55f, 20));
        graphics.DrawString("Qty", labelFont, textBrush, new RectangleF(bounds.Left + width * 0.55f, y, width * 0.15f, 20), PrintStringFormats.Right);
        graphics.DrawString("Total", labelFont, textBrush, new RectangleF(bounds.Left + width * 0.70f, y, width * 0.30f, 20), PrintStringFormats.Right);
        y += 18;
        DrawRule(graphics, rulerPen, bounds.Left, y, bounds.Right);
        y += 6;

        foreach (var item in _payload.Items)
        {
            // The row height is the wrapped height of the product name within the item column,
            // never less than 18. All three columns in the row use this height.
            var lines = Math.Max(
                18,
                graphics.MeasureString(item.ProductName, bodyFont, (int)(width * 0.55f)).Height);
            graphics.DrawString(item.ProductName, bodyFont, textBrush, new RectangleF(bounds.Left, y, width * 0.55f, lines + 2));
            graphics.DrawString(PrintValueFormatter.Quantity(item.Quantity), bodyFont, textBrush, new RectangleF(bounds.Left + width * 0.55f, y, width * 0.15f, lines + 2), PrintStringFormats.Right);
            graphics.DrawString(PrintValueFormatter.Money(currencySymbol, item.TotalPrice), bodyFont, textBrush, new RectangleF(bounds.Left + width * 0.70f, y, width * 0.30f, lines + 2), PrintStringFormats.Right);
            y += (int)Math.Ceiling(lines) + 2;

            // The second line of each item shows quantity times unit price, for example "2 x" the
            // formatted unit price, in the small font across the full width.
            var detailText = $"{PrintValueFormatter.Quantity(item.Quantity)} x {PrintValueFormatter.Money(currencySymbol, item.UnitPrice)}";
            graphics.DrawString(detailText, smallFont, textBrush, new RectangleF(bounds.Left, y, width, 14));
            y += 14;
        }

        DrawRule(graphics, rulerPen, bounds.Left, y, bounds.Right);
        y += 8;
        y = DrawRightAlignedValue(graphics, "Subtotal", PrintValueFormatter.Money(currencySymbol, _payload.Sale.Subtotal), bodyFont, labelFont, textBrush, bounds.Left, y, width);
        y = DrawRightAlignedValue(graphics, "Discount", $"-{PrintValueFormatter.Money(currencySymbol, _payload.Sale.DiscountAmount)}", bodyFont, labelFont, textBrush, bounds.Left, y, width);
        y = DrawRightAlignedValue(graphics, "Tax", PrintValueFormatter.Money(currencySymbol, _payload.Sale.TaxAmount), bodyFont, labelFont, textBrush, bounds.Left, y, width);
        y = DrawRightAlignedValue(graphics, "Total", PrintValueFormatter.Money(currencySymbol, _payload.Sale.TotalAmount), bodyFont, labelFont, textBrush, bounds.Left, y + 2, width, emphasizeValue: true);
        y = DrawRightAlignedValue(graphics, "Paid", PrintValueFormatter.Money(currencySymbol, _payload.Sale.PaidAmount), bodyFont, labelFont, textBrush, bounds.Left, y, width);
        // A shortfall prints as Balance, and otherwise the stored ChangeAmount is printed. For
        // example, a total of 50 with 30 paid shows Balance 20, while 60 paid clamps the balance
        // to 0 and shows Change.
        var balance = Math.Max(0, _payload.Sale.TotalAmount - _payload.Sale.PaidAmount);
        y = balance > 0
            ? DrawRightAlignedValue(graphics, "Balance", PrintValueFormatter.Money(currencySymbol, balance), bodyFont, labelFont, textBrush, bounds.Left, y, width)
            : DrawRightAlignedValue(graphics, "Change", PrintValueFormatter.Money(currencySymbol, _payload.Sale.ChangeAmount), bodyFont, labelFont, textBrush, bounds.Left, y, width);
        y = DrawRightAlignedValue(graphics, "Method", PrintValueFormatter.Fallback(_payload.Sale.PaymentMethod, "cash"), bodyFont, labelFont, textBrush, bounds.Left, y, width);
        // The Status row is printed only when a payment status exists, so there is no blank status
        // line.
        if (!string.IsNullOrWhiteSpace(_payload.Sale.PaymentStatus))
        {
            y = DrawRightAlignedValue(graphics, "Status", _payload.Sale.PaymentStatus, bodyFont, labelFont, textBrush, bounds.Left, y, width);
        }

        y += 4;
        DrawRule(graphics, rulerPen, bounds.Left, y, bounds.Right);
        y += 10;
        DrawCenteredParagraph(graphics, PrintValueFormatter.Footer(_payload.Settings.ReceiptFooterEffective, _payload.Settings.ReceiptPoweredByText), smallFont, textBrush, bounds.Left, y, width);

        e.HasMorePages = false;
    }

    /// <summary>
    /// Blank text returns top unchanged, so a missing address or phone leaves no gap. Otherwise the
    /// block's height is the wrapped text height plus 2.
    /// </summary>
    private static int DrawCenteredText(Graphics graphics, string? text, Font font, Brush brush, int left, int top, int width)
    {
        if (string.IsNullOrWhiteSpace(text)) return top;
        var rect = new RectangleF(left, top, width, graphics.MeasureString(text, font, width).Height + 2);
        graphics.DrawString(text, font, brush, rect, PrintStringFormats.Center);
        return top + (int)Math.Ceiling(rect.Height);
    }

    /// <summary>
    /// Measures like DrawCenteredText but draws with the centre-and-wrap format, for the multi-line
    /// footer.
    /// </summary>
    private static int DrawCenteredParagraph(Graphics graphics, string? text, Font font, Brush brush, int left, int top, int width)
    {
        if (string.IsNullOrWhiteSpace(text)) return top;
        var size = graphics.MeasureString(text, font, width);
        var rect = new RectangleF(left, top, width, size.Height + 2);
        graphics.DrawString(text, font, brush, rect, PrintStringFormats.CenterWrap);
        return top + (int)Math.Ceiling(rect.Height);
    }

    /// <summary>
    /// The label takes a fixed 60-unit column and the value takes the rest. Each row is a fixed 16
    /// units tall, so a long value is clipped rather than pushing later rows down.
    /// </summary>
    private static int DrawLabelValue(Graphics graphics, string label, string? value, Font bodyFont, Font labelFont, Brush brush, int left, int top, int width)
    {
        graphics.DrawString($"{label}:", labelFont, brush, new RectangleF(left, top, 60, 16));
        graphics.DrawString(value, bodyFont, brush, new RectangleF(left + 60, top, width - 60, 16));
        return top + 16;
    }

    /// <summary>
    /// Right-aligns the label in the left 55% and the value in the right 45%. emphasizeValue draws
    /// the value in the bold label font, which is used for Total.
    /// </summary>
    private static int DrawRightAlignedValue(Graphics graphics, string label, string? value, Font bodyFont, Font labelFont, Brush brush, int left, int top, int width, bool emphasizeValue = false)
    {
        var valueFont = emphasizeValue ? labelFont : bodyFont;
        graphics.DrawString($"{label}:", labelFont, brush, new RectangleF(left, top, width * 0.55f, 16), PrintStringFormats.Right);
        graphics.DrawString(value, valueFont, brush, new RectangleF(left + width * 0.55f, top, width * 0.45f, 16), PrintStringFormats.Right);
        return top + 16;
    }

    /// <summary>
    /// The pen is shared, so after each dashed line it is set back to solid for any later use.
    /// </summary>
    private static void DrawRule(Graphics graphics, Pen pen, int left, int top, int right)
    {
        pen.DashStyle = DashStyle.Dash;
        graphics.DrawLine(pen, left, top, right, top);
        pen.DashStyle = DashStyle.Solid;
    }
}
