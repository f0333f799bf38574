/*
 * Presents a product with fixed fields set at creation and labels derived from them on each read.
 * The image preview is the only mutable state. SetImagePreview replaces it and notifies the two
 * flags that depend on it, so the view can switch between the image and the placeholder.
 */
using System.Globalization;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace Telretor.Desktop.App.ViewModels;

public sealed class ProductChoiceViewModel : ViewModelBase
{
    private Bitmap? _imagePreview;

    public int ProductId { get; init; }
    public int ProductUnitId { get; init; }
    public int? CategoryId { get; init; }
    public string CategoryName { get; init; } = "Uncategorized";
    public string Name { get; init; } = string.Empty;
    public string Sku { get; init; } = string.Empty;
    public string Barcode { get; init; } = string.Empty;
    public string? ImageUrl { get; init; }
    public decimal UnitPrice { get; init; }
    public decimal CostPrice { get; init; }
    public decimal StockQuantity { get; init; }
    /// <summary>
    /// Defaults to 10 when the creator supplies no minimum.
    /// </summary>
    public decimal MinimumStockLevel { get; init; } = 10m;
    public string UnitLabel { get; init; } = "pc";
    public string PriceDisplay { get; init; } = string.Empty;
    public string StatusText { get; init; } = "In stock";
    public IBrush StatusBackgroundBrush { get; init; } = Brushes.Transparent;
    public IBrush StatusForegroundBrush { get; init; } = Brushes.Black;
    public IBrush StockBrush { get; init; } = Brushes.Black;
    public bool IsPendingSync { get; init; }
    public string? PendingSyncQueueUuid { get; init; }

    public Bitmap? ImagePreview
    {
        get => _imagePreview;
        private set
        {
            if (SetProperty(ref _imagePreview, value))
            {
                RaisePropertyChanged(nameof(HasImagePreview));
                RaisePropertyChanged(nameof(ShowImagePlaceholder));
            }
        }
    }

    public bool HasImagePreview => ImagePreview is not null;

    public bool ShowImagePlaceholder => !HasImagePreview;

    public string PriceLabel => UnitPrice.ToString("N2", CultureInfo.InvariantCulture);

    /// <summary>
    /// Formats with the current culture, unlike PriceLabel and MinimumStockLabel, which use the
    /// invariant culture.
    /// </summary>
    public string StockLabel => $"{StockQuantity:N2} {UnitLabel}";

    public string MinimumStockLabel => MinimumStockLevel.ToString("N2", CultureInfo.InvariantCulture);

    /// <summary>
    /// Uses the selling price, not CostPrice: 4 units at 2.50 give 10.00.
    /// </summary>
    public decimal StockValue => UnitPrice * StockQuantity;

    public string CategoryLabel => string.IsNullOrWhiteSpace(CategoryName)
        ? "Uncategorized"
        : CategoryName;

    public string ProductMeta
    {
        get
        {
            // Example: SKU "A1" with barcode "123" gives "SKU / A1 / Barcode / 123"; with neither,
            // the label is "No SKU / No barcode".
            if (!string.IsNullOrWhiteSpace(Barcode))
            {
                return string.IsNullOrWhiteSpace(Sku)
                    ? $"Barcode / {Barcode}"
                    : $"SKU / {Sku} / Barcode / {Barcode}";
            }

            return string.IsNullOrWhiteSpace(Sku)
                ? "No SKU / No barcode"
                : $"SKU / {Sku}";
        }
    }

    public string InventoryRuleLabel => $"Selling unit / {UnitLabel}";

    /// <summary>
    /// Stock is shown as a whole number here, so fractional quantities are rounded.
    /// </summary>
    public string CompactMetaLabel => $"{UnitLabel} / Stock: {StockQuantity:N0}";

    public void SetImagePreview(Bitmap? preview)
    {
        ImagePreview = preview;
    }
}
