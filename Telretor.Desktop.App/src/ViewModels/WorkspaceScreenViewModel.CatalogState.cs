using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel
{
    private void ResetCategoryComposer()
        => CategoryComposer.Reset();

    /// <summary>
    /// A new unit starts with the first unit type offered, or "general" when none is listed yet.
    /// </summary>
    private void ResetUnitComposer()
        => UnitComposer.Reset(UnitTypeOptions.FirstOrDefault()?.Value ?? "general");

    private void ResetCustomerComposer()
        => CustomerComposer.Reset();

    private void RaiseCategoryComposerProperties()
    {
        RaisePropertyChanged(nameof(CategoryComposerTitle));
        RaisePropertyChanged(nameof(CategoryComposerSubtitle));
        RaisePropertyChanged(nameof(SaveCategoryButtonText));
        RaisePropertyChanged(nameof(ShowSaveCategoryIcon));
        RaisePropertyChanged(nameof(SelectedCategoryComposerStatus));
        _saveCategoryCommand.RaiseCanExecuteChanged();
        _closeCategoryComposerCommand.RaiseCanExecuteChanged();
    }

    private void RaiseUnitComposerProperties()
    {
        RaisePropertyChanged(nameof(UnitComposerTitle));
        RaisePropertyChanged(nameof(UnitComposerSubtitle));
        RaisePropertyChanged(nameof(SaveUnitButtonText));
        RaisePropertyChanged(nameof(ShowSaveUnitIcon));
        RaisePropertyChanged(nameof(SelectedUnitComposerType));
        RaisePropertyChanged(nameof(SelectedUnitComposerBaseUnit));
        _saveUnitCommand.RaiseCanExecuteChanged();
        _closeUnitComposerCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Reloads the POS and catalog contexts after a hosted catalog change, then lays the local
    /// queue over them again. The change itself already succeeded, so an unreachable server only
    /// marks the screen offline.
    /// </summary>
    private async Task RefreshCatalogAfterMutationAsync()
    {
        try
        {
            _posContext = await _posService.GetContextAsync(Session, Configuration, Session.Branch.Id);
            ApplyPosContext(_posContext);
            await EnsureCatalogContextLoadedAsync(force: true);
            await LoadLocalCollectionsAsync();
        }
        catch (Exception exception) when (ShouldUseLocalFallback(exception))
        {
            SetOperationalConnectivity(false);
        }
    }

    /// <summary>
    /// Opens the product composer for a new product, with the category, unit and type pickers
    /// filled from the current catalog context.
    /// </summary>
    private async Task OpenCatalogPrimaryActionAsync()
    {
        if (!CanCreateProducts)
        {
            ShowErrorNotification("Sign in with catalog create permission to add products.", "Permission required");
            return;
        }

        try
        {
            await EnsureCatalogContextLoadedAsync();
        }
        catch (Exception exception) when (ShouldUseLocalFallback(exception))
        {
            SetOperationalConnectivity(false);
            await ApplyCachedOrFallbackCatalogContextAsync();
        }

        _editingProductId = null;
        ProductComposer.Reset();
        ApplyComposerDefaults();
        ShowProductDetails = false;
        ShowDeleteProductConfirmation = false;
        ShowCategoryComposer = false;
        ShowUnitComposer = false;
        ShowProductComposer = true;
        RaiseCatalogCommandStates();
        StatusMessage = ShouldSaveMutationOfflineFirst()
            ? "The new product will be saved offline and uploaded during sync."
            : "Add a product to the workspace catalog.";
    }

    /// <summary>
    /// Saves the product composer as a create, or as an update of the product being edited.
    /// Offline-first mode or an unreachable server queues the change instead.
    /// </summary>
    private async Task SaveProductAsync()
    {
        var isEditing = _editingProductId.HasValue;
        if (isEditing ? !CanEditProducts : !CanCreateProducts)
        {
            ShowErrorNotification("Sign in with a role that can manage the catalog.", "Permission required");
            return;
        }

        var name = ProductComposer.Name.Trim();
        if (name.Length == 0)
        {
            ShowErrorNotification("Enter a product name before saving.", "Product name required");
            return;
        }

        if (ProductComposer.CategoryId == 0)
        {
            ShowErrorNotification("Choose a category before saving the product.", "Category required");
            return;
        }

        if (ProductComposer.BaseUnitId == 0)
        {
            ShowErrorNotification("Choose a unit before saving the product.", "Unit required");
            return;
        }

        if (ProductComposer.SellingPrice < 0m || ProductComposer.CostPrice < 0m)
        {
            ShowErrorNotification("Prices cannot be negative.", "Invalid price");
            return;
        }

        var request = BuildProductRequest(name);
        await RunBusyAsync(async () =>
        {
            IsSavingProduct = true;
            RaiseCatalogCommandStates();
            try
            {
                if (ShouldSaveMutationOfflineFirst())
                {
                    await QueueProductSaveAsync(isEditing, request, name);
                    CloseProductComposerAfterSave();
                    ShowSuccessNotification(
                        isEditing ? "Product update saved offline and will upload during sync." : "Product saved offline and will upload during sync.",
                        "Product queued");
                    StatusMessage = name + " was saved offline and will sync when the workstation reconnects.";
                    return;
                }

                var result = isEditing
                    ? await _catalogService.UpdateProductAsync(Session, Configuration, _editingProductId!.Value, request)
                    : await _catalogService.CreateProductAsync(Session, Configuration, request);
                SetOperationalConnectivity(true);
                await RefreshCatalogAfterMutationAsync();
                CloseProductComposerAfterSave();
                ShowSuccessNotification(
                    result.Message ?? (isEditing ? "Product updated successfully." : "Product created successfully."),
                    isEditing ? "Product updated" : "Product saved");
                StatusMessage = isEditing
                    ? name + " was updated and the desktop catalog refreshed."
                    : name + " was added to the desktop catalog.";
            }
            catch (Exception ex) when (ShouldUseQueuedOfflineFallback(ex))
            {
                await QueueProductSaveAsync(isEditing, request, name);
                CloseProductComposerAfterSave();
                SetOperationalConnectivity(false);
                ShowSuccessNotification("Network unavailable, so the product was saved offline for sync.", "Product queued");
                StatusMessage = name + " was saved offline and is waiting to sync.";
            }
            catch (Exception ex)
            {
                // The composer stays open with its values so the save can be retried.
                ShowErrorNotification(NormalizeDesktopMessage(ex.Message, "Product could not be saved."), "Product not saved");
            }
            finally
            {
                IsSavingProduct = false;
                RaiseCatalogCommandStates();
            }
        });
    }

    /// <summary>
    /// Queues the product create or update and shows it in the lists at once, marked as pending.
    /// </summary>
    private async Task QueueProductSaveAsync(bool isEditing, CatalogProductCreateRequest request, string name)
    {
        if (isEditing)
        {
            var productId = _editingProductId!.Value;
            var queueUuid = await QueueProductUpdateAsync(productId, request, name);
            AddOrUpdateProduct(CreateProductUpdatePreview(productId, request, queueUuid));
            return;
        }

        var localProductId = NextPendingEntityId();
        var createUuid = await QueueProductCreateAsync(request, name, localProductId);
        AddOrUpdateProduct(CreatePendingProductChoice(request, createUuid, localProductId));
    }

    private void CloseProductComposerAfterSave()
    {
        _editingProductId = null;
        ProductComposer.Reset();
        RaiseComposerSelectionProperties();
        ShowProductComposer = false;
        ShowCategoryComposer = false;
        ShowUnitComposer = false;
        RaiseCatalogCommandStates();
    }

    /// <summary>
    /// Optional texts go as null when blank. A chosen image goes as its data URL.
    /// </summary>
    private CatalogProductCreateRequest BuildProductRequest(string name)
    {
        return new CatalogProductCreateRequest
        {
            Name = name,
            Sku = TrimToNull(ProductComposer.Sku),
            Barcode = TrimToNull(ProductComposer.Barcode),
            Description = TrimToNull(ProductComposer.Description),
            ItemType = string.IsNullOrWhiteSpace(ProductComposer.ItemType) ? "stock_item" : ProductComposer.ItemType,
            GenericName = TrimToNull(ProductComposer.GenericName),
            DosageForm = TrimToNull(ProductComposer.DosageForm),
            FundingSource = TrimToNull(ProductComposer.FundingSource),
            DepartmentName = TrimToNull(ProductComposer.DepartmentName),
            ProgramName = TrimToNull(ProductComposer.ProgramName),
            CategoryId = ProductComposer.CategoryId,
            BaseUnitId = ProductComposer.BaseUnitId,
            SellingPrice = ProductComposer.SellingPrice,
            CostPrice = ProductComposer.CostPrice,
            InitialStock = ProductComposer.InitialStock,
            MinStockLevel = ProductComposer.MinStockLevel,
            TrackInventory = ProductComposer.TrackInventory,
            RequiresBatch = ProductComposer.RequiresBatch,
            AllowDecimalQty = ProductComposer.AllowDecimalQty,
            IsControlled = ProductComposer.IsControlled,
            SerialTrackingMode = string.IsNullOrWhiteSpace(ProductComposer.SerialTrackingMode) ? "none" : ProductComposer.SerialTrackingMode,
            Status = string.IsNullOrWhiteSpace(ProductComposer.Status) ? "active" : ProductComposer.Status,
            ImageDataUrl = ProductComposer.ImageDataUrl,
            RemoveImage = ProductComposer.RemoveImage
        };
    }

    /// <summary>
    /// Adds the product, or replaces the one with the same product id, and refreshes the POS grid
    /// and the catalog table.
    /// </summary>
    private void AddOrUpdateProduct(ProductChoiceViewModel product)
    {
        var existing = Products.FirstOrDefault(entry => entry.ProductId == product.ProductId);
        if (existing is not null)
        {
            Products[Products.IndexOf(existing)] = product;
        }
        else
        {
            Products.Add(product);
        }

        RefreshProductFilter();
        RefreshCatalogFilter();
        RaiseDashboardProperties();
    }

    /// <summary>
    /// Drops the product from the lists, from the cart and from the POS context, so a context
    /// re-apply before sync does not bring it back.
    /// </summary>
    private void RemoveProductFromLocalState(ProductChoiceViewModel product)
    {
        var existing = Products.FirstOrDefault(entry => entry.ProductId == product.ProductId);
        if (existing is not null)
        {
            Products.Remove(existing);
        }

        _posContext.Products.RemoveAll(item => item.Id == product.ProductId);
        foreach (var line in Cart.Where(line => line.ProductId == product.ProductId).ToList())
        {
            Cart.Remove(line);
        }

        RefreshProductFilter();
        RefreshCatalogFilter();
        RaiseMoneyProperties();
        RaiseDashboardProperties();
        _completeSaleCommand.RaiseCanExecuteChanged();
        _holdSaleCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// A product queued for creation. It has no selling unit on the server yet, so the POS refuses
    /// it until sync.
    /// </summary>
    private ProductChoiceViewModel CreatePendingProductChoice(CatalogProductCreateRequest request, string queueUuid, int localProductId)
    {
        return BuildProductChoice(
            localProductId,
            0,
            request,
            request.InitialStock,
            imageUrl: null,
            isPendingSync: true,
            queueUuid);
    }

    /// <summary>
    /// The product as it will look after the queued update. The selling unit, image and stock are
    /// kept from the listed product, because the update request does not change them.
    /// </summary>
    private ProductChoiceViewModel CreateProductUpdatePreview(int productId, CatalogProductCreateRequest request, string queueUuid)
    {
        var existing = Products.FirstOrDefault(entry => entry.ProductId == productId);
        return BuildProductChoice(
            productId,
            existing?.ProductUnitId ?? 0,
            request,
            existing?.StockQuantity ?? request.InitialStock,
            existing?.ImageUrl,
            isPendingSync: true,
            queueUuid);
    }

    private ProductChoiceViewModel BuildProductChoice(
        int productId,
        int productUnitId,
        CatalogProductCreateRequest request,
        decimal stockQuantity,
        string? imageUrl,
        bool isPendingSync,
        string? queueUuid)
    {
        var categoryName = _catalogContext.CategoryRecords.FirstOrDefault(category => category.Id == request.CategoryId)?.Name;
        var unitSymbol = _catalogContext.UnitRecords.FirstOrDefault(unit => unit.Id == request.BaseUnitId)?.Symbol;
        return new ProductChoiceViewModel
        {
            ProductId = productId,
            ProductUnitId = productUnitId,
            CategoryId = request.CategoryId == 0 ? null : request.CategoryId,
            CategoryName = string.IsNullOrWhiteSpace(categoryName) ? "Uncategorized" : categoryName,
            Name = request.Name,
            Sku = request.Sku ?? string.Empty,
            Barcode = request.Barcode ?? string.Empty,
            ImageUrl = imageUrl,
            UnitPrice = request.SellingPrice,
            CostPrice = request.CostPrice,
            PriceDisplay = FormatMoney(request.SellingPrice),
            StockQuantity = stockQuantity,
            MinimumStockLevel = request.MinStockLevel,
            UnitLabel = string.IsNullOrWhiteSpace(unitSymbol) ? "pc" : unitSymbol,
            StatusText = isPendingSync ? "Pending sync" : StockStatusText(stockQuantity),
            StatusBackgroundBrush = isPendingSync ? _themePalette.SoftWarningBrush : StockStatusBackground(stockQuantity),
            StatusForegroundBrush = isPendingSync ? _themePalette.WarningBrush : StockStatusForeground(stockQuantity),
            StockBrush = StockLevelBrush(stockQuantity),
            IsPendingSync = isPendingSync,
            PendingSyncQueueUuid = queueUuid
        };
    }

    /// <summary>
    /// The same product with a new stock level. The stock badge follows the thresholds
    /// ApplyPosContext uses: out at zero or below, low under five.
    /// </summary>
    private ProductChoiceViewModel CopyProductWithStock(ProductChoiceViewModel product, decimal stockQuantity)
    {
        var copy = new ProductChoiceViewModel
        {
            ProductId = product.ProductId,
            ProductUnitId = product.ProductUnitId,
            CategoryId = product.CategoryId,
            CategoryName = product.CategoryName,
            Name = product.Name,
            Sku = product.Sku,
            Barcode = product.Barcode,
            ImageUrl = product.ImageUrl,
            UnitPrice = product.UnitPrice,
            CostPrice = product.CostPrice,
            PriceDisplay = product.PriceDisplay,
            StockQuantity = stockQuantity,
            MinimumStockLevel = product.MinimumStockLevel,
            UnitLabel = product.UnitLabel,
            StatusText = product.IsPendingSync ? product.StatusText : StockStatusText(stockQuantity),
            StatusBackgroundBrush = product.IsPendingSync ? product.StatusBackgroundBrush : StockStatusBackground(stockQuantity),
            StatusForegroundBrush = product.IsPendingSync ? product.StatusForegroundBrush : StockStatusForeground(stockQuantity),
            StockBrush = StockLevelBrush(stockQuantity),
            IsPendingSync = product.IsPendingSync,
            PendingSyncQueueUuid = product.PendingSyncQueueUuid
        };
        copy.SetImagePreview(product.ImagePreview);
        return copy;
    }

    private static string StockStatusText(decimal stock)
        => stock <= 0 ? "Out of stock" : stock < 5 ? "Low stock" : "In stock";

    private Avalonia.Media.IBrush StockStatusBackground(decimal stock)
        => stock <= 0 ? _themePalette.SoftDangerBrush : stock < 5 ? _themePalette.SoftWarningBrush : _themePalette.SoftSuccessBrush;

    private Avalonia.Media.IBrush StockStatusForeground(decimal stock)
        => stock <= 0 ? _themePalette.DangerBrush : stock < 5 ? _themePalette.WarningBrush : _themePalette.SuccessBrush;

    private Avalonia.Media.IBrush StockLevelBrush(decimal stock)
        => stock <= 0 ? _themePalette.DangerBrush : stock < 5 ? _themePalette.WarningBrush : _themePalette.TextBrush;

    /// <summary>
    /// A pending product can be withdrawn only through its queue entry; a synced one needs the
    /// catalog delete permission.
    /// </summary>
    private bool CanRequestDeleteProduct(ProductChoiceViewModel? product)
    {
        if (product is null || IsBusy)
        {
            return false;
        }

        return product.IsPendingSync
            ? !string.IsNullOrWhiteSpace(product.PendingSyncQueueUuid)
            : product.ProductId > 0 && CanDeleteProducts;
    }

    /// <summary>
    /// Withdraws the queued create of a product that never reached the server.
    /// </summary>
    private async Task CancelPendingProductCreateAsync(ProductChoiceViewModel product)
    {
        if (!string.IsNullOrWhiteSpace(product.PendingSyncQueueUuid))
        {
            await _localDatabaseService.DeleteQueuedSyncMutationAsync(product.PendingSyncQueueUuid);
        }

        RemoveProductFromLocalState(product);
        ShowDeleteProductConfirmation = false;
        PendingDeleteProduct = null;
        await RefreshPendingSyncStatusAsync();
        ShowSuccessNotification(product.Name + " was removed from the offline queue.", "Pending product cancelled");
        StatusMessage = product.Name + " will not upload during sync.";
    }

    /// <summary>
    /// Loads the product photo in the background. A missing or unreadable image keeps the
    /// placeholder.
    /// </summary>
    private async Task LoadProductImagePreviewAsync(ProductChoiceViewModel product)
    {
        if (string.IsNullOrWhiteSpace(product.ImageUrl))
        {
            return;
        }

        try
        {
            product.SetImagePreview(await DesktopImageLoader.TryLoadBitmapAsync(product.ImageUrl, Session.BaseUrl));
        }
        catch
        {
            // The placeholder stays when the image cannot be loaded.
        }
    }

    private CustomerChoiceViewModel CreateCustomerChoiceViewModel(PosCustomerDto customer)
    {
        return new CustomerChoiceViewModel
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
        };
    }

    /// <summary>
    /// Adds the customer, or replaces the one with the same id, keeping a selection of that
    /// customer pointed at the new row.
    /// </summary>
    private CustomerChoiceViewModel AddOrUpdateCustomer(CustomerChoiceViewModel customer)
    {
        var existing = Customers.FirstOrDefault(entry => entry.Id == customer.Id);
        if (existing is not null)
        {
            Customers[Customers.IndexOf(existing)] = customer;
        }
        else
        {
            Customers.Add(customer);
        }

        if (SelectedCustomer?.Id == customer.Id)
        {
            SelectedCustomer = customer;
        }

        RefreshCustomerFilter();
        return customer;
    }

    /// <summary>
    /// A customer queued for creation, listed at once under its pending id.
    /// </summary>
    private CustomerChoiceViewModel AddOrUpdatePendingCustomer(PosCustomerCreateRequest request, string queueUuid, int localCustomerId)
    {
        return AddOrUpdateCustomer(new CustomerChoiceViewModel
        {
            Id = localCustomerId,
            Name = request.Name,
            Phone = request.Phone,
            Email = request.Email,
            Address = request.Address,
            TypeText = "Registered",
            StatusText = "Pending sync",
            PendingSyncQueueUuid = queueUuid
        });
    }

    /// <summary>
    /// The customer as it will look after the queued update: contact fields from the request,
    /// everything else from the existing row.
    /// </summary>
    private static CustomerChoiceViewModel CreateCustomerUpdatePreview(CustomerChoiceViewModel existing, PosCustomerCreateRequest request)
    {
        return new CustomerChoiceViewModel
        {
            Id = existing.Id,
            Name = request.Name,
            Phone = request.Phone,
            Email = request.Email,
            Address = request.Address,
            TypeText = existing.TypeText,
            StatusText = "Pending sync",
            PendingSyncQueueUuid = existing.PendingSyncQueueUuid,
            TotalOrders = existing.TotalOrders,
            TotalSpent = existing.TotalSpent,
            LoyaltyPoints = existing.LoyaltyPoints
        };
    }

    /// <summary>
    /// Drops the customer from the list and from the POS context; a selection of it moves to the
    /// walk-in customer.
    /// </summary>
    private void RemoveCustomerFromLocalState(CustomerChoiceViewModel customer)
    {
        var existing = Customers.FirstOrDefault(entry => entry.Id == customer.Id);
        if (existing is not null)
        {
            Customers.Remove(existing);
        }

        _posContext.Customers.RemoveAll(item => item.Id == customer.Id);
        if (SelectedCustomer?.Id == customer.Id)
        {
            SelectedCustomer = Customers.FirstOrDefault();
        }

        RefreshCustomerFilter();
    }

    /// <summary>
    /// The walk-in entry (no id) can never be deleted. A pending customer can be withdrawn only
    /// through its queue entry; a synced one needs the customer delete permission.
    /// </summary>
    private bool CanRequestDeleteCustomer(CustomerChoiceViewModel? customer)
    {
        if (customer?.Id is null or 0 || IsBusy)
        {
            return false;
        }

        return customer.Id < 0
            ? !string.IsNullOrWhiteSpace(customer.PendingSyncQueueUuid)
            : CanDeleteCustomers;
    }

    /// <summary>
    /// Withdraws the queued create of a customer that never reached the server.
    /// </summary>
    private async Task CancelPendingCustomerCreateAsync(CustomerChoiceViewModel customer)
    {
        if (!string.IsNullOrWhiteSpace(customer.PendingSyncQueueUuid))
        {
            await _localDatabaseService.DeleteQueuedSyncMutationAsync(customer.PendingSyncQueueUuid);
        }

        RemoveCustomerFromLocalState(customer);
        ShowDeleteCustomerConfirmation = false;
        PendingDeleteCustomer = null;
        await RefreshPendingSyncStatusAsync();
        ShowSuccessNotification(customer.Name + " was removed from the offline queue.", "Pending customer cancelled");
        StatusMessage = customer.Name + " will not upload during sync.";
    }
}
