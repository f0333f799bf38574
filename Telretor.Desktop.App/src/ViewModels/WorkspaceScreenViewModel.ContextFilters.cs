/*
 * Turns server-supplied POS and catalog context envelopes into the view model's bindable
 * collections, and derives the filtered lists the screens show from them. ApplyPosContext rebuilds
 * products, customers and held transactions, while ApplyCatalogContext rebuilds catalog
 * categories, units and option lists. Both then rebuild the category filter chips, fill composer
 * defaults and rerun the filter methods. Those methods read the search text and the selected
 * category filter, refill the Filtered collections and reset their page counters. State shared
 * across the methods includes _posContext, _catalogContext, the pending-queue uuid dictionaries
 * and _themePalette. When a catalog context has no categories, ApplyCatalogContext uses those of
 * the last applied POS context.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Services;
using Telretor.Desktop.Core.Models.Api;
using SkiaSharp;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Replaces the POS lists wholesale from the envelope. The selected customer and category
    /// filter are matched again by id, so they survive a refresh when the same id still exists.
    /// </summary>
    private void ApplyPosContext(PosContextEnvelope context)
    {
        _posContext = context;
        // The comparison ignores case, so a selection of "Credit" is also switched to cash when
        // the access flags forbid credit.
        if (!_posContext.Access.CanUseCredit && string.Equals(SelectedPaymentMethod, "credit", StringComparison.OrdinalIgnoreCase))
        {
            SelectedPaymentMethod = "cash";
        }

        TaxEnabled = context.Settings.TaxEnabled;
        // Duplicate category ids are collapsed with the first entry winning, as RebuildCategoryFilters
        // does.
        var categoryMap = context.Categories.GroupBy(category => category.Id).ToDictionary(group => group.Key, group => group.First().Name);
        // Products are rebuilt in case-insensitive name order. The initializer below falls back to
        // "Uncategorized" when CategoryId is null or unknown, and to "pc" for a blank unit symbol.
        // Stock bands: a quantity of 0 or less is out of stock with danger brushes; 3 is below 5,
        // so it gets "Low stock" with warning brushes; 5 or more is "In stock".
        Products.Clear();
        foreach (var item in context.Products.OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase))
        {
            var product = new ProductChoiceViewModel
            {
                ProductId = item.Id,
                ProductUnitId = item.ProductUnitId,
                CategoryId = item.CategoryId,
                CategoryName = item.CategoryId is int categoryId && categoryMap.TryGetValue(categoryId, out var categoryName) ? categoryName : "Uncategorized",
                Name = item.Name,
                Sku = item.Sku,
                Barcode = item.Barcode,
                ImageUrl = item.ImageUrl,
                UnitPrice = item.SellingPrice,
                CostPrice = item.CostPrice,
                PriceDisplay = FormatMoney(item.SellingPrice),
                StockQuantity = item.StockQuantity,
                UnitLabel = string.IsNullOrWhiteSpace(item.SellingUnitSymbol) ? "pc" : item.SellingUnitSymbol,
                StatusText = item.StockQuantity <= 0 ? "Out of stock" : item.StockQuantity < 5 ? "Low stock" : "In stock",
                StatusBackgroundBrush = item.StockQuantity <= 0 ? _themePalette.SoftDangerBrush : item.StockQuantity < 5 ? _themePalette.SoftWarningBrush : _themePalette.SoftSuccessBrush,
                StatusForegroundBrush = item.StockQuantity <= 0 ? _themePalette.DangerBrush : item.StockQuantity < 5 ? _themePalette.WarningBrush : _themePalette.SuccessBrush,
                StockBrush = item.StockQuantity <= 0 ? _themePalette.DangerBrush : item.StockQuantity < 5 ? _themePalette.WarningBrush : _themePalette.TextBrush
            };
            Products.Add(product);
            // The call is not awaited, so rows are added without waiting for their previews.
            LoadProductImagePreviewAsync(product);
        }
        // Must run before RefreshProductFilter below, which reads SelectedProductCategoryFilter.
        RebuildCategoryFilters(context.Categories);

        Customers.Clear();
        // The walk-in entry always comes first and has a null Id, so the fallback selection below
        // lands on it.
        Customers.Add(new CustomerChoiceViewModel
        {
            Id = null,
            Name = "Walk-in Customer",
            TypeText = "Walk-in",
            StatusText = "Default"
        });

        foreach (var customer in context.Customers.OrderBy(item => item.Name, StringComparer.OrdinalIgnoreCase))
        {
            Customers.Add(new CustomerChoiceViewModel
            {
                Id = customer.Id,
                Name = customer.Name,
                Phone = customer.Phone,
                Email = customer.Email,
                Address = customer.Address,
                TypeText = "Registered",
                StatusText = "Active",
                TotalOrders = customer.TotalOrders,
                TotalSpent = customer.TotalSpent,
                LoyaltyPoints = customer.LoyaltyPoints
            });
        }

        // A null id, meaning nothing or the walk-in was selected, matches the walk-in entry. A
        // customer id missing from the new list falls back to the first entry.
        var selectedCustomerId = SelectedCustomer?.Id;
        SelectedCustomer = Customers.FirstOrDefault(customer => customer.Id == selectedCustomerId)
            ?? Customers.FirstOrDefault();

        ServerHeldTransactions.Clear();
        // Newest first. Entries whose date ParseDate returns null for sort as the lowest value and
        // so end up last, yet they display the current UTC time.
        foreach (var item in context.HeldTransactions.OrderByDescending(item => ParseDate(item.CreatedAt)))
        {
            ServerHeldTransactions.Add(new HeldTransactionViewModel
            {
                Key = item.Id.ToString(CultureInfo.InvariantCulture),
                TransactionId = item.Id,
                CustomerName = item.CustomerName,
                ItemCount = item.ItemCount,
                CreatedAt = ParseDate(item.CreatedAt) ?? DateTimeOffset.UtcNow,
                IsLocal = false,
                CartLines = item.Cart.ToList()
            });
        }

        // Runs only after products, customers and the category selection have been rebuilt, so
        // each filter sees the new data.
        RefreshProductFilter();
        RefreshCatalogFilter();
        RefreshCustomerFilter();
        RaiseMoneyProperties();
        RaiseDashboardProperties();
    }

    /// <summary>
    /// Stores the envelope and rebuilds the catalog collections from it. Units queued for a pending
    /// operation are flagged via _pendingUnitQueueUuids, and categories via
    /// _pendingCategoryQueueUuids.
    /// </summary>
    private void ApplyCatalogContext(CatalogContextEnvelope context)
    {
        _catalogContext = context;
        // _catalogContext is the same object as context, so this backfill of CategoryRecords from
        // Categories changes the caller's envelope as well.
        if (_catalogContext.CategoryRecords.Count == 0 && _catalogContext.Categories.Count > 0)
        {
            _catalogContext.CategoryRecords = _catalogContext.Categories.ToList();
        }

        if (_catalogContext.UnitRecords.Count == 0 && _catalogContext.Units.Count > 0)
        {
            _catalogContext.UnitRecords = _catalogContext.Units.ToList();
        }

        ProductItemTypes.Clear();
        // Sorted by display label, not by key, so options appear alphabetically as the user reads
        // them.
        foreach (var option in context.ItemTypes.OrderBy(pair => pair.Value, StringComparer.OrdinalIgnoreCase))
        {
            ProductItemTypes.Add(new CatalogOptionViewModel(option.Key, option.Value));
        }

        SerialTrackingModeOptions.Clear();
        foreach (var option in context.SerialTrackingModes.OrderBy(pair => pair.Value, StringComparer.OrdinalIgnoreCase))
        {
            SerialTrackingModeOptions.Add(new CatalogOptionViewModel(option.Key, option.Value));
        }

        CatalogUnits.Clear();
        // CatalogUnits comes from Units and feeds composer defaults and unit types;
        // CatalogUnitRecords below comes from UnitRecords and feeds the unit list search.
        foreach (var unitItem in context.Units.OrderBy(unit => unit.Name, StringComparer.OrdinalIgnoreCase))
        {
            // Both lookups use the same dictionary: a unit is flagged pending only when it has a
            // queued operation uuid, and that uuid is passed along, otherwise null.
            CatalogUnits.Add(new CatalogUnitOptionViewModel(
                unitItem,
                _pendingUnitQueueUuids.ContainsKey(unitItem.Id),
                _pendingUnitQueueUuids.TryGetValue(unitItem.Id, out var operationUuid) ? operationUuid : null));
        }

        CatalogCategories.Clear();
        foreach (var category in _catalogContext.CategoryRecords.OrderBy(category => category.Name, StringComparer.OrdinalIgnoreCase))
        {
            CatalogCategories.Add(new CatalogCategoryRowViewModel(
                category,
                _themePalette,
                _pendingCategoryQueueUuids.ContainsKey(category.Id),
                _pendingCategoryQueueUuids.TryGetValue(category.Id, out var operationUuid) ? operationUuid : null));
        }

        CatalogUnitRecords.Clear();
        foreach (var unitItem in _catalogContext.UnitRecords.OrderBy(unit => unit.Name, StringComparer.OrdinalIgnoreCase))
        {
            CatalogUnitRecords.Add(new CatalogUnitOptionViewModel(
                unitItem,
                _pendingUnitQueueUuids.ContainsKey(unitItem.Id),
                _pendingUnitQueueUuids.TryGetValue(unitItem.Id, out var operationUuid) ? operationUuid : null));
        }

        // Catalog categories are preferred; when there are none, the POS context's categories keep
        // the filter chips populated.
        RebuildCategoryFilters(context.Categories.Count > 0 ? context.Categories : _posContext.Categories);
        // Order matters: ApplyComposerDefaults picks the first entries of the filter chips and
        // unit types, so both must be rebuilt first.
        RebuildUnitTypeOptions();
        ApplyComposerDefaults();
        RefreshCategoryFilter();
        RefreshUnitFilter();
        RaisePropertyChanged(nameof(ShowAdvancedCatalogMetadata));
    }

    /// <summary>
    /// Builds a catalog envelope from POS data alone, using a fixed set of item types and serial
    /// tracking modes.
    /// </summary>
    private CatalogContextEnvelope CreateFallbackCatalogContext(PosContextEnvelope context)
    {
        return new CatalogContextEnvelope
        {
            Success = true,
            Categories = context.Categories.ToList(),
            CategoryRecords = context.Categories.ToList(),
            Units = context.Units.ToList(),
            UnitRecords = context.UnitRecords.Count > 0 ? context.UnitRecords.ToList() : context.Units.ToList(),
            ItemTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["stock_item"] = "Stock Item",
                ["service_item"] = "Service Item",
                ["asset"] = "Asset",
                ["consumable"] = "Consumable",
                ["medicine"] = "Medicine",
                ["donation_item"] = "Donation Item",
                ["project_supply_item"] = "Project Supply Item"
            },
            SerialTrackingModes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["none"] = "No serial tracking",
                ["optional"] = "Optional serial capture",
                ["required"] = "Required serial capture"
            },
            AdvancedCatalogMetadataEnabled = Configuration.Capabilities.AdvancedCatalogMetadata
        };
    }

    /// <summary>
    /// Rebuilds the chips as "All Categories" followed by unique categories in name order, then
    /// restores the prior selection by id.
    /// </summary>
    private void RebuildCategoryFilters(IEnumerable<PosCategoryDto> categories)
    {
        // Captured before Clear so the same id can be selected again. A null id restores "All
        // Categories".
        var selectedId = SelectedProductCategoryFilter?.Id;
        ProductCategoryFilters.Clear();
        ProductCategoryFilters.Add(new ProductCategoryFilterViewModel { Id = null, Name = "All Categories" });
        foreach (var category in categories
            .GroupBy(category => category.Id)
            .Select(group => group.First())
            .OrderBy(category => category.Name, StringComparer.OrdinalIgnoreCase))
        {
            ProductCategoryFilters.Add(new ProductCategoryFilterViewModel { Id = category.Id, Name = category.Name });
        }

        SelectedProductCategoryFilter = ProductCategoryFilters.FirstOrDefault(filter => filter.Id == selectedId)
            ?? ProductCategoryFilters.FirstOrDefault();
        // The filter objects are new, so their chip brushes must be computed again.
        RefreshProductCategoryChipStates();
    }

    /// <summary>
    /// Equals compares nullable ids, so the "All Categories" chip with a null Id counts as selected
    /// when nothing is selected.
    /// </summary>
    private void RefreshProductCategoryChipStates()
    {
        foreach (var filter in ProductCategoryFilters)
        {
            var selected = Equals(filter.Id, SelectedProductCategoryFilter?.Id);
            filter.IsSelected = selected;
            filter.BackgroundBrush = selected ? _themePalette.PrimaryBrush : _themePalette.SurfaceBrush;
            filter.ForegroundBrush = selected ? _themePalette.PrimaryForegroundBrush : _themePalette.TextBrush;
            filter.BorderBrush = selected ? _themePalette.PrimaryBrush : _themePalette.BorderBrush;
        }
    }

    /// <summary>
    /// The five built-in types come first in fixed order, then types from CatalogUnits. Blanks are
    /// dropped, and case-insensitive duplicates keep their first spelling. Units typed "Weight" and
    /// "area" give weight, volume, count, length, custom, area.
    /// </summary>
    private void RebuildUnitTypeOptions()
    {
        var values = new[]
        {
            "weight",
            "volume",
            "count",
            "length",
            "custom"
        }.Concat(CatalogUnits.Select(unit => unit.UnitTypeValue))
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        UnitTypeOptions.Clear();
        foreach (var value in values)
        {
            UnitTypeOptions.Add(new CatalogOptionViewModel(value, UnitTypeLabel(value)));
        }
    }

    /// <summary>
    /// Fills only composer fields still unset (0 or blank), so choices already made are kept.
    /// </summary>
    private void ApplyComposerDefaults()
    {
        if (ProductComposer.CategoryId == 0)
        {
            // Skips the "All Categories" chip, whose Id is null, taking the first real category in
            // name order.
            var firstCategory = ProductCategoryFilters.FirstOrDefault(filter => filter.Id is not null);
            if (firstCategory?.Id is int categoryId)
            {
                ProductComposer.CategoryId = categoryId;
            }
        }

        if (ProductComposer.BaseUnitId == 0)
        {
            var firstUnit = CatalogUnits.FirstOrDefault();
            // Only assigns a real id, since 0 is what marks the field as unset.
            if (firstUnit is not null && firstUnit.Id != 0)
            {
                ProductComposer.BaseUnitId = firstUnit.Id;
            }
        }

        // The property pattern requires a non-empty Value, so an option with an empty key is never
        // used as a default.
        if (string.IsNullOrWhiteSpace(ProductComposer.ItemType)
            && ProductItemTypes.FirstOrDefault() is { Value: { Length: > 0 } } firstItemType)
        {
            ProductComposer.ItemType = firstItemType.Value;
        }

        if (string.IsNullOrWhiteSpace(ProductComposer.SerialTrackingMode)
            && SerialTrackingModeOptions.FirstOrDefault() is { Value: { Length: > 0 } } firstTrackingMode)
        {
            ProductComposer.SerialTrackingMode = firstTrackingMode.Value;
        }

        if (string.IsNullOrWhiteSpace(UnitComposer.UnitType)
            && UnitTypeOptions.FirstOrDefault() is { Value: { Length: > 0 } } firstUnitType)
        {
            UnitComposer.UnitType = firstUnitType.Value;
        }

        // Raised even when nothing changed, so bound selectors reread the composer values.
        RaiseComposerSelectionProperties();
    }

    private void RaiseComposerSelectionProperties()
    {
        RaisePropertyChanged(nameof(SelectedProductComposerCategory));
        RaisePropertyChanged(nameof(SelectedProductComposerUnit));
        RaisePropertyChanged(nameof(SelectedProductComposerItemType));
        RaisePropertyChanged(nameof(SelectedProductComposerSerialTrackingMode));
        RaisePropertyChanged(nameof(SelectedProductComposerStatus));
        RaisePropertyChanged(nameof(SelectedCategoryComposerStatus));
        RaisePropertyChanged(nameof(SelectedUnitComposerType));
        RaisePropertyChanged(nameof(SelectedUnitComposerBaseUnit));
    }

    /// <summary>
    /// The category filter and the search are combined with AND. The trimmed search matches a
    /// substring of name, SKU, barcode or category name, so "  cola " searches "cola". Results are
    /// capped at 120 after sorting.
    /// </summary>
    private void RefreshProductFilter()
    {
        var search = ProductSearchText.Trim();
        var categoryId = SelectedProductCategoryFilter?.Id;
        var filtered = Products
            .Where(product =>
                (!categoryId.HasValue || product.CategoryId == categoryId)
                && (string.IsNullOrWhiteSpace(search)
                    || product.Name.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || product.Sku.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || product.Barcode.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || product.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
            .Take(120)
            .ToList();

        FilteredProducts.Clear();
        foreach (var product in filtered)
        {
            FilteredProducts.Add(product);
        }
    }

    private void RefreshCatalogFilter()
    {
        var search = CatalogSearchText.Trim();
        var categoryId = SelectedProductCategoryFilter?.Id;
        // Reset because the result set changes; the page itself is rebuilt by RefreshCatalogPage
        // below.
        _catalogCurrentPage = 1;
        // Same predicate as the POS product grid, but uncapped because the catalog is paged.
        var filtered = Products
            .Where(product =>
                (!categoryId.HasValue || product.CategoryId == categoryId)
                && (string.IsNullOrWhiteSpace(search)
                    || product.Name.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || product.Sku.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || product.Barcode.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || product.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        FilteredCatalogProducts.Clear();
        foreach (var product in filtered)
        {
            FilteredCatalogProducts.Add(product);
        }

        // Summaries and inventory figures are raised after the list is refilled so they reflect
        // the new filter.
        RefreshCatalogPage();
        RaisePropertyChanged(nameof(HasCatalogProducts));
        RaisePropertyChanged(nameof(ShowProductCatalogEmptyState));
        RaisePropertyChanged(nameof(ProductCatalogSummary));
        RaisePropertyChanged(nameof(InventoryLookupSummary));
        RaisePropertyChanged(nameof(InventoryTotalProductsValue));
        RaisePropertyChanged(nameof(InventoryLowStockValue));
        RaisePropertyChanged(nameof(InventoryOutOfStockValue));
        RaisePropertyChanged(nameof(InventoryStockValue));
    }

    /// <summary>
    /// Searches name, slug, description and status text, then resets to the first page.
    /// </summary>
    private void RefreshCategoryFilter()
    {
        var search = CategorySearchText.Trim();
        _categoryCurrentPage = 1;
        var filtered = CatalogCategories
            .Where(category =>
                string.IsNullOrWhiteSpace(search)
                || category.Name.Contains(search, StringComparison.OrdinalIgnoreCase)
                || category.Slug.Contains(search, StringComparison.OrdinalIgnoreCase)
                || category.DescriptionDisplay.Contains(search, StringComparison.OrdinalIgnoreCase)
                || category.StatusText.Contains(search, StringComparison.OrdinalIgnoreCase))
            .OrderBy(category => category.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        FilteredCatalogCategories.Clear();
        foreach (var category in filtered)
        {
            FilteredCatalogCategories.Add(category);
        }

        RefreshCategoryPage();
        RaisePropertyChanged(nameof(HasCatalogCategories));
        RaisePropertyChanged(nameof(ShowCatalogCategoriesEmptyState));
    }

    /// <summary>
    /// Searches CatalogUnitRecords, not CatalogUnits, matching name, symbol or unit type, and
    /// resets to the first page.
    /// </summary>
    private void RefreshUnitFilter()
    {
        var search = UnitSearchText.Trim();
        _unitCurrentPage = 1;
        var filtered = CatalogUnitRecords
            .Where(unit =>
                string.IsNullOrWhiteSpace(search)
                || unit.Name.Contains(search, StringComparison.OrdinalIgnoreCase)
                || unit.Symbol.Contains(search, StringComparison.OrdinalIgnoreCase)
                || unit.UnitTypeValue.Contains(search, StringComparison.OrdinalIgnoreCase))
            .OrderBy(unit => unit.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        FilteredCatalogUnits.Clear();
        foreach (var unit in filtered)
        {
            FilteredCatalogUnits.Add(unit);
        }

        RefreshUnitPage();
        RaisePropertyChanged(nameof(HasCatalogUnits));
        RaisePropertyChanged(nameof(ShowCatalogUnitsEmptyState));
    }
}
