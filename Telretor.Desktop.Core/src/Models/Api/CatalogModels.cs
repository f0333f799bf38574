namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// Categories, units and option lists for the catalog screens. Also stored as the branch's catalog
/// snapshot. Categories and Units are the short (active) lists; CategoryRecords and UnitRecords
/// hold every record, and may be empty when the server sends only the short lists.
/// </summary>
public sealed class CatalogContextEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    /// <summary>
    /// Server time of the response as an ISO string, saved as the next since cursor.
    /// </summary>
    public string? GeneratedAt { get; set; }

    public List<PosCategoryDto> Categories { get; set; } = [];

    public List<PosCategoryDto> CategoryRecords { get; set; } = [];

    public List<CatalogUnitDto> Units { get; set; } = [];

    public List<CatalogUnitDto> UnitRecords { get; set; } = [];

    /// <summary>
    /// Item type value to label, e.g. "stock_item" to "Stock Item".
    /// </summary>
    public Dictionary<string, string> ItemTypes { get; set; } = [];

    /// <summary>
    /// Serial tracking mode value to label, e.g. "none" to "No serial tracking".
    /// </summary>
    public Dictionary<string, string> SerialTrackingModes { get; set; } = [];

    public bool AdvancedCatalogMetadataEnabled { get; set; }
}

public sealed class CatalogUnitDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Symbol { get; set; } = string.Empty;

    public string UnitType { get; set; } = "general";

    public int? BaseUnitId { get; set; }

    public decimal ConversionFactor { get; set; } = 1m;

    public bool IsActive { get; set; } = true;
}

public sealed class CatalogCategoryCreateRequest
{
    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    /// <summary>
    /// "active" or "inactive".
    /// </summary>
    public string Status { get; set; } = "active";
}

/// <summary>
/// Create or update of a unit. A null BaseUnitId makes it a base unit.
/// </summary>
public sealed class CatalogUnitCreateRequest
{
    public string Name { get; set; } = string.Empty;

    public string Symbol { get; set; } = string.Empty;

    public string UnitType { get; set; } = "general";

    public int? BaseUnitId { get; set; }

    public decimal ConversionFactor { get; set; } = 1m;

    public bool IsActive { get; set; } = true;
}

/// <summary>
/// Create or update of a product. ImageDataUrl carries a newly picked image as a data URL;
/// RemoveImage asks the server to drop the current image.
/// </summary>
public sealed class CatalogProductCreateRequest
{
    public string Name { get; set; } = string.Empty;

    public string? Sku { get; set; }

    public string? Barcode { get; set; }

    public string? Description { get; set; }

    public string ItemType { get; set; } = "stock_item";

    public string? GenericName { get; set; }

    public string? DosageForm { get; set; }

    public string? FundingSource { get; set; }

    public string? DepartmentName { get; set; }

    public string? ProgramName { get; set; }

    public int CategoryId { get; set; }

    public int BaseUnitId { get; set; }

    public decimal SellingPrice { get; set; }

    public decimal CostPrice { get; set; }

    public decimal InitialStock { get; set; }

    public decimal MinStockLevel { get; set; }

    public bool TrackInventory { get; set; } = true;

    public bool RequiresBatch { get; set; }

    public bool AllowDecimalQty { get; set; }

    public bool IsControlled { get; set; }

    public string SerialTrackingMode { get; set; } = "none";

    public string Status { get; set; } = "active";

    public string? ImageDataUrl { get; set; }

    public bool RemoveImage { get; set; }
}

/// <summary>
/// Result of a catalog create, update or delete. Only the matching entity is filled, and none for
/// a product or a delete.
/// </summary>
public sealed class CatalogMutationEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public PosCategoryDto? Category { get; set; }

    public CatalogUnitDto? Unit { get; set; }
}

public sealed class CatalogProductDetailEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public CatalogProductDetailDto? Product { get; set; }
}

public sealed class CatalogProductDetailDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string? Sku { get; set; }

    public string? Barcode { get; set; }

    public string? Description { get; set; }

    public int CategoryId { get; set; }

    public int BaseUnitId { get; set; }

    public string? ItemType { get; set; }

    public string? SerialTrackingMode { get; set; }

    public string? GenericName { get; set; }

    public string? DosageForm { get; set; }

    public string? FundingSource { get; set; }

    public string? DepartmentName { get; set; }

    public string? ProgramName { get; set; }

    public decimal SellingPrice { get; set; }

    public decimal CostPrice { get; set; }

    public decimal StockQuantity { get; set; }

    public decimal MinStockLevel { get; set; }

    public bool TrackInventory { get; set; }

    public bool RequiresBatch { get; set; }

    public bool AllowDecimalQty { get; set; }

    public bool IsControlled { get; set; }

    public string? Status { get; set; }

    public string? ImageUrl { get; set; }
}

/// <summary>
/// Stock adjustment for one product. Type sets the direction ("add" or "remove" style values from
/// the composer), so Quantity is always positive. A null BranchId is filled with the session
/// branch by the service.
/// </summary>
public sealed class InventoryAdjustmentRequest
{
    public int? BranchId { get; set; }

    public string Type { get; set; } = string.Empty;

    public decimal Quantity { get; set; }

    public string Reason { get; set; } = string.Empty;
}

public sealed class InventoryAdjustmentEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }
}

public sealed class InventoryHistoryEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public List<InventoryHistoryDto> History { get; set; } = [];
}

/// <summary>
/// One stock movement. CreatedAt is an ISO string.
/// </summary>
public sealed class InventoryHistoryDto
{
    public string? CreatedAt { get; set; }

    public string? AdjustmentType { get; set; }

    public decimal Quantity { get; set; }

    public decimal PreviousQuantity { get; set; }

    public decimal NewQuantity { get; set; }

    public string? Reason { get; set; }

    public string? UserName { get; set; }
}
