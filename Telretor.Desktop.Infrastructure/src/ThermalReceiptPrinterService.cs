/*
 * Draws sales invoices and purchase orders onto printer pages, using the BeginPrint, PrintPage and
 * EndPrint handler signatures of System.Drawing.Printing. Each renderer keeps its payload plus a
 * cursor: the next item index and whether the totals block is done. That cursor survives between
 * PrintPage calls, so BeginPrint must run before the first page to reset it. Every page redraws
 * the full header and table header, then draws rows until the space runs out and asks for another
 * page. The two static helper classes turn raw payload values into display text and supply the
 * alignment formats used by every DrawString call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Versioning;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Infrastructure.Services;

/// <summary>
/// Lays out a sale invoice page by page from one SalePrintPayload: company and invoice header,
/// bill-to name, an item table, then a totals block and footer once all items fit.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class A4InvoiceRenderer
{
    private readonly SalePrintPayload _payload;
    /// <summary>
    /// Index of the next item to draw; it carries over between PrintPage calls so a new page
    /// resumes where the last one stopped.
    /// </summary>
    private int _itemIndex;
    /// <summary>
    /// Set once the totals block has been drawn, so a later page that only holds the footer does
    /// not repeat it.
    /// </summary>
    private bool _totalsPrinted;
    private int _pageNumber;

    public A4InvoiceRenderer(SalePrintPayload payload)
    {
        _payload = payload;
    }

    /// <summary>
    /// Resetting here lets a second print run of the same renderer, for example after a preview,
    /// start again from the first item instead of from where the last run ended.
    /// </summary>
    public void BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
    {
        _itemIndex = 0;
        _totalsPrinted = false;
        _pageNumber = 0;
    }

    public void EndPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
    {
    }

    /// <summary>
    /// Runs once per physical page, and each call draws the header from scratch. It returns early
    /// with HasMorePages set whenever the next row or the totals would overflow, so only the page
    /// that finishes the document reaches the footer.
    /// </summary>
    public void PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
    {
        _pageNumber++;

        // Without a drawing surface nothing can be laid out, so the job is ended rather than
        // asking for endless pages.
        if (e.Graphics is null)
        {
            e.HasMorePages = false;
            return;
        }

        var graphics = e.Graphics;
        // On a printer the Display unit is one hundredth of an inch, matching MarginBounds, so
        // every fixed offset below (96, 180, 18f and so on) is in hundredths of an inch.
        graphics.PageUnit = System.Drawing.GraphicsUnit.Display;

        // Fonts, brushes and the pen are created per page and disposed when the method returns,
        // including on the early returns.
        using var titleFont = new System.Drawing.Font("Segoe UI", 18f, System.Drawing.FontStyle.Bold);
        using var sectionFont = new System.Drawing.Font("Segoe UI", 10f, System.Drawing.FontStyle.Bold);
        using var bodyFont = new System.Drawing.Font("Segoe UI", 10f, System.Drawing.FontStyle.Regular);
        using var labelFont = new System.Drawing.Font("Segoe UI", 10f, System.Drawing.FontStyle.Bold);
        using var smallFont = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular);

        using var textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
        using var mutedBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(60, 0, 0, 0));
        using var rulePen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(80, 0, 0, 0), 1f);
        using var fillBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(245, 247, 250));

        // The whole layout is positioned inside the margin rectangle, so changing page margins
        // shifts every element with it.
        var bounds = e.MarginBounds;
        var currency = PrintValueFormatter.CurrencySymbol(_payload.Settings.CurrencySymbol);
        var top = bounds.Top;

        var companyName = PrintValueFormatter.HeaderTitle(_payload.Settings);
        // The company block takes the left 58% of the width. Address and phone sit at fixed
        // offsets, so a long address wraps inside its 38-unit box instead of pushing the phone
        // line down.
        graphics.DrawString(companyName, titleFont, textBrush, new System.Drawing.RectangleF(bounds.Left, top, bounds.Width * 0.58f, 32f));
        graphics.DrawString(PrintValueFormatter.Fallback(_payload.Settings.CompanyAddress, string.Empty), smallFont, mutedBrush, new System.Drawing.RectangleF(bounds.Left, top + 34f, bounds.Width * 0.58f, 38f));
        graphics.DrawString(PrintValueFormatter.Fallback(_payload.Settings.CompanyPhone, string.Empty), smallFont, mutedBrush, new System.Drawing.RectangleF(bounds.Left, top + 62f, bounds.Width * 0.58f, 20f));

        // The invoice details box starts at 60% of the width, leaving a 2% gap from the company
        // block, and right-aligns each line.
        var invoiceBoxRect = new System.Drawing.RectangleF(bounds.Left + bounds.Width * 0.60f, top, bounds.Width * 0.40f, 84f);
        graphics.DrawString("INVOICE", titleFont, textBrush, invoiceBoxRect, PrintStringFormats.Right);
        graphics.DrawString($"Invoice #: {_payload.Sale.InvoiceNumber}", bodyFont, textBrush, new System.Drawing.RectangleF(invoiceBoxRect.Left, top + 34f, invoiceBoxRect.Width, 18f), PrintStringFormats.Right);
        graphics.DrawString($"Date: {PrintValueFormatter.DisplayDate(_payload.Sale.CreatedAt, "MMM dd, yyyy")}", bodyFont, textBrush, new System.Drawing.RectangleF(invoiceBoxRect.Left, top + 52f, invoiceBoxRect.Width, 18f), PrintStringFormats.Right);
        graphics.DrawString($"Branch: {PrintValueFormatter.Fallback(_payload.Sale.BranchName, "Main")}", bodyFont, textBrush, new System.Drawing.RectangleF(invoiceBoxRect.Left, top + 70f, invoiceBoxRect.Width, 18f), PrintStringFormats.Right);

        // The header band has a fixed height of 96 units whatever its text height, then a rule and
        // 18 units of spacing follow.
        top += 96;
        graphics.DrawLine(rulePen, bounds.Left, top, bounds.Right, top);
        top += 18;

        graphics.DrawString("Bill To", sectionFont, textBrush, new System.Drawing.RectangleF(bounds.Left, top, 120f, 18f));
        top += 20;
        graphics.DrawString(PrintValueFormatter.Fallback(_payload.Sale.CustomerName, "Walk-in Customer"), labelFont, textBrush, new System.Drawing.RectangleF(bounds.Left, top, bounds.Width * 0.55f, 18f));
        top += 26;

        // The table header is repeated on every page because rows resume on a fresh page below a
        // redrawn header.
        top = DrawTableHeader(graphics, bounds, top, sectionFont, textBrush, fillBrush, rulePen);

        while (_itemIndex < _payload.Items.Count)
        {
            var item = _payload.Items[_itemIndex];
            // Each row is measured first so the fit check below uses the real wrapped height of
            // the product name.
            var rowHeight = MeasureRowHeight(graphics, item, bodyFont, bounds.Width);

            // 180 units above the bottom margin are reserved for the totals block and footer. A
            // row that would cross that line is left for the next page, and _itemIndex is not
            // advanced, so that same row is drawn first there.
            if (top + rowHeight > bounds.Bottom - 180)
            {
                e.HasMorePages = true;
                return;
            }

            DrawRow(graphics, bounds, top, rowHeight, item, bodyFont, textBrush, currency);
            top += rowHeight;
            _itemIndex++;
        }

        // All items have now been drawn. The totals go on this page if they fit; otherwise a page
        // holding only the header, table header, totals and footer follows.
        if (!_totalsPrinted)
        {
            var totalsTop = top;
            // The totals block needs 120 units and the footer zone takes the last 60. If top is
            // 900 and the bottom is 1050, then 1020 > 990, so the totals move to a new page.
            if (totalsTop + 120f > bounds.Bottom - 60f)
            {
                e.HasMorePages = true;
                return;
            }

            totalsTop += 10;

            // The totals occupy the right 45% of the width, ending at the right margin.
            var totalsLeft = bounds.Left + bounds.Width * 0.55f;
            var totalsWidth = bounds.Width * 0.45f;
            totalsTop = DrawTotalsLine(graphics, totalsLeft, totalsWidth, totalsTop, "Subtotal", PrintValueFormatter.Money(currency, _payload.Sale.Subtotal), bodyFont, labelFont, textBrush);
            totalsTop = DrawTotalsLine(graphics, totalsLeft, totalsWidth, totalsTop, "Discount", $"-{PrintValueFormatter.Money(currency, _payload.Sale.DiscountAmount)}", bodyFont, labelFont, textBrush);
            totalsTop = DrawTotalsLine(graphics, totalsLeft, totalsWidth, totalsTop, "Tax", PrintValueFormatter.Money(currency, _payload.Sale.TaxAmount), bodyFont, labelFont, textBrush);
            // An extra 4 units set Total apart, and passing true draws its amount in the bold
            // label font.
            totalsTop = DrawTotalsLine(graphics, totalsLeft, totalsWidth, totalsTop + 4, "Total", PrintValueFormatter.Money(currency, _payload.Sale.TotalAmount), bodyFont, labelFont, textBrush, true);
            totalsTop = DrawTotalsLine(graphics, totalsLeft, totalsWidth, totalsTop, "Paid", PrintValueFormatter.Money(currency, _payload.Sale.PaidAmount), bodyFont, labelFont, textBrush);

            // A negative difference is clamped to zero. With total 100 and paid 60, Balance shows
            // 40. With total 100 and paid 120, the balance is 0, so the Change line is drawn from
            // the payload's ChangeAmount instead of a computed difference.
            var balance = Math.Max(0m, _payload.Sale.TotalAmount - _payload.Sale.PaidAmount);
            totalsTop = balance > 0m
                ? DrawTotalsLine(graphics, totalsLeft, totalsWidth, totalsTop, "Balance", PrintValueFormatter.Money(currency, balance), bodyFont, labelFont, textBrush)
                : DrawTotalsLine(graphics, totalsLeft, totalsWidth, totalsTop, "Change", PrintValueFormatter.Money(currency, _payload.Sale.ChangeAmount), bodyFont, labelFont, textBrush);

            _totalsPrinted = true;
        }

        // The footer is pinned 44 units above the bottom margin and does not follow the content
        // position.
        var footerTop = bounds.Bottom - 44f;
        graphics.DrawLine(rulePen, bounds.Left, footerTop, bounds.Right, footerTop);
        footerTop += 10;
        graphics.DrawString(PrintValueFormatter.Footer(_payload.Settings.ReceiptFooterEffective, _payload.Settings.ReceiptPoweredByText), smallFont, mutedBrush, new System.Drawing.RectangleF(bounds.Left, footerTop, bounds.Width, 30f), PrintStringFormats.CenterWrap);

        e.HasMorePages = false;
    }

    /// <summary>
    /// Fills a 26-unit shaded band with the column titles. The column fractions 0.46, 0.12, 0.18
    /// and 0.24 add up to the full width and must match DrawRow. It returns the y-position of the
    /// first row, which is the band plus 8 units of spacing.
    /// </summary>
    private static int DrawTableHeader(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, int top, System.Drawing.Font font, System.Drawing.Brush textBrush, System.Drawing.Brush fillBrush, System.Drawing.Pen rulePen)
    {
        const int headerHeight = 26;
        graphics.FillRectangle(fillBrush, new System.Drawing.Rectangle(bounds.Left, top, bounds.Width, headerHeight));
        graphics.DrawLine(rulePen, bounds.Left, top + headerHeight, bounds.Right, top + headerHeight);

        var descriptionWidth = bounds.Width * 0.46f;
        var qtyWidth = bounds.Width * 0.12f;
        var priceWidth = bounds.Width * 0.18f;
        var totalWidth = bounds.Width * 0.24f;

        graphics.DrawString("Description", font, textBrush, new System.Drawing.RectangleF(bounds.Left + 8f, top + 5f, descriptionWidth - 12f, 18f));
        graphics.DrawString("Qty", font, textBrush, new System.Drawing.RectangleF(bounds.Left + descriptionWidth, top + 5f, qtyWidth - 8f, 18f), PrintStringFormats.Right);
        graphics.DrawString("Price", font, textBrush, new System.Drawing.RectangleF(bounds.Left + descriptionWidth + qtyWidth, top + 5f, priceWidth - 8f, 18f), PrintStringFormats.Right);
        graphics.DrawString("Total", font, textBrush, new System.Drawing.RectangleF(bounds.Right - totalWidth, top + 5f, totalWidth - 8f, 18f), PrintStringFormats.Right);

        return top + headerHeight + 8;
    }

    /// <summary>
    /// Uses the same description width as DrawRow, minus the 12-unit padding. With a width of 650
    /// that is 299 - 12 = 287. A one-line name 17 units high gives max(22, 25) = 25, and 22 is the
    /// minimum height for any row.
    /// </summary>
    private static int MeasureRowHeight(System.Drawing.Graphics graphics, SalePrintItemDto item, System.Drawing.Font font, int fullWidth)
    {
        var descriptionWidth = (int)(fullWidth * 0.46f) - 12;
        var textSize = graphics.MeasureString(item.ProductName, font, descriptionWidth);
        return (int)Math.Ceiling(Math.Max(22f, textSize.Height + 8f));
    }

    /// <summary>
    /// Draws one item across the same four columns as DrawTableHeader. Every cell gets the full row
    /// height, so a wrapped name does not overlap the next row.
    /// </summary>
    private static void DrawRow(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, int top, int rowHeight, SalePrintItemDto item, System.Drawing.Font font, System.Drawing.Brush textBrush, string currency)
    {
        var descriptionWidth = bounds.Width * 0.46f;
        var qtyWidth = bounds.Width * 0.12f;
        var priceWidth = bounds.Width * 0.18f;
        var totalWidth = bounds.Width * 0.24f;

        graphics.DrawString(item.ProductName, font, textBrush, new System.Drawing.RectangleF(bounds.Left + 8f, top, descriptionWidth - 12f, rowHeight));
        graphics.DrawString(PrintValueFormatter.Quantity(item.Quantity), font, textBrush, new System.Drawing.RectangleF(bounds.Left + descriptionWidth, top, qtyWidth - 8f, rowHeight), PrintStringFormats.Right);
        graphics.DrawString(PrintValueFormatter.Money(currency, item.UnitPrice), font, textBrush, new System.Drawing.RectangleF(bounds.Left + descriptionWidth + qtyWidth, top, priceWidth - 8f, rowHeight), PrintStringFormats.Right);
        graphics.DrawString(PrintValueFormatter.Money(currency, item.TotalPrice), font, textBrush, new System.Drawing.RectangleF(bounds.Right - totalWidth, top, totalWidth - 8f, rowHeight), PrintStringFormats.Right);
    }

    /// <summary>
    /// Draws a right-aligned "label:" in the left 55% of the given width and the value in the right
    /// 45%. It returns top advanced by 20 units so calls can be chained line by line.
    /// </summary>
    private static int DrawTotalsLine(
        System.Drawing.Graphics graphics,
        float left,
        float width,
        int top,
        string label,
        string value,
        System.Drawing.Font bodyFont,
        System.Drawing.Font labelFont,
        System.Drawing.Brush brush,
        bool emphasizeValue = false)
    {
        var valueFont = emphasizeValue ? labelFont : bodyFont;
        graphics.DrawString($"{label}:", labelFont, brush, new System.Drawing.RectangleF(left, top, width * 0.55f, 18f), PrintStringFormats.Right);
        graphics.DrawString(value, valueFont, brush, new System.Drawing.RectangleF(left + width * 0.55f, top, width * 0.45f, 18f), PrintStringFormats.Right);
        return top + 20;
    }
}

/// <summary>
/// Lays out a purchase order page by page from one PurchasePrintPayload. Its paging is the same as
/// the invoice renderer's, but its header holds supplier details next to a payment summary, and its
/// item labels carry SKU, batch, expiry and unit information.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class A4PurchaseOrderRenderer
{
    private readonly PurchasePrintPayload _payload;
    private int _itemIndex;
    private bool _totalsPrinted;
    private int _pageNumber;

    public A4PurchaseOrderRenderer(PurchasePrintPayload payload)
    {
        _payload = payload;
    }

    public void BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
    {
        _itemIndex = 0;
        _totalsPrinted = false;
        _pageNumber = 0;
    }

    public void EndPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
    {
    }

    /// <summary>
    /// Follows the invoice paging scheme: the full header is drawn on each page, rows stop 180
    /// units above the bottom, and totals, notes and footer are drawn only once every item fits.
    /// </summary>
    public void PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
    {
        _pageNumber++;

        if (e.Graphics is null)
        {
            e.HasMorePages = false;
            return;
        }

        var graphics = e.Graphics;
        graphics.PageUnit = System.Drawing.GraphicsUnit.Display;

        using var titleFont = new System.Drawing.Font("Segoe UI", 18f, System.Drawing.FontStyle.Bold);
        using var sectionFont = new System.Drawing.Font("Segoe UI", 10f, System.Drawing.FontStyle.Bold);
        using var bodyFont = new System.Drawing.Font("Segoe UI", 10f, System.Drawing.FontStyle.Regular);
        using var labelFont = new System.Drawing.Font("Segoe UI", 10f, System.Drawing.FontStyle.Bold);
        using var smallFont = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular);

        using var textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
        using var mutedBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(90, 0, 0, 0));
        using var rulePen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(80, 0, 0, 0), 1f);
        using var fillBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(245, 247, 250));

        var bounds = e.MarginBounds;
        var currency = PrintValueFormatter.CurrencySymbol(_payload.Settings.CurrencySymbol);
        var top = bounds.Top;

        graphics.DrawString(PrintValueFormatter.HeaderTitle(_payload.Settings), titleFont, textBrush, new System.Drawing.RectangleF(bounds.Left, top, bounds.Width * 0.58f, 32f));
        graphics.DrawString(PrintValueFormatter.Fallback(_payload.Settings.CompanyAddress, string.Empty), smallFont, mutedBrush, new System.Drawing.RectangleF(bounds.Left, top + 34f, bounds.Width * 0.58f, 38f));
        graphics.DrawString(PrintValueFormatter.Fallback(_payload.Settings.CompanyPhone, string.Empty), smallFont, mutedBrush, new System.Drawing.RectangleF(bounds.Left, top + 62f, bounds.Width * 0.58f, 20f));

        // The box is 96 units tall to hold five stacked lines: title, PO number, date, branch and
        // status.
        var headerInfoRect = new System.Drawing.RectangleF(bounds.Left + bounds.Width * 0.60f, top, bounds.Width * 0.40f, 96f);
        graphics.DrawString("PURCHASE ORDER", titleFont, textBrush, headerInfoRect, PrintStringFormats.Right);
        graphics.DrawString($"PO #: {PrintValueFormatter.Fallback(_payload.Purchase.Reference, "PO")}", bodyFont, textBrush, new System.Drawing.RectangleF(headerInfoRect.Left, top + 34f, headerInfoRect.Width, 18f), PrintStringFormats.Right);
        // The purchase Date is used when present; otherwise the creation time is shown.
        graphics.DrawString($"Date: {PrintValueFormatter.DisplayDate(_payload.Purchase.Date ?? _payload.Purchase.CreatedAt, "MMM dd, yyyy")}", bodyFont, textBrush, new System.Drawing.RectangleF(headerInfoRect.Left, top + 52f, headerInfoRect.Width, 18f), PrintStringFormats.Right);
        graphics.DrawString($"Branch: {PrintValueFormatter.Fallback(_payload.Purchase.BranchName, "Main")}", bodyFont, textBrush, new System.Drawing.RectangleF(headerInfoRect.Left, top + 70f, headerInfoRect.Width, 18f), PrintStringFormats.Right);
        graphics.DrawString($"Status: {Humanize(_payload.Purchase.Status, "Pending")}", bodyFont, textBrush, new System.Drawing.RectangleF(headerInfoRect.Left, top + 88f, headerInfoRect.Width, 18f), PrintStringFormats.Right);

        // The header band is 112 units here, taller than on the invoice, to fit the extra Status
        // line.
        top += 112;
        graphics.DrawLine(rulePen, bounds.Left, top, bounds.Right, top);
        top += 18;

        var supplierColumnWidth = bounds.Width * 0.58f;
        graphics.DrawString("Supplier Details", sectionFont, textBrush, new System.Drawing.RectangleF(bounds.Left, top, supplierColumnWidth, 18f));
        graphics.DrawString("Payment Summary", sectionFont, textBrush, new System.Drawing.RectangleF(bounds.Left + supplierColumnWidth + 20f, top, bounds.Width - supplierColumnWidth - 20f, 18f));
        top += 24;

        // The supplier and payment columns start from the same top and advance separately. Neither
        // changes top itself.
        var leftColumnTop = top;
        graphics.DrawString(PrintValueFormatter.Fallback(_payload.Purchase.SupplierName, "Unknown supplier"), labelFont, textBrush, new System.Drawing.RectangleF(bounds.Left, leftColumnTop, supplierColumnWidth, 20f));
        leftColumnTop += 20;
        graphics.DrawString(PrintValueFormatter.Fallback(_payload.Purchase.SupplierEmail, string.Empty), bodyFont, mutedBrush, new System.Drawing.RectangleF(bounds.Left, leftColumnTop, supplierColumnWidth, 18f));
        leftColumnTop += 18;
        graphics.DrawString(PrintValueFormatter.Fallback(_payload.Purchase.SupplierPhone, string.Empty), bodyFont, mutedBrush, new System.Drawing.RectangleF(bounds.Left, leftColumnTop, supplierColumnWidth, 18f));
        leftColumnTop += 18;
        graphics.DrawString(PrintValueFormatter.Fallback(_payload.Purchase.SupplierAddress, string.Empty), bodyFont, mutedBrush, new System.Drawing.RectangleF(bounds.Left, leftColumnTop, supplierColumnWidth, 42f));

        var summaryLeft = bounds.Left + supplierColumnWidth + 20f;
        var summaryWidth = bounds.Width - supplierColumnWidth - 20f;
        var rightColumnTop = top;
        rightColumnTop = DrawSummaryLine(graphics, summaryLeft, summaryWidth, rightColumnTop, "Payment", Humanize(_payload.Purchase.PaymentStatus, "Unpaid"), bodyFont, labelFont, textBrush);
        rightColumnTop = DrawSummaryLine(graphics, summaryLeft, summaryWidth, rightColumnTop, "Total", PrintValueFormatter.Money(currency, _payload.Purchase.TotalAmount), bodyFont, labelFont, textBrush);
        rightColumnTop = DrawSummaryLine(graphics, summaryLeft, summaryWidth, rightColumnTop, "Paid", PrintValueFormatter.Money(currency, _payload.Purchase.PaidAmount), bodyFont, labelFont, textBrush);
        DrawSummaryLine(graphics, summaryLeft, summaryWidth, rightColumnTop, "Balance", PrintValueFormatter.Money(currency, Math.Max(0m, _payload.Purchase.BalanceDue)), bodyFont, labelFont, textBrush);

        // A fixed 112-unit advance covers both columns: the supplier side uses 20+18+18+42 = 98
        // units and the summary uses 4×22 = 88. Longer content is clipped by its boxes instead of
        // moving the table.
        top += 112;
        graphics.DrawLine(rulePen, bounds.Left, top, bounds.Right, top);
        top += 18;

        top = DrawTableHeader(graphics, bounds, top, sectionFont, textBrush, fillBrush, rulePen);

        while (_itemIndex < _payload.Items.Count)
        {
            var item = _payload.Items[_itemIndex];
            var rowHeight = MeasureRowHeight(graphics, item, bodyFont, bounds.Width);

            // Uses the same 180-unit reserve as the invoice, which keeps room for the totals, the
            // optional notes and the footer.
            if (top + rowHeight > bounds.Bottom - 180)
            {
                e.HasMorePages = true;
                return;
            }

            DrawRow(graphics, bounds, top, rowHeight, item, bodyFont, textBrush, currency);
            top += rowHeight;
            _itemIndex++;
        }

        if (!_totalsPrinted)
        {
            // The reserve is 130 units here instead of 120, leaving space for the optional notes
            // under the totals.
            if (top + 130f > bounds.Bottom - 60f)
            {
                e.HasMorePages = true;
                return;
            }

            top += 10;
            var totalsLeft = bounds.Left + bounds.Width * 0.55f;
            var totalsWidth = bounds.Width * 0.45f;
            top = DrawSummaryLine(graphics, totalsLeft, totalsWidth, top, "Total", PrintValueFormatter.Money(currency, _payload.Purchase.TotalAmount), bodyFont, labelFont, textBrush, true);
            top = DrawSummaryLine(graphics, totalsLeft, totalsWidth, top, "Amount Paid", PrintValueFormatter.Money(currency, _payload.Purchase.PaidAmount), bodyFont, labelFont, textBrush);
            top = DrawSummaryLine(graphics, totalsLeft, totalsWidth, top, "Balance Due", PrintValueFormatter.Money(currency, Math.Max(0m, _payload.Purchase.BalanceDue)), bodyFont, labelFont, textBrush);

            // Notes are clipped to a 42-unit box, so very long notes are cut off rather than
            // pushed to another page.
            if (!string.IsNullOrWhiteSpace(_payload.Purchase.Notes))
            {
                top += 8;
                graphics.DrawString("Notes", sectionFont, textBrush, new System.Drawing.RectangleF(bounds.Left, top, bounds.Width, 18f));
                top += 18;
                graphics.DrawString(_payload.Purchase.Notes, bodyFont, mutedBrush, new System.Drawing.RectangleF(bounds.Left, top, bounds.Width, 42f));
            }

            _totalsPrinted = true;
        }

        var footerTop = bounds.Bottom - 44f;
        graphics.DrawLine(rulePen, bounds.Left, footerTop, bounds.Right, footerTop);
        footerTop += 10;
        graphics.DrawString(PrintValueFormatter.Footer(_payload.Settings.ReceiptFooterEffective, _payload.Settings.ReceiptPoweredByText), smallFont, mutedBrush, new System.Drawing.RectangleF(bounds.Left, footerTop, bounds.Width, 30f), PrintStringFormats.CenterWrap);

        e.HasMorePages = false;
    }

    /// <summary>
    /// Uses a 28-unit band and the column fractions 0.40, 0.14, 0.20 and 0.26, which also add up to
    /// the full width and must match DrawRow below.
    /// </summary>
    private static int DrawTableHeader(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, int top, System.Drawing.Font font, System.Drawing.Brush textBrush, System.Drawing.Brush fillBrush, System.Drawing.Pen rulePen)
    {
        const int headerHeight = 28;
        graphics.FillRectangle(fillBrush, new System.Drawing.Rectangle(bounds.Left, top, bounds.Width, headerHeight));
        graphics.DrawLine(rulePen, bounds.Left, top + headerHeight, bounds.Right, top + headerHeight);

        var descriptionWidth = bounds.Width * 0.40f;
        var qtyWidth = bounds.Width * 0.14f;
        var priceWidth = bounds.Width * 0.20f;
        var subtotalWidth = bounds.Width * 0.26f;

        graphics.DrawString("Product", font, textBrush, new System.Drawing.RectangleF(bounds.Left + 8f, top + 6f, descriptionWidth - 12f, 18f));
        graphics.DrawString("Qty", font, textBrush, new System.Drawing.RectangleF(bounds.Left + descriptionWidth, top + 6f, qtyWidth - 8f, 18f), PrintStringFormats.Right);
        graphics.DrawString("Unit Cost", font, textBrush, new System.Drawing.RectangleF(bounds.Left + descriptionWidth + qtyWidth, top + 6f, priceWidth - 8f, 18f), PrintStringFormats.Right);
        graphics.DrawString("Subtotal", font, textBrush, new System.Drawing.RectangleF(bounds.Right - subtotalWidth, top + 6f, subtotalWidth - 8f, 18f), PrintStringFormats.Right);

        return top + headerHeight + 8;
    }

    /// <summary>
    /// Measures the full product label, which can span two lines when a SKU, batch or expiry is
    /// present. The minimum height is 28 units with 10 units of padding.
    /// </summary>
    private static int MeasureRowHeight(System.Drawing.Graphics graphics, PurchasePrintItemDto item, System.Drawing.Font font, int fullWidth)
    {
        var descriptionWidth = (int)(fullWidth * 0.40f) - 12;
        var textSize = graphics.MeasureString(BuildProductLabel(item), font, descriptionWidth);
        return (int)Math.Ceiling(Math.Max(28f, textSize.Height + 10f));
    }

    private static void DrawRow(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, int top, int rowHeight, PurchasePrintItemDto item, System.Drawing.Font font, System.Drawing.Brush textBrush, string currency)
    {
        var descriptionWidth = bounds.Width * 0.40f;
        var qtyWidth = bounds.Width * 0.14f;
        var priceWidth = bounds.Width * 0.20f;
        var subtotalWidth = bounds.Width * 0.26f;

        graphics.DrawString(BuildProductLabel(item), font, textBrush, new System.Drawing.RectangleF(bounds.Left + 8f, top, descriptionWidth - 12f, rowHeight));
        graphics.DrawString(BuildQuantityLabel(item), font, textBrush, new System.Drawing.RectangleF(bounds.Left + descriptionWidth, top, qtyWidth - 8f, rowHeight), PrintStringFormats.Right);
        graphics.DrawString(PrintValueFormatter.Money(currency, item.UnitPrice), font, textBrush, new System.Drawing.RectangleF(bounds.Left + descriptionWidth + qtyWidth, top, priceWidth - 8f, rowHeight), PrintStringFormats.Right);
        graphics.DrawString(PrintValueFormatter.Money(currency, item.Subtotal), font, textBrush, new System.Drawing.RectangleF(bounds.Right - subtotalWidth, top, subtotalWidth - 8f, rowHeight), PrintStringFormats.Right);
    }

    /// <summary>
    /// Splits the width 50/50 between label and value and advances 22 units per line. It serves
    /// both the header payment summary and the totals block.
    /// </summary>
    private static int DrawSummaryLine(
        System.Drawing.Graphics graphics,
        float left,
        float width,
        int top,
        string label,
        string value,
        System.Drawing.Font bodyFont,
        System.Drawing.Font labelFont,
        System.Drawing.Brush brush,
        bool emphasizeValue = false)
    {
        var font = emphasizeValue ? labelFont : bodyFont;
        graphics.DrawString($"{label}:", labelFont, brush, new System.Drawing.RectangleF(left, top, width * 0.5f, 18f), PrintStringFormats.Right);
        graphics.DrawString(value, font, brush, new System.Drawing.RectangleF(left + width * 0.5f, top, width * 0.5f, 18f), PrintStringFormats.Right);
        return top + 22;
    }

    /// <summary>
    /// The name falls back to "Product". A SKU starts a second line, and batch and expiry are
    /// appended with " / ". Name "Rice", SKU "R1" and batch "B7" give "Rice", then "SKU: R1 /
    /// Batch: B7". With no SKU, the batch stays on the first line: "Rice / Batch: B7".
    /// </summary>
    private static string BuildProductLabel(PurchasePrintItemDto item)
    {
        var label = PrintValueFormatter.Fallback(item.ProductName, "Product");
        if (!string.IsNullOrWhiteSpace(item.Sku))
        {
            label += Environment.NewLine + "SKU: " + item.Sku.Trim();
        }

        if (!string.IsNullOrWhiteSpace(item.BatchNumber))
        {
            label += " / Batch: " + item.BatchNumber.Trim();
        }

        if (!string.IsNullOrWhiteSpace(item.ExpiryDate))
        {
            label += " / Exp: " + item.ExpiryDate.Trim();
        }

        return label;
    }

    /// <summary>
    /// The quantity text comes from PrintValueFormatter.Quantity, with the trimmed unit name
    /// appended after a space when present: 5 and "bags" give "5 bags".
    /// </summary>
    private static string BuildQuantityLabel(PurchasePrintItemDto item)
    {
        var label = PrintValueFormatter.Quantity(item.Quantity);
        if (!string.IsNullOrWhiteSpace(item.UnitName))
        {
            label += " " + item.UnitName.Trim();
        }

        return label;
    }

    /// <summary>
    /// Underscores and hyphens become spaces, and the text is lowercased before title-casing
    /// because ToTitleCase leaves all-capital words unchanged. "PARTIALLY_PAID" becomes "Partially
    /// Paid", and a blank value title-cases the fallback.
    /// </summary>
    private static string Humanize(string value, string fallback)
    {
        var text = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim().Replace('_', ' ').Replace('-', ' ');
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text.ToLowerInvariant());
    }
}

/// <summary>
/// Turns payload values into display strings. Blank input gets a stated fallback, and any value
/// that is used is trimmed.
/// </summary>
internal static class PrintValueFormatter
{
    /// <summary>
    /// A blank or whitespace-only symbol falls back to the default naira sign.
    /// </summary>
    public static string CurrencySymbol(string symbol)
    {
        if (!string.IsNullOrWhiteSpace(symbol))
        {
            return symbol.Trim();
        }

        return "₦";
    }

    /// <summary>
    /// A symbol containing 'â' or '?' is replaced by the same default that CurrencySymbol returns.
    /// The amount uses N2 under the current culture, because the interpolation passes no culture.
    /// For example, "₦" and 1234.5 give "₦1,234.50" when the culture groups with commas.
    /// </summary>
    public static string Money(string currencySymbol, decimal amount)
    {
        if (currencySymbol.Contains('â') || currencySymbol.Contains('?'))
        {
            currencySymbol = "₦";
        }

        return $"{currencySymbol}{amount:N2}";
    }

    /// <summary>
    /// Whole numbers drop their decimals and other values keep two, using invariant separators: 3
    /// gives "3", 2.5 gives "2.50" and 1234 gives "1,234".
    /// </summary>
    public static string Quantity(decimal quantity)
    {
        return quantity == Math.Truncate(quantity)
            ? quantity.ToString("N0", CultureInfo.InvariantCulture)
            : quantity.ToString("N2", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The value is parsed with the invariant culture first, treating times without a zone as
    /// local, then with the current culture. Text that neither can parse is returned unchanged, and
    /// null becomes an empty string, so the date line never fails.
    /// </summary>
    public static string DisplayDate(string value, string format)
    {
        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var parsed) || DateTime.TryParse(value, out parsed))
        {
            return parsed.ToString(format, CultureInfo.InvariantCulture);
        }

        return value ?? string.Empty;
    }

    /// <summary>
    /// A receipt header takes priority over the company name, and the literal default is used only
    /// when both are blank.
    /// </summary>
    public static string HeaderTitle(SalePrintSettingsDto settings)
    {
        if (!string.IsNullOrWhiteSpace(settings.ReceiptHeader))
        {
            return settings.ReceiptHeader.Trim();
        }

        if (!string.IsNullOrWhiteSpace(settings.CompanyName))
        {
            return settings.CompanyName.Trim();
        }

        return "Telretor";
    }

    /// <summary>
    /// A value that is used is trimmed, while the fallback is returned exactly as given.
    /// </summary>
    public static string Fallback(string value, string fallback)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            return value.Trim();
        }

        return fallback;
    }

    /// <summary>
    /// Joins the trimmed footer and powered-by text with a newline, leaving out blank parts. Both
    /// blank gives an empty string.
    /// </summary>
    public static string Footer(string footer, string poweredBy)
    {
        var lines = new List<string>();
        if (!string.IsNullOrWhiteSpace(footer))
        {
            lines.Add(footer.Trim());
        }

        if (!string.IsNullOrWhiteSpace(poweredBy))
        {
            var poweredValue = poweredBy.Trim();
            // The powered-by text is skipped when either string contains the other, ignoring case.
            // For example, a footer "Thanks, see you again" and a powered-by value "THANKS" give
            // one line only.
            if (!lines.Any(existing => existing.Equals(poweredValue, StringComparison.OrdinalIgnoreCase) ||
                                       existing.Contains(poweredValue, StringComparison.OrdinalIgnoreCase) ||
                                       poweredValue.Contains(existing, StringComparison.OrdinalIgnoreCase)))
            {
                lines.Add(poweredValue);
            }
        }

        return string.Join(Environment.NewLine, lines);
    }
}

/// <summary>
/// Alignment presets for DrawString calls. Each property builds a new StringFormat on every access,
/// so one caller's changes never reach another.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class PrintStringFormats
{
    /// <summary>
    /// Centred horizontally, top-aligned, with an ellipsis when the text overflows its box.
    /// </summary>
    public static System.Drawing.StringFormat Center => new()
    {
        Alignment = System.Drawing.StringAlignment.Center,
        LineAlignment = System.Drawing.StringAlignment.Near,
        Trimming = System.Drawing.StringTrimming.EllipsisCharacter
    };

    /// <summary>
    /// Centred with no trimming set, so long text such as the two-line footer wraps within its
    /// rectangle.
    /// </summary>
    public static System.Drawing.StringFormat CenterWrap => new()
    {
        Alignment = System.Drawing.StringAlignment.Center,
        LineAlignment = System.Drawing.StringAlignment.Near
    };

    /// <summary>
    /// Right-aligned (Far) and top-aligned with an ellipsis, used for every numeric column and for
    /// the header details box.
    /// </summary>
    public static System.Drawing.StringFormat Right => new()
    {
        Alignment = System.Drawing.StringAlignment.Far,
        LineAlignment = System.Drawing.StringAlignment.Near,
        Trimming = System.Drawing.StringTrimming.EllipsisCharacter
    };
}
