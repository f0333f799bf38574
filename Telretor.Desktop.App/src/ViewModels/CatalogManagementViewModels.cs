/*
 * Builds the display rows and editable form state for a catalog management screen: read-only rows
 * for categories and units, a product detail card, and composers for products, categories, units,
 * customers and stock adjustments. Row and detail objects copy API DTOs once, in a constructor or
 * factory, filling blank text with fixed fallbacks and picking status text and brushes from the
 * pending-sync flag and status value. Composers derive from ViewModelBase and send every setter
 * through SetProperty, so Reset and LoadFrom raise change notifications for bound fields. The
 * product composer and detail card hold a Bitmap preview fetched through DesktopImageLoader from
 * an image URL and an optional base URL.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// Immutable list row for one category; every value is normalised in the constructor, so the row
/// keeps no link to its DTO.
/// </summary>
public sealed class CatalogCategoryRowViewModel
{
    public CatalogCategoryRowViewModel(PosCategoryDto dto, WorkspaceThemePalette palette, bool isPendingSync = false, string? pendingSyncQueueUuid = null)
    {
        Id = dto.Id;
        // Blank names become "Untitled category" and blank slugs become "-", so bound cells never
        // show empty text.
        Name = string.IsNullOrWhiteSpace(dto.Name) ? "Untitled category" : dto.Name.Trim();
        Slug = string.IsNullOrWhiteSpace(dto.Slug) ? "-" : dto.Slug.Trim();
        Description = dto.Description?.Trim() ?? string.Empty;
        // Status is stored lower-cased with "active" as the default, so " Active " and "ACTIVE"
        // both compare equal to "active" below.
        StatusValue = string.IsNullOrWhiteSpace(dto.Status) ? "active" : dto.Status.Trim().ToLowerInvariant();
        ProductCount = dto.ProductCount;
        IsPendingSync = isPendingSync;
        PendingSyncQueueUuid = pendingSyncQueueUuid;
        // Pending sync outranks status: a pending row gets the info brushes whatever its status,
        // active gets success and any other status gets warning. Both brushes come from the
        // palette passed in, so they follow the caller's theme.
        StatusBackgroundBrush = IsPendingSync
            ? palette.SoftInfoBrush
            : string.Equals(StatusValue, "active", StringComparison.OrdinalIgnoreCase)
                ? palette.SoftSuccessBrush
                : palette.SoftWarningBrush;
        StatusForegroundBrush = IsPendingSync
            ? palette.InfoBrush
            : string.Equals(StatusValue, "active", StringComparison.OrdinalIgnoreCase)
                ? palette.SuccessBrush
                : palette.WarningBrush;
    }

    public int Id { get; }
    public string Name { get; }
    public string Slug { get; }
    public string Description { get; }
    public string DescriptionDisplay => string.IsNullOrWhiteSpace(Description) ? "No description" : Description;
    public string StatusValue { get; }
    public bool IsPendingSync { get; }
    public string? PendingSyncQueueUuid { get; }
    /// <summary>
    /// A pending row always reads "Pending sync"; otherwise the stored status is humanized, e.g.
    /// "out_of_stock" becomes "Out Of Stock".
    /// </summary>
    public string StatusText => IsPendingSync ? "Pending sync" : Humanize(StatusValue);
    public int ProductCount { get; }
    /// <summary>
    /// N0 uses the current culture and no decimals, so 1234 shows as "1,234" under an English
    /// culture.
    /// </summary>
    public string ProductCountDisplay => $"{ProductCount:N0}";
    public IBrush StatusBackgroundBrush { get; }
    public IBrush StatusForegroundBrush { get; }

    /// <summary>
    /// Underscores become spaces and the text is lower-cased before title-casing, because
    /// ToTitleCase leaves an all-uppercase word as it is; lowering first turns "IN_STOCK" into "In
    /// Stock".
    /// </summary>
    private static string Humanize(string? value)
    {
        var text = string.IsNullOrWhiteSpace(value) ? "active" : value.Replace('_', ' ').Trim();
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text.ToLowerInvariant());
    }
}

/// <summary>
/// Immutable option for a unit of measure, used as a list row and as a picker item; ToString
/// returns Label so a control with no template still shows "Name (Symbol)".
/// </summary>
public sealed class CatalogUnitOptionViewModel
{
    public CatalogUnitOptionViewModel(CatalogUnitDto dto, bool isPendingSync = false, string? pendingSyncQueueUuid = null)
    {
        Id = dto.Id;
        Name = dto.Name;
        Symbol = dto.Symbol;
        UnitTypeValue = dto.UnitType;
        ConversionFactor = dto.ConversionFactor;
        BaseUnitId = dto.BaseUnitId;
        IsActive = dto.IsActive;
        IsPendingSync = isPendingSync;
        PendingSyncQueueUuid = pendingSyncQueueUuid;
    }

    public int Id { get; }
    public string Name { get; }
    public string Symbol { get; }
    public string? UnitTypeValue { get; }
    public decimal ConversionFactor { get; }
    public int? BaseUnitId { get; }
    public bool IsActive { get; }
    public bool IsPendingSync { get; }
    public string? PendingSyncQueueUuid { get; }
    public string Label => Name + " (" + Symbol + ")";
    /// <summary>
    /// A null unit type reads as "general". The N2 here follows the current culture, so a factor of
    /// 1000 with type "weight" shows as "Weight / factor 1,000.00" under an English culture.
    /// </summary>
    public string MetaLabel => $"{CultureInfo.InvariantCulture.TextInfo.ToTitleCase((UnitTypeValue ?? "general").Replace('_', ' '))} / factor {ConversionFactor:N2}";
    /// <summary>
    /// Unlike MetaLabel, this lower-cases before title-casing, so "MASS_VOLUME" becomes "Mass
    /// Volume".
    /// </summary>
    public string TypeLabel => CultureInfo.InvariantCulture.TextInfo.ToTitleCase((UnitTypeValue ?? "general").Replace('_', ' ').ToLowerInvariant());
    /// <summary>
    /// Fixed to the invariant culture, so a factor of 0.5 always shows as "0.50", whatever the
    /// user's locale.
    /// </summary>
    public string ConversionFactorDisplay => ConversionFactor.ToString("N2", CultureInfo.InvariantCulture);
    /// <summary>
    /// Shows the base unit's numeric id, e.g. 12 shows as "12"; a null or non-positive id means
    /// this unit is itself a base unit.
    /// </summary>
    public string BaseUnitDisplay => BaseUnitId.HasValue && BaseUnitId.Value > 0
        ? BaseUnitId.Value.ToString("N0", CultureInfo.InvariantCulture)
        : "Base unit";
    public string StatusText => IsPendingSync ? "Pending sync" : IsActive ? "Active" : "Inactive";
    /// <summary>
    /// Each read builds a new brush from a fixed hex colour; like the category row, pending sync
    /// takes priority over the active flag.
    /// </summary>
    public IBrush StatusBackgroundBrush => IsPendingSync
        ? new SolidColorBrush(Color.Parse("#dbeafe"))
        : IsActive
            ? new SolidColorBrush(Color.Parse("#dcfce7"))
            : new SolidColorBrush(Color.Parse("#fef3c7"));
    public IBrush StatusForegroundBrush => IsPendingSync
        ? new SolidColorBrush(Color.Parse("#0284c7"))
        : IsActive
            ? new SolidColorBrush(Color.Parse("#15803d"))
            : new SolidColorBrush(Color.Parse("#b45309"));

    public override string ToString() => Label;
}

/// <summary>
/// Editable form state for creating or editing a product. Plain fields are public read-write; the
/// image fields have private setters and change only through SetImagePreview,
/// LoadRemotePreviewAsync, ClearImage, LoadFrom and Reset.
/// </summary>
public sealed class CatalogProductComposerViewModel : ViewModelBase
{
    private string _name = string.Empty;
    private string _sku = string.Empty;
    private string _barcode = string.Empty;
    private string _description = string.Empty;
    private int _categoryId;
    private int _baseUnitId;
    private string _itemType = "stock_item";
    private string _serialTrackingMode = "none";
    private string _genericName = string.Empty;
    private string _dosageForm = string.Empty;
    private string _fundingSource = string.Empty;
    private string _departmentName = string.Empty;
    private string _programName = string.Empty;
    private decimal _sellingPrice;
    private decimal _costPrice;
    private decimal _initialStock;
    /// <summary>
    /// Defaults here must match Reset, which restores the same values: minimum stock 10, inventory
    /// tracked, status "active", item type "stock_item" and serial mode "none".
    /// </summary>
    private decimal _minStockLevel = 10m;
    private bool _trackInventory = true;
    private bool _requiresBatch;
    private bool _allowDecimalQty;
    private bool _isControlled;
    private string _status = "active";
    private string _imageFileName = string.Empty;
    /// <summary>
    /// Encoded image chosen locally; it is null when the preview came from the server or was
    /// cleared.
    /// </summary>
    private string? _imageDataUrl;
    private Bitmap? _imagePreview;
    /// <summary>
    /// Set only by ClearImage, so the form can tell "remove the current image" apart from "no new
    /// image chosen".
    /// </summary>
    private bool _removeImage;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public string Sku
    {
        get => _sku;
        set => SetProperty(ref _sku, value);
    }

    public string Barcode
    {
        get => _barcode;
        set => SetProperty(ref _barcode, value);
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public int CategoryId
    {
        get => _categoryId;
        set => SetProperty(ref _categoryId, value);
    }

    public int BaseUnitId
    {
        get => _baseUnitId;
        set => SetProperty(ref _baseUnitId, value);
    }

    public string ItemType
    {
        get => _itemType;
        set => SetProperty(ref _itemType, value);
    }

    public string SerialTrackingMode
    {
        get => _serialTrackingMode;
        set => SetProperty(ref _serialTrackingMode, value);
    }

    public string GenericName
    {
        get => _genericName;
        set => SetProperty(ref _genericName, value);
    }

    public string DosageForm
    {
        get => _dosageForm;
        set => SetProperty(ref _dosageForm, value);
    }

    public string FundingSource
    {
        get => _fundingSource;
        set => SetProperty(ref _fundingSource, value);
    }

    public string DepartmentName
    {
        get => _departmentName;
        set => SetProperty(ref _departmentName, value);
    }

    public string ProgramName
    {
        get => _programName;
        set => SetProperty(ref _programName, value);
    }

    public decimal SellingPrice
    {
        get => _sellingPrice;
        set => SetProperty(ref _sellingPrice, value);
    }

    public decimal CostPrice
    {
        get => _costPrice;
        set => SetProperty(ref _costPrice, value);
    }

    public decimal InitialStock
    {
        get => _initialStock;
        set => SetProperty(ref _initialStock, value);
    }

    public decimal MinStockLevel
    {
        get => _minStockLevel;
        set => SetProperty(ref _minStockLevel, value);
    }

    public bool TrackInventory
    {
        get => _trackInventory;
        set => SetProperty(ref _trackInventory, value);
    }

    public bool RequiresBatch
    {
        get => _requiresBatch;
        set => SetProperty(ref _requiresBatch, value);
    }

    public bool AllowDecimalQty
    {
        get => _allowDecimalQty;
        set => SetProperty(ref _allowDecimalQty, value);
    }

    public bool IsControlled
    {
        get => _isControlled;
        set => SetProperty(ref _isControlled, value);
    }

    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    public string ImageFileName
    {
        get => _imageFileName;
        // HasImagePreview, ShowImagePlaceholder and ImageCaption have no fields of their own, so
        // this setter and the ImagePreview setter raise change events for them when the value
        // changes.
        private set
        {
            if (SetProperty(ref _imageFileName, value))
            {
                RaisePropertyChanged(nameof(HasImagePreview));
                RaisePropertyChanged(nameof(ShowImagePlaceholder));
                RaisePropertyChanged(nameof(ImageCaption));
            }
        }
    }

    public string? ImageDataUrl
    {
        get => _imageDataUrl;
        private set => SetProperty(ref _imageDataUrl, value);
    }

    public Bitmap? ImagePreview
    {
        get => _imagePreview;
        private set
        {
            if (SetProperty(ref _imagePreview, value))
            {
                RaisePropertyChanged(nameof(HasImagePreview));
                RaisePropertyChanged(nameof(ShowImagePlaceholder));
                RaisePropertyChanged(nameof(ImageCaption));
            }
        }
    }

    public bool RemoveImage
    {
        get => _removeImage;
        private set => SetProperty(ref _removeImage, value);
    }

    public bool HasImagePreview => ImagePreview is not null;

    public bool ShowImagePlaceholder => !HasImagePreview;

    /// <summary>
    /// With no preview it shows the upload hint; with a preview it shows the file name, or a
    /// generic line when the name is blank.
    /// </summary>
    public string ImageCaption => !HasImagePreview
        ? "PNG, JPG, GIF, or WEBP up to 5MB."
        : string.IsNullOrWhiteSpace(ImageFileName)
            ? "Image ready for this product."
            : ImageFileName;

    /// <summary>
    /// Used for a locally picked file: the new name, data URL and bitmap replace the old ones, and
    /// any pending removal is cancelled.
    /// </summary>
    public void SetImagePreview(string fileName, string? dataUrl, Bitmap? preview)
    {
        ImageFileName = fileName;
        ImageDataUrl = dataUrl;
        ImagePreview = preview;
        RemoveImage = false;
    }

    /// <summary>
    /// Awaits DesktopImageLoader and shows the label "Current product image" when a bitmap comes
    /// back; when none comes back the preview and name are both emptied. In both cases the local
    /// data URL is dropped and the removal flag cleared, so only a server image, or none, remains.
    /// </summary>
    public async Task LoadRemotePreviewAsync(string? imageUrl, string? baseUrl = null)
    {
        var preview = await DesktopImageLoader.TryLoadBitmapAsync(imageUrl, baseUrl);
        if (preview is null)
        {
            ImagePreview = null;
            ImageFileName = string.Empty;
        }
        else
        {
            ImagePreview = preview;
            ImageFileName = "Current product image";
        }

        ImageDataUrl = null;
        RemoveImage = false;
    }

    /// <summary>
    /// Empties the preview and sets RemoveImage to true; of the image methods in this class, only
    /// this one sets that flag.
    /// </summary>
    public void ClearImage()
    {
        ImageFileName = string.Empty;
        ImagePreview = null;
        ImageDataUrl = null;
        RemoveImage = true;
    }

    /// <summary>
    /// Copies a product into the form for editing. Null text becomes empty, and blank item type,
    /// serial mode and status fall back to the same defaults Reset uses.
    /// </summary>
    public void LoadFrom(CatalogProductDetailDto detail)
    {
        Name = detail.Name;
        Sku = detail.Sku ?? string.Empty;
        Barcode = detail.Barcode ?? string.Empty;
        Description = detail.Description ?? string.Empty;
        CategoryId = detail.CategoryId;
        BaseUnitId = detail.BaseUnitId;
        ItemType = string.IsNullOrWhiteSpace(detail.ItemType) ? "stock_item" : detail.ItemType;
        SerialTrackingMode = string.IsNullOrWhiteSpace(detail.SerialTrackingMode) ? "none" : detail.SerialTrackingMode;
        GenericName = detail.GenericName ?? string.Empty;
        DosageForm = detail.DosageForm ?? string.Empty;
        FundingSource = detail.FundingSource ?? string.Empty;
        DepartmentName = detail.DepartmentName ?? string.Empty;
        ProgramName = detail.ProgramName ?? string.Empty;
        SellingPrice = detail.SellingPrice;
        CostPrice = detail.CostPrice;
        // The product's current stock quantity fills the InitialStock field.
        InitialStock = detail.StockQuantity;
        MinStockLevel = detail.MinStockLevel;
        TrackInventory = detail.TrackInventory;
        RequiresBatch = detail.RequiresBatch;
        AllowDecimalQty = detail.AllowDecimalQty;
        IsControlled = detail.IsControlled;
        Status = string.IsNullOrWhiteSpace(detail.Status) ? "active" : detail.Status;
        // The image state is wiped at the end, so any preview has to be set after this call, e.g.
        // with LoadRemotePreviewAsync or SetImagePreview; one set before would be lost.
        ImageFileName = string.Empty;
        ImagePreview = null;
        ImageDataUrl = null;
        RemoveImage = false;
    }

    /// <summary>
    /// Returns every field to the defaults given in the field initializers, through the setters, so
    /// bound controls refresh.
    /// </summary>
    public void Reset()
    {
        Name = string.Empty;
        Sku = string.Empty;
        Barcode = string.Empty;
        Description = string.Empty;
        CategoryId = 0;
        BaseUnitId = 0;
        ItemType = "stock_item";
        SerialTrackingMode = "none";
        GenericName = string.Empty;
        DosageForm = string.Empty;
        FundingSource = string.Empty;
        DepartmentName = string.Empty;
        ProgramName = string.Empty;
        SellingPrice = 0m;
        CostPrice = 0m;
        InitialStock = 0m;
        MinStockLevel = 10m;
        TrackInventory = true;
        RequiresBatch = false;
        AllowDecimalQty = false;
        IsControlled = false;
        Status = "active";
        ImageFileName = string.Empty;
        ImageDataUrl = null;
        ImagePreview = null;
        RemoveImage = false;
    }
}

/// <summary>
/// Read-only product card built once through FromCatalogProduct or CreateAsync; its init-only
/// labels arrive already formatted, and the Display properties only add prefixes and fallbacks.
/// </summary>
public sealed class CatalogProductDetailViewModel : ViewModelBase
{
    public int ProductId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string CategoryLabel { get; init; } = "Uncategorized";
    public string BaseUnitLabel { get; init; } = "pc";
    public string ItemTypeLabel { get; init; } = "Stock Item";
    public string SerialTrackingLabel { get; init; } = "No serial tracking";
    public string PriceLabel { get; init; } = string.Empty;
    public string CostPriceLabel { get; init; } = string.Empty;
    public string StockLabel { get; init; } = string.Empty;
    public string MinimumStockLabel { get; init; } = string.Empty;
    public string StatusLabel { get; init; } = "Active";
    public string GenericName { get; init; } = string.Empty;
    public string DosageForm { get; init; } = string.Empty;
    public string FundingSource { get; init; } = string.Empty;
    public string DepartmentName { get; init; } = string.Empty;
    public string ProgramName { get; init; } = string.Empty;
    public string Sku { get; init; } = string.Empty;
    public string Barcode { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public bool TrackInventory { get; init; }
    public bool RequiresBatch { get; init; }
    public bool AllowDecimalQty { get; init; }
    public bool IsControlled { get; init; }
    public Bitmap? ImagePreview { get; init; }

    public bool HasImagePreview => ImagePreview is not null;

    public bool ShowImagePlaceholder => !HasImagePreview;

    public string GenericNameDisplay => LabelOrFallback("Generic", GenericName, "Not set");
    public string DosageFormDisplay => LabelOrFallback("Dosage", DosageForm, "Not set");
    public string FundingSourceDisplay => LabelOrFallback("Funding", FundingSource, "Not set");
    public string DepartmentNameDisplay => LabelOrFallback("Department", DepartmentName, "Not set");
    public string ProgramNameDisplay => LabelOrFallback("Program", ProgramName, "Not set");
    public string TrackInventoryDisplay => "Track inventory / " + (TrackInventory ? "Enabled" : "Disabled");
    public string RequiresBatchDisplay => "Requires batch / " + (RequiresBatch ? "Enabled" : "Disabled");
    public string AllowDecimalQtyDisplay => "Allow decimal quantity / " + (AllowDecimalQty ? "Enabled" : "Disabled");
    public string IsControlledDisplay => "Controlled item / " + (IsControlled ? "Enabled" : "Disabled");

    /// <summary>
    /// Fallback card built only from the list item when no full detail is at hand. Fields the list
    /// item lacks show "Pending sync" for unsynced products and "Available when online" otherwise,
    /// and the item type is always "Stock Item".
    /// </summary>
    public static CatalogProductDetailViewModel FromCatalogProduct(ProductChoiceViewModel product) => new()
    {
        ProductId = product.ProductId,
        Name = product.Name,
        CategoryLabel = product.CategoryLabel,
        BaseUnitLabel = product.UnitLabel,
        ItemTypeLabel = "Stock Item",
        SerialTrackingLabel = product.IsPendingSync ? "Pending sync" : "Available when online",
        PriceLabel = product.PriceDisplay,
        CostPriceLabel = product.IsPendingSync ? "Pending sync" : "Available when online",
        StockLabel = product.StockLabel,
        MinimumStockLabel = product.IsPendingSync ? "Pending sync" : "Available when online",
        StatusLabel = product.StatusText,
        Sku = product.Sku,
        Barcode = product.Barcode,
        Description = product.IsPendingSync
            ? "This product was saved on the desktop and is waiting to sync to the hosted workspace."
            : "Open this product online to see the full operational profile and image.",
        ImagePreview = product.ImagePreview,
    };

    /// <summary>
    /// Builds the card from full product detail, reusing the list item for category, price and unit
    /// labels; a null detail returns FromCatalogProduct without loading an image.
    /// </summary>
    public static async Task<CatalogProductDetailViewModel> CreateAsync(
        CatalogProductDetailDto? detail,
        ProductChoiceViewModel product,
        IEnumerable<CatalogUnitOptionViewModel> units,
        IEnumerable<CatalogOptionViewModel> itemTypes,
        IEnumerable<CatalogOptionViewModel> serialTrackingModes,
        string? baseUrl)
    {
        if (detail is null)
        {
            return FromCatalogProduct(product);
        }

        // The bitmap is loaded before the card is built because ImagePreview is init-only and
        // cannot be set later.
        var preview = await DesktopImageLoader.TryLoadBitmapAsync(detail.ImageUrl, baseUrl);
        // Unit label comes from the unit whose Id equals the detail's base unit id, falling back
        // to the list item's unit label when none matches.
        var unitLabel = units.FirstOrDefault(unit => unit.Id == detail.BaseUnitId)?.Label ?? product.UnitLabel;
        // Item type and serial mode first match option values case-insensitively, then fall back
        // to Humanize, e.g. an unlisted "service_item" shows as "Service Item" and a blank value
        // as "Stock Item".
        var itemTypeLabel = itemTypes.FirstOrDefault(option => string.Equals(option.Value, detail.ItemType, StringComparison.OrdinalIgnoreCase))?.Label
            ?? Humanize(detail.ItemType, "Stock Item");
        var serialLabel = serialTrackingModes.FirstOrDefault(option => string.Equals(option.Value, detail.SerialTrackingMode, StringComparison.OrdinalIgnoreCase))?.Label
            ?? Humanize(detail.SerialTrackingMode, "No serial tracking");
        // Cost price has no formatted form from the server, so it borrows the text before the
        // first digit of the selling price label, e.g. "NGN 1,500.00" gives "NGN " and a cost of
        // 900 shows as "NGN 900.00".
        var moneyPrefix = ExtractMoneyPrefix(product.PriceDisplay);

        return new CatalogProductDetailViewModel
        {
            ProductId = detail.Id,
            Name = detail.Name,
            CategoryLabel = product.CategoryLabel,
            BaseUnitLabel = unitLabel,
            ItemTypeLabel = itemTypeLabel,
            SerialTrackingLabel = serialLabel,
            PriceLabel = product.PriceDisplay,
            CostPriceLabel = $"{moneyPrefix}{detail.CostPrice:N2}",
            StockLabel = $"{detail.StockQuantity:N2} {product.UnitLabel}",
            MinimumStockLabel = $"{detail.MinStockLevel:N2} {product.UnitLabel}",
            StatusLabel = Humanize(detail.Status, "Active"),
            GenericName = detail.GenericName ?? string.Empty,
            DosageForm = detail.DosageForm ?? string.Empty,
            FundingSource = detail.FundingSource ?? string.Empty,
            DepartmentName = detail.DepartmentName ?? string.Empty,
            ProgramName = detail.ProgramName ?? string.Empty,
            Sku = detail.Sku ?? string.Empty,
            Barcode = detail.Barcode ?? string.Empty,
            Description = detail.Description ?? string.Empty,
            TrackInventory = detail.TrackInventory,
            RequiresBatch = detail.RequiresBatch,
            AllowDecimalQty = detail.AllowDecimalQty,
            IsControlled = detail.IsControlled,
            ImagePreview = preview,
        };
    }

    /// <summary>
    /// Blank or null input gives the fallback. There is no lower-casing here, so ToTitleCase leaves
    /// an all-uppercase word unchanged: "active" becomes "Active" and "ACTIVE" stays "ACTIVE".
    /// </summary>
    private static string Humanize(string? value, string fallback)
    {
        var text = (value ?? string.Empty).Trim().Replace('_', ' ');
        return text.Length == 0
            ? fallback
            : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text);
    }

    /// <summary>
    /// Builds "Label / value", e.g. ("Dosage", " tablet ", "Not set") gives "Dosage / tablet" and a
    /// blank value gives "Dosage / Not set".
    /// </summary>
    private static string LabelOrFallback(string label, string? value, string fallback)
    {
        return string.IsNullOrWhiteSpace(value)
            ? label + " / " + fallback
            : label + " / " + value.Trim();
    }

    /// <summary>
    /// Keeps every character up to the first digit, minus sign or dot. "$12.50" gives "$"; "-5.00"
    /// gives an empty prefix, and that, or blank input, falls back to "NGN".
    /// </summary>
    private static string ExtractMoneyPrefix(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "NGN";
        }

        var prefix = new string(value.TakeWhile(character => !char.IsDigit(character) && character != '-' && character != '.').ToArray());
        return string.IsNullOrWhiteSpace(prefix) ? "NGN" : prefix;
    }
}

/// <summary>
/// One bar of a sales chart; every value is set through an initializer by the code that builds the
/// chart, and FillBrush is transparent until set.
/// </summary>
public sealed class DashboardSalesBarViewModel
{
    public string Label { get; init; } = string.Empty;
    public string ValueLabel { get; init; } = string.Empty;
    public decimal Value { get; init; }
    public IBrush FillBrush { get; init; } = Brushes.Transparent;
    public double BarHeight { get; init; }
}

/// <summary>
/// Form state for a new category; Reset brings back the same defaults the fields start with.
/// </summary>
public sealed class CatalogCategoryComposerViewModel : ViewModelBase
{
    private string _name = string.Empty;
    private string _description = string.Empty;
    private string _status = "active";

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    public void Reset()
    {
        Name = string.Empty;
        Description = string.Empty;
        Status = "active";
    }
}

/// <summary>
/// Form state for a unit. A new unit starts with type "general", no base unit (0), factor 1 and
/// active.
/// </summary>
public sealed class CatalogUnitComposerViewModel : ViewModelBase
{
    private string _name = string.Empty;
    private string _symbol = string.Empty;
    private string _unitType = "general";
    private int _baseUnitId;
    private decimal _conversionFactor = 1m;
    private bool _isActive = true;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public string Symbol
    {
        get => _symbol;
        set => SetProperty(ref _symbol, value);
    }

    public string UnitType
    {
        get => _unitType;
        set => SetProperty(ref _unitType, value);
    }

    public int BaseUnitId
    {
        get => _baseUnitId;
        set => SetProperty(ref _baseUnitId, value);
    }

    public decimal ConversionFactor
    {
        get => _conversionFactor;
        set => SetProperty(ref _conversionFactor, value);
    }

    public bool IsActive
    {
        get => _isActive;
        set => SetProperty(ref _isActive, value);
    }

    /// <summary>
    /// A blank default type falls back to "general", so the form never holds an empty unit type.
    /// </summary>
    public void Reset(string defaultUnitType)
    {
        Name = string.Empty;
        Symbol = string.Empty;
        UnitType = string.IsNullOrWhiteSpace(defaultUnitType) ? "general" : defaultUnitType;
        BaseUnitId = 0;
        ConversionFactor = 1m;
        IsActive = true;
    }
}

/// <summary>
/// Form state for creating or editing a customer.
/// </summary>
public sealed class CustomerComposerViewModel : ViewModelBase
{
    private string _name = string.Empty;
    private string _phone = string.Empty;
    private string _email = string.Empty;
    private string _address = string.Empty;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public string Phone
    {
        get => _phone;
        set => SetProperty(ref _phone, value);
    }

    public string Email
    {
        get => _email;
        set => SetProperty(ref _email, value);
    }

    public string Address
    {
        get => _address;
        set => SetProperty(ref _address, value);
    }

    /// <summary>
    /// Null phone, email and address become empty strings so text boxes bind to non-null values;
    /// Name is copied as it is.
    /// </summary>
    public void LoadFrom(CustomerChoiceViewModel customer)
    {
        Name = customer.Name;
        Phone = customer.Phone ?? string.Empty;
        Email = customer.Email ?? string.Empty;
        Address = customer.Address ?? string.Empty;
    }

    public void Reset()
    {
        Name = string.Empty;
        Phone = string.Empty;
        Email = string.Empty;
        Address = string.Empty;
    }
}

/// <summary>
/// Form state for a stock adjustment; the quantity stays as raw text in the form and is not parsed
/// in this class.
/// </summary>
public sealed class InventoryAdjustmentComposerViewModel : ViewModelBase
{
    private string _type = "add";
    private string _quantityText = "1";
    private string _reason = string.Empty;

    public string Type
    {
        get => _type;
        // Blank or null input is forced to "add", so Type never holds an empty value even when a
        // binding clears it.
        set => SetProperty(ref _type, string.IsNullOrWhiteSpace(value) ? "add" : value);
    }

    public string QuantityText
    {
        get => _quantityText;
        set => SetProperty(ref _quantityText, value);
    }

    public string Reason
    {
        get => _reason;
        set => SetProperty(ref _reason, value);
    }

    /// <summary>
    /// Restores the form between adjustments: the given type or "add", a quantity of "1" and an
    /// empty reason.
    /// </summary>
    public void Reset(string defaultType)
    {
        Type = string.IsNullOrWhiteSpace(defaultType) ? "add" : defaultType;
        QuantityText = "1";
        Reason = string.Empty;
    }
}
