/*
 * Lays out a tabular report on printed pages with GDI+. Every page gets a header, the first page
 * also gets summary metric cards, and then come each table's title, column header and rows, and a
 * footer with the page number. The three public methods match the PrintDocument event signatures.
 * BeginPrint resets the cursor fields, and each PrintPage call draws one page, resuming at the
 * table and row where the previous call stopped and setting HasMorePages to ask for another call.
 * Column widths and row heights come from the same helpers wherever they are needed, so header
 * cells, measured rows and drawn rows line up.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.Versioning;
using Telretor.Desktop.Core.Models;

namespace Telretor.Desktop.Infrastructure.Services;

[SupportedOSPlatform("windows")]
internal sealed class A4ReportRenderer
{
    /// <summary>
    /// The report being printed; it is only read here, never changed.
    /// </summary>
    private readonly ReportPrintDocument _report;
    /// <summary>
    /// Cursor shared across PrintPage calls: _tableIndex is the table to continue with and
    /// _rowIndex the next row inside it, so a page break resumes at the first row not yet drawn.
    /// </summary>
    private int _tableIndex;
    private int _rowIndex;
    /// <summary>
    /// Counts PrintPage calls in the current job; page 1 gets the metric cards, and the footer
    /// shows this number.
    /// </summary>
    private int _pageNumber;

    public A4ReportRenderer(ReportPrintDocument report)
    {
        _report = report;
    }

    /// <summary>
    /// Resets the cursor and page counter so that a second print of the same document, such as
    /// printing after a preview, starts again at the first table and page 1.
    /// </summary>
    public void BeginPrint(object? sender, PrintEventArgs e)
    {
        _tableIndex = 0;
        _rowIndex = 0;
        _pageNumber = 0;
    }

    public void EndPrint(object? sender, PrintEventArgs e)
    {
    }

    public void PrintPage(object? sender, PrintPageEventArgs e)
    {
        // Incremented before the null check, so a page without Graphics still uses up a page
        // number.
        _pageNumber++;

        if (e.Graphics is null)
        {
            // Without a Graphics there is nothing to draw onto, so the job ends here.
            e.HasMorePages = false;
            return;
        }

        var graphics = e.Graphics;
        // For a printer, Display units are hundredths of an inch, the same unit as MarginBounds,
        // so every fixed offset below is in hundredths of an inch.
        graphics.PageUnit = GraphicsUnit.Display;
        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

        // Fonts, brushes and pens are created and disposed on every page; the helpers only borrow
        // them.
        using var titleFont = new Font("Segoe UI", 18, FontStyle.Bold);
        using var reportTitleFont = new Font("Segoe UI", 16, FontStyle.Bold);
        using var sectionFont = new Font("Segoe UI", 10, FontStyle.Bold);
        using var bodyFont = new Font("Segoe UI", 9.4f, FontStyle.Regular);
        using var bodyBoldFont = new Font("Segoe UI", 9.4f, FontStyle.Bold);
        using var smallFont = new Font("Segoe UI", 8.2f, FontStyle.Regular);
        using var textBrush = new SolidBrush(Color.FromArgb(15, 23, 42));
        using var mutedBrush = new SolidBrush(Color.FromArgb(91, 104, 124));
        using var primaryBrush = new SolidBrush(Color.FromArgb(212, 65, 7));
        using var primarySoftBrush = new SolidBrush(Color.FromArgb(255, 244, 237));
        using var cardFill = new SolidBrush(Color.FromArgb(248, 250, 252));
        using var headerFill = new SolidBrush(Color.White);
        using var borderPen = new Pen(Color.FromArgb(218, 225, 233), 1f);
        using var rulePen = new Pen(Color.FromArgb(199, 210, 221), 1f);

        var bounds = e.MarginBounds;
        // The header takes 116 units: 78 for the company and title block, 14 after the rule and 24
        // for the subtitle line, so top comes back as bounds.Top + 116.
        var top = DrawHeader(graphics, bounds, titleFont, reportTitleFont, bodyFont, smallFont, textBrush, mutedBrush, primaryBrush, rulePen);

        if (_pageNumber == 1)
        {
            top = DrawMetrics(graphics, bounds, top + 16, sectionFont, smallFont, bodyBoldFont, textBrush, mutedBrush, primaryBrush, primarySoftBrush, headerFill, borderPen);
        }

        top += 14;
        // Content must stay above this limit, which leaves 8 units between the last row and the
        // footer rule at bounds.Bottom - 30.
        var footerLimit = bounds.Bottom - 38;
        // The first page already holds the summary cards, so a row that does not fit there still
        // moves on to the next page.
        var pageHasContent = _pageNumber == 1;

        while (_tableIndex < _report.Tables.Count)
        {
            var table = _report.Tables[_tableIndex];
            // Before a table title is drawn, the page must have 74 units free for a table not yet
            // started, or 60 for a table continued from an earlier page. Otherwise the page is
            // closed and the same table resumes on the next page.
            var requiredHeight = (_rowIndex == 0 ? 44 : 30) + 30;

            if (top + requiredHeight > footerLimit)
            {
                DrawFooter(graphics, bounds, smallFont, mutedBrush, rulePen);
                e.HasMorePages = true;
                return;
            }

            // Drawn on every page the table appears on, so a continued table repeats its title and
            // column header.
            top = DrawTableTitleAndHeader(graphics, bounds, top, table, sectionFont, smallFont, textBrush, mutedBrush, cardFill, rulePen);

            if (table.Rows.Count == 0)
            {
                // A table without rows still gets its title, its header and a placeholder line,
                // and then counts as done.
                top = DrawEmptyRow(graphics, bounds, top, bodyFont, mutedBrush, rulePen);
                pageHasContent = true;
                _tableIndex++;
                _rowIndex = 0;
                top += 18;
                continue;
            }

            while (_rowIndex < table.Rows.Count)
            {
                var row = table.Rows[_rowIndex];
                // Measured with the same width split that DrawReportRow uses, so the measured
                // height matches the drawn cell boxes.
                var rowHeight = MeasureReportRowHeight(graphics, table, row, bodyFont, bounds.Width);
                // A row is never split across pages. A row that does not fit even as the first row
                // on a page is drawn cut off at the footer, since a new page would not help.
                if (top + rowHeight > footerLimit && pageHasContent)
                {
                    DrawFooter(graphics, bounds, smallFont, mutedBrush, rulePen);
                    e.HasMorePages = true;
                    return;
                }

                // Only shrinks the height in the oversized case described above; a row that fits
                // keeps its measured height.
                rowHeight = Math.Min(rowHeight, footerLimit - top);
                DrawReportRow(graphics, bounds, top, rowHeight, table, row, bodyFont, textBrush, mutedBrush, rulePen);
                top += rowHeight;
                // Advanced only after the row is drawn, so a page break leaves _rowIndex on the
                // first row not yet printed.
                _rowIndex++;
                pageHasContent = true;
            }

            _tableIndex++;
            _rowIndex = 0;
            top += 20;
        }

        // Reached only once every table is drawn, so this page is the last one.
        DrawFooter(graphics, bounds, smallFont, mutedBrush, rulePen);
        e.HasMorePages = false;
    }

    private int DrawHeader(
        Graphics graphics,
        Rectangle bounds,
        Font titleFont,
        Font reportTitleFont,
        Font bodyFont,
        Font smallFont,
        Brush textBrush,
        Brush mutedBrush,
        Brush primaryBrush,
        Pen rulePen)
    {
        var top = bounds.Top;
        // A blank or whitespace company name falls back to a fixed name.
        var companyName = string.IsNullOrWhiteSpace(_report.CompanyName)
            ? "Telretor"
            : _report.CompanyName.Trim();

        graphics.DrawString(
            companyName,
            titleFont,
            textBrush,
            new RectangleF(bounds.Left, top, bounds.Width * 0.48f, 30));
        graphics.DrawString(
            _report.CompanyAddress,
            smallFont,
            mutedBrush,
            new RectangleF(bounds.Left, top + 32, bounds.Width * 0.48f, 18));
        graphics.DrawString(
            _report.CompanyPhone,
            smallFont,
            mutedBrush,
            new RectangleF(bounds.Left, top + 50, bounds.Width * 0.48f, 18));

        // The left and right blocks each take 48% of the width, leaving a 4% gap between them; the
        // right block's text is right-aligned.
        var rightRect = new RectangleF(bounds.Left + bounds.Width * 0.52f, top, bounds.Width * 0.48f, 74);
        graphics.DrawString("REPORT", smallFont, primaryBrush, new RectangleF(rightRect.Left, top, rightRect.Width, 18), PrintStringFormats.Right);
        graphics.DrawString(_report.Title, reportTitleFont, textBrush, new RectangleF(rightRect.Left, top + 18, rightRect.Width, 28), PrintStringFormats.Right);
        graphics.DrawString(_report.GeneratedAt, bodyFont, mutedBrush, new RectangleF(rightRect.Left, top + 48, rightRect.Width, 18), PrintStringFormats.Right);

        top += 78;
        graphics.DrawLine(rulePen, bounds.Left, top, bounds.Right, top);
        top += 14;

        // Shows the Subtitle when it has text, otherwise the workspace and branch names joined by
        // a slash.
        var dateRange = !string.IsNullOrWhiteSpace(_report.Subtitle)
            ? _report.Subtitle
            : $"{_report.WorkspaceName} / {_report.BranchName}";

        graphics.DrawString(dateRange, bodyFont, mutedBrush, new RectangleF(bounds.Left, top, bounds.Width * 0.66f, 20));
        graphics.DrawString(
            $"Generated by: {_report.GeneratedBy}",
            bodyFont,
            mutedBrush,
            new RectangleF(bounds.Left + bounds.Width * 0.66f, top, bounds.Width * 0.34f, 20),
            PrintStringFormats.Right);

        return top + 24;
    }

    /// <summary>
    /// Draws one card per metric in a grid and returns the y just below the last row of cards. With
    /// no metrics nothing is drawn, not even the heading, and top comes back unchanged.
    /// </summary>
    private int DrawMetrics(
        Graphics graphics,
        Rectangle bounds,
        int top,
        Font sectionFont,
        Font bodyFont,
        Font bodyBoldFont,
        Brush textBrush,
        Brush mutedBrush,
        Brush primaryBrush,
        Brush primarySoftBrush,
        Brush cardFill,
        Pen borderPen)
    {
        if (_report.Metrics.Count == 0)
        {
            return top;
        }

        graphics.DrawString("Summary", sectionFont, textBrush, new RectangleF(bounds.Left, top, bounds.Width, 18));
        top += 26;

        // Cards are laid out in one to four columns. For example, with 6 metrics there are 4
        // columns, so the cards fill 2 rows, and on the 1085-unit landscape width each card is
        // (1085 - 42) / 4 = 260 units wide.
        var columns = Math.Min(4, Math.Max(1, _report.Metrics.Count));
        const int spacing = 14;
        var cardWidth = (bounds.Width - (spacing * (columns - 1))) / columns;
        var cardHeight = 72;

        for (var index = 0; index < _report.Metrics.Count; index++)
        {
            // Cards fill row by row: with 4 columns, the fifth metric (index 4) lands in row 1,
            // column 0.
            var row = index / columns;
            var col = index % columns;
            var left = bounds.Left + (col * (cardWidth + spacing));
            var currentTop = top + (row * (cardHeight + spacing));
            var rect = new RectangleF(left, currentTop, cardWidth, cardHeight);

            graphics.FillRectangle(cardFill, rect);
            graphics.DrawRectangle(borderPen, rect.X, rect.Y, rect.Width, rect.Height);
            // A 7-unit strip on the card's left edge, drawn over the card fill.
            graphics.FillRectangle(primarySoftBrush, new RectangleF(rect.X, rect.Y, 7, rect.Height));

            var metric = _report.Metrics[index];
            graphics.DrawString(metric.Label, bodyFont, mutedBrush, new RectangleF(rect.X + 18, rect.Y + 12, rect.Width - 28, 18));
            graphics.DrawString(metric.Value, bodyBoldFont, primaryBrush, new RectangleF(rect.X + 18, rect.Y + 34, rect.Width - 28, 24));
        }

        // For 6 metrics in 4 columns this gives 2 rows, so the return value is top + 2 * 72 + 1 *
        // 14 = top + 158.
        var rows = (int)Math.Ceiling(_report.Metrics.Count / (double)columns);
        return top + (rows * cardHeight) + ((rows - 1) * spacing);
    }

    /// <summary>
    /// Draws the table title, a 30-unit header band with a rule under it and the uppercased column
    /// names, and returns top + 62 as the y of the first row.
    /// </summary>
    private static int DrawTableTitleAndHeader(
        Graphics graphics,
        Rectangle bounds,
        int top,
        ReportPrintTable table,
        Font sectionFont,
        Font smallFont,
        Brush textBrush,
        Brush mutedBrush,
        Brush headerFill,
        Pen rulePen)
    {
        graphics.DrawString(table.Title, sectionFont, textBrush, new RectangleF(bounds.Left, top, bounds.Width, 20));
        top += 28;

        var headers = NormalizeHeaders(table);
        var columnWidths = ResolveColumnWidths(headers.Count, bounds.Width);
        graphics.FillRectangle(headerFill, new Rectangle(bounds.Left, top, bounds.Width, 30));
        graphics.DrawLine(rulePen, bounds.Left, top + 30, bounds.Right, top + 30);

        float x = bounds.Left;
        for (var index = 0; index < headers.Count; index++)
        {
            var width = columnWidths[index];
            // Columns from index 2 on are right-aligned. DrawReportRow uses the same rule, so each
            // header sits over its values.
            graphics.DrawString(
                headers[index].ToUpperInvariant(),
                smallFont,
                mutedBrush,
                new RectangleF(x + 8, top + 8, width - 12, 16),
                index >= 2 ? PrintStringFormats.Right : StringFormat.GenericDefault);
            x += width;
        }

        return top + 34;
    }

    /// <summary>
    /// Draws the centred no-data message and a rule, taking 42 units in all.
    /// </summary>
    private static int DrawEmptyRow(Graphics graphics, Rectangle bounds, int top, Font bodyFont, Brush mutedBrush, Pen rulePen)
    {
        graphics.DrawString("No data available for this report.", bodyFont, mutedBrush, new RectangleF(bounds.Left + 8, top + 8, bounds.Width - 16, 20), PrintStringFormats.Center);
        graphics.DrawLine(rulePen, bounds.Left, top + 38, bounds.Right, top + 38);
        return top + 42;
    }

    /// <summary>
    /// The height is the tallest measured cell plus 12 units, and never less than 28. Each cell is
    /// measured at its column width minus 12 units of padding. A cell that wraps into a
    /// 30-unit-high block gives 42, while single-line cells stay at 28. Values beyond the header
    /// count are not measured, since they are not drawn.
    /// </summary>
    private static int MeasureReportRowHeight(Graphics graphics, ReportPrintTable table, IReadOnlyList<string> row, Font font, int fullWidth)
    {
        var widths = ResolveColumnWidths(NormalizeHeaders(table).Count, fullWidth);
        var max = 28f;
        for (var index = 0; index < Math.Min(widths.Length, row.Count); index++)
        {
            // The 40-unit floor keeps MeasureString from wrapping into a very narrow or negative
            // width on tight columns.
            var size = graphics.MeasureString(row[index], font, Math.Max(40, (int)widths[index] - 12));
            max = Math.Max(max, size.Height + 12);
        }

        return (int)Math.Ceiling(max);
    }

    private static void DrawReportRow(
        Graphics graphics,
        Rectangle bounds,
        int top,
        int rowHeight,
        ReportPrintTable table,
        IReadOnlyList<string> row,
        Font font,
        Brush textBrush,
        Brush mutedBrush,
        Pen rulePen)
    {
        // One cell is drawn per header; a row shorter than the headers leaves the missing cells
        // blank.
        var headers = NormalizeHeaders(table);
        var widths = ResolveColumnWidths(headers.Count, bounds.Width);
        float x = bounds.Left;

        for (var index = 0; index < headers.Count; index++)
        {
            var value = index < row.Count ? row[index] : string.Empty;
            // The last value in the row is drawn in the muted colour, whatever column it falls in.
            var brush = index == row.Count - 1 ? mutedBrush : textBrush;
            graphics.DrawString(
                value,
                font,
                brush,
                new RectangleF(x + 8, top + 7, widths[index] - 12, rowHeight - 8),
                index >= 2 ? PrintStringFormats.Right : StringFormat.GenericDefault);
            x += widths[index];
        }

        // The rule sits on the row's bottom edge, which is also the top of the next row.
        graphics.DrawLine(rulePen, bounds.Left, top + rowHeight, bounds.Right, top + rowHeight);
    }

    private void DrawFooter(Graphics graphics, Rectangle bounds, Font smallFont, Brush mutedBrush, Pen rulePen)
    {
        var footerTop = bounds.Bottom - 30;
        graphics.DrawLine(rulePen, bounds.Left, footerTop, bounds.Right, footerTop);
        footerTop += 8;

        var footerText = BuildFooterText();
        graphics.DrawString(footerText, smallFont, mutedBrush, new RectangleF(bounds.Left, footerTop, bounds.Width * 0.7f, 18));
        graphics.DrawString($"Page {_pageNumber}", smallFont, mutedBrush, new RectangleF(bounds.Left + (bounds.Width * 0.7f), footerTop, bounds.Width * 0.3f, 18), PrintStringFormats.Right);
    }

    /// <summary>
    /// Joins the footer text and the powered-by text with " | ". The powered-by text is skipped
    /// when the footer text already contains it, ignoring case, and a fixed default is used when
    /// neither has text.
    /// </summary>
    private string BuildFooterText()
    {
        var segments = new List<string>();
        if (!string.IsNullOrWhiteSpace(_report.FooterText))
        {
            segments.Add(_report.FooterText.Trim());
        }
        if (!string.IsNullOrWhiteSpace(_report.PoweredByText) &&
            !segments.Any(part => part.Contains(_report.PoweredByText, StringComparison.OrdinalIgnoreCase)))
        {
            segments.Add(_report.PoweredByText.Trim());
        }

        return segments.Count == 0
            ? "Telretor Desktop Report"
            : string.Join(" | ", segments);
    }

    /// <summary>
    /// A table without headers falls back to six default column names, which then get the
    /// six-column width split.
    /// </summary>
    private static IReadOnlyList<string> NormalizeHeaders(ReportPrintTable table)
    {
        if (table.Headers.Count > 0)
        {
            return table.Headers;
        }

        return new[] { "Item", "Detail", "Count / Qty", "Value", "Result", "Status" };
    }

    /// <summary>
    /// Returns one width per column, summing to fullWidth. The 6-column and 5-column cases use
    /// fixed fractions that each add up to 1.00; for 6 columns on a 1085-unit width the first
    /// column is 260.4 units. Zero or fewer columns give an empty array.
    /// </summary>
    private static float[] ResolveColumnWidths(int columnCount, int fullWidth)
    {
        if (columnCount <= 0)
        {
            return Array.Empty<float>();
        }

        if (columnCount == 6)
        {
            return
            [
                fullWidth * 0.24f,
                fullWidth * 0.22f,
                fullWidth * 0.13f,
                fullWidth * 0.15f,
                fullWidth * 0.16f,
                fullWidth * 0.10f
            ];
        }

        if (columnCount == 5)
        {
            return
            [
                fullWidth * 0.28f,
                fullWidth * 0.24f,
                fullWidth * 0.16f,
                fullWidth * 0.16f,
                fullWidth * 0.16f
            ];
        }

        // Any column count other than 5 or 6 gets equal widths. For example, 4 columns on the
        // 1085-unit landscape width are 271.25 units each.
        return Enumerable.Repeat((float)fullWidth / columnCount, columnCount).ToArray();
    }
}
