/*
 * Builds the dashboard's weekly-sales line chart from _dashboardSummary, turning theme brushes
 * into SkiaSharp paints, and supplies the execute and can-execute handlers behind the workspace
 * screen's commands. Most can-execute predicates combine IsBusy with a per-operation flag such as
 * _isSavingCustomer or _isDeletingUnit and a permission property, so a command is disabled while
 * any busy operation or its own save or delete is running. Execute handlers either call a
 * synchronous helper or start an async method and discard its task with `_ =`, so the command
 * returns at once and the caller never observes that task's outcome. Property-change handlers for
 * child view models forward to the matching Raise... methods so that dependent bindings refresh.
 */
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using Avalonia.Controls;
using Telretor.Desktop.Core.Models.Api;
using Avalonia.Media.Imaging;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using SkiaSharp;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using Telretor.Desktop.Core.Models;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Built once and shared; the Web defaults write camelCase property names and match names
    /// case-insensitively when reading.
    /// </summary>
    private static readonly JsonSerializerOptions QueueSerializerOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// One smoothed line over the weekly values. The area under it uses the primary brush at 14%
    /// alpha, and each point is a 16-pixel marker filled with the accent color and ringed with a
    /// 3-pixel surface-colored stroke. A LineSmoothness of 0.45 sits between straight segments (0)
    /// and full curves (1).
    /// </summary>
    private ISeries[] BuildAnalyticsTransactionSeries()
    {
        return new ISeries[]
        {
            new LineSeries<decimal> { Values = GetChartValues(), Stroke = CreateChartPaint(_themePalette.PrimaryBrush, 4), Fill = CreateChartPaint(AlphaBrush(_themePalette.PrimaryBrush, 0.14), 0), GeometryFill = CreateChartPaint(_themePalette.AccentBrush, 0), GeometryStroke = CreateChartPaint(_themePalette.SurfaceBrush, 3), GeometrySize = 16, LineSmoothness = 0.45 }
        };
    }

    /// <summary>
    /// Category labels come from GetChartLabels and are copied into an array. A null
    /// SeparatorsPaint draws no vertical grid lines.
    /// </summary>
    private Axis[] BuildDashboardTransactionXAxes()
    {
        return new[] { new Axis { Labels = GetChartLabels().ToArray(), LabelsPaint = CreateChartPaint(_themePalette.MutedBrush), TextSize = 12, SeparatorsPaint = null } };
    }

    /// <summary>
    /// The axis starts at zero so bars of growth are not exaggerated by a raised baseline, and tick
    /// values are cast to decimal and shown through FormatMoney. Horizontal grid lines use the
    /// border brush at 55% alpha, 1 pixel thick.
    /// </summary>
    private Axis[] BuildDashboardTransactionYAxes()
    {
        return new[] { new Axis { MinLimit = 0, TextSize = 12, LabelsPaint = CreateChartPaint(_themePalette.MutedBrush), SeparatorsPaint = CreateChartPaint(AlphaBrush(_themePalette.BorderBrush, 0.55), 1), Labeler = value => FormatMoney((decimal)value) } };
    }

    private IReadOnlyList<string> GetChartLabels()
    {
        // With no labels the axis still gets a single "No data" category; GetChartValues falls
        // back to a single 0 in the same way, so an empty summary yields one labeled point at
        // zero.
        return _dashboardSummary.WeeklySales.Labels.Count > 0 ? _dashboardSummary.WeeklySales.Labels : new[] { "No data" };
    }

    private IReadOnlyList<decimal> GetChartValues()
    {
        return _dashboardSummary.WeeklySales.Values.Count > 0 ? _dashboardSummary.WeeklySales.Values : new[] { 0m };
    }

    private SolidColorPaint CreateChartPaint(IBrush brush, float strokeThickness = 0)
    {
        // A thickness of 0 is the default for fills and label text; only the line and marker
        // outline pass a width.
        return new SolidColorPaint(ToSkColor(brush)) { StrokeThickness = strokeThickness };
    }

    private SKColor ToSkColor(IBrush brush)
    {
        // Only solid brushes carry one color that can be converted, keeping the brush's own alpha.
        // Any other brush, such as a gradient, falls through to a fixed opaque color.
        if (brush is SolidColorBrush solid)
        {
            var color = solid.Color;
            return new SKColor(color.R, color.G, color.B, color.A);
        }

        return new SKColor(31, 41, 55);
    }

    private IBrush AlphaBrush(IBrush brush, double opacity)
    {
        if (brush is not SolidColorBrush solid)
        {
            // Non-solid brushes are returned as they are, so no transparency is applied to them.
            return brush;
        }

        var color = solid.Color;
        // The brush's alpha is replaced, not multiplied. Opacity is clamped to 0..1 and scaled to
        // a byte: 0.14 gives 35.7, rounded to 36, and 0.55 gives 140.25, rounded to 140.
        return new SolidColorBrush(Color.FromArgb((byte)Math.Round(Math.Clamp(opacity, 0, 1) * 255), color.R, color.G, color.B));
    }

    private bool IsLanguageOptionSelected(CatalogOptionViewModel option)
        => string.Equals(option.Value, _languageCode, StringComparison.OrdinalIgnoreCase);

    private void OnSupplierPropertyChanged(object sender, PropertyChangedEventArgs e) => RaiseSupplierProperties();

    private void OnExpensePropertyChanged(object sender, PropertyChangedEventArgs e) => RaiseExpenseProperties();

    private void OnPaymentPropertyChanged(object sender, PropertyChangedEventArgs e) => RaisePaymentProperties();

    private void OnTablePreviewPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // Only a change to the search text re-runs the transfer product filter. Every other change
        // just re-raises the transfer properties.
        if (args.PropertyName == nameof(ProductSearchText))
        {
            RefreshTransferProductFilter();
        }

        RaiseTransferProperties();
    }

    private bool CanListProducts()
        => !IsBusy;

    private bool CanLoadCustomers()
        => !IsBusy
           && !ShouldStayLocalOnly
           && Session.Device != null;

    private bool CanExportReceiptArchive()
        => !IsBusy && HasReceiptArchiveRows;

    private bool CanClearReceiptArchive()
        => !IsBusy && HasReceiptArchiveRows;

    private void OnSaveWorkstationPrinterSettings()
    {
        _ = SaveWorkstationSettingsAsync();
    }

    private bool CanUseInstalledPrinter()
        => !IsBusy
           && !IsSavingWorkstationSettings
           && SelectedInstalledPrinter != null;

    private void OnRefreshInstalledPrinters()
    {
        _ = RefreshInstalledPrintersAsync();
    }

    private bool CanPrintWorkstationTest()
        => !IsBusy && !IsSavingWorkstationSettings && !IsPrintingWorkstationTest;

    private void OnPrintWorkstationTest()
    {
        _ = PrintWorkstationTestAsync();
    }

    private bool CanPreviewWorkstationTest()
        => !IsBusy && !IsSavingWorkstationSettings && !IsPrintingWorkstationTest && SelectedInstalledPrinter != null;

    private bool CanCheckForUpdates() => !IsBusy && !IsCheckingForUpdates && !IsOfflineMode;

    private void OnRequestSignOut()
    {
        // Sign-out takes two steps: this only shows the confirmation, and OnConfirmSignOut or
        // OnCancelSignOut hides it again.
        ShowSignOutConfirmation = true;
    }

    private bool CanSwitchWorkspace()
        => !IsBusy;

    private void OnConfirmSignOut()
    {
        // The confirmation is hidden before the sign-out handler starts, so it is not left on
        // screen while that handler's task runs.
        ShowSignOutConfirmation = false;
        _ = _signOutHandler();
    }

    private bool CanSignOut()
        => !IsBusy;

    private void OnCancelSignOut()
    {
        ShowSignOutConfirmation = false;
    }

    private bool CanChangeWorkstation()
        => !IsBusy;

    private bool CanExit()
        => !IsBusy;

    private bool CanPreviousTourStep()
        => ShowWorkspaceTour && CanGoPreviousTourStep;

    private bool CanAdvanceTourStep()
        => ShowWorkspaceTour;

    private bool CanSkipTourStep()
        => ShowWorkspaceTour;

    private void OnChangeWorkstation()
    {
        _ = _changeServerHandler();
    }

    private bool CanSwitchWorkspaceStudio()
        => !IsBusy;

    private void OnSwitchWorkspace()
        => _ = SwitchWorkspaceAsync();

    private bool CanSelectShellModule()
        => !IsBusy;

    private void OnSelectShellModule(object? parameter)
        => SelectModule(parameter as DesktopShellItemViewModel);

    private bool CanSaveCustomerDraft()
        => !IsBusy;

    private bool CanChangeCustomerAccountType()
        => !_isSavingCustomer;

    private void OnSaveCustomer()
        => _ = SaveCustomerAsync();

    private bool CanEditCustomerDraft()
        => !_isSavingCustomer && !IsBusy;

    private void OnOpenCustomerStatement(object? parameter)
        => _ = OpenCustomerStatementAsync(parameter as CustomerChoiceViewModel);

    private bool CanOpenCustomerStatementRow(object? parameter)
        => !IsBusy && parameter is CustomerChoiceViewModel item && item.Id > 0;

    private bool CanCloseCustomerStatement()
        => !IsBusy && IsCustomerStatementOpen;

    private bool CanRefreshCustomerStatement()
        => ActiveCustomerStatement != null;

    private void OnEditCustomer(object? parameter)
        => EditCustomer(parameter as CustomerChoiceViewModel);

    private bool CanEditCustomerRow(object? parameter)
        => CanEditCustomers && !IsBusy && parameter is CustomerChoiceViewModel item && item.Id > 0;

    private void OnDeleteCustomer(object? parameter)
        => DeleteCustomer(parameter as CustomerChoiceViewModel);

    private bool CanDeleteCustomer(object? parameter)
        => CanRequestDeleteCustomer(parameter as CustomerChoiceViewModel);

    private void OnConfirmDeleteCustomer()
        => _ = ConfirmDeleteCustomerAsync();

    private bool CanConfirmDeleteCustomer()
        => !IsBusy
           && !_isDeletingCustomer
           && PendingDeleteCustomer != null;

    private bool CanCancelDeleteCustomer()
        => !IsBusy && !_isDeletingCustomer;

    private void OnAddProduct(object? parameter)
    {
        AddProduct(parameter as ProductChoiceViewModel);
    }

    private bool CanCategorizeProduct()
        => CanCreateProducts && !IsBusy;

    private void OnIncreaseCartLine(object? parameter)
    {
        // The cart line is changed by a delta of +1 here and -1 in OnDecreaseCartLine.
        AdjustCartLine(parameter as CartLineViewModel, 1);
    }

    private void OnDecreaseCartLine(object? parameter)
    {
        AdjustCartLine(parameter as CartLineViewModel, -1);
    }

    private void OnRemoveCartLine(object? parameter)
    {
        RemoveCartLine(parameter as CartLineViewModel);
    }

    private void OnSelectProductCategoryFilter(object? parameter)
    {
        SelectProductCategoryFilter(parameter as ProductCategoryFilterViewModel);
    }

    private void OnSelectPaymentMethod(object? parameter)
    {
        SelectPaymentMethod(parameter as string);
    }

    private void OnRecallHeldSale(object? parameter)
    {
        RecallHeldSale(parameter);
    }

    private bool CanOpenNotification()
        => HasNotification;

    private void OnOpenNotification()
        => _ = OpenSyncDialogAsync();

    private bool CanRunSync()
        => !IsBusy;

    private bool CanSwitchSyncQueue()
        => !_isSyncRunning;

    private void OnRunSync(object? parameter)
        => _ = RunSyncAsync(parameter as string);

    private bool CanSyncQueuedWork(object? parameter)
        => !IsBusy
           && !_isSyncRunning
           && CanQueueOfflineWork();

    private bool CanCreateProduct()
        => CanCreateProducts && !IsBusy;

    private bool CanEditCategoryName()
        => !_isSavingCategory;

    private void OnSaveCategory()
        => _ = SaveCategoryAsync();

    private bool CanSaveCategory()
        => (_editingCategoryId.HasValue ? CanEditCatalogSetup : CanCreateProducts) && !_isSavingCategory && !IsBusy;

    private void OnEditCategory(object? parameter)
        => EditCategory(parameter as CatalogCategoryRowViewModel);

    private bool CanEditCategoryRow(object? parameter)
        => CanEditCatalogSetup && !IsBusy && parameter is CatalogCategoryRowViewModel;

    private void OnDeleteCategory(object? parameter)
        => DeleteCategory(parameter as CatalogCategoryRowViewModel);

    private bool CanDeleteCategory(object? parameter)
        => CanDeleteCatalogSetup && !IsBusy && parameter is CatalogCategoryRowViewModel;

    private void OnConfirmDeleteCategory()
        => _ = ConfirmDeleteCategoryAsync();

    private bool CanConfirmDeleteCategory()
        => CanDeleteCatalogSetup && !IsBusy && !_isDeletingCategory && PendingDeleteCategory != null;

    private bool CanCancelDeleteCategory()
        => !IsBusy && !_isDeletingCategory;

    private bool CanManageCatalogSetup()
        => CanCreateProducts && !IsBusy;

    private bool CanEditUnitName()
        => !_isSavingUnit;

    private void OnSaveUnit()
        => _ = SaveUnitAsync();

    private bool CanSaveUnit()
        => (_editingUnitId.HasValue ? CanEditCatalogSetup : CanCreateProducts) && !_isSavingUnit && !IsBusy;

    private void OnEditUnit(object? parameter)
        => EditUnit(parameter as CatalogUnitOptionViewModel);

    private bool CanEditUnitRow(object? parameter)
        => CanEditCatalogSetup && !IsBusy && parameter is CatalogUnitOptionViewModel;

    private void OnDeleteUnit(object? parameter)
        => DeleteUnit(parameter as CatalogUnitOptionViewModel);

    private bool CanDeleteUnit(object? parameter)
        => CanDeleteCatalogSetup && !IsBusy && parameter is CatalogUnitOptionViewModel;

    private void OnConfirmDeleteUnit()
        => _ = ConfirmDeleteUnitAsync();

    private bool CanConfirmDeleteUnit()
        => CanDeleteCatalogSetup && !IsBusy && !_isDeletingUnit && PendingDeleteUnit != null;

    private bool CanCancelDeleteUnit()
        => !IsBusy && !_isDeletingUnit;

    private bool CanEditProductNameOrPrice()
        => !_isSavingProduct;

    private void OnSaveProduct()
        => _ = SaveProductAsync();

    private bool CanSaveProduct()
        => (CanCreateProducts || CanEditProducts)
           && !_isSavingProduct
           && !IsBusy;

    private bool CanCloseProductEditor()
        => !IsBusy;

    private bool CanConfirmDeleteProduct()
        => !IsBusy && PendingDeleteProduct != null;

    private bool CanCancelDeleteProduct()
        => !IsBusy;

    private void OnConfirmDeleteProduct()
        => _ = ConfirmDeleteProductAsync();

    private void OnViewCatalogProduct(object? parameter)
        => _ = ViewCatalogProductAsync(parameter as ProductChoiceViewModel);

    private bool CanViewCatalogProduct(object? parameter)
        => !IsBusy;

    private void OnEditCatalogProduct(object? parameter)
        => _ = EditCatalogProductAsync(parameter as ProductChoiceViewModel);

    private bool CanEditCatalogProduct(object? parameter)
        => CanEditProducts && !IsBusy;

    private void OnDeleteCatalogProduct(object? parameter)
        => DeleteCatalogProduct(parameter as ProductChoiceViewModel);

    private bool CanDeleteCatalogProduct(object? parameter)
        => CanRequestDeleteProduct(parameter as ProductChoiceViewModel);

    private void OnOpenInventoryAdjustment(object? parameter)
        => OpenInventoryAdjustment(parameter as ProductChoiceViewModel);

    private bool CanOpenInventoryAdjustment(object? parameter)
        => CanAdjustInventory && !IsBusy && parameter is ProductChoiceViewModel item && item.ProductId > 0;

    private bool CanCloseInventoryAdjustment()
        => !_isSavingInventoryAdjustment;

    private void OnSaveInventoryAdjustment()
        => _ = SaveInventoryAdjustmentAsync();

    private bool CanSaveInventoryAdjustment()
        => CanAdjustInventory && !IsBusy && !_isSavingInventoryAdjustment && ActiveInventoryProduct != null;

    private void OnOpenInventoryHistory(object? parameter)
        => _ = OpenInventoryHistoryAsync(parameter as ProductChoiceViewModel);

    private bool CanOpenInventoryHistory(object? parameter)
        => !IsBusy && parameter is ProductChoiceViewModel item && item.ProductId > 0;

    private bool CanCloseInventoryHistory()
        => !_isInventoryHistoryLoading;

    private bool CanLoadSalesHistory()
        => !IsBusy && (CanQueueOfflineWork() || OfflineSaveModeEnabled);

    private void OnLoadSalesHistory()
        => _ = LoadSalesHistoryAsync(resetPage: true);

    private bool CanRefreshSalesHistory()
        => !IsBusy && !IsSalesHistoryLoading && !ShouldStayLocalOnly;

    private void OnExportSalesHistory()
        => _ = ExportSalesHistoryAsync();

    private bool CanExportSalesHistory()
        => !IsBusy && HasSalesHistoryRows;

    private void OnPreviousSalesHistoryPage()
        => _ = ChangeSalesHistoryPageAsync(-1);

    private bool CanGoPreviousSalesHistory()
        => CanGoPreviousSalesHistoryPage;

    private void OnNextSalesHistoryPage()
        => _ = ChangeSalesHistoryPageAsync(1);

    private bool CanGoNextSalesHistory()
        => CanGoNextSalesHistoryPage;

    private void OnPreviousTablePage(object? parameter)
        => ChangeTablePage(parameter as string, -1);

    private bool CanGoPreviousTablePage(object? parameter)
        => CanChangeTablePage(parameter as string, -1);

    private void OnNextTablePage(object? parameter)
        => ChangeTablePage(parameter as string, 1);

    private bool CanGoNextTablePage(object? parameter)
        => CanChangeTablePage(parameter as string, 1);

    private void OnOpenSaleDetails(object? parameter)
        => _ = OpenSaleDetailsAsync(parameter);

    private bool CanOpenSaleDetails(object? parameter)
        => !IsBusy && !IsSalesHistoryLoading && parameter is SalesHistoryRowViewModel receipt && receipt.CanOpenActions;

    private bool CanCloseSaleDetails()
        => !IsBusy && IsSaleDetailsOpen;

    private void OnPrintSaleFromHistory(object? parameter)
        => _ = PrintSaleFromHistoryAsync(parameter);

    private bool CanPrintSaleDetails(object? parameter)
        => !IsBusy && parameter is SalesHistoryRowViewModel receipt && receipt.CanOpenActions;

    private bool CanOpenRecordSalePaymentDialog(object? parameter)
        => CanOpenRecordSalePayment(parameter);

    private bool CanCloseRecordSalePaymentDialog()
        => !IsRecordingSalePayment;

    private void OnConfirmRecordSalePayment()
        => _ = ConfirmRecordSalePaymentAsync();

    private bool CanSubmitRecordSalePayment()
        => CanConfirmRecordPayment;

    private void OnVoidSale(object? parameter)
        => VoidSaleHistory(parameter as SalesHistoryRowViewModel);

    private bool CanVoidSale(object? parameter)
        => !IsBusy && parameter is SalesHistoryRowViewModel receipt && receipt.CanVoid;

    private void OnVoidActiveSale()
        => VoidSaleHistory(ResolveActiveSaleHistoryRow());

    private bool CanVoidActiveSale()
        => !IsBusy && (ActiveSaleDetails?.CanVoid ?? false);

    private void OnConfirmVoidSale()
        => _ = ConfirmVoidSaleAsync();

    private bool CanConfirmVoidSale()
        => !IsBusy && !_isVoidingSale && PendingVoidSale != null;

    private bool CanCancelVoidSale()
        => !IsBusy && !_isVoidingSale;

    private void OnPrintActiveSale()
        => _ = PrintActiveSaleAsync();
}
