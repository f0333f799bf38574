/*
 * Renders a ReportPrintDocument through System.Drawing printing on Windows, either straight to a
 * printer or inside a WinForms preview dialog. Both paths build the document with CreateDocument,
 * which validates the chosen printer and attaches an A4ReportRenderer's page events. The preview
 * runs on a dedicated STA thread that the caller blocks on, and any exception from that thread is
 * rethrown to the caller. The preview toolbar's built-in print items are hidden and replaced by a
 * button that first opens a print dialog.
 */
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows.Forms;
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;

namespace Telretor.Desktop.Infrastructure.Services;

[SupportedOSPlatform("windows")]
internal static partial class NativeReportPrinter
{
    /// <summary>
    /// StandardPrintController prints without the default progress dialog. Disposing the document
    /// detaches it once printing returns.
    /// </summary>
    public static void Print(ReportPrintDocument report, string documentName, WorkstationPrinterProfile? profile)
    {
        using var document = CreateDocument(report, documentName, profile);
        document.PrintController = new StandardPrintController();
        document.Print();
    }

    /// <summary>
    /// WinForms dialogs need a single-threaded apartment, so the preview runs on its own STA
    /// thread. The event is set in finally, so the caller is always released, whether the dialog
    /// closes normally or throws. A captured exception is rethrown on the calling thread.
    /// </summary>
    public static void ShowPreview(ReportPrintDocument report, string documentName, WorkstationPrinterProfile? profile)
    {
        System.Exception? previewException = null;
        using var completed = new ManualResetEventSlim(false);
        var thread = new Thread(() =>
        {
            try
            {
                ShowPreviewCore(report, documentName, profile);
            }
            catch (System.Exception exception)
            {
                previewException = exception;
            }
            finally
            {
                completed.Set();
            }
        });

        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        completed.Wait();
        if (previewException is not null)
        {
            throw previewException;
        }
    }

    /// <summary>
    /// A null or blank profile printer name selects the system default. If the resulting settings
    /// are invalid, the exception message distinguishes "no printer at all" from "the named printer
    /// is unavailable". Margins and paper size are in hundredths of an inch, so 827 by 1169 is A4
    /// at 8.27 by 11.69 inches, printed landscape with 0.42 inch margins.
    /// </summary>
    private static PrintDocument CreateDocument(ReportPrintDocument report, string documentName, WorkstationPrinterProfile? profile)
    {
        var selectedPrinter = profile?.PrinterName?.Trim();
        var printerSettings = string.IsNullOrWhiteSpace(selectedPrinter)
            ? new PrinterSettings()
            : new PrinterSettings { PrinterName = selectedPrinter };

        if (!printerSettings.IsValid)
        {
            throw new DesktopApiException(string.IsNullOrWhiteSpace(selectedPrinter)
                ? "No Windows printer is available. Pair or install a printer first, then try printing again."
                : $"The selected printer '{selectedPrinter}' is not available. Reconnect it or choose another Windows printer.");
        }

        var document = new PrintDocument
        {
            PrinterSettings = printerSettings,
            DocumentName = documentName,
            DefaultPageSettings =
            {
                Margins = new Margins(42, 42, 42, 42),
                Landscape = true,
                PaperSize = new PaperSize("A4", 827, 1169),
            },
        };

        // The renderer's handlers run when printing or preview generation starts, so each document
        // gets its own renderer.
        var renderer = new A4ReportRenderer(report);
        document.BeginPrint += renderer.BeginPrint;
        document.PrintPage += renderer.PrintPage;
        document.EndPrint += renderer.EndPrint;
        return document;
    }

    private static void ShowPreviewCore(ReportPrintDocument report, string documentName, WorkstationPrinterProfile? profile)
    {
        using var document = CreateDocument(report, documentName, profile);
        using var dialog = new PrintPreviewDialog
        {
            Document = document,
            UseAntiAlias = true,
            Width = 1180,
            Height = 860,
            Text = documentName,
            StartPosition = FormStartPosition.CenterScreen,
            WindowState = FormWindowState.Maximized,
        };

        // The toolbar is adjusted when the dialog loads. Zoom 1 shows the page at 100 percent.
        dialog.Load += (_, _) => ConfigurePreviewToolbar(dialog, document);
        dialog.PrintPreviewControl.Zoom = 1d;
        dialog.ShowDialog();
    }

    /// <summary>
    /// Hides every toolbar item whose text or tooltip contains "Print", ignoring case, then inserts
    /// a custom Print button at the front. The name check prevents a second button from being added
    /// when the toolbar is configured again. Returns silently when no ToolStrip is found.
    /// </summary>
    private static void ConfigurePreviewToolbar(PrintPreviewDialog dialog, PrintDocument document)
    {
        var toolStrip = FindChildControl<ToolStrip>(dialog);
        if (toolStrip is null)
        {
            return;
        }

        foreach (ToolStripItem item in toolStrip.Items)
        {
            var text = item.Text ?? string.Empty;
            var tip = item.ToolTipText ?? string.Empty;
            if (text.Contains("Print", StringComparison.OrdinalIgnoreCase)
                || tip.Contains("Print", StringComparison.OrdinalIgnoreCase))
            {
                item.Visible = false;
            }
        }

        if (toolStrip.Items.OfType<ToolStripItem>().Any(item => string.Equals(item.Name, "TelretorPrintButton", StringComparison.Ordinal)))
        {
            return;
        }

        var printButton = new ToolStripButton("Print")
        {
            Name = "TelretorPrintButton",
            DisplayStyle = ToolStripItemDisplayStyle.Text,
        };
        printButton.Click += (_, _) => ShowPrintDialogAndPrint(dialog, document);
        toolStrip.Items.Insert(0, printButton);
    }

    /// <summary>
    /// Cancelling the dialog prints nothing. On OK, the printer and page range the user chose (some
    /// pages are allowed) replace the document's settings, and printing then proceeds without the
    /// progress dialog.
    /// </summary>
    private static void ShowPrintDialogAndPrint(IWin32Window owner, PrintDocument document)
    {
        using var dialog = new PrintDialog
        {
            AllowSomePages = true,
            UseEXDialog = true,
            Document = document,
        };

        if (dialog.ShowDialog(owner) != DialogResult.OK)
        {
            return;
        }

        document.PrinterSettings = dialog.PrinterSettings;
        document.PrintController = new StandardPrintController();
        document.Print();
    }
}
