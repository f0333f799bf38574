namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// Which of the three report tables (primary, secondary, tertiary) a header or print table is for.
/// </summary>
public enum ReportTableKind
{
    Primary,
    Secondary,
    Tertiary,
}
