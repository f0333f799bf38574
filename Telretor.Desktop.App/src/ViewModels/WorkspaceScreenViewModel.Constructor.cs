/*
 * Builds the workspace view model in a fixed order. It first gives the backing fields their
 * starting values, then stores the injected session, configuration, services and callback
 * delegates. It then works out the effective language, theme, online state and offline save mode
 * from those inputs. Next it fills the option lists for the pickers, creates empty row collections
 * and composer objects, and wires each UI command to a handler plus a can-execute check that reads
 * shared state such as IsBusy and per-operation flags. Only after every command exists does it set
 * _reportCommandsReady and run the setup calls that apply the dashboard, POS and catalog context
 * and build the shell, tour and initial module.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Telretor.Desktop.App.Views;
using Telretor.Desktop.App.Services;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Telretor.Desktop.App.Localization;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// dashboardSummary and posContext may be null and are replaced by successful envelopes for the
    /// session's branch. The sign-out and change-server delegates are stored and later run from the
    /// commands built near the end of this constructor.
    /// </summary>
    public WorkspaceScreenViewModel(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        DesktopShellEnvelope shell,
        LocalDatabaseStatus localDatabaseStatus,
        ILocalDatabaseService localDatabaseService,
        IBranchConfigurationService branchConfigurationService,
        IDashboardService dashboardService,
        ICatalogService catalogService,
        IPosService posService,
        ISalesHistoryService salesHistoryService,
        IPurchaseService purchaseService,
        ISupplierService supplierService,
        IExpenseService expenseService,
        IPaymentService paymentService,
        ITransferService transferService,
        IWorkstationSyncService workstationSyncService,
        IPrintService printService,
        IDeviceAccessService deviceAccessService,
        IDesktopShellService desktopShellService,
        DashboardSummaryEnvelope? dashboardSummary,
        PosContextEnvelope? posContext,
        IReadOnlyList<string> warnings,
        Func<Task> signOutHandler,
        Func<Task> changeServerHandler,
        Func<bool, Task> offlineSaveModeChangedHandler,
        Func<string, Task> languageChangedHandler,
        string languageCode)
    {
        // These are starting values for UI-bound state: search boxes start empty and money inputs
        // start as the text "0". _languageCode, _workstationSettingsStatus and _updateStatusText
        // are assigned again further down once the injected values are stored, so the literals
        // given to them here are replaced before the constructor returns.
        _statusMessage = "Desktop workstation ready.";
        _productSearchText = string.Empty;
        _catalogSearchText = string.Empty;
        _categorySearchText = string.Empty;
        _unitSearchText = string.Empty;
        _customerSearchText = string.Empty;
        _salesHistorySearchText = string.Empty;
        _salesHistoryTableSearchText = string.Empty;
        _purchaseSearchText = string.Empty;
        _purchaseTableSearchText = string.Empty;
        _supplierSearchText = string.Empty;
        _supplierTableSearchText = string.Empty;
        _expenseSearchText = string.Empty;
        _expenseTableSearchText = string.Empty;
        _paymentSearchText = string.Empty;
        _paymentTableSearchText = string.Empty;
        _transferSearchText = string.Empty;
        _transferTableSearchText = string.Empty;
        _transferNotesText = string.Empty;
        _activeReportKey = string.Empty;
        _purchaseReferenceText = string.Empty;
        _purchaseAmountPaidText = "0";
        _purchaseNotesText = string.Empty;
        _purchaseProductSearchText = string.Empty;
        _receiptArchiveSearchText = string.Empty;
        _pendingSyncSearchText = string.Empty;
        _membershipSearchText = string.Empty;
        // DateTime.Today is local midnight, so each window starts and ends on whole local days and
        // takes the machine's local offset. Sales and report windows start 30 days back and end
        // today.
        _salesDateFrom = new DateTimeOffset(DateTime.Today.AddDays(-30));
        _salesDateTo = new DateTimeOffset(DateTime.Today);
        _reportDateFrom = new DateTimeOffset(DateTime.Today.AddDays(-30));
        _reportDateTo = new DateTimeOffset(DateTime.Today);
        _purchaseDate = new DateTimeOffset(DateTime.Today);
        // The expense window starts 27 days back rather than 30, so from start date to today it
        // covers 28 calendar dates.
        _expenseDateFrom = new DateTimeOffset(DateTime.Today.AddDays(-27));
        _expenseDateTo = new DateTimeOffset(DateTime.Today);
        // Every table starts on page 1 with 20 rows per page. The page-size pickers below are
        // preselected to the option whose value is "20". If these numbers change, those selections
        // must change with them, or the picker's initial choice will disagree with the initial
        // page size.
        _catalogCurrentPage = 1;
        _catalogPerPage = 20;
        _categoryCurrentPage = 1;
        _categoryPerPage = 20;
        _unitCurrentPage = 1;
        _unitPerPage = 20;
        _customerCurrentPage = 1;
        _customerPerPage = 20;
        _receiptCurrentPage = 1;
        _receiptPerPage = 20;
        _pendingSyncCurrentPage = 1;
        _pendingSyncPerPage = 20;
        _membershipCurrentPage = 1;
        _membershipPerPage = 20;
        _salesHistoryCurrentPage = 1;
        _salesHistoryPerPage = 20;
        _purchaseCurrentPage = 1;
        _purchasePerPage = 20;
        _supplierCurrentPage = 1;
        _supplierPerPage = 20;
        _expenseCurrentPage = 1;
        _expensePerPage = 20;
        _paymentCurrentPage = 1;
        _paymentPerPage = 20;
        _transferCurrentPage = 1;
        _transferPerPage = 20;
        // "cash" is the first entry of PaymentMethods and "fixed" is the first value in
        // DiscountTypeOptions, so both defaults exist in the lists built below.
        _selectedPaymentMethod = "cash";
        _discountType = "fixed";
        _discountValueText = "0";
        _paidAmountText = "0";
        // Stays empty until BuildTourSteps runs as one of the last setup calls.
        _tourSteps = new List<TourStepViewModel>();
        _lastInvoiceNumber = string.Empty;
        _notificationTitle = string.Empty;
        _notificationMessage = string.Empty;
        // _isHostedConnectionAvailable starts true while the text still says a check is pending,
        // so anything gated on it acts as online until some code sets it to false.
        _syncProgressText = "Choose how you want to sync this workstation.";
        _syncLastResultText = string.Empty;
        _syncConnectionText = "Checking hosted server availability...";
        _isHostedConnectionAvailable = true;
        // The list envelopes start empty but marked Success = true, so reads before the first load
        // see a successful empty result rather than null.
        _salesHistory = new SalesHistoryEnvelope { Success = true };
        _purchaseList = new PurchaseListEnvelope { Success = true };
        _supplierList = new SupplierListEnvelope { Success = true };
        _expenseList = new ExpenseListEnvelope { Success = true };
        _paymentList = new PaymentListEnvelope { Success = true };
        _transferList = new TransferListEnvelope { Success = true };
        _pendingRecordPaymentInvoiceNumber = string.Empty;
        _recordPaymentAmountText = "0";
        _recordPaymentReferenceText = string.Empty;
        _languageCode = "en";
        _workstationSettingsStatus = "Choose a Windows printer for this workstation.";
        _updateStatusText = "Updates are checked from your hosted Telretor server.";
        _latestUpdateVersion = string.Empty;
        _updateDownloadUrl = string.Empty;
        _updateReleaseNotes = string.Empty;
        _printPreviewTitle = "Print preview";
        _printPreviewSubtitle = "Review the receipt before you send it to the printer.";
        _pendingPrintChoiceInvoiceNumber = string.Empty;
        _previewInvoiceNumber = string.Empty;
        // There is one empty map for each queued entity type: categories, units, suppliers,
        // purchases, expenses, payments and transfers. Each map goes from an int key to a queue
        // uuid string.
        _pendingCategoryQueueUuids = new Dictionary<int, string>();
        _pendingUnitQueueUuids = new Dictionary<int, string>();
        _pendingSupplierQueueUuids = new Dictionary<int, string>();
        _pendingPurchaseQueueUuids = new Dictionary<int, string>();
        _pendingExpenseQueueUuids = new Dictionary<int, string>();
        _pendingPaymentQueueUuids = new Dictionary<int, string>();
        _pendingTransferQueueUuids = new Dictionary<int, string>();
        // The POS payment list includes "credit", which RecordPaymentMethodOptions below does not
        // offer.
        PaymentMethods =
        [
            "cash",
            "card",
            "transfer",
            "credit",
        ];

        // Session is assigned before the offline save mode is derived, because that result is
        // written back through this property.
        Session = session;
        Configuration = configuration;
        _shell = shell;
        _localDatabaseStatus = localDatabaseStatus;
        _localDatabaseService = localDatabaseService;
        _branchConfigurationService = branchConfigurationService;
        _dashboardService = dashboardService;
        _catalogService = catalogService;
        _posService = posService;
        _salesHistoryService = salesHistoryService;
        _purchaseService = purchaseService;
        _supplierService = supplierService;
        _expenseService = expenseService;
        _paymentService = paymentService;
        _transferService = transferService;
        _workstationSyncService = workstationSyncService;
        _printService = printService;
        _deviceAccessService = deviceAccessService;
        _desktopShellService = desktopShellService;
        _signOutHandler = signOutHandler;
        _changeServerHandler = changeServerHandler;
        _offlineSaveModeChangedHandler = offlineSaveModeChangedHandler;
        _languageChangedHandler = languageChangedHandler;
        // The raw languageCode argument is normalized and replaces the "en" default. The language
        // option lookup below compares against this normalized value, not the argument.
        _languageCode = TelretorLocalization.NormalizeLanguage(languageCode);
        // These T calls come after _languageCode is normalized, and they replace the English
        // literals set above. If they moved before that line, T would run while _languageCode
        // still held the "en" default.
        _workstationSettingsStatus = T("settings.choose_printer", "Choose a printer, receipt width, and auto-print preference for this workstation.");
        _updateStatusText = T("about.update_ready", "Updates are checked from your hosted Telretor server.");
        // A null summary becomes a successful envelope for session.Branch, so
        // ApplyDashboardSummary at the end never gets null from a null argument.
        _dashboardSummary = dashboardSummary ?? new DashboardSummaryEnvelope
        {
            Success = true,
            Branch = session.Branch,
        };
        _posContext = posContext ?? new PosContextEnvelope
        {
            Success = true,
            Branch = session.Branch,
        };
        // This reads _posContext, not the posContext argument, so a null argument still yields a
        // catalog context built from the fallback envelope.
        _catalogContext = CreateFallbackCatalogContext(_posContext);
        // The palette combines the shell's theme with the public configuration's theme. Both
        // inputs are read once here.
        _themePalette = WorkspaceThemePalette.Build(shell.Theme, configuration.Theme);
        // An offline session starts in operational-offline state. Otherwise the workstation starts
        // as online.
        _isOperationalOnline = !session.IsOfflineSession;
        // Offline save mode needs both a request and an enabled policy. An offline session whose
        // OfflinePolicy is null gives false, because null?.Enabled == true is false. An online
        // session with OfflineSaveModeEnabled true and policy Enabled true gives true. An offline
        // session with policy Enabled true also gives true, even if the session flag was false.
        _offlineSaveModeEnabled = (session.OfflineSaveModeEnabled || session.IsOfflineSession)
            && session.OfflinePolicy?.Enabled == true;
        // This writes the effective value back to the shared session, so a session that asked for
        // save mode under a disabled policy now reads false.
        Session.OfflineSaveModeEnabled = _offlineSaveModeEnabled;
        // ObservableCollection copies the incoming list, so later changes to the caller's list do
        // not show here. A null warnings argument throws.
        Warnings = new ObservableCollection<string>(warnings);
        Products = [];
        FilteredProducts = [];
        FilteredCatalogProducts = [];
        PagedCatalogProducts = [];
        CatalogCategories = [];
        FilteredCatalogCategories = [];
        PagedCatalogCategories = [];
        ProductCategoryFilters = [];
        CatalogUnits = [];
        CatalogUnitRecords = [];
        FilteredCatalogUnits = [];
        PagedCatalogUnits = [];
        ProductItemTypes = [];
        SerialTrackingModeOptions = [];
        UnitTypeOptions = [];
        InstalledPrinters = [];
        // Two fixed receipt widths are offered. The value strings "80mm" and "58mm" are what a
        // selection carries.
        ReceiptWidthOptions =
        [
            new CatalogOptionViewModel("80mm", "80mm thermal"),
            new CatalogOptionViewModel("58mm", "58mm thermal"),
        ];
        LanguageOptions = BuildLanguageOptions();
        // The language codes are compared case-insensitively against the normalized code. If
        // nothing matches, the first option is used, and if BuildLanguageOptions returns an empty
        // list the selection is null.
        _selectedLanguageOption = LanguageOptions.FirstOrDefault(option => string.Equals(option.Value, _languageCode, StringComparison.OrdinalIgnoreCase))
            ?? LanguageOptions.FirstOrDefault();
        TablePageSizeOptions =
        [
            new CatalogOptionViewModel("10", "10"),
            new CatalogOptionViewModel("20", "20"),
            new CatalogOptionViewModel("50", "50"),
            new CatalogOptionViewModel("100", "100"),
        ];
        // These table pickers have no fallback. They resolve to non-null only because
        // TablePageSizeOptions contains "20".
        _selectedCatalogPageSizeOption = TablePageSizeOptions.FirstOrDefault(option => option.Value == "20");
        _selectedCategoryPageSizeOption = TablePageSizeOptions.FirstOrDefault(option => option.Value == "20");
        _selectedUnitPageSizeOption = TablePageSizeOptions.FirstOrDefault(option => option.Value == "20");
        _selectedCustomerPageSizeOption = TablePageSizeOptions.FirstOrDefault(option => option.Value == "20");
        _selectedReceiptPageSizeOption = TablePageSizeOptions.FirstOrDefault(option => option.Value == "20");
        _selectedPendingSyncPageSizeOption = TablePageSizeOptions.FirstOrDefault(option => option.Value == "20");
        _selectedMembershipPageSizeOption = TablePageSizeOptions.FirstOrDefault(option => option.Value == "20");
        SalesPageSizeOptions =
        [
            new CatalogOptionViewModel("10", "10"),
            new CatalogOptionViewModel("20", "20"),
            new CatalogOptionViewModel("50", "50"),
            new CatalogOptionViewModel("100", "100"),
        ];
        // The purchase, supplier, expense and payment pickers share the SalesPageSizeOptions list
        // and fall back to its first entry if "20" is ever removed.
        _selectedSalesPageSizeOption = SalesPageSizeOptions.FirstOrDefault(option => option.Value == "20") ?? SalesPageSizeOptions.FirstOrDefault();
        _selectedPurchasePageSizeOption = SalesPageSizeOptions.FirstOrDefault(option => option.Value == "20") ?? SalesPageSizeOptions.FirstOrDefault();
        _selectedSupplierPageSizeOption = SalesPageSizeOptions.FirstOrDefault(option => option.Value == "20") ?? SalesPageSizeOptions.FirstOrDefault();
        _selectedExpensePageSizeOption = SalesPageSizeOptions.FirstOrDefault(option => option.Value == "20") ?? SalesPageSizeOptions.FirstOrDefault();
        _selectedPaymentPageSizeOption = SalesPageSizeOptions.FirstOrDefault(option => option.Value == "20") ?? SalesPageSizeOptions.FirstOrDefault();
        // The empty value stands for no status filter. It is first in the list, so the default is
        // "All".
        SalesStatusOptions =
        [
            new CatalogOptionViewModel(string.Empty, "All"),
            new CatalogOptionViewModel("completed", "Completed"),
            new CatalogOptionViewModel("voided", "Voided"),
            new CatalogOptionViewModel("refunded", "Refunded"),
        ];
        // This is assigned through the property rather than a backing field, unlike the
        // neighbouring selections, so any setter logic runs during construction.
        SelectedSalesStatusFilter = SalesStatusOptions.FirstOrDefault();
        // Recording a payment against a sale offers only cash, card and transfer, with cash as the
        // default.
        RecordPaymentMethodOptions =
        [
            new CatalogOptionViewModel("cash", "Cash"),
            new CatalogOptionViewModel("card", "Card"),
            new CatalogOptionViewModel("transfer", "Transfer"),
        ];
        _selectedRecordPaymentMethodOption = RecordPaymentMethodOptions.FirstOrDefault();
        // New purchases default to "pending". Per the label, choosing "received" is the option
        // that updates stock immediately.
        PurchaseStatusOptions =
        [
            new CatalogOptionViewModel("pending", "Pending (Awaiting Delivery)"),
            new CatalogOptionViewModel("received", "Received (Updates Stock Immediately)"),
        ];
        _selectedPurchaseStatusOption = PurchaseStatusOptions.FirstOrDefault();
        PurchasePaymentMethodOptions =
        [
            new CatalogOptionViewModel("cash", "Cash"),
            new CatalogOptionViewModel("card", "Card / POS"),
            new CatalogOptionViewModel("transfer", "Bank Transfer"),
        ];
        _selectedPurchasePaymentMethodOption = PurchasePaymentMethodOptions.FirstOrDefault();
        PaymentMethodOptions =
        [
            new CatalogOptionViewModel("cash", "Cash"),
            new CatalogOptionViewModel("card", "Card / POS"),
            new CatalogOptionViewModel("transfer", "Bank Transfer"),
            new CatalogOptionViewModel("cheque", "Cheque"),
        ];
        _selectedPaymentMethodOption = PaymentMethodOptions.FirstOrDefault();
        // As with sales, the empty value means all statuses and is the default.
        TransferStatusOptions =
        [
            new CatalogOptionViewModel(string.Empty, "All Statuses"),
            new CatalogOptionViewModel("requested", "Requested"),
            new CatalogOptionViewModel("approved", "Approved"),
            new CatalogOptionViewModel("dispatched", "Dispatched"),
            new CatalogOptionViewModel("received", "Received"),
            new CatalogOptionViewModel("discrepancy", "Discrepancy"),
            new CatalogOptionViewModel("cancelled", "Cancelled"),
        ];
        _selectedTransferStatusOption = TransferStatusOptions.FirstOrDefault();
        // The defaults are the first entries: report grouping starts at "day" and the range below
        // starts at "30" days.
        ReportGroupOptions =
        [
            new CatalogOptionViewModel("day", "Day"),
            new CatalogOptionViewModel("week", "Week"),
            new CatalogOptionViewModel("month", "Month"),
        ];
        _selectedReportGroupOption = ReportGroupOptions.FirstOrDefault();
        ReportDaysOptions =
        [
            new CatalogOptionViewModel("30", "Last 30 days"),
            new CatalogOptionViewModel("60", "Last 60 days"),
            new CatalogOptionViewModel("90", "Last 90 days"),
            new CatalogOptionViewModel("180", "Last 180 days"),
        ];
        _selectedReportDaysOption = ReportDaysOptions.FirstOrDefault();
        // This starts empty and SyncReportBranchOptions is called near the end of the constructor.
        ReportBranchOptions = [];
        SupplierStatusOptions =
        [
            new CatalogOptionViewModel("active", "Active"),
            new CatalogOptionViewModel("inactive", "Inactive"),
        ];
        _selectedSupplierStatusOption = SupplierStatusOptions.FirstOrDefault();
        // The values "fixed" and "percentage" are the discount type strings, and "fixed" matches
        // the _discountType default.
        DiscountTypeOptions =
        [
            new CatalogOptionViewModel("fixed", "₦ Fixed"),
            new CatalogOptionViewModel("percentage", "% Percent"),
        ];
        ProductStatusOptions =
        [
            new CatalogOptionViewModel("active", "Active"),
            new CatalogOptionViewModel("inactive", "Inactive"),
            new CatalogOptionViewModel("discontinued", "Discontinued"),
        ];
        CategoryStatusOptions =
        [
            new CatalogOptionViewModel("active", "Active"),
            new CatalogOptionViewModel("inactive", "Inactive"),
        ];
        // There are three adjustment modes: add to stock, subtract from stock, or set an exact
        // count. None is preselected here.
        InventoryAdjustmentTypeOptions =
        [
            new CatalogOptionViewModel("add", "Add stock"),
            new CatalogOptionViewModel("subtract", "Subtract stock"),
            new CatalogOptionViewModel("set", "Set exact stock"),
        ];
        // Every row, filtered and paged collection starts empty. Each list keeps one instance, and
        // the setup calls at the end and later loads fill these same instances.
        Customers = [];
        FilteredCustomers = [];
        PagedCustomers = [];
        InventoryHistoryRows = [];
        Cart = [];
        ServerHeldTransactions = [];
        LocalHeldTransactions = [];
        PendingOfflineSales = [];
        PendingSyncItems = [];
        FilteredPendingOfflineSales = [];
        PagedPendingOfflineSales = [];
        ReceiptArchive = [];
        FilteredReceiptArchive = [];
        PagedReceiptArchive = [];
        SalesHistoryRows = [];
        FilteredSalesHistoryRows = [];
        PurchaseRows = [];
        FilteredPurchaseRows = [];
        SupplierRows = [];
        FilteredSupplierRows = [];
        ExpenseRows = [];
        FilteredExpenseRows = [];
        PaymentRows = [];
        FilteredPaymentRows = [];
        PaymentParties = [];
        TransferRows = [];
        FilteredTransferRows = [];
        TransferBranches = [];
        TransferProducts = [];
        FilteredTransferProducts = [];
        TransferItems = [];
        PurchaseSuppliers = [];
        PurchaseProducts = [];
        FilteredPurchaseProducts = [];
        PurchaseOrderItems = [];
        SaleDetailItems = [];
        SaleDetailPayments = [];
        PrintPreviewPages = [];
        NavigationSections = [];
        Memberships = [];
        FilteredMemberships = [];
        PagedMemberships = [];
        // The composers are created before any handler is attached, so the subscriptions below
        // always bind to these instances.
        CustomerComposer = new CustomerComposerViewModel();
        SupplierComposer = new SupplierComposerViewModel();
        ExpenseComposer = new ExpenseComposerViewModel();
        PaymentComposer = new PaymentComposerViewModel();
        TransferComposer = new TransferComposerViewModel();
        // Any property change on a composer, whatever its name, re-raises that module's dependent
        // properties and so refreshes its save and can-execute state.
        SupplierComposer.PropertyChanged += (_, _) => RaiseSupplierProperties();
        ExpenseComposer.PropertyChanged += (_, _) => RaiseExpenseProperties();
        PaymentComposer.PropertyChanged += (_, _) => RaisePaymentProperties();
        // In the transfer composer, a change to ProductSearchText re-filters the product list
        // before the properties are raised, so the raised values already reflect the new filter.
        TransferComposer.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(TransferComposerViewModel.ProductSearchText))
            {
                RefreshTransferProductFilter();
            }

            RaiseTransferProperties();
        };
        // These four composers and the customer composer get no PropertyChanged subscription here.
        InventoryAdjustmentComposer = new InventoryAdjustmentComposerViewModel();
        ProductComposer = new CatalogProductComposerViewModel();
        CategoryComposer = new CatalogCategoryComposerViewModel();
        UnitComposer = new CatalogUnitComposerViewModel();
        ActiveProductDetail = null;
        // Each can-execute lambda reads current state whenever it is evaluated, not at
        // construction. Most include !IsBusy, so one busy flag disables nearly every action at
        // once.
        _refreshCommand = new AsyncRelayCommand(RefreshAsync, () => !IsBusy);
        _completeSaleCommand = new AsyncRelayCommand(CompleteSaleAsync, CanCompleteSale);
        _holdSaleCommand = new AsyncRelayCommand(HoldSaleAsync, CanHoldSale);
        // Heartbeat refresh needs a registered device and is blocked whenever ShouldStayLocalOnly
        // is true.
        _refreshHeartbeatCommand = new AsyncRelayCommand(
            RefreshHeartbeatAsync,
            () => !IsBusy && !ShouldStayLocalOnly && Session.Device is not null);
        _printThermalCommand = new AsyncRelayCommand(PrintThermalAsync, () => !IsBusy && HasReceiptArchiveRows);
        _printPdfCommand = new AsyncRelayCommand(PrintPdfAsync, () => !IsBusy && HasReceiptArchiveRows);
        // The RelayCommands that wrap async methods discard the returned task, so Execute returns
        // when the method first yields. Flags such as IsSavingWorkstationSettings in the
        // can-execute check are what stop a second run while they are set.
        _saveWorkstationSettingsCommand = new RelayCommand(
            () => _ = SaveWorkstationSettingsAsync(),
            () => !IsBusy && !IsSavingWorkstationSettings && SelectedInstalledPrinter is not null);
        _refreshInstalledPrintersCommand = new RelayCommand(
            () => _ = RefreshInstalledPrintersAsync(),
            () => !IsBusy && !IsSavingWorkstationSettings && !IsPrintingWorkstationTest);
        _printWorkstationTestCommand = new RelayCommand(
            () => _ = PrintWorkstationTestAsync(),
            () => !IsBusy && !IsSavingWorkstationSettings && !IsPrintingWorkstationTest && SelectedInstalledPrinter is not null);
        // Update checks are disabled in offline mode, while one is already running, and while
        // busy.
        _checkForUpdatesCommand = new AsyncRelayCommand(CheckForUpdatesAsync, () => !IsBusy && !IsCheckingForUpdates && !IsOfflineMode);
        _signOutCommand = new RelayCommand(() => ShowSignOutConfirmation = true, () => !IsBusy);
        // The confirmation flag is cleared before the handler is called, so the dialog closes
        // first. The handler's task is not awaited.
        _confirmSignOutCommand = new RelayCommand(() =>
        {
            ShowSignOutConfirmation = false;
            _signOutHandler();
        }, () => !IsBusy);
        _cancelSignOutCommand = new RelayCommand(() => ShowSignOutConfirmation = false, () => !IsBusy);
        _startTourCommand = new RelayCommand(StartWorkspaceTour, () => !IsBusy);
        _previousTourCommand = new RelayCommand(PreviousTourStep, () => ShowWorkspaceTour && CanGoPreviousTourStep);
        _nextTourCommand = new RelayCommand(NextTourStep, () => ShowWorkspaceTour);
        _skipTourCommand = new RelayCommand(CloseWorkspaceTour, () => ShowWorkspaceTour);
        _changeServerCommand = new RelayCommand(() => _changeServerHandler(), () => !IsBusy);
        _switchWorkspaceCommand = new RelayCommand(() => _ = SwitchWorkspaceAsync(), () => !IsBusy);
        // This command has no can-execute check, so it stays enabled even while busy. A parameter
        // of another type reaches SelectModule as null because of the as cast.
        _selectModuleCommand = new RelayCommand(parameter => SelectModule(parameter as DesktopShellItemViewModel));
        _openCustomersModuleCommand = new RelayCommand(OpenCustomerComposer, () => !IsBusy);
        _closeCustomerComposerCommand = new RelayCommand(CloseCustomerComposer, () => !_isSavingCustomer);
        _saveCustomerCommand = new RelayCommand(() => _ = SaveCustomerAsync(), () => !_isSavingCustomer && !IsBusy);
        // Only customers with a positive Id can open a statement, so an Id of 0 or below disables
        // the command.
        _viewCustomerStatementCommand = new RelayCommand(
            parameter => _ = OpenCustomerStatementAsync(parameter as CustomerChoiceViewModel),
            parameter => !IsBusy && parameter is CustomerChoiceViewModel { Id: > 0 });
        _backToCustomersCommand = new RelayCommand(BackToCustomers, () => !IsBusy && IsCustomerStatementOpen);
        _printCustomerStatementCommand = new RelayCommand(PrintCustomerStatement, () => ActiveCustomerStatement is not null);
        _editCustomerCommand = new RelayCommand(
            parameter => EditCustomer(parameter as CustomerChoiceViewModel),
            parameter => CanEditCustomers && !IsBusy && parameter is CustomerChoiceViewModel { Id: > 0 });
        // The delete rules live in CanRequestDeleteCustomer. The confirm step additionally
        // requires PendingDeleteCustomer to be set and no delete in progress.
        _deleteCustomerCommand = new RelayCommand(
            parameter => DeleteCustomer(parameter as CustomerChoiceViewModel),
            parameter => CanRequestDeleteCustomer(parameter as CustomerChoiceViewModel));
        _confirmDeleteCustomerCommand = new RelayCommand(
            () => _ = ConfirmDeleteCustomerAsync(),
            () => !IsBusy && !_isDeletingCustomer && PendingDeleteCustomer is not null);
        _cancelDeleteCustomerCommand = new RelayCommand(CancelDeleteCustomer, () => !IsBusy && !_isDeletingCustomer);
        _addProductCommand = new RelayCommand(parameter => AddProduct(parameter as ProductChoiceViewModel));
        _catalogPrimaryActionCommand = new AsyncRelayCommand(OpenCatalogPrimaryActionAsync, () => CanCreateProducts && !IsBusy);
        // Increment and decrement share AdjustCartLine and differ only in the signed decimal step
        // of 1 or -1.
        _incrementCartLineCommand = new RelayCommand(parameter => AdjustCartLine(parameter as CartLineViewModel, 1m));
        _decrementCartLineCommand = new RelayCommand(parameter => AdjustCartLine(parameter as CartLineViewModel, -1m));
        _removeCartLineCommand = new RelayCommand(parameter => RemoveCartLine(parameter as CartLineViewModel));
        _selectProductCategoryFilterCommand = new RelayCommand(parameter => SelectProductCategoryFilter(parameter as ProductCategoryFilterViewModel));
        _selectPaymentMethodCommand = new RelayCommand(parameter => SelectPaymentMethod(parameter as string));
        _recallHeldSaleCommand = new RelayCommand(parameter => RecallHeldSale(parameter));
        _dismissNotificationCommand = new RelayCommand(DismissNotification, () => HasNotification);
        _openSyncDialogCommand = new RelayCommand(() => _ = OpenSyncDialogAsync(), () => !IsBusy);
        _closeSyncDialogCommand = new RelayCommand(CloseSyncDialog, () => !_isSyncRunning);
        // The parameter string is passed to RunSyncAsync. Can-execute ignores it and requires that
        // offline work can be queued and no sync is running.
        _runSyncCommand = new RelayCommand(parameter => _ = RunSyncAsync(parameter as string), _ => !IsBusy && !_isSyncRunning && CanQueueOfflineWork());
        _openCategoryComposerCommand = new RelayCommand(OpenCategoryComposer, () => CanCreateProducts && !IsBusy);
        _closeCategoryComposerCommand = new RelayCommand(CloseCategoryComposer, () => !_isSavingCategory);
        // The required right depends on the mode. With _editingCategoryId set to 5, a user who can
        // create products but lacks CanEditCatalogSetup gets a disabled save. With no id set, only
        // CanCreateProducts matters. Units below follow the same rule.
        _saveCategoryCommand = new RelayCommand(
            () => _ = SaveCategoryAsync(),
            () => (_editingCategoryId.HasValue ? CanEditCatalogSetup : CanCreateProducts) && !_isSavingCategory && !IsBusy);
        _editCategoryCommand = new RelayCommand(
            parameter => EditCategory(parameter as CatalogCategoryRowViewModel),
            parameter => CanEditCatalogSetup && !IsBusy && parameter is CatalogCategoryRowViewModel);
        _deleteCategoryCommand = new RelayCommand(
            parameter => DeleteCategory(parameter as CatalogCategoryRowViewModel),
            parameter => CanDeleteCatalogSetup && !IsBusy && parameter is CatalogCategoryRowViewModel);
        _confirmDeleteCategoryCommand = new RelayCommand(
            () => _ = ConfirmDeleteCategoryAsync(),
            () => CanDeleteCatalogSetup && !IsBusy && !_isDeletingCategory && PendingDeleteCategory is not null);
        _cancelDeleteCategoryCommand = new RelayCommand(CancelDeleteCategory, () => !IsBusy && !_isDeletingCategory);
        _openUnitComposerCommand = new RelayCommand(OpenUnitComposer, () => CanCreateProducts && !IsBusy);
        _closeUnitComposerCommand = new RelayCommand(CloseUnitComposer, () => !_isSavingUnit);
        _saveUnitCommand = new RelayCommand(
            () => _ = SaveUnitAsync(),
            () => (_editingUnitId.HasValue ? CanEditCatalogSetup : CanCreateProducts) && !_isSavingUnit && !IsBusy);
        _editUnitCommand = new RelayCommand(
            parameter => EditUnit(parameter as CatalogUnitOptionViewModel),
            parameter => CanEditCatalogSetup && !IsBusy && parameter is CatalogUnitOptionViewModel);
        _deleteUnitCommand = new RelayCommand(
            parameter => DeleteUnit(parameter as CatalogUnitOptionViewModel),
            parameter => CanDeleteCatalogSetup && !IsBusy && parameter is CatalogUnitOptionViewModel);
        _confirmDeleteUnitCommand = new RelayCommand(
            () => _ = ConfirmDeleteUnitAsync(),
            () => CanDeleteCatalogSetup && !IsBusy && !_isDeletingUnit && PendingDeleteUnit is not null);
        _cancelDeleteUnitCommand = new RelayCommand(CancelDeleteUnit, () => !IsBusy && !_isDeletingUnit);
        _closeProductComposerCommand = new RelayCommand(CloseProductComposer, () => !_isSavingProduct);
        // Product save accepts either right, whatever the mode, so a user with only create rights
        // can also save while editing.
        _saveProductCommand = new RelayCommand(
            () => _ = SaveProductAsync(),
            () => (CanCreateProducts || CanEditProducts) && !_isSavingProduct && !IsBusy);
        _closeProductDetailsCommand = new RelayCommand(CloseProductDetails, () => !IsBusy);
        _confirmDeleteProductCommand = new RelayCommand(() => _ = ConfirmDeleteProductAsync(), () => !IsBusy && PendingDeleteProduct is not null);
        _cancelDeleteProductCommand = new RelayCommand(CancelDeleteProduct, () => !IsBusy);
        _viewCatalogProductCommand = new RelayCommand(parameter => _ = ViewCatalogProductAsync(parameter as ProductChoiceViewModel), _ => !IsBusy);
        _editCatalogProductCommand = new RelayCommand(parameter => _ = EditCatalogProductAsync(parameter as ProductChoiceViewModel), _ => CanEditProducts && !IsBusy);
        _deleteCatalogProductCommand = new RelayCommand(parameter => DeleteCatalogProduct(parameter as ProductChoiceViewModel), parameter => CanRequestDeleteProduct(parameter as ProductChoiceViewModel));
        _openInventoryAdjustmentCommand = new RelayCommand(
            parameter => OpenInventoryAdjustment(parameter as ProductChoiceViewModel),
            parameter => CanAdjustInventory && !IsBusy && parameter is ProductChoiceViewModel { ProductId: > 0 });
        _closeInventoryAdjustmentCommand = new RelayCommand(CloseInventoryAdjustment, () => !_isSavingInventoryAdjustment);
        _saveInventoryAdjustmentCommand = new RelayCommand(
            () => _ = SaveInventoryAdjustmentAsync(),
            () => CanAdjustInventory && !IsBusy && !_isSavingInventoryAdjustment && ActiveInventoryProduct is not null);
        _openInventoryHistoryCommand = new RelayCommand(
            parameter => _ = OpenInventoryHistoryAsync(parameter as ProductChoiceViewModel),
            parameter => !IsBusy && parameter is ProductChoiceViewModel { ProductId: > 0 });
        _closeInventoryHistoryCommand = new RelayCommand(CloseInventoryHistory, () => !_isInventoryHistoryLoading);
        // The toggle stays usable when save mode is already on even if offline work cannot be
        // queued, so the mode can still be switched off.
        _toggleOfflineSaveModeCommand = new RelayCommand(ToggleOfflineSaveMode, () => !IsBusy && (CanQueueOfflineWork() || OfflineSaveModeEnabled));
        // resetPage: true restarts at page 1. Unlike the other module filters, sales history
        // filtering is blocked when ShouldStayLocalOnly is true.
        _filterSalesHistoryCommand = new RelayCommand(
            () => _ = LoadSalesHistoryAsync(resetPage: true),
            () => !IsBusy && !IsSalesHistoryLoading && !ShouldStayLocalOnly);
        _exportSalesHistoryCommand = new RelayCommand(() => _ = ExportSalesHistoryAsync(), () => !IsBusy && HasSalesHistoryRows);
        _previousSalesHistoryPageCommand = new RelayCommand(() => _ = ChangeSalesHistoryPageAsync(-1), () => CanGoPreviousSalesHistoryPage);
        _nextSalesHistoryPageCommand = new RelayCommand(() => _ = ChangeSalesHistoryPageAsync(1), () => CanGoNextSalesHistoryPage);
        // The string parameter names which table to page, and -1 or +1 gives the direction.
        // CanChangeTablePage receives the same pair.
        _previousTablePageCommand = new RelayCommand(
            parameter => ChangeTablePage(parameter as string, -1),
            parameter => CanChangeTablePage(parameter as string, -1));
        _nextTablePageCommand = new RelayCommand(
            parameter => ChangeTablePage(parameter as string, 1),
            parameter => CanChangeTablePage(parameter as string, 1));
        _viewSaleHistoryCommand = new RelayCommand(parameter => _ = OpenSaleDetailsAsync(parameter), parameter => !IsBusy && !IsSalesHistoryLoading && parameter is SalesHistoryRowViewModel { CanOpenActions: true });
        _backToSalesHistoryCommand = new RelayCommand(BackToSalesHistory, () => !IsBusy && IsSaleDetailsOpen);
        _printSaleHistoryRowCommand = new RelayCommand(parameter => _ = PrintSaleFromHistoryAsync(parameter), parameter => !IsBusy && parameter is SalesHistoryRowViewModel { CanOpenActions: true });
        _recordSalePaymentCommand = new RelayCommand(OpenRecordSalePayment, parameter => CanOpenRecordSalePayment(parameter));
        _closeRecordSalePaymentCommand = new RelayCommand(CloseRecordSalePayment, () => !IsRecordingSalePayment);
        _confirmRecordSalePaymentCommand = new RelayCommand(() => _ = ConfirmRecordSalePaymentAsync(), () => CanConfirmRecordPayment);
        // Voiding from a row needs that row's CanVoid. Voiding from the open details resolves the
        // matching row and needs ActiveSaleDetails.CanVoid == true, which is false when no details
        // are open.
        _voidSaleHistoryCommand = new RelayCommand(parameter => VoidSaleHistory(parameter as SalesHistoryRowViewModel), parameter => !IsBusy && parameter is SalesHistoryRowViewModel { CanVoid: true });
        _voidActiveSaleCommand = new RelayCommand(() => VoidSaleHistory(ResolveActiveSaleHistoryRow()), () => !IsBusy && ActiveSaleDetails?.CanVoid == true);
        _confirmVoidSaleCommand = new RelayCommand(() => _ = ConfirmVoidSaleAsync(), () => !IsBusy && !_isVoidingSale && PendingVoidSale is not null);
        _cancelVoidSaleCommand = new RelayCommand(CancelVoidSale, () => !IsBusy && !_isVoidingSale);
        _printActiveSaleCommand = new RelayCommand(() => _ = PrintActiveSaleAsync(), () => !IsBusy && !IsPreparingPrintPreview && ActiveSaleDetails is not null);
        _closeSalePrintChoiceCommand = new RelayCommand(CloseSalePrintChoiceDialog, () => !IsPreparingPrintPreview && !IsPrintingPreviewDocument);
        // Both preview commands share one guard and differ only in the ReceiptPrintMode they pass.
        _previewThermalFromSaleChoiceCommand = new RelayCommand(() => _ = PreviewLatestCompletedSaleAsync(ReceiptPrintMode.Thermal), () => CanPreviewLatestCompletedSale());
        _previewPdfFromSaleChoiceCommand = new RelayCommand(() => _ = PreviewLatestCompletedSaleAsync(ReceiptPrintMode.Pdf), () => CanPreviewLatestCompletedSale());
        _closePrintPreviewCommand = new RelayCommand(ClosePrintPreviewDialog, () => !IsPrintingPreviewDocument);
        _confirmPrintPreviewCommand = new RelayCommand(() => _ = PrintPreviewAsync(), () => CanPrintCurrentPreview());
        _filterPurchasesCommand = new RelayCommand(() => _ = LoadPurchasesAsync(resetPage: true), () => !IsBusy && !IsPurchasesLoading);
        _newPurchaseOrderCommand = new RelayCommand(() => _ = OpenPurchaseCreateAsync(), () => !IsBusy);
        _backToPurchasesCommand = new RelayCommand(BackToPurchaseList, () => !IsBusy);
        _savePurchaseOrderCommand = new RelayCommand(() => _ = SavePurchaseOrderAsync(), () => CanSavePurchaseOrder);
        _addPurchaseItemCommand = new RelayCommand(AddSelectedPurchaseItem, () => !IsBusy && SelectedPurchaseProduct is not null);
        _removePurchaseItemCommand = new RelayCommand(parameter => RemovePurchaseItem(parameter as PurchaseOrderItemViewModel), parameter => !IsBusy && parameter is PurchaseOrderItemViewModel);
        _viewPurchaseCommand = new RelayCommand(parameter => _ = OpenPurchaseDetailsAsync(parameter as PurchaseRowViewModel), parameter => !IsBusy && parameter is PurchaseRowViewModel);
        _printPurchaseOrderCommand = new RelayCommand(parameter => _ = PrintPurchaseOrderAsync(parameter as PurchaseDetailsViewModel), parameter => CanPrintPurchaseOrder(parameter as PurchaseDetailsViewModel));
        _receivePurchaseCommand = new RelayCommand(parameter => _ = ReceivePurchaseAsync(parameter as PurchaseRowViewModel), parameter => CanReceivePurchase(parameter as PurchaseRowViewModel));
        _previousPurchasePageCommand = new RelayCommand(() => _ = ChangePurchasePageAsync(-1), () => CanGoPreviousPurchasePage);
        _nextPurchasePageCommand = new RelayCommand(() => _ = ChangePurchasePageAsync(1), () => CanGoNextPurchasePage);
        _filterSuppliersCommand = new RelayCommand(() => _ = LoadSuppliersAsync(resetPage: true), () => !IsBusy && !IsSuppliersLoading);
        _newSupplierCommand = new RelayCommand(OpenSupplierComposer, () => CanManageSuppliers && !IsBusy);
        _closeSupplierComposerCommand = new RelayCommand(CloseSupplierComposer, () => !_isSavingSupplier);
        _saveSupplierCommand = new RelayCommand(() => _ = SaveSupplierAsync(), () => CanSaveSupplier);
        // The supplier check is Id not 0 rather than above 0, so a row with Id -3 passes here but
        // would fail the customer check. Deleted rows are excluded.
        _viewSupplierStatementCommand = new RelayCommand(
            parameter => _ = OpenSupplierStatementAsync(parameter as SupplierRowViewModel),
            parameter => !IsBusy && parameter is SupplierRowViewModel { Id: not 0, IsDeleted: false });
        _backToSuppliersCommand = new RelayCommand(BackToSuppliers, () => !IsBusy && IsSupplierStatementOpen);
        _editSupplierCommand = new RelayCommand(parameter => EditSupplier(parameter as SupplierRowViewModel), parameter => CanManageSuppliers && !IsBusy && parameter is SupplierRowViewModel);
        _deleteSupplierCommand = new RelayCommand(parameter => DeleteSupplier(parameter as SupplierRowViewModel), parameter => CanManageSuppliers && !IsBusy && parameter is SupplierRowViewModel);
        _confirmDeleteSupplierCommand = new RelayCommand(() => _ = ConfirmDeleteSupplierAsync(), () => !IsBusy && !_isDeletingSupplier && PendingDeleteSupplier is not null);
        _cancelDeleteSupplierCommand = new RelayCommand(CancelDeleteSupplier, () => !IsBusy && !_isDeletingSupplier);
        _previousSupplierPageCommand = new RelayCommand(() => _ = ChangeSupplierPageAsync(-1), () => CanGoPreviousSupplierPage);
        _nextSupplierPageCommand = new RelayCommand(() => _ = ChangeSupplierPageAsync(1), () => CanGoNextSupplierPage);
        _filterExpensesCommand = new RelayCommand(() => _ = LoadExpensesAsync(resetPage: true), () => !IsBusy && !IsExpensesLoading);
        _newExpenseCommand = new RelayCommand(OpenExpenseComposer, () => CanManageExpenses && !IsBusy);
        _closeExpenseComposerCommand = new RelayCommand(CloseExpenseComposer, () => !_isSavingExpense);
        _saveExpenseCommand = new RelayCommand(() => _ = SaveExpenseAsync(), () => CanSaveExpense);
        _deleteExpenseCommand = new RelayCommand(parameter => DeleteExpense(parameter as ExpenseRowViewModel), parameter => CanManageExpenses && !IsBusy && parameter is ExpenseRowViewModel);
        _confirmDeleteExpenseCommand = new RelayCommand(() => _ = ConfirmDeleteExpenseAsync(), () => !IsBusy && !_isDeletingExpense && PendingDeleteExpense is not null);
        _cancelDeleteExpenseCommand = new RelayCommand(CancelDeleteExpense, () => !IsBusy && !_isDeletingExpense);
        _previousExpensePageCommand = new RelayCommand(() => _ = ChangeExpensePageAsync(-1), () => CanGoPreviousExpensePage);
        _nextExpensePageCommand = new RelayCommand(() => _ = ChangeExpensePageAsync(1), () => CanGoNextExpensePage);
        _filterPaymentsCommand = new RelayCommand(() => _ = LoadPaymentsAsync(resetPage: true), () => !IsBusy && !IsPaymentsLoading);
        // Receiving a payment and paying a supplier open the same composer. The only difference is
        // the mode string, "receive" or "pay_supplier".
        _receivePaymentCommand = new RelayCommand(() => OpenPaymentComposer("receive"), () => CanManagePayments && !IsBusy);
        _paySupplierCommand = new RelayCommand(() => OpenPaymentComposer("pay_supplier"), () => CanManagePayments && !IsBusy);
        _closePaymentComposerCommand = new RelayCommand(ClosePaymentComposer, () => !IsSavingPayment);
        _savePaymentCommand = new RelayCommand(() => _ = SavePaymentAsync(), () => CanSavePayment);
        _previousPaymentPageCommand = new RelayCommand(() => _ = ChangePaymentPageAsync(-1), () => CanGoPreviousPaymentPage);
        _nextPaymentPageCommand = new RelayCommand(() => _ = ChangePaymentPageAsync(1), () => CanGoNextPaymentPage);
        _filterTransfersCommand = new RelayCommand(() => _ = LoadTransfersAsync(resetPage: true), () => !IsBusy && !IsTransfersLoading);
        _newTransferCommand = new RelayCommand(OpenTransferComposer, () => CanRequestTransfers && !IsBusy);
        _closeTransferComposerCommand = new RelayCommand(CloseTransferComposer, () => !IsSavingTransfer);
        _saveTransferCommand = new RelayCommand(() => _ = SaveTransferAsync(), () => CanSaveTransfer);
        _addTransferItemCommand = new RelayCommand(AddSelectedTransferItem, () => !IsBusy && SelectedTransferProduct is not null);
        _removeTransferItemCommand = new RelayCommand(parameter => RemoveTransferItem(parameter as TransferItemViewModel), parameter => !IsBusy && parameter is TransferItemViewModel);
        _viewTransferCommand = new RelayCommand(parameter => _ = OpenTransferDetailsAsync(parameter as TransferRowViewModel), parameter => !IsBusy && parameter is TransferRowViewModel);
        _closeTransferDetailsCommand = new RelayCommand(CloseTransferDetails, () => !IsLoadingTransferDetails && !IsRunningTransferAction);
        // The action name comes from the command parameter and is passed unchanged to both
        // CanRunTransferAction and RunTransferActionAsync.
        _transferActionCommand = new RelayCommand(parameter => _ = RunTransferActionAsync(parameter as string), parameter => CanRunTransferAction(parameter as string));
        _previousTransferPageCommand = new RelayCommand(() => _ = ChangeTransferPageAsync(-1), () => CanGoPreviousTransferPage);
        _nextTransferPageCommand = new RelayCommand(() => _ = ChangeTransferPageAsync(1), () => CanGoNextTransferPage);
        _openReportCommand = new RelayCommand(parameter => _ = OpenReportAsync(parameter as ReportCardViewModel), parameter => !IsBusy && parameter is ReportCardViewModel);
        _backToReportsCommand = new RelayCommand(BackToReports, () => !IsBusy && IsReportDetailOpen);
        _applyReportFiltersCommand = new RelayCommand(() => _ = RefreshReportsAsync(false), () => !IsBusy);
        _printReportCommand = new RelayCommand(() => _ = PrintActiveReportAsync(), () => !IsBusy && IsReportDetailOpen && !IsPreparingPrintPreview);
        // This is set only once every command field above has been assigned, so any code that
        // tests it before touching report command state sees false during earlier assignments.
        _reportCommandsReady = true;
        // The setup calls run after all collections, composers and commands exist. The branch
        // options are synced, then the dashboard, POS and catalog contexts are applied, then the
        // shell and tour are built.
        SyncReportBranchOptions();
        ApplyDashboardSummary(_dashboardSummary);
        ApplyPosContext(_posContext);
        ApplyCatalogContext(_catalogContext);
        BuildShellCollections();
        BuildTourSteps();
        // Module selection comes last, after BuildShellCollections and BuildTourSteps have run.
        SelectInitialModule();
    }
}
