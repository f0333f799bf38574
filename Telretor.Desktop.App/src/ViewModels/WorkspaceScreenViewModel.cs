/*
 * Holds the workspace screen view model's state as private fields and turns the assembly's
 * metadata into a short version string. Readonly fields keep service interfaces, host callback
 * delegates, commands and seven int-to-string dictionaries. None of these references can be
 * replaced once construction ends, so every member shares the same objects. Mutable fields track
 * loaded data envelopes, search text, date filters, paging, selections, dialog visibility and busy
 * flags. The paging fields start on page 1 with 15 rows per page. The static version helper reads
 * no instance state, so it can run before any field is set.
 */
using Avalonia.Media;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;
using Telretor.Desktop.App.Localization;
using LiveChartsCore;
using System.Reflection;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Service interfaces are readonly, so they can be assigned only in an initializer or a
    /// constructor. After that, every member of the class works against the same instances for the
    /// view model's whole lifetime.
    /// </summary>
    private readonly ILocalDatabaseService _localDatabaseService;
    private readonly IBranchConfigurationService _branchConfigurationService;
    private readonly IDashboardService _dashboardService;
    private readonly ICatalogService _catalogService;
    private readonly IPosService _posService;
    private readonly ISalesHistoryService _salesHistoryService;
    private readonly IPurchaseService _purchaseService;
    private readonly ISupplierService _supplierService;
    private readonly IExpenseService _expenseService;
    private readonly IPaymentService _paymentService;
    private readonly ITransferService _transferService;
    private readonly IWorkstationSyncService _workstationSyncService;
    private readonly IPrintService _printService;
    private readonly IDeviceAccessService _deviceAccessService;
    private readonly IDesktopShellService _desktopShellService;
    /// <summary>
    /// Host callbacks are kept as delegates rather than as service calls. Each returns a Task the
    /// caller can await, so work such as signing out can finish asynchronously before control comes
    /// back.
    /// </summary>
    private readonly Func<Task> _signOutHandler;
    private readonly Func<Task> _changeServerHandler;
    /// <summary>
    /// Takes a bool, the same type as the _offlineSaveModeEnabled flag declared further down, and
    /// returns an awaitable task.
    /// </summary>
    private readonly Func<bool, Task> _offlineSaveModeChangedHandler;
    /// <summary>
    /// Takes a string, the same type as _languageCode, whose starting value comes from
    /// DesktopLocalizer.DefaultLanguageCode.
    /// </summary>
    private readonly Func<string, Task> _languageChangedHandler;
    /// <summary>
    /// Commands come in two kinds. AsyncRelayCommand fields wrap work that returns a task, and
    /// RelayCommand fields wrap synchronous actions. Being readonly, each command object is created
    /// once per view model and bindings to it stay valid.
    /// </summary>
    private readonly AsyncRelayCommand _refreshCommand;
    private readonly AsyncRelayCommand _completeSaleCommand;
    private readonly AsyncRelayCommand _holdSaleCommand;
    private readonly AsyncRelayCommand _refreshHeartbeatCommand;
    private readonly AsyncRelayCommand _printThermalCommand;
    private readonly AsyncRelayCommand _printPdfCommand;
    /// <summary>
    /// The workstation settings, printer list and test print commands are synchronous RelayCommand
    /// fields. The update check next to them is asynchronous.
    /// </summary>
    private readonly RelayCommand _saveWorkstationSettingsCommand;
    private readonly RelayCommand _refreshInstalledPrintersCommand;
    private readonly RelayCommand _printWorkstationTestCommand;
    private readonly AsyncRelayCommand _checkForUpdatesCommand;
    private readonly RelayCommand _signOutCommand;
    private readonly RelayCommand _confirmSignOutCommand;
    private readonly RelayCommand _cancelSignOutCommand;
    private readonly RelayCommand _startTourCommand;
    private readonly RelayCommand _previousTourCommand;
    private readonly RelayCommand _nextTourCommand;
    private readonly RelayCommand _skipTourCommand;
    private readonly RelayCommand _changeServerCommand;
    private readonly RelayCommand _switchWorkspaceCommand;
    private readonly RelayCommand _selectModuleCommand;
    private readonly RelayCommand _openCustomersModuleCommand;
    private readonly RelayCommand _closeCustomerComposerCommand;
    private readonly RelayCommand _saveCustomerCommand;
    private readonly RelayCommand _viewCustomerStatementCommand;
    private readonly RelayCommand _backToCustomersCommand;
    private readonly RelayCommand _printCustomerStatementCommand;
    private readonly RelayCommand _editCustomerCommand;
    private readonly RelayCommand _deleteCustomerCommand;
    private readonly RelayCommand _confirmDeleteCustomerCommand;
    private readonly RelayCommand _cancelDeleteCustomerCommand;
    private readonly RelayCommand _addProductCommand;
    /// <summary>
    /// This is the only AsyncRelayCommand among the catalog commands here, so its action returns a
    /// task while its neighbours run synchronously.
    /// </summary>
    private readonly AsyncRelayCommand _catalogPrimaryActionCommand;
    private readonly RelayCommand _incrementCartLineCommand;
    private readonly RelayCommand _decrementCartLineCommand;
    private readonly RelayCommand _removeCartLineCommand;
    private readonly RelayCommand _selectProductCategoryFilterCommand;
    private readonly RelayCommand _selectPaymentMethodCommand;
    private readonly RelayCommand _recallHeldSaleCommand;
    private readonly RelayCommand _dismissNotificationCommand;
    private readonly RelayCommand _openSyncDialogCommand;
    private readonly RelayCommand _closeSyncDialogCommand;
    private readonly RelayCommand _runSyncCommand;
    private readonly RelayCommand _openCategoryComposerCommand;
    private readonly RelayCommand _closeCategoryComposerCommand;
    private readonly RelayCommand _saveCategoryCommand;
    private readonly RelayCommand _editCategoryCommand;
    private readonly RelayCommand _deleteCategoryCommand;
    private readonly RelayCommand _confirmDeleteCategoryCommand;
    private readonly RelayCommand _cancelDeleteCategoryCommand;
    private readonly RelayCommand _openUnitComposerCommand;
    private readonly RelayCommand _closeUnitComposerCommand;
    private readonly RelayCommand _saveUnitCommand;
    private readonly RelayCommand _editUnitCommand;
    private readonly RelayCommand _deleteUnitCommand;
    private readonly RelayCommand _confirmDeleteUnitCommand;
    private readonly RelayCommand _cancelDeleteUnitCommand;
    private readonly RelayCommand _closeProductComposerCommand;
    private readonly RelayCommand _saveProductCommand;
    private readonly RelayCommand _closeProductDetailsCommand;
    private readonly RelayCommand _confirmDeleteProductCommand;
    private readonly RelayCommand _cancelDeleteProductCommand;
    private readonly RelayCommand _viewCatalogProductCommand;
    private readonly RelayCommand _editCatalogProductCommand;
    private readonly RelayCommand _deleteCatalogProductCommand;
    private readonly RelayCommand _openInventoryAdjustmentCommand;
    private readonly RelayCommand _closeInventoryAdjustmentCommand;
    private readonly RelayCommand _saveInventoryAdjustmentCommand;
    private readonly RelayCommand _openInventoryHistoryCommand;
    private readonly RelayCommand _closeInventoryHistoryCommand;
    private readonly RelayCommand _toggleOfflineSaveModeCommand;
    private readonly RelayCommand _filterSalesHistoryCommand;
    private readonly RelayCommand _exportSalesHistoryCommand;
    private readonly RelayCommand _previousSalesHistoryPageCommand;
    private readonly RelayCommand _nextSalesHistoryPageCommand;
    private readonly RelayCommand _previousTablePageCommand;
    private readonly RelayCommand _nextTablePageCommand;
    private readonly RelayCommand _viewSaleHistoryCommand;
    private readonly RelayCommand _backToSalesHistoryCommand;
    private readonly RelayCommand _printSaleHistoryRowCommand;
    private readonly RelayCommand _recordSalePaymentCommand;
    private readonly RelayCommand _closeRecordSalePaymentCommand;
    private readonly RelayCommand _confirmRecordSalePaymentCommand;
    private readonly RelayCommand _voidSaleHistoryCommand;
    private readonly RelayCommand _voidActiveSaleCommand;
    private readonly RelayCommand _confirmVoidSaleCommand;
    private readonly RelayCommand _cancelVoidSaleCommand;
    private readonly RelayCommand _printActiveSaleCommand;
    private readonly RelayCommand _closeSalePrintChoiceCommand;
    private readonly RelayCommand _previewThermalFromSaleChoiceCommand;
    private readonly RelayCommand _previewPdfFromSaleChoiceCommand;
    private readonly RelayCommand _closePrintPreviewCommand;
    private readonly RelayCommand _confirmPrintPreviewCommand;
    private readonly RelayCommand _filterPurchasesCommand;
    private readonly RelayCommand _newPurchaseOrderCommand;
    private readonly RelayCommand _backToPurchasesCommand;
    private readonly RelayCommand _savePurchaseOrderCommand;
    private readonly RelayCommand _addPurchaseItemCommand;
    private readonly RelayCommand _removePurchaseItemCommand;
    private readonly RelayCommand _viewPurchaseCommand;
    private readonly RelayCommand _printPurchaseOrderCommand;
    private readonly RelayCommand _receivePurchaseCommand;
    private readonly RelayCommand _previousPurchasePageCommand;
    private readonly RelayCommand _nextPurchasePageCommand;
    private readonly RelayCommand _filterSuppliersCommand;
    private readonly RelayCommand _newSupplierCommand;
    private readonly RelayCommand _closeSupplierComposerCommand;
    private readonly RelayCommand _saveSupplierCommand;
    private readonly RelayCommand _viewSupplierStatementCommand;
    private readonly RelayCommand _backToSuppliersCommand;
    private readonly RelayCommand _editSupplierCommand;
    private readonly RelayCommand _deleteSupplierCommand;
    private readonly RelayCommand _confirmDeleteSupplierCommand;
    private readonly RelayCommand _cancelDeleteSupplierCommand;
    private readonly RelayCommand _previousSupplierPageCommand;
    private readonly RelayCommand _nextSupplierPageCommand;
    private readonly RelayCommand _filterExpensesCommand;
    private readonly RelayCommand _newExpenseCommand;
    private readonly RelayCommand _closeExpenseComposerCommand;
    private readonly RelayCommand _saveExpenseCommand;
    private readonly RelayCommand _deleteExpenseCommand;
    private readonly RelayCommand _confirmDeleteExpenseCommand;
    private readonly RelayCommand _cancelDeleteExpenseCommand;
    private readonly RelayCommand _previousExpensePageCommand;
    private readonly RelayCommand _nextExpensePageCommand;
    private readonly RelayCommand _filterPaymentsCommand;
    private readonly RelayCommand _receivePaymentCommand;
    private readonly RelayCommand _paySupplierCommand;
    private readonly RelayCommand _closePaymentComposerCommand;
    private readonly RelayCommand _savePaymentCommand;
    private readonly RelayCommand _previousPaymentPageCommand;
    private readonly RelayCommand _nextPaymentPageCommand;
    private readonly RelayCommand _filterTransfersCommand;
    private readonly RelayCommand _newTransferCommand;
    private readonly RelayCommand _closeTransferComposerCommand;
    private readonly RelayCommand _saveTransferCommand;
    private readonly RelayCommand _addTransferItemCommand;
    private readonly RelayCommand _removeTransferItemCommand;
    private readonly RelayCommand _viewTransferCommand;
    private readonly RelayCommand _closeTransferDetailsCommand;
    private readonly RelayCommand _transferActionCommand;
    private readonly RelayCommand _previousTransferPageCommand;
    private readonly RelayCommand _nextTransferPageCommand;
    private readonly RelayCommand _openReportCommand;
    private readonly RelayCommand _backToReportsCommand;
    private readonly RelayCommand _applyReportFiltersCommand;
    private readonly RelayCommand _printReportCommand;
    /// <summary>
    /// Loaded envelopes are nullable and start as null. Any reader must handle the case where
    /// nothing has been assigned yet.
    /// </summary>
    private DashboardSummaryEnvelope? _dashboardSummary;
    private PosContextEnvelope? _posContext;
    private CatalogContextEnvelope? _catalogContext;
    /// <summary>
    /// The local database status is nullable too and starts empty, separate from the server-side
    /// envelopes above.
    /// </summary>
    private LocalDatabaseStatus? _localDatabaseStatus;
    /// <summary>
    /// Unlike the envelopes above, the shell envelope and theme palette are readonly and cannot be
    /// swapped after construction. Readonly fixes only the reference, not the state of the object
    /// it points to.
    /// </summary>
    private readonly DesktopShellEnvelope _shell;
    private readonly WorkspaceThemePalette _themePalette;
    /// <summary>
    /// Nullable, so a new instance starts with no module selected.
    /// </summary>
    private DesktopShellItemViewModel? _selectedModule;
    /// <summary>
    /// Text fields start as string.Empty rather than null, so string operations on them need no
    /// null check.
    /// </summary>
    private string _statusMessage = string.Empty;
    private string _productSearchText = string.Empty;
    private string _catalogSearchText = string.Empty;
    private string _categorySearchText = string.Empty;
    private string _unitSearchText = string.Empty;
    private string _customerSearchText = string.Empty;
    private string _salesHistorySearchText = string.Empty;
    /// <summary>
    /// Several list areas carry two search strings, one plain and one with Table in its name. These
    /// are independent fields, so the same area can hold two different pieces of text at once.
    /// </summary>
    private string _salesHistoryTableSearchText = string.Empty;
    private string _purchaseSearchText = string.Empty;
    private string _purchaseTableSearchText = string.Empty;
    private string _supplierSearchText = string.Empty;
    private string _supplierTableSearchText = string.Empty;
    private string _expenseSearchText = string.Empty;
    private string _expenseTableSearchText = string.Empty;
    private string _paymentSearchText = string.Empty;
    private string _paymentTableSearchText = string.Empty;
    private string _transferSearchText = string.Empty;
    private string _transferTableSearchText = string.Empty;
    private string _transferNotesText = string.Empty;
    /// <summary>
    /// Starts empty, so no report key is set on a new instance.
    /// </summary>
    private string _activeReportKey = string.Empty;
    private string _purchaseReferenceText = string.Empty;
    /// <summary>
    /// Amounts are held as text starting at "0" so input can be kept exactly as typed. Turning it
    /// into a number is left to whoever reads the field.
    /// </summary>
    private string _purchaseAmountPaidText = "0";
    private string _purchaseNotesText = string.Empty;
    private string _purchaseProductSearchText = string.Empty;
    private string _receiptArchiveSearchText = string.Empty;
    private string _pendingSyncSearchText = string.Empty;
    private string _membershipSearchText = string.Empty;
    /// <summary>
    /// Date filters are nullable DateTimeOffset values that start as null, meaning no date has been
    /// set. DateTimeOffset stores the UTC offset along with the moment.
    /// </summary>
    private DateTimeOffset? _salesDateFrom;
    private DateTimeOffset? _salesDateTo;
    private DateTimeOffset? _reportDateFrom;
    private DateTimeOffset? _reportDateTo;
    private DateTimeOffset? _purchaseDate;
    private DateTimeOffset? _expenseDateFrom;
    private DateTimeOffset? _expenseDateTo;
    /// <summary>
    /// Each paging pair starts at page 1 with 15 rows per page. If pages count from 1, page 3
    /// covers rows 31 to 45, since (3 - 1) * 15 + 1 = 31 and 3 * 15 = 45.
    /// </summary>
    private int _catalogCurrentPage = 1;
    private int _catalogPerPage = 15;
    private int _categoryCurrentPage = 1;
    private int _categoryPerPage = 15;
    private int _unitCurrentPage = 1;
    private int _unitPerPage = 15;
    private int _customerCurrentPage = 1;
    private int _customerPerPage = 15;
    private int _receiptCurrentPage = 1;
    private int _receiptPerPage = 15;
    private int _pendingSyncCurrentPage = 1;
    private int _pendingSyncPerPage = 15;
    private int _membershipCurrentPage = 1;
    private int _membershipPerPage = 15;
    private int _salesHistoryCurrentPage = 1;
    private int _salesHistoryPerPage = 15;
    private int _purchaseCurrentPage = 1;
    private int _purchasePerPage = 15;
    private int _supplierCurrentPage = 1;
    private int _supplierPerPage = 15;
    private int _expenseCurrentPage = 1;
    private int _expensePerPage = 15;
    private int _paymentCurrentPage = 1;
    private int _paymentPerPage = 15;
    private int _transferCurrentPage = 1;
    private int _transferPerPage = 15;
    /// <summary>
    /// The payment method starts as "cash" and the discount type as "none". Both are plain strings
    /// rather than enums, so a misspelt value is not caught at compile time.
    /// </summary>
    private string _selectedPaymentMethod = "cash";
    private string _discountType = "none";
    /// <summary>
    /// Discount value and paid amount are text starting at "0", like the purchase amount above.
    /// </summary>
    private string _discountValueText = "0";
    private string _paidAmountText = "0";
    /// <summary>
    /// Customer and category filter selections start as null, the state with nothing chosen.
    /// </summary>
    private CustomerChoiceViewModel? _selectedCustomer;
    private ProductCategoryFilterViewModel? _selectedProductCategoryFilter;
    /// <summary>
    /// Both flags start false because they have no initializer.
    /// </summary>
    private bool _taxEnabled;
    private bool _isOperationalOnline;
    /// <summary>
    /// Starts false; it is a plain field with no change notification of its own.
    /// </summary>
    private bool _reportCommandsReady;
    /// <summary>
    /// Readonly list of tour steps. _tourStepIndex below starts at 0, which is the first element
    /// when it is used to index this list.
    /// </summary>
    private readonly List<TourStepViewModel> _tourSteps;
    /// <summary>
    /// Nullable int, so the absence of a sale is null rather than a sentinel such as 0. The invoice
    /// number next to it starts empty.
    /// </summary>
    private int? _lastSaleId;
    private string _lastInvoiceNumber = string.Empty;
    /// <summary>
    /// Sign-out confirmation and tour visibility start hidden.
    /// </summary>
    private bool _showSignOutConfirmation;
    private bool _showWorkspaceTour;
    private int _tourStepIndex;
    /// <summary>
    /// Notification title and message are nullable, unlike most text fields here, so null stays
    /// distinct from empty text.
    /// </summary>
    private string? _notificationTitle;
    private string? _notificationMessage;
    private bool _isErrorNotification;
    /// <summary>
    /// The sync dialog and running flags start false.
    /// </summary>
    private bool _showSyncDialog;
    private bool _isSyncRunning;
    /// <summary>
    /// Progress is a double, so fractional values such as 37.5 fit. The progress and connection
    /// text start empty, while the last result text starts null.
    /// </summary>
    private double _syncProgressPercent;
    private string _syncProgressText = string.Empty;
    private string? _syncLastResultText;
    private string _syncConnectionText = string.Empty;
    private bool _isHostedConnectionAvailable;
    /// <summary>
    /// Every show-flag and busy flag from here on has no initializer, so all of them start false on
    /// a new instance.
    /// </summary>
    private bool _showProductComposer;
    private bool _showCustomerComposer;
    private bool _showDeleteCustomerConfirmation;
    private bool _isDeletingCustomer;
    private bool _isCustomerStatementOpen;
    private bool _isLoadingCustomerStatement;
    private bool _showCategoryComposer;
    private bool _showUnitComposer;
    private bool _showDeleteCategoryConfirmation;
    private bool _showDeleteUnitConfirmation;
    private bool _showProductDetails;
    private bool _showDeleteProductConfirmation;
    private bool _showInventoryAdjustment;
    private bool _isSavingInventoryAdjustment;
    private bool _showInventoryHistory;
    private bool _isInventoryHistoryLoading;
    private bool _isProductDetailsLoading;
    private bool _isCompletingSale;
    private bool _isHoldingSale;
    private bool _isSavingCategory;
    private bool _isDeletingCategory;
    private bool _isSavingCustomer;
    private bool _isSavingUnit;
    private bool _isDeletingUnit;
    private bool _isSavingProduct;
    private bool _isDeletingProduct;
    private bool _isSavingWorkstationSettings;
    private bool _isPrintingWorkstationTest;
    private bool _offlineSaveModeEnabled;
    private bool _showSalePrintChoiceDialog;
    private bool _showPrintPreviewDialog;
    private bool _isPreparingPrintPreview;
    private bool _isPrintingPreviewDocument;
    private bool _isSalesHistoryLoading;
    private bool _isSaleDetailsOpen;
    private bool _isPurchasesLoading;
    private bool _isPurchaseCreateOpen;
    private bool _isPurchaseDetailsOpen;
    private bool _isSavingPurchase;
    private bool _isReceivingPurchase;
    private bool _isSuppliersLoading;
    private bool _showSupplierComposer;
    private bool _isSavingSupplier;
    private bool _showDeleteSupplierConfirmation;
    private bool _isDeletingSupplier;
    private bool _isSupplierStatementOpen;
    private bool _isLoadingSupplierStatement;
    private bool _isExpensesLoading;
    private bool _showExpenseComposer;
    private bool _isSavingExpense;
    private bool _showDeleteExpenseConfirmation;
    private bool _isDeletingExpense;
    private bool _isPaymentsLoading;
    private bool _showPaymentComposer;
    private bool _isSavingPayment;
    private bool _isTransfersLoading;
    private bool _showTransferComposer;
    private bool _isSavingTransfer;
    private bool _showTransferDetails;
    private bool _isLoadingTransferDetails;
    private bool _isRunningTransferAction;
    /// <summary>
    /// The id of a record being edited, or null when none is. Using a nullable int keeps 0 free to
    /// be a real id.
    /// </summary>
    private int? _editingProductId;
    private int? _editingCategoryId;
    private int? _editingUnitId;
    /// <summary>
    /// Edit targets for customers and suppliers are held as row view models rather than ids, and
    /// start null.
    /// </summary>
    private CustomerChoiceViewModel? _editingCustomer;
    private SupplierRowViewModel? _editingSupplier;
    /// <summary>
    /// Pending delete targets are held as row objects, null when none is held.
    /// </summary>
    private CustomerChoiceViewModel? _pendingDeleteCustomer;
    private SupplierRowViewModel? _pendingDeleteSupplier;
    private ExpenseRowViewModel? _pendingDeleteExpense;
    /// <summary>
    /// The active statement, inventory product and product detail objects start null until
    /// assigned.
    /// </summary>
    private CustomerStatementViewModel? _activeCustomerStatement;
    private ProductChoiceViewModel? _activeInventoryProduct;
    private CatalogProductDetailViewModel? _activeProductDetail;
    /// <summary>
    /// List envelopes start null, like the dashboard and catalog envelopes above.
    /// </summary>
    private SalesHistoryEnvelope? _salesHistory;
    private PurchaseListEnvelope? _purchaseList;
    private SupplierListEnvelope? _supplierList;
    private ExpenseListEnvelope? _expenseList;
    private PaymentListEnvelope? _paymentList;
    private TransferListEnvelope? _transferList;
    /// <summary>
    /// The selected row for each list starts null.
    /// </summary>
    private SalesHistoryRowViewModel? _selectedSaleHistoryRow;
    private PurchaseRowViewModel? _selectedPurchaseRow;
    private SupplierRowViewModel? _selectedSupplierRow;
    private ExpenseRowViewModel? _selectedExpenseRow;
    private PaymentRowViewModel? _selectedPaymentRow;
    private TransferRowViewModel? _selectedTransferRow;
    /// <summary>
    /// The active sale and purchase details and supplier statement start null.
    /// </summary>
    private SaleDetailsViewModel? _activeSaleDetails;
    private PurchaseDetailsViewModel? _activePurchaseDetails;
    private SupplierStatementViewModel? _activeSupplierStatement;
    /// <summary>
    /// Option selections for filters and forms are nullable view models starting as null.
    /// </summary>
    private CatalogOptionViewModel? _selectedSalesStatusFilter;
    private PurchaseSupplierViewModel? _selectedPurchaseSupplier;
    private PurchaseProductViewModel? _selectedPurchaseProduct;
    private CatalogOptionViewModel? _selectedPurchaseStatusOption;
    private CatalogOptionViewModel? _selectedPurchasePaymentMethodOption;
    private CatalogOptionViewModel? _selectedSupplierStatusOption;
    /// <summary>
    /// Page-size options sit beside the int per-page fields for the same lists. Because they are
    /// separate fields, updating one without the other can leave them disagreeing.
    /// </summary>
    private CatalogOptionViewModel? _selectedPurchasePageSizeOption;
    private CatalogOptionViewModel? _selectedSupplierPageSizeOption;
    private CatalogOptionViewModel? _selectedExpensePageSizeOption;
    private CatalogOptionViewModel? _selectedPaymentPageSizeOption;
    private CatalogOptionViewModel? _selectedTransferPageSizeOption;
    private CatalogOptionViewModel? _selectedPaymentMethodOption;
    private CatalogOptionViewModel? _selectedTransferStatusOption;
    private CatalogOptionViewModel? _selectedReportGroupOption;
    private CatalogOptionViewModel? _selectedReportDaysOption;
    private CatalogOptionViewModel? _selectedReportBranchOption;
    /// <summary>
    /// The source and destination branch choices are separate fields, so nothing here stops both
    /// from holding the same branch.
    /// </summary>
    private TransferBranchOptionViewModel? _selectedTransferSourceBranch;
    private TransferBranchOptionViewModel? _selectedTransferDestinationBranch;
    private TransferProductOptionViewModel? _selectedTransferProduct;
    private CatalogOptionViewModel? _selectedCatalogPageSizeOption;
    private CatalogOptionViewModel? _selectedCategoryPageSizeOption;
    private CatalogOptionViewModel? _selectedUnitPageSizeOption;
    private CatalogOptionViewModel? _selectedCustomerPageSizeOption;
    private CatalogOptionViewModel? _selectedReceiptPageSizeOption;
    private CatalogOptionViewModel? _selectedPendingSyncPageSizeOption;
    private CatalogOptionViewModel? _selectedMembershipPageSizeOption;
    private CatalogOptionViewModel? _selectedSalesPageSizeOption;
    private ProductChoiceViewModel? _pendingDeleteProduct;
    private ProductCategoryFilterViewModel? _selectedReportCategoryFilter;
    private CatalogCategoryRowViewModel? _pendingDeleteCategory;
    private CatalogUnitOptionViewModel? _pendingDeleteUnit;
    /// <summary>
    /// The sale pending a void starts null, and both void flags start false.
    /// </summary>
    private SalesHistoryRowViewModel? _pendingVoidSale;
    private bool _showVoidSaleConfirmation;
    private bool _isVoidingSale;
    private bool _showRecordSalePaymentDialog;
    private bool _isRecordingSalePayment;
    /// <summary>
    /// The sale id for recording a payment is a plain int starting at 0 rather than nullable. The
    /// balance is a decimal, which keeps base-ten amounts such as 0.10 exact.
    /// </summary>
    private int _pendingRecordPaymentSaleId;
    private string _pendingRecordPaymentInvoiceNumber = string.Empty;
    private decimal _pendingRecordPaymentBalance;
    /// <summary>
    /// Amount text starts at "0" like the other amount fields, and the reference starts empty.
    /// </summary>
    private string _recordPaymentAmountText = "0";
    private string _recordPaymentReferenceText = string.Empty;
    private CatalogOptionViewModel? _selectedRecordPaymentMethodOption;
    /// <summary>
    /// Holds a record type directly rather than a row view model, and starts null.
    /// </summary>
    private ReceiptArchiveRecord? _selectedReceiptArchiveRecord;
    /// <summary>
    /// The installed printer, receipt width and language selections start null.
    /// </summary>
    private PrinterOptionViewModel? _selectedInstalledPrinter;
    private CatalogOptionViewModel? _selectedReceiptWidthOption;
    private CatalogOptionViewModel? _selectedLanguageOption;
    /// <summary>
    /// Auto print and both update flags start false.
    /// </summary>
    private bool _autoPrintEnabled;
    private bool _isCheckingForUpdates;
    private bool _updateAvailable;
    private bool _updateRequired;
    /// <summary>
    /// The language code starts at DesktopLocalizer.DefaultLanguageCode rather than empty, so a
    /// code is present before any language is chosen.
    /// </summary>
    private string _languageCode = DesktopLocalizer.DefaultLanguageCode;
    /// <summary>
    /// Status, version, download and release-notes text for updates all start empty.
    /// </summary>
    private string _workstationSettingsStatus = string.Empty;
    private string _updateStatusText = string.Empty;
    private string _latestUpdateVersion = string.Empty;
    private string _updateDownloadUrl = string.Empty;
    private string _updateReleaseNotes = string.Empty;
    /// <summary>
    /// Print preview title and subtitle start empty.
    /// </summary>
    private string _printPreviewTitle = string.Empty;
    private string _printPreviewSubtitle = string.Empty;
    /// <summary>
    /// The sale id for a pending print choice, or null. It is kept apart from _previewSaleId below,
    /// so the choice and the preview each keep their own sale.
    /// </summary>
    private int? _pendingPrintChoiceSaleId;
    private string _pendingPrintChoiceInvoiceNumber = string.Empty;
    private int? _previewSaleId;
    private string _previewInvoiceNumber = string.Empty;
    /// <summary>
    /// Nullable ReceiptPrintMode, so the absence of a mode is null rather than whatever the enum's
    /// default member is.
    /// </summary>
    private ReceiptPrintMode? _previewMode;
    /// <summary>
    /// Both integer counters start at 0.
    /// </summary>
    private int _notificationSequence;
    private int _nextPendingEntityId;
    /// <summary>
    /// Each dictionary maps an int key to a string. The empty collection expression creates an
    /// empty Dictionary. Readonly keeps the same dictionary object, but entries can still be added
    /// and removed.
    /// </summary>
    private readonly Dictionary<int, string> _pendingCategoryQueueUuids = [];
    private readonly Dictionary<int, string> _pendingUnitQueueUuids = [];
    private readonly Dictionary<int, string> _pendingSupplierQueueUuids = [];
    private readonly Dictionary<int, string> _pendingPurchaseQueueUuids = [];
    private readonly Dictionary<int, string> _pendingExpenseQueueUuids = [];
    private readonly Dictionary<int, string> _pendingPaymentQueueUuids = [];
    private readonly Dictionary<int, string> _pendingTransferQueueUuids = [];
    /// <summary>
    /// Returns a short version string from this assembly's metadata without needing an instance.
    /// </summary>
    private static string ResolveCurrentDesktopVersion()
    {
        // Reads the assembly that defines this class, not the entry assembly, so another host
        // would still report this assembly's version.
        var assembly = typeof(WorkspaceScreenViewModel).Assembly;
        // The informational version attribute is optional, and the ?. turns a missing attribute
        // into null instead of throwing.
        var informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        // Null, empty and whitespace-only values all fall through to the numeric assembly version.
        if (!string.IsNullOrWhiteSpace(informationalVersion))
        {
            // Splitting with a limit of 2 keeps everything before the first plus sign and drops
            // the build metadata. A value shaped like X.Y.Z+meta becomes X.Y.Z, and a value with
            // no plus comes back whole.
            return informationalVersion.Split('+', 2)[0];
        }

        // ToString(3) keeps major, minor and build and drops the revision, so a four-part X.Y.Z.R
        // gives X.Y.Z. If the assembly name carries no version, the literal 0.1.0 is returned.
        return assembly.GetName().Version?.ToString(3) ?? "0.1.0";
    }
}
