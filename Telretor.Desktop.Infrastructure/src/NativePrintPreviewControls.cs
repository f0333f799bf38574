using System.Runtime.Versioning;
using System.Windows.Forms;

namespace Telretor.Desktop.Infrastructure.Services;

/// <summary>
/// Finds the first control of type T under a parent, searching depth first. The native printers
/// use it to reach the built-in toolbar of the WinForms print preview dialog.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class NativePrintPreviewControls
{
    public static T? FindChildControl<T>(Control parent)
        where T : Control
    {
        foreach (Control child in parent.Controls)
        {
            if (child is T match)
            {
                return match;
            }

            var nested = FindChildControl<T>(child);
            if (nested is not null)
            {
                return nested;
            }
        }

        return null;
    }
}

internal static partial class NativeSalePrinter
{
    private static T? FindChildControl<T>(Control parent)
        where T : Control => NativePrintPreviewControls.FindChildControl<T>(parent);
}

internal static partial class NativePurchasePrinter
{
    private static T? FindChildControl<T>(Control parent)
        where T : Control => NativePrintPreviewControls.FindChildControl<T>(parent);
}

internal static partial class NativeReportPrinter
{
    private static T? FindChildControl<T>(Control parent)
        where T : Control => NativePrintPreviewControls.FindChildControl<T>(parent);
}
