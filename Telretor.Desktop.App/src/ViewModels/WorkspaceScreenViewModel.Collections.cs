/*
 * Declares what the workspace screen shows and can do: the collections that views bind to, the
 * command properties that expose the screen's actions, the offline save mode switch and the theme
 * brushes. Every collection and list is a get-only property, so its instance is fixed once the
 * object is built, and views see later changes only through the collection's own change events.
 * Each command property returns a private field, and each brush property reads the current theme
 * palette, so both are looked up on every read rather than stored. The offline save mode setter is
 * the only setter here with logic: it mirrors the flag into the session, notifies the properties
 * that depend on it and starts persisting the session state.
 */
using System.Collections.ObjectModel;
using Avalonia.Media;
using System.Text.Json;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.App.Localization;
namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// The session this screen works against. The property is get-only, so only construction can
    /// set it, but its own members can still change, as the offline save mode setter below shows
    /// when it writes to it.
    /// </summary>
    public DesktopSession Session { get; }

    /// <summary>
    /// Nullable, so any reader has to handle the case where no configuration envelope is present.
    /// </summary>
    public PublicConfigEnvelope? Configuration { get; }

    /// <summary>
    /// HasWarnings and ShowWarningsEmptyState are recomputed from this collection's count on each
    /// read. Adding or removing warnings raises collection events only, not a PropertyChanged for
    /// those two names.
    /// </summary>
    public ObservableCollection<string> Warnings { get; }

    /// <summary>
    /// FilteredProducts, FilteredCatalogProducts and PagedCatalogProducts share this element type,
    /// so one ProductChoiceViewModel instance can be referenced from several of these collections
    /// at the same time.
    /// </summary>
    public ObservableCollection<ProductChoiceViewModel> Products { get; }

    public ObservableCollection<ProductChoiceViewModel> FilteredProducts { get; }

    public ObservableCollection<ProductChoiceViewModel> FilteredCatalogProducts { get; }

    public ObservableCollection<ProductChoiceViewModel> PagedCatalogProducts { get; }

    /// <summary>
    /// Category rows come in three collections of one element type: a full, a filtered and a paged
    /// set. Each is its own ObservableCollection, so clearing or refilling one raises events only
    /// for that one and leaves the others untouched.
    /// </summary>
    public ObservableCollection<CatalogCategoryRowViewModel> CatalogCategories { get; }

    public ObservableCollection<CatalogCategoryRowViewModel> FilteredCatalogCategories { get; }

    public ObservableCollection<CatalogCategoryRowViewModel> PagedCatalogCategories { get; }

    /// <summary>
    /// Category filter entries have their own view model type, separate from the catalog category
    /// rows above.
    /// </summary>
    public ObservableCollection<ProductCategoryFilterViewModel> ProductCategoryFilters { get; }

    /// <summary>
    /// CatalogUnits and CatalogUnitRecords hold the same element type but are separate instances.
    /// With FilteredCatalogUnits and PagedCatalogUnits, there are four independent lists of
    /// CatalogUnitOptionViewModel.
    /// </summary>
    public ObservableCollection<CatalogUnitOptionViewModel> CatalogUnits { get; }

    public ObservableCollection<CatalogUnitOptionViewModel> CatalogUnitRecords { get; }

    public ObservableCollection<CatalogUnitOptionViewModel> FilteredCatalogUnits { get; }

    public ObservableCollection<CatalogUnitOptionViewModel> PagedCatalogUnits { get; }

    /// <summary>
    /// From here, most picker lists use the single CatalogOptionViewModel type, whether they hold
    /// item types, statuses, payment methods or report ranges. Each list is its own instance, so
    /// filling one never changes another.
    /// </summary>
    public ObservableCollection<CatalogOptionViewModel> ProductItemTypes { get; }

    public ObservableCollection<CatalogOptionViewModel> SerialTrackingModeOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> UnitTypeOptions { get; }

    /// <summary>
    /// Printer choices have their own view model type rather than CatalogOptionViewModel.
    /// </summary>
    public ObservableCollection<PrinterOptionViewModel> InstalledPrinters { get; }

    public ObservableCollection<CatalogOptionViewModel> ReceiptWidthOptions { get; }

    /// <summary>
    /// There are two separate page-size option lists, this one and SalesPageSizeOptions, so each
    /// can hold its own set of choices.
    /// </summary>
    public ObservableCollection<CatalogOptionViewModel> TablePageSizeOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> SalesPageSizeOptions { get; }

    /// <summary>
    /// Sales, purchase, supplier, transfer, product and category statuses each have their own
    /// option list instead of sharing one.
    /// </summary>
    public ObservableCollection<CatalogOptionViewModel> SalesStatusOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> RecordPaymentMethodOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> PurchaseStatusOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> PurchasePaymentMethodOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> SupplierStatusOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> PaymentMethodOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> TransferStatusOptions { get; }

    /// <summary>
    /// The three report lists (group, days, branch) are separate CatalogOptionViewModel
    /// collections, one for each filter.
    /// </summary>
    public ObservableCollection<CatalogOptionViewModel> ReportGroupOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> ReportDaysOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> ReportBranchOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> DiscountTypeOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> ProductStatusOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> CategoryStatusOptions { get; }

    public ObservableCollection<CatalogOptionViewModel> InventoryAdjustmentTypeOptions { get; }

    /// <summary>
    /// Customers follow the same full, filtered and paged pattern as categories and units, with one
    /// shared element type.
    /// </summary>
    public ObservableCollection<CustomerChoiceViewModel> Customers { get; }

    public ObservableCollection<CustomerChoiceViewModel> FilteredCustomers { get; }

    public ObservableCollection<CustomerChoiceViewModel> PagedCustomers { get; }

    public ObservableCollection<InventoryHistoryRowViewModel> InventoryHistoryRows { get; }

    /// <summary>
    /// Cart lines are held in an ObservableCollection, so adding or removing a line raises
    /// collection events that a bound cart view receives directly.
    /// </summary>
    public ObservableCollection<CartLineViewModel> Cart { get; }

    /// <summary>
    /// Server and local held transactions share one element type, HeldTransactionViewModel, but are
    /// kept as two collections.
    /// </summary>
    public ObservableCollection<HeldTransactionViewModel> ServerHeldTransactions { get; }

    public ObservableCollection<HeldTransactionViewModel> LocalHeldTransactions { get; }

    /// <summary>
    /// This collection holds OfflineSaleRecord models directly. The filtered and paged pending-sale
    /// collections below hold PendingSyncItemViewModel, a different element type.
    /// </summary>
    public ObservableCollection<OfflineSaleRecord> PendingOfflineSales { get; }

    /// <summary>
    /// PendingSyncItems shares its element type with the filtered and paged pending-sale
    /// collections that follow.
    /// </summary>
    public ObservableCollection<PendingSyncItemViewModel> PendingSyncItems { get; }

    public ObservableCollection<PendingSyncItemViewModel> FilteredPendingOfflineSales { get; }

    public ObservableCollection<PendingSyncItemViewModel> PagedPendingOfflineSales { get; }
    /// <summary>
    /// The full, filtered and paged receipt archives all hold ReceiptArchiveRecord model objects
    /// directly, not view models.
    /// </summary>
    public ObservableCollection<ReceiptArchiveRecord> ReceiptArchive { get; }

    public ObservableCollection<ReceiptArchiveRecord> FilteredReceiptArchive { get; }

    public ObservableCollection<ReceiptArchiveRecord> PagedReceiptArchive { get; }

    /// <summary>
    /// Sales history, purchases, suppliers, expenses, payments and transfers each declare a full
    /// collection followed by a filtered one of the same row type.
    /// </summary>
    public ObservableCollection<SalesHistoryRowViewModel> SalesHistoryRows { get; }

    public ObservableCollection<SalesHistoryRowViewModel> FilteredSalesHistoryRows { get; }

    public ObservableCollection<PurchaseRowViewModel> PurchaseRows { get; }

    public ObservableCollection<PurchaseRowViewModel> FilteredPurchaseRows { get; }

    public ObservableCollection<SupplierRowViewModel> SupplierRows { get; }

    public ObservableCollection<SupplierRowViewModel> FilteredSupplierRows { get; }

    public ObservableCollection<ExpenseRowViewModel> ExpenseRows { get; }

    public ObservableCollection<ExpenseRowViewModel> FilteredExpenseRows { get; }

    public ObservableCollection<PaymentRowViewModel> PaymentRows { get; }

    public ObservableCollection<PaymentRowViewModel> FilteredPaymentRows { get; }

    /// <summary>
    /// Payment parties are a separate list from the payment rows themselves and have their own view
    /// model type.
    /// </summary>
    public ObservableCollection<PaymentPartyViewModel> PaymentParties { get; }

    public ObservableCollection<TransferRowViewModel> TransferRows { get; }

    public ObservableCollection<TransferRowViewModel> FilteredTransferRows { get; }

    public ObservableCollection<TransferBranchOptionViewModel> TransferBranches { get; }

    /// <summary>
    /// Transfer products come in a full and a filtered collection. The items picked for a transfer
    /// go into TransferItems, which has a separate item type.
    /// </summary>
    public ObservableCollection<TransferProductOptionViewModel> TransferProducts { get; }

    public ObservableCollection<TransferProductOptionViewModel> FilteredTransferProducts { get; }

    public ObservableCollection<TransferItemViewModel> TransferItems { get; }

    /// <summary>
    /// The purchase composer uses its own supplier, product and order-item types, separate from the
    /// supplier rows and product choices declared above.
    /// </summary>
    public ObservableCollection<PurchaseSupplierViewModel> PurchaseSuppliers { get; }

    public ObservableCollection<PurchaseProductViewModel> PurchaseProducts { get; }

    public ObservableCollection<PurchaseProductViewModel> FilteredPurchaseProducts { get; }

    public ObservableCollection<PurchaseOrderItemViewModel> PurchaseOrderItems { get; }

    /// <summary>
    /// Items and payments for the sale being viewed are kept in two separate collections.
    /// </summary>
    public ObservableCollection<SaleDetailItemViewModel> SaleDetailItems { get; }

    public ObservableCollection<SaleDetailPaymentViewModel> SaleDetailPayments { get; }

    /// <summary>
    /// Print preview pages are held in an ObservableCollection, so a bound preview receives page
    /// additions and removals as collection events.
    /// </summary>
    public ObservableCollection<PrintPreviewPageViewModel> PrintPreviewPages { get; }

    public ObservableCollection<DesktopShellSectionViewModel> NavigationSections { get; }

    /// <summary>
    /// Language choices reuse CatalogOptionViewModel, the same type used by the other pickers.
    /// </summary>
    public ObservableCollection<CatalogOptionViewModel> LanguageOptions { get; }

    /// <summary>
    /// Memberships follow the full, filtered and paged pattern with one element type.
    /// </summary>
    public ObservableCollection<WorkspaceMembershipBadgeViewModel> Memberships { get; }

    public ObservableCollection<WorkspaceMembershipBadgeViewModel> FilteredMemberships { get; }

    public ObservableCollection<WorkspaceMembershipBadgeViewModel> PagedMemberships { get; }

    /// <summary>
    /// Unlike the collections above, this is declared as IReadOnlyList&lt;string&gt;. The declared
    /// type gives callers no way to add or remove items and defines no change events.
    /// </summary>
    public IReadOnlyList<string> PaymentMethods { get; }




    /// <summary>
    /// Each command property has no setter and returns its private field on every read, so callers
    /// get whatever instance that field holds at that moment.
    /// </summary>
    public AsyncRelayCommand RefreshCommand => _refreshCommand;

    /// <summary>
    /// Two command types appear: AsyncRelayCommand and RelayCommand. Which one a property exposes
    /// is fixed by its declared type.
    /// </summary>
    public AsyncRelayCommand CompleteSaleCommand => _completeSaleCommand;

    public AsyncRelayCommand HoldSaleCommand => _holdSaleCommand;

    public AsyncRelayCommand RefreshHeartbeatCommand => _refreshHeartbeatCommand;

    public AsyncRelayCommand PrintThermalCommand => _printThermalCommand;

    public AsyncRelayCommand PrintPdfCommand => _printPdfCommand;

    /// <summary>
    /// The workstation settings commands (save, refresh printers, test print) are all RelayCommand.
    /// </summary>
    public RelayCommand SaveWorkstationSettingsCommand => _saveWorkstationSettingsCommand;

    public RelayCommand RefreshInstalledPrintersCommand => _refreshInstalledPrintersCommand;

    public RelayCommand PrintWorkstationTestCommand => _printWorkstationTestCommand;

    /// <summary>
    /// The update check is declared as AsyncRelayCommand, like the refresh, sale, heartbeat and
    /// print commands above it.
    /// </summary>
    public AsyncRelayCommand CheckForUpdatesCommand => _checkForUpdatesCommand;



    /// <summary>
    /// Sign-out is spread across three commands: one to start it, one to confirm it and one to
    /// cancel it.
    /// </summary>
    public RelayCommand SignOutCommand => _signOutCommand;

    public RelayCommand ConfirmSignOutCommand => _confirmSignOutCommand;

    public RelayCommand CancelSignOutCommand => _cancelSignOutCommand;

    /// <summary>
    /// The tour is driven by four RelayCommand properties: start, previous, next and skip.
    /// </summary>
    public RelayCommand StartTourCommand => _startTourCommand;

    public RelayCommand PreviousTourCommand => _previousTourCommand;

    public RelayCommand NextTourCommand => _nextTourCommand;

    public RelayCommand SkipTourCommand => _skipTourCommand;



    public RelayCommand ChangeServerCommand => _changeServerCommand;

    public RelayCommand SwitchWorkspaceCommand => _switchWorkspaceCommand;


    /// <summary>
    /// SelectModuleCommand is one command for switching modules; the customers module also has its
    /// own open command.
    /// </summary>
    public RelayCommand SelectModuleCommand => _selectModuleCommand;

    public RelayCommand OpenCustomersModuleCommand => _openCustomersModuleCommand;

    public RelayCommand CloseCustomerComposerCommand => _closeCustomerComposerCommand;

    public RelayCommand SaveCustomerCommand => _saveCustomerCommand;

    public RelayCommand ViewCustomerStatementCommand => _viewCustomerStatementCommand;

    public RelayCommand BackToCustomersCommand => _backToCustomersCommand;

    public RelayCommand PrintCustomerStatementCommand => _printCustomerStatementCommand;

    public RelayCommand EditCustomerCommand => _editCustomerCommand;

    public RelayCommand DeleteCustomerCommand => _deleteCustomerCommand;

    public RelayCommand ConfirmDeleteCustomerCommand => _confirmDeleteCustomerCommand;

    public RelayCommand CancelDeleteCustomerCommand => _cancelDeleteCustomerCommand;

    public RelayCommand AddProductCommand => _addProductCommand;

    /// <summary>
    /// After CheckForUpdatesCommand, this is the only property typed AsyncRelayCommand. Every other
    /// command from here to the end is a RelayCommand.
    /// </summary>
    public AsyncRelayCommand CatalogPrimaryActionCommand => _catalogPrimaryActionCommand;

    public RelayCommand IncrementCartLineCommand => _incrementCartLineCommand;

    public RelayCommand DecrementCartLineCommand => _decrementCartLineCommand;

    public RelayCommand RemoveCartLineCommand => _removeCartLineCommand;

    public RelayCommand SelectProductCategoryFilterCommand => _selectProductCategoryFilterCommand;

    public RelayCommand SelectPaymentMethodCommand => _selectPaymentMethodCommand;

    public RelayCommand RecallHeldSaleCommand => _recallHeldSaleCommand;

    public RelayCommand DismissNotificationCommand => _dismissNotificationCommand;
    /// <summary>
    /// The sync dialog has separate commands to open it, close it and run the sync.
    /// </summary>
    public RelayCommand OpenSyncDialogCommand => _openSyncDialogCommand;

    public RelayCommand CloseSyncDialogCommand => _closeSyncDialogCommand;

    public RelayCommand RunSyncCommand => _runSyncCommand;

    public RelayCommand OpenCategoryComposerCommand => _openCategoryComposerCommand;

    public RelayCommand CloseCategoryComposerCommand => _closeCategoryComposerCommand;

    public RelayCommand SaveCategoryCommand => _saveCategoryCommand;

    public RelayCommand EditCategoryCommand => _editCategoryCommand;

    public RelayCommand DeleteCategoryCommand => _deleteCategoryCommand;

    public RelayCommand ConfirmDeleteCategoryCommand => _confirmDeleteCategoryCommand;

    public RelayCommand CancelDeleteCategoryCommand => _cancelDeleteCategoryCommand;

    public RelayCommand OpenUnitComposerCommand => _openUnitComposerCommand;

    public RelayCommand CloseUnitComposerCommand => _closeUnitComposerCommand;

    public RelayCommand SaveUnitCommand => _saveUnitCommand;

    public RelayCommand EditUnitCommand => _editUnitCommand;

    public RelayCommand DeleteUnitCommand => _deleteUnitCommand;

    public RelayCommand ConfirmDeleteUnitCommand => _confirmDeleteUnitCommand;

    public RelayCommand CancelDeleteUnitCommand => _cancelDeleteUnitCommand;

    public RelayCommand CloseProductComposerCommand => _closeProductComposerCommand;

    public RelayCommand SaveProductCommand => _saveProductCommand;

    public RelayCommand CloseProductDetailsCommand => _closeProductDetailsCommand;

    public RelayCommand ConfirmDeleteProductCommand => _confirmDeleteProductCommand;

    public RelayCommand CancelDeleteProductCommand => _cancelDeleteProductCommand;

    public RelayCommand ViewCatalogProductCommand => _viewCatalogProductCommand;

    public RelayCommand EditCatalogProductCommand => _editCatalogProductCommand;

    public RelayCommand DeleteCatalogProductCommand => _deleteCatalogProductCommand;

    public RelayCommand OpenInventoryAdjustmentCommand => _openInventoryAdjustmentCommand;

    public RelayCommand CloseInventoryAdjustmentCommand => _closeInventoryAdjustmentCommand;

    public RelayCommand SaveInventoryAdjustmentCommand => _saveInventoryAdjustmentCommand;

    public RelayCommand OpenInventoryHistoryCommand => _openInventoryHistoryCommand;

    public RelayCommand CloseInventoryHistoryCommand => _closeInventoryHistoryCommand;

    public RelayCommand ToggleOfflineSaveModeCommand => _toggleOfflineSaveModeCommand;

    public RelayCommand FilterSalesHistoryCommand => _filterSalesHistoryCommand;

    public RelayCommand ExportSalesHistoryCommand => _exportSalesHistoryCommand;

    public RelayCommand PreviousSalesHistoryPageCommand => _previousSalesHistoryPageCommand;

    public RelayCommand NextSalesHistoryPageCommand => _nextSalesHistoryPageCommand;

    /// <summary>
    /// These table paging commands sit alongside module-specific previous and next commands for
    /// sales history, purchases, suppliers, expenses, payments and transfers.
    /// </summary>
    public RelayCommand PreviousTablePageCommand => _previousTablePageCommand;

    public RelayCommand NextTablePageCommand => _nextTablePageCommand;

    public RelayCommand ViewSaleHistoryCommand => _viewSaleHistoryCommand;

    public RelayCommand BackToSalesHistoryCommand => _backToSalesHistoryCommand;

    public RelayCommand PrintSaleHistoryRowCommand => _printSaleHistoryRowCommand;

    public RelayCommand RecordSalePaymentCommand => _recordSalePaymentCommand;

    public RelayCommand CloseRecordSalePaymentCommand => _closeRecordSalePaymentCommand;

    public RelayCommand ConfirmRecordSalePaymentCommand => _confirmRecordSalePaymentCommand;

    public RelayCommand VoidSaleHistoryCommand => _voidSaleHistoryCommand;

    /// <summary>
    /// Voiding can start from a history row or from the active sale, and both go through the same
    /// confirm and cancel commands.
    /// </summary>
    public RelayCommand VoidActiveSaleCommand => _voidActiveSaleCommand;

    public RelayCommand ConfirmVoidSaleCommand => _confirmVoidSaleCommand;

    public RelayCommand CancelVoidSaleCommand => _cancelVoidSaleCommand;

    public RelayCommand PrintActiveSaleCommand => _printActiveSaleCommand;

    public RelayCommand CloseSalePrintChoiceCommand => _closeSalePrintChoiceCommand;

    /// <summary>
    /// There are separate thermal and PDF preview commands that start from the sale print choice.
    /// </summary>
    public RelayCommand PreviewThermalFromSaleChoiceCommand => _previewThermalFromSaleChoiceCommand;

    public RelayCommand PreviewPdfFromSaleChoiceCommand => _previewPdfFromSaleChoiceCommand;

    public RelayCommand ClosePrintPreviewCommand => _closePrintPreviewCommand;

    public RelayCommand ConfirmPrintPreviewCommand => _confirmPrintPreviewCommand;

    public RelayCommand FilterPurchasesCommand => _filterPurchasesCommand;

    public RelayCommand NewPurchaseOrderCommand => _newPurchaseOrderCommand;

    public RelayCommand BackToPurchasesCommand => _backToPurchasesCommand;

    public RelayCommand SavePurchaseOrderCommand => _savePurchaseOrderCommand;

    public RelayCommand AddPurchaseItemCommand => _addPurchaseItemCommand;

    public RelayCommand RemovePurchaseItemCommand => _removePurchaseItemCommand;

    public RelayCommand ViewPurchaseCommand => _viewPurchaseCommand;

    public RelayCommand PrintPurchaseOrderCommand => _printPurchaseOrderCommand;

    public RelayCommand ReceivePurchaseCommand => _receivePurchaseCommand;

    public RelayCommand PreviousPurchasePageCommand => _previousPurchasePageCommand;

    public RelayCommand NextPurchasePageCommand => _nextPurchasePageCommand;

    public RelayCommand FilterSuppliersCommand => _filterSuppliersCommand;

    public RelayCommand NewSupplierCommand => _newSupplierCommand;

    public RelayCommand CloseSupplierComposerCommand => _closeSupplierComposerCommand;

    public RelayCommand SaveSupplierCommand => _saveSupplierCommand;

    public RelayCommand ViewSupplierStatementCommand => _viewSupplierStatementCommand;

    public RelayCommand BackToSuppliersCommand => _backToSuppliersCommand;

    public RelayCommand EditSupplierCommand => _editSupplierCommand;

    public RelayCommand DeleteSupplierCommand => _deleteSupplierCommand;

    public RelayCommand ConfirmDeleteSupplierCommand => _confirmDeleteSupplierCommand;

    public RelayCommand CancelDeleteSupplierCommand => _cancelDeleteSupplierCommand;

    public RelayCommand PreviousSupplierPageCommand => _previousSupplierPageCommand;

    public RelayCommand NextSupplierPageCommand => _nextSupplierPageCommand;

    public RelayCommand FilterExpensesCommand => _filterExpensesCommand;

    public RelayCommand NewExpenseCommand => _newExpenseCommand;

    public RelayCommand CloseExpenseComposerCommand => _closeExpenseComposerCommand;

    public RelayCommand SaveExpenseCommand => _saveExpenseCommand;

    public RelayCommand DeleteExpenseCommand => _deleteExpenseCommand;

    public RelayCommand ConfirmDeleteExpenseCommand => _confirmDeleteExpenseCommand;

    public RelayCommand CancelDeleteExpenseCommand => _cancelDeleteExpenseCommand;

    public RelayCommand PreviousExpensePageCommand => _previousExpensePageCommand;

    public RelayCommand NextExpensePageCommand => _nextExpensePageCommand;

    public RelayCommand FilterPaymentsCommand => _filterPaymentsCommand;

    public RelayCommand ReceivePaymentCommand => _receivePaymentCommand;

    public RelayCommand PaySupplierCommand => _paySupplierCommand;

    public RelayCommand ClosePaymentComposerCommand => _closePaymentComposerCommand;

    public RelayCommand SavePaymentCommand => _savePaymentCommand;

    public RelayCommand PreviousPaymentPageCommand => _previousPaymentPageCommand;

    public RelayCommand NextPaymentPageCommand => _nextPaymentPageCommand;

    public RelayCommand FilterTransfersCommand => _filterTransfersCommand;

    public RelayCommand NewTransferCommand => _newTransferCommand;

    public RelayCommand CloseTransferComposerCommand => _closeTransferComposerCommand;

    public RelayCommand SaveTransferCommand => _saveTransferCommand;

    public RelayCommand AddTransferItemCommand => _addTransferItemCommand;

    public RelayCommand RemoveTransferItemCommand => _removeTransferItemCommand;

    public RelayCommand ViewTransferCommand => _viewTransferCommand;

    public RelayCommand CloseTransferDetailsCommand => _closeTransferDetailsCommand;

    /// <summary>
    /// Transfer actions go through one TransferActionCommand rather than one command per action.
    /// </summary>
    public RelayCommand TransferActionCommand => _transferActionCommand;

    public RelayCommand PreviousTransferPageCommand => _previousTransferPageCommand;

    public RelayCommand NextTransferPageCommand => _nextTransferPageCommand;

    public RelayCommand OpenReportCommand => _openReportCommand;

    public RelayCommand BackToReportsCommand => _backToReportsCommand;

    public RelayCommand ApplyReportFiltersCommand => _applyReportFiltersCommand;

    public RelayCommand PrintReportCommand => _printReportCommand;

    /// <summary>
    /// This is a plain auto property. Its private setter raises no PropertyChanged itself, so bound
    /// views refresh only if a notification for IsBusy is raised separately.
    /// </summary>
    public bool IsBusy { get; private set; }

    /// <summary>
    /// Computed from _isOperationalOnline on every read, with no stored copy. It is true exactly
    /// when that flag is false.
    /// </summary>
    public bool IsOfflineMode => !_isOperationalOnline;

    /// <summary>
    /// Backed by _offlineSaveModeEnabled. Anyone can read it, but only this class can set it.
    /// </summary>
    public bool OfflineSaveModeEnabled
    {
        get => _offlineSaveModeEnabled;
        private set
        {
            // Everything inside the block runs only when SetProperty returns true. On a false
            // result, the assignment has no further effect: no session write, no extra
            // notifications and no persistence call.
            if (SetProperty(ref _offlineSaveModeEnabled, value, nameof(OfflineSaveModeEnabled)))
            {
                // The session receives the same value as this view model, and this happens before
                // the persistence call below runs.
                Session.OfflineSaveModeEnabled = value;
                // The label and icon are computed from the flag and have no setters, so nothing
                // else notifies for them. Without these two calls, bound text and icons would keep
                // showing the old state.
                RaisePropertyChanged(nameof(OfflineSaveModeLabel));
                RaisePropertyChanged(nameof(OfflineSaveModeIcon));
                // Properties refreshed by RaiseDashboardProperties are notified after the label
                // and icon.
                RaiseDashboardProperties();
                // Called without await, so the setter returns without waiting for this call to
                // finish.
                PersistSessionStateAsync();
            }
        }
    }

    /// <summary>
    /// True only when CanQueueOfflineWork() is true and either the app is offline or offline save
    /// mode is on. Example: online with save mode on and queueing allowed gives true; offline with
    /// queueing not allowed gives false. Because &amp;&amp; short-circuits, when queueing is not
    /// allowed the right side is never evaluated.
    /// </summary>
    private bool ShouldStayLocalOnly => CanQueueOfflineWork() && (IsOfflineMode || OfflineSaveModeEnabled);

    /// <summary>
    /// The text is chosen by the flag: true gives "Offline mode on" and false gives "Offline mode
    /// off". It is computed on each read, which is why the setter above raises a notification for
    /// it.
    /// </summary>
    public string OfflineSaveModeLabel => OfflineSaveModeEnabled
        ? "Offline mode on"
        : "Offline mode off";

    /// <summary>
    /// Returns the icon key "toggle-right" when save mode is on and "toggle-left" when it is off.
    /// </summary>
    public string OfflineSaveModeIcon => OfflineSaveModeEnabled ? "toggle-right" : "toggle-left";

    /// <summary>
    /// With an empty Warnings collection, HasWarnings is false and ShowWarningsEmptyState is true.
    /// With one or more warnings, the two values swap.
    /// </summary>
    public bool HasWarnings => Warnings.Count > 0;

    public bool ShowWarningsEmptyState => !HasWarnings;

    /// <summary>
    /// Every Shell brush property reads _themePalette on each access and stores nothing. Assigning
    /// a new palette changes what they return immediately, but bound views pick up the change only
    /// after PropertyChanged is raised for these names.
    /// </summary>
    public IBrush ShellBodyBrush => _themePalette.BodyBrush;

    public IBrush ShellSurfaceBrush => _themePalette.SurfaceBrush;

    public IBrush ShellCardBrush => _themePalette.CardBrush;

    public IBrush ShellSidebarBrush => _themePalette.SidebarBrush;

    public IBrush ShellSidebarBorderBrush => _themePalette.SidebarBorderBrush;

    public IBrush ShellSidebarTextBrush => _themePalette.SidebarTextBrush;

    public IBrush ShellSidebarMutedBrush => _themePalette.SidebarMutedBrush;

    public IBrush ShellSidebarAccentBrush => _themePalette.SidebarAccentBrush;

    public IBrush ShellSidebarPanelBrush => _themePalette.SidebarPanelBrush;

    public IBrush ShellSidebarPanelBorderBrush => _themePalette.SidebarPanelBorderBrush;

    public IBrush ShellTextBrush => _themePalette.TextBrush;

    public IBrush ShellMutedBrush => _themePalette.MutedBrush;

    public IBrush ShellBorderBrush => _themePalette.BorderBrush;

    /// <summary>
    /// The primary brush and its foreground brush are separate palette entries, so text drawn on
    /// the primary color reads its own brush.
    /// </summary>
    public IBrush ShellPrimaryBrush => _themePalette.PrimaryBrush;

    public IBrush ShellPrimaryForegroundBrush => _themePalette.PrimaryForegroundBrush;

    public IBrush ShellAccentBrush => _themePalette.AccentBrush;

    public IBrush ShellSuccessBrush => _themePalette.SuccessBrush;

    public IBrush ShellWarningBrush => _themePalette.WarningBrush;

    public IBrush ShellDangerBrush => _themePalette.DangerBrush;

    public IBrush ShellInfoBrush => _themePalette.InfoBrush;

    /// <summary>
    /// The Soft brushes are distinct palette entries from the plain primary, info, warning, success
    /// and danger brushes above; they are not derived from them here.
    /// </summary>
    public IBrush ShellSoftPrimaryBrush => _themePalette.SoftPrimaryBrush;

    public IBrush ShellSoftInfoBrush => _themePalette.SoftInfoBrush;

    public IBrush ShellSoftWarningBrush => _themePalette.SoftWarningBrush;

    public IBrush ShellSoftSuccessBrush => _themePalette.SoftSuccessBrush;

    /// <summary>
    /// The last of the palette passthroughs; like every brush here, it returns the current
    /// palette's value at the moment it is read.
    /// </summary>
    public IBrush ShellSoftDangerBrush => _themePalette.SoftDangerBrush;

}
