namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// One entry of a fixed choice list (filters, page sizes, units, languages): the stored value and
/// the text shown for it.
/// </summary>
public sealed class CatalogOptionViewModel
{
    public CatalogOptionViewModel(string value, string label)
    {
        Value = value;
        Label = label;
    }

    public string Value { get; }

    public string Label { get; }

    public override string ToString() => Label;
}
