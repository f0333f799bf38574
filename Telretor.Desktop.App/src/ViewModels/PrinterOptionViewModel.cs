using Telretor.Desktop.Core.Models;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// One installed printer in the workstation settings list; values are fixed at construction.
/// </summary>
public sealed class PrinterOptionViewModel
{
    public PrinterOptionViewModel(PrinterDeviceOption printer)
    {
        PrinterName = printer.PrinterName;
        DisplayName = printer.DisplayName;
        IsDefault = printer.IsDefault;
        Summary = printer.Summary;
    }

    /// <summary>
    /// The name the operating system knows the printer by; saved in the printer profile.
    /// </summary>
    public string PrinterName { get; }

    public string DisplayName { get; }

    public bool IsDefault { get; }

    public string Summary { get; }

    public override string ToString() => DisplayName;
}
