/*
 * Prints a purchase order on A4 portrait to a Windows printer, either straight to the printer or
 * through a preview window. CreateDocument picks the printer from the workstation profile, throws
 * a readable DesktopApiException when that printer cannot be used, and hooks an
 * A4PurchaseOrderRenderer to the document's print events. ShowPreview runs the preview dialog on
 * its own STA thread, blocks the caller until the dialog closes and rethrows any error from that
 * thread. In the preview, the built-in print buttons are hidden and replaced with one that asks
 * for printer settings before printing.
 */
using System.Drawing.Printing;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows.Forms;
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Infrastructure.Services;

[SupportedOSPlatform("windows")]
internal static partial class NativePurchasePrinter
{
    public static void Print(PurchasePrintPayload payload, string reference, WorkstationPrinterProfile? profile)
    {
        using var document = CreateDocument(payload, reference, profile);
        // StandardPrintController sends the pages without the progress dialog that Windows Forms
        // shows by default.
        document.PrintController = new StandardPrintController();
        document.Print();
    }

    public static void ShowPreview(PurchasePrintPayload payload, string reference, WorkstationPrinterProfile? profile)
    {
        // Written by the preview thread and read here only after completed is set, so the caller
        // gets the failure.
        Exception? previewException = null;
        using var completed = new ManualResetEventSlim(false);
        var thread = new Thread(() =>
        {
            try
            {
                ShowPreviewCore(payload, reference, profile);
            }
            catch (Exception ex)
            {
                previewException = ex;
            }
            finally
            {
                completed.Set();
            }
        });
        // Windows Forms dialogs need a single-threaded apartment.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        completed.Wait();
        if (previewException is not null)
        {
            throw previewException;
        }
    }

    private static PrintDocument CreateDocument(PurchasePrintPayload payload, string reference, WorkstationPrinterProfile? profile)
    {
        var printerName = profile?.PrinterName?.Trim();
        // A blank or missing name uses a plain PrinterSettings, which points at the system default
        // printer.
        var printerSettings = !string.IsNullOrWhiteSpace(printerName)
            ? new PrinterSettings { PrinterName = printerName }
            : new PrinterSettings();

        // IsValid is false when the named printer is not installed or when there is no default
        // printer.
        if (!printerSettings.IsValid)
        {
            throw new DesktopApiException(
                string.IsNullOrWhiteSpace(printerName)
                    ? "No Windows printer is available. Pair or install a printer first, then try printing again."
                    : $"The selected printer '{printerName}' is not available. Reconnect it or choose another Windows printer.");
        }

        // Path-like characters become underscores in the job name; for example, "A/B:1" gives the
        // document name "PO_A_B_1".
        var safeReference = string.IsNullOrWhiteSpace(reference)
            ? "purchase-order"
            : reference.Replace('/', '_').Replace('\\', '_').Replace(':', '_');
        var document = new PrintDocument
        {
            PrinterSettings = printerSettings,
            DocumentName = $"PO_{safeReference}",
            DefaultPageSettings =
            {
                Margins = new Margins(45, 45, 45, 45),
                Landscape = false,
                PaperSize = new PaperSize("A4", 827, 1169)
            }
        };

        // The same renderer serves every print of this document, including printing from the
        // preview.
        var renderer = new A4PurchaseOrderRenderer(payload);
        document.BeginPrint += renderer.BeginPrint;
        document.PrintPage += renderer.PrintPage;
        document.EndPrint += renderer.EndPrint;
        return document;
    }

    private static void ShowPreviewCore(PurchasePrintPayload payload, string reference, WorkstationPrinterProfile? profile)
    {
        using var document = CreateDocument(payload, reference, profile);
        using var dialog = new PrintPreviewDialog
        {
            Document = document,
            Width = 1100,
            Height = 820,
            Text = document.DocumentName,
            StartPosition = FormStartPosition.CenterScreen,
            WindowState = FormWindowState.Maximized,
            UseAntiAlias = true
        };

        // The toolbar is changed when the dialog loads, before the user can click its buttons.
        dialog.Load += (_, _) => ConfigurePreviewToolbar(dialog, document);
        dialog.PrintPreviewControl.Zoom = 1;
        dialog.ShowDialog();
    }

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
            var tooltip = item.ToolTipText ?? string.Empty;
            // Hides every item whose text or tooltip mentions Print, ignoring case, which takes in
            // the dialog's own print button.
            if (text.Contains("Print", StringComparison.OrdinalIgnoreCase) ||
                tooltip.Contains("Print", StringComparison.OrdinalIgnoreCase))
            {
                item.Visible = false;
            }
        }

        // Keeps the custom button from being added a second time.
        if (toolStrip.Items.OfType<ToolStripItem>().Any(item => string.Equals(item.Name, "TelretorPrintButton", StringComparison.Ordinal)))
        {
            return;
        }

        var printButton = new ToolStripButton("Print")
        {
            Name = "TelretorPrintButton",
            DisplayStyle = ToolStripItemDisplayStyle.Text
        };
        printButton.Click += (_, _) => ShowPrintDialogAndPrint(dialog, document);
        toolStrip.Items.Insert(0, printButton);
    }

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

        // The chosen printer replaces the profile's printer for this print of the previewed
        // document.
        document.PrinterSettings = printDialog.PrinterSettings;
        document.PrintController = new StandardPrintController();
        document.Print();
    }
}
