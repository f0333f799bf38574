/*
 * Represents one category choice in a product filter, with selection state and brushes that
 * callers set and bindings observe through SetProperty.
 */
using Avalonia.Media;

namespace Telretor.Desktop.App.ViewModels;

public sealed class ProductCategoryFilterViewModel : ViewModelBase
{
    private IBrush _backgroundBrush = Brushes.Transparent;
    private IBrush _foregroundBrush = Brushes.Black;
    private IBrush _borderBrush = Brushes.Transparent;
    private bool _isSelected;

    /// <summary>
    /// An instance created without Name or Id reads as "All Categories" with a null Id.
    /// </summary>
    public string Name { get; init; } = "All Categories";
    public int? Id { get; init; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public IBrush BackgroundBrush
    {
        get => _backgroundBrush;
        set => SetProperty(ref _backgroundBrush, value);
    }

    public IBrush ForegroundBrush
    {
        get => _foregroundBrush;
        set => SetProperty(ref _foregroundBrush, value);
    }

    public IBrush BorderBrush
    {
        get => _borderBrush;
        set => SetProperty(ref _borderBrush, value);
    }

    /// <summary>
    /// Gives the name to controls that render the item as text.
    /// </summary>
    public override string ToString() => Name;
}
