/*
 * Holds the bindable state behind the workspace's composer dialogs, busy indicators, pending
 * confirmations, printer settings and search boxes. Each busy-flag setter, on a real change,
 * re-raises the button text and icon properties that derive from it and re-queries the commands
 * tied to it, so the view relabels and re-enables buttons as work starts and ends. Dropdown
 * selections for the composers store no field of their own: they find the option whose value or id
 * matches a composer property, and map a picked option back onto that property. Search setters
 * either refresh an in-memory filter or reset paging and start an async reload that is not
 * awaited.
 */
using Avalonia.Threading;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Services;
using Telretor.Desktop.Infrastructure.Services;
using System;
using System.Linq;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Get-only, so each composer instance is fixed once construction ends; the view keeps binding
    /// to the same object, and a new dialog session must reset its fields rather than swap it.
    /// </summary>
    public CustomerComposerViewModel CustomerComposer { get; }
    public SupplierComposerViewModel SupplierComposer { get; }
    public ExpenseComposerViewModel ExpenseComposer { get; }
    public PaymentComposerViewModel PaymentComposer { get; }
    public TransferComposerViewModel TransferComposer { get; }
    public InventoryAdjustmentComposerViewModel InventoryAdjustmentComposer { get; }

    /// <summary>
    /// Both the save and close commands are re-queried, so any CanExecute rule that reads this flag
    /// takes effect as soon as the flag flips.
    /// </summary>
    public bool IsSavingCategory
    {
        get => _isSavingCategory;
        private set
        {
            // SetProperty's result gates the dependent notifications, so assigning the current
            // value again raises nothing and re-queries no command.
            if (SetProperty(ref _isSavingCategory, value))
            {
                RaisePropertyChanged(nameof(SaveCategoryButtonText));
                RaisePropertyChanged(nameof(ShowSaveCategoryIcon));
                _saveCategoryCommand.RaiseCanExecuteChanged();
                _closeCategoryComposerCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Only the complete command is re-queried here; the hold command is refreshed through
    /// IsHoldingSale below.
    /// </summary>
    public bool IsCompletingSale
    {
        get => _isCompletingSale;
        private set
        {
            if (SetProperty(ref _isCompletingSale, value))
            {
                RaisePropertyChanged(nameof(CompleteSaleButtonText));
                RaisePropertyChanged(nameof(ShowCompleteSaleIcon));
                _completeSaleCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsHoldingSale
    {
        get => _isHoldingSale;
        private set
        {
            if (SetProperty(ref _isHoldingSale, value))
            {
                RaisePropertyChanged(nameof(HoldSaleButtonText));
                RaisePropertyChanged(nameof(ShowHoldSaleIcon));
                _holdSaleCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// The confirm and cancel commands are re-queried together, the same pair PendingDeleteCategory
    /// refreshes.
    /// </summary>
    public bool IsDeletingCategory
    {
        get => _isDeletingCategory;
        private set
        {
            if (SetProperty(ref _isDeletingCategory, value))
            {
                RaisePropertyChanged(nameof(DeleteCategoryButtonText));
                RaisePropertyChanged(nameof(ShowDeleteCategoryIcon));
                _confirmDeleteCategoryCommand.RaiseCanExecuteChanged();
                _cancelDeleteCategoryCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsSavingCustomer
    {
        get => _isSavingCustomer;
        private set
        {
            if (SetProperty(ref _isSavingCustomer, value))
            {
                RaisePropertyChanged(nameof(SaveCustomerButtonText));
                RaisePropertyChanged(nameof(ShowSaveCustomerIcon));
                _saveCustomerCommand.RaiseCanExecuteChanged();
                _closeCustomerComposerCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Its dependents are raised through a single RaiseSupplierProperties call instead of being
    /// listed inline like the other busy flags.
    /// </summary>
    public bool IsSavingSupplier
    {
        get => _isSavingSupplier;
        private set
        {
            if (SetProperty(ref _isSavingSupplier, value))
            {
                RaiseSupplierProperties();
            }
        }
    }

    public bool IsSavingUnit
    {
        get => _isSavingUnit;
        private set
        {
            if (SetProperty(ref _isSavingUnit, value))
            {
                RaisePropertyChanged(nameof(SaveUnitButtonText));
                RaisePropertyChanged(nameof(ShowSaveUnitIcon));
                _saveUnitCommand.RaiseCanExecuteChanged();
                _closeUnitComposerCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsDeletingUnit
    {
        get => _isDeletingUnit;
        private set
        {
            if (SetProperty(ref _isDeletingUnit, value))
            {
                RaisePropertyChanged(nameof(DeleteUnitButtonText));
                RaisePropertyChanged(nameof(ShowDeleteUnitIcon));
                _confirmDeleteUnitCommand.RaiseCanExecuteChanged();
                _cancelDeleteUnitCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsSavingProduct
    {
        get => _isSavingProduct;
        private set
        {
            if (SetProperty(ref _isSavingProduct, value))
            {
                RaisePropertyChanged(nameof(SaveProductButtonText));
                RaisePropertyChanged(nameof(ShowSaveProductIcon));
                _saveProductCommand.RaiseCanExecuteChanged();
                _closeProductComposerCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsDeletingProduct
    {
        get => _isDeletingProduct;
        private set
        {
            if (SetProperty(ref _isDeletingProduct, value))
            {
                RaisePropertyChanged(nameof(DeleteProductButtonText));
                RaisePropertyChanged(nameof(ShowDeleteProductIcon));
                _confirmDeleteProductCommand.RaiseCanExecuteChanged();
                _cancelDeleteProductCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Only the save command is re-queried; test printing has its own flag and command below.
    /// </summary>
    public bool IsSavingWorkstationSettings
    {
        get => _isSavingWorkstationSettings;
        private set
        {
            if (SetProperty(ref _isSavingWorkstationSettings, value))
            {
                RaisePropertyChanged(nameof(SaveWorkstationSettingsButtonText));
                RaisePropertyChanged(nameof(ShowSaveWorkstationSettingsIcon));
                _saveWorkstationSettingsCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsPrintingWorkstationTest
    {
        get => _isPrintingWorkstationTest;
        private set
        {
            if (SetProperty(ref _isPrintingWorkstationTest, value))
            {
                RaisePropertyChanged(nameof(PrintWorkstationTestButtonText));
                RaisePropertyChanged(nameof(ShowPrintWorkstationTestIcon));
                _printWorkstationTestCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Derived from _editingCustomer with no notification of its own, so code that assigns that
    /// field must also raise this property and the title, subtitle and button text that read it.
    /// </summary>
    public bool IsEditingCustomer => _editingCustomer is not null;
    public string CustomerComposerTitle => IsEditingCustomer ? "Edit Customer" : "Add Customer";
    public string CustomerComposerSubtitle => IsEditingCustomer
        ? "Update this customer profile for the active workspace."
        : "Create a customer directly from POS and continue the current sale without leaving this screen.";
    /// <summary>
    /// Four labels come from two flags, for example saving an existing customer gives "Saving
    /// changes..." and an idle new one gives "Create Customer".
    /// </summary>
    public string SaveCustomerButtonText => IsSavingCustomer
        ? (IsEditingCustomer ? "Saving changes..." : "Creating customer...")
        : (IsEditingCustomer ? "Save Changes" : "Create Customer");
    /// <summary>
    /// Each Show…Icon property is the inverse of its busy flag, so the icon is hidden while the
    /// button shows its progress text.
    /// </summary>
    public bool ShowSaveCustomerIcon => !IsSavingCustomer;
    public string CompleteSaleButtonText => IsCompletingSale ? "Completing sale..." : "Complete Sale";
    public bool ShowCompleteSaleIcon => !IsCompletingSale;
    public string HoldSaleButtonText => IsHoldingSale ? "Holding transaction..." : "Hold Transaction";
    public bool ShowHoldSaleIcon => !IsHoldingSale;
    public bool ShowSaveProductIcon => !IsSavingProduct;
    public bool ShowSaveCategoryIcon => !IsSavingCategory;
    public bool ShowSaveUnitIcon => !IsSavingUnit;
    /// <summary>
    /// Like the pairs above, each label and icon flip together off one busy flag and show in the
    /// view only when that flag's name is raised with them.
    /// </summary>
    public string DeleteProductButtonText => IsDeletingProduct ? "Deleting product..." : "Delete Product";
    public bool ShowDeleteProductIcon => !IsDeletingProduct;
    public string DeleteCustomerButtonText => IsDeletingCustomer ? "Deleting customer..." : "Delete Customer";
    public bool ShowDeleteCustomerIcon => !IsDeletingCustomer;
    public string SaveInventoryAdjustmentButtonText => IsSavingInventoryAdjustment ? "Saving adjustment..." : "Save Adjustment";
    public bool ShowSaveInventoryAdjustmentIcon => !IsSavingInventoryAdjustment;
    public string VoidSaleButtonText => IsVoidingSale ? "Voiding sale..." : "Void Sale";
    public bool ShowVoidSaleIcon => !IsVoidingSale;
    /// <summary>
    /// Hides the sync icon while IsSyncRunning is true, following the same inverse pattern as the
    /// button icons.
    /// </summary>
    public bool ShowSyncActionIcon => !IsSyncRunning;
    /// <summary>
    /// Both labels are read through T, given a key and the English text as the second argument.
    /// </summary>
    public string SaveWorkstationSettingsButtonText => IsSavingWorkstationSettings
        ? T("settings.saving_printer", "Saving printer settings...")
        : T("settings.save_printer", "Save Printer Settings");
    public bool ShowSaveWorkstationSettingsIcon => !IsSavingWorkstationSettings;
    public string PrintWorkstationTestButtonText => IsPrintingWorkstationTest
        ? T("settings.printing_test", "Printing test receipt...")
        : T("settings.test_print", "Test Print");
    public bool ShowPrintWorkstationTestIcon => !IsPrintingWorkstationTest;

    /// <summary>
    /// The getter matches option values to the composer's Type ignoring case and falls back to the
    /// first option, so an unknown or empty Type still shows a selection; that fallback is not
    /// written back to the composer.
    /// </summary>
    public CatalogOptionViewModel? SelectedInventoryAdjustmentType
    {
        get => InventoryAdjustmentTypeOptions.FirstOrDefault(option => string.Equals(option.Value, InventoryAdjustmentComposer.Type, StringComparison.OrdinalIgnoreCase))
            ?? InventoryAdjustmentTypeOptions.FirstOrDefault();
        set
        {
            // A null from the view is ignored, so clearing the selection never blanks the
            // composer's type.
            if (value is null)
            {
                return;
            }

            InventoryAdjustmentComposer.Type = value.Value;
            // The change is raised by hand because the getter reads the composer rather than a
            // backing field.
            RaisePropertyChanged(nameof(SelectedInventoryAdjustmentType));
        }
    }

    /// <summary>
    /// Editing mode depends only on whether _editingProductId holds a value, not on the composer's
    /// contents.
    /// </summary>
    public bool IsEditingProduct => _editingProductId.HasValue;
    public CatalogProductComposerViewModel ProductComposer { get; }
    public CatalogCategoryComposerViewModel CategoryComposer { get; }
    public CatalogUnitComposerViewModel UnitComposer { get; }

    /// <summary>
    /// ProductDetailsTitle is raised here, so the heading follows whichever detail record is
    /// assigned, including null.
    /// </summary>
    public CatalogProductDetailViewModel? ActiveProductDetail
    {
        get => _activeProductDetail;
        private set
        {
            if (SetProperty(ref _activeProductDetail, value))
            {
                RaisePropertyChanged(nameof(ProductDetailsTitle));
            }
        }
    }

    /// <summary>
    /// Assigning or clearing the product awaiting deletion refreshes the dialog title and message
    /// and re-queries confirm and cancel, whose availability can depend on it.
    /// </summary>
    public ProductChoiceViewModel? PendingDeleteProduct
    {
        get => _pendingDeleteProduct;
        private set
        {
            if (SetProperty(ref _pendingDeleteProduct, value))
            {
                RaisePropertyChanged(nameof(DeleteProductTitle));
                RaisePropertyChanged(nameof(DeleteProductMessage));
                _confirmDeleteProductCommand.RaiseCanExecuteChanged();
                _cancelDeleteProductCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Same pattern as PendingDeleteProduct, for the category awaiting deletion.
    /// </summary>
    public CatalogCategoryRowViewModel? PendingDeleteCategory
    {
        get => _pendingDeleteCategory;
        private set
        {
            if (SetProperty(ref _pendingDeleteCategory, value))
            {
                RaisePropertyChanged(nameof(DeleteCategoryTitle));
                RaisePropertyChanged(nameof(DeleteCategoryMessage));
                _confirmDeleteCategoryCommand.RaiseCanExecuteChanged();
                _cancelDeleteCategoryCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Same pattern as PendingDeleteProduct, for the unit awaiting deletion.
    /// </summary>
    public CatalogUnitOptionViewModel? PendingDeleteUnit
    {
        get => _pendingDeleteUnit;
        private set
        {
            if (SetProperty(ref _pendingDeleteUnit, value))
            {
                RaisePropertyChanged(nameof(DeleteUnitTitle));
                RaisePropertyChanged(nameof(DeleteUnitMessage));
                _confirmDeleteUnitCommand.RaiseCanExecuteChanged();
                _cancelDeleteUnitCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Same pattern as PendingDeleteProduct, for the customer awaiting deletion.
    /// </summary>
    public CustomerChoiceViewModel? PendingDeleteCustomer
    {
        get => _pendingDeleteCustomer;
        private set
        {
            if (SetProperty(ref _pendingDeleteCustomer, value))
            {
                RaisePropertyChanged(nameof(DeleteCustomerTitle));
                RaisePropertyChanged(nameof(DeleteCustomerMessage));
                _confirmDeleteCustomerCommand.RaiseCanExecuteChanged();
                _cancelDeleteCustomerCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Four display properties and the print command derive from this statement, so a new statement
    /// or null refreshes the content, empty state, showing text and print availability at once.
    /// </summary>
    public CustomerStatementViewModel? ActiveCustomerStatement
    {
        get => _activeCustomerStatement;
        private set
        {
            if (SetProperty(ref _activeCustomerStatement, value))
            {
                RaisePropertyChanged(nameof(ShowCustomerStatementContent));
                RaisePropertyChanged(nameof(HasCustomerStatementTransactions));
                RaisePropertyChanged(nameof(ShowCustomerStatementEmptyState));
                RaisePropertyChanged(nameof(CustomerStatementShowingText));
                _printCustomerStatementCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// One product drives both the adjustment and history headings, so all four titles and the save
    /// and close commands refresh when it changes.
    /// </summary>
    public ProductChoiceViewModel? ActiveInventoryProduct
    {
        get => _activeInventoryProduct;
        private set
        {
            if (SetProperty(ref _activeInventoryProduct, value))
            {
                RaisePropertyChanged(nameof(InventoryAdjustmentTitle));
                RaisePropertyChanged(nameof(InventoryAdjustmentSubtitle));
                RaisePropertyChanged(nameof(InventoryHistoryTitle));
                RaisePropertyChanged(nameof(InventoryHistorySubtitle));
                _saveInventoryAdjustmentCommand.RaiseCanExecuteChanged();
                _closeInventoryAdjustmentCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// The pending row, ShowVoidSaleConfirmation and IsVoidingSale each re-query confirm and
    /// cancel, so those commands can depend on any mix of the three.
    /// </summary>
    public SalesHistoryRowViewModel? PendingVoidSale
    {
        get => _pendingVoidSale;
        private set
        {
            if (SetProperty(ref _pendingVoidSale, value))
            {
                RaisePropertyChanged(nameof(VoidSaleTitle));
                RaisePropertyChanged(nameof(VoidSaleMessage));
                _confirmVoidSaleCommand.RaiseCanExecuteChanged();
                _cancelVoidSaleCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool ShowVoidSaleConfirmation
    {
        get => _showVoidSaleConfirmation;
        private set
        {
            if (SetProperty(ref _showVoidSaleConfirmation, value))
            {
                _confirmVoidSaleCommand.RaiseCanExecuteChanged();
                _cancelVoidSaleCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsVoidingSale
    {
        get => _isVoidingSale;
        private set
        {
            if (SetProperty(ref _isVoidingSale, value))
            {
                RaisePropertyChanged(nameof(VoidSaleButtonText));
                RaisePropertyChanged(nameof(ShowVoidSaleIcon));
                _confirmVoidSaleCommand.RaiseCanExecuteChanged();
                _cancelVoidSaleCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// No dependents are raised; the dialog's labels and command state follow
    /// IsRecordingSalePayment instead.
    /// </summary>
    public bool ShowRecordSalePaymentDialog
    {
        get => _showRecordSalePaymentDialog;
        private set => SetProperty(ref _showRecordSalePaymentDialog, value);
    }

    /// <summary>
    /// Dependents are raised together through RaiseRecordPaymentProperties.
    /// </summary>
    public bool IsRecordingSalePayment
    {
        get => _isRecordingSalePayment;
        private set
        {
            if (SetProperty(ref _isRecordingSalePayment, value))
            {
                RaiseRecordPaymentProperties();
            }
        }
    }

    /// <summary>
    /// Every edit re-raises CanConfirmRecordPayment and re-queries the confirm command, so the
    /// button enables as soon as the text parses to a positive amount.
    /// </summary>
    public string RecordPaymentAmountText
    {
        get => _recordPaymentAmountText;
        set
        {
            if (SetProperty(ref _recordPaymentAmountText, value))
            {
                RaisePropertyChanged(nameof(CanConfirmRecordPayment));
                _confirmRecordSalePaymentCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Reference and method play no part in CanConfirmRecordPayment, so their setters raise nothing
    /// else.
    /// </summary>
    public string RecordPaymentReferenceText
    {
        get => _recordPaymentReferenceText;
        set => SetProperty(ref _recordPaymentReferenceText, value);
    }

    public CatalogOptionViewModel? SelectedRecordPaymentMethodOption
    {
        get => _selectedRecordPaymentMethodOption;
        set => SetProperty(ref _selectedRecordPaymentMethodOption, value);
    }

    /// <summary>
    /// A blank or whitespace invoice number gives "Record Payment"; one such as 1042 gives "Record
    /// Payment - 1042".
    /// </summary>
    public string RecordPaymentTitle => string.IsNullOrWhiteSpace(_pendingRecordPaymentInvoiceNumber)
        ? "Record Payment"
        : $"Record Payment - {_pendingRecordPaymentInvoiceNumber}";

    /// <summary>
    /// Formatted on each read with no notification here, so whoever sets
    /// _pendingRecordPaymentBalance must raise this name.
    /// </summary>
    public string RecordPaymentBalanceDisplay => FormatMoney(_pendingRecordPaymentBalance);
    public string RecordPaymentButtonText => IsRecordingSalePayment ? "Recording payment..." : "Record Payment";
    public bool ShowRecordPaymentIcon => !IsRecordingSalePayment;
    /// <summary>
    /// All three must hold: a sale id above zero, no recording in progress, and an amount that
    /// parses above zero, so text parsing to 25 with sale 12 passes while 0 does not.
    /// </summary>
    public bool CanConfirmRecordPayment => _pendingRecordPaymentSaleId > 0 && !IsRecordingSalePayment && ParseMoney(RecordPaymentAmountText) > 0;

    /// <summary>
    /// Both print commands are re-queried, so a null selection can disable thermal and PDF printing
    /// together.
    /// </summary>
    public ReceiptArchiveRecord? SelectedReceiptArchiveRecord
    {
        get => _selectedReceiptArchiveRecord;
        set
        {
            if (SetProperty(ref _selectedReceiptArchiveRecord, value))
            {
                _printThermalCommand.RaiseCanExecuteChanged();
                _printPdfCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(nameof(SelectedReceiptArchiveSummary));
            }
        }
    }

    /// <summary>
    /// RaiseCatalogCommandStates is called as well as the two summaries, so commands in that group
    /// are re-checked whenever the printer changes.
    /// </summary>
    public PrinterOptionViewModel? SelectedInstalledPrinter
    {
        get => _selectedInstalledPrinter;
        set
        {
            if (SetProperty(ref _selectedInstalledPrinter, value))
            {
                RaisePropertyChanged(nameof(SelectedPrinterSummary));
                RaisePropertyChanged(nameof(SelectedPrinterDetailSummary));
                RaiseCatalogCommandStates();
            }
        }
    }

    public CatalogOptionViewModel? SelectedReceiptWidthOption
    {
        get => _selectedReceiptWidthOption;
        set
        {
            if (SetProperty(ref _selectedReceiptWidthOption, value))
            {
                RaisePropertyChanged(nameof(ReceiptWidthSummary));
            }
        }
    }

    public bool AutoPrintEnabled
    {
        get => _autoPrintEnabled;
        set
        {
            if (SetProperty(ref _autoPrintEnabled, value))
            {
                RaisePropertyChanged(nameof(AutoPrintSummary));
            }
        }
    }

    public string? WorkstationSettingsStatus
    {
        get => _workstationSettingsStatus;
        private set => SetProperty(ref _workstationSettingsStatus, value);
    }

    /// <summary>
    /// Looks up the filter whose Id equals the composer's CategoryId, returning null if none
    /// matches; a null selection stores 0 since there is no null guard here.
    /// </summary>
    public ProductCategoryFilterViewModel? SelectedProductComposerCategory
    {
        get => ProductCategoryFilters.FirstOrDefault(filter => filter.Id == ProductComposer.CategoryId);
        set
        {
            ProductComposer.CategoryId = value?.Id ?? 0;
            // Raised even when the id did not change, because the property has no backing field
            // for SetProperty to compare.
            RaisePropertyChanged(nameof(SelectedProductComposerCategory));
        }
    }

    /// <summary>
    /// A missing unit maps to BaseUnitId 0, and the getter returns null when no catalog unit
    /// carries that id.
    /// </summary>
    public CatalogUnitOptionViewModel? SelectedProductComposerUnit
    {
        get => CatalogUnits.FirstOrDefault(unit => unit.Id == ProductComposer.BaseUnitId);
        set
        {
            ProductComposer.BaseUnitId = value?.Id ?? 0;
            RaisePropertyChanged(nameof(SelectedProductComposerUnit));
        }
    }

    /// <summary>
    /// When the option is cleared the item type falls back to "stock_item"; an ItemType matching no
    /// option makes the getter return null.
    /// </summary>
    public CatalogOptionViewModel? SelectedProductComposerItemType
    {
        get => ProductItemTypes.FirstOrDefault(option => string.Equals(option.Value, ProductComposer.ItemType, StringComparison.OrdinalIgnoreCase));
        set
        {
            ProductComposer.ItemType = value?.Value ?? "stock_item";
            RaisePropertyChanged(nameof(SelectedProductComposerItemType));
        }
    }

    /// <summary>
    /// A cleared selection stores "none", and the value comparison ignores case.
    /// </summary>
    public CatalogOptionViewModel? SelectedProductComposerSerialTrackingMode
    {
        get => SerialTrackingModeOptions.FirstOrDefault(option => string.Equals(option.Value, ProductComposer.SerialTrackingMode, StringComparison.OrdinalIgnoreCase));
        set
        {
            ProductComposer.SerialTrackingMode = value?.Value ?? "none";
            RaisePropertyChanged(nameof(SelectedProductComposerSerialTrackingMode));
        }
    }

    /// <summary>
    /// A cleared selection stores "active"; the getter returns null when the stored status matches
    /// no option.
    /// </summary>
    public CatalogOptionViewModel? SelectedProductComposerStatus
    {
        get => ProductStatusOptions.FirstOrDefault(option => string.Equals(option.Value, ProductComposer.Status, StringComparison.OrdinalIgnoreCase));
        set
        {
            ProductComposer.Status = value?.Value ?? "active";
            RaisePropertyChanged(nameof(SelectedProductComposerStatus));
        }
    }

    /// <summary>
    /// Same mapping as the product status, against the category composer and its own option list.
    /// </summary>
    public CatalogOptionViewModel? SelectedCategoryComposerStatus
    {
        get => CategoryStatusOptions.FirstOrDefault(option => string.Equals(option.Value, CategoryComposer.Status, StringComparison.OrdinalIgnoreCase));
        set
        {
            CategoryComposer.Status = value?.Value ?? "active";
            RaisePropertyChanged(nameof(SelectedCategoryComposerStatus));
        }
    }

    /// <summary>
    /// A cleared selection stores "general" as the unit type.
    /// </summary>
    public CatalogOptionViewModel? SelectedUnitComposerType
    {
        get => UnitTypeOptions.FirstOrDefault(option => string.Equals(option.Value, UnitComposer.UnitType, StringComparison.OrdinalIgnoreCase));
        set
        {
            UnitComposer.UnitType = value?.Value ?? "general";
            RaisePropertyChanged(nameof(SelectedUnitComposerType));
        }
    }

    /// <summary>
    /// A cleared base unit stores 0, and lookup is by id against the same CatalogUnits list the
    /// product composer uses.
    /// </summary>
    public CatalogUnitOptionViewModel? SelectedUnitComposerBaseUnit
    {
        get => CatalogUnits.FirstOrDefault(unit => unit.Id == UnitComposer.BaseUnitId);
        set
        {
            UnitComposer.BaseUnitId = value?.Id ?? 0;
            RaisePropertyChanged(nameof(SelectedUnitComposerBaseUnit));
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Each change re-runs the product filter at once, with no paging to reset.
    /// </summary>
    public string ProductSearchText
    {
        get => _productSearchText;
        set
        {
            if (SetProperty(ref _productSearchText, value))
            {
                RefreshProductFilter();
            }
        }
    }

    public string CatalogSearchText
    {
        get => _catalogSearchText;
        set
        {
            if (SetProperty(ref _catalogSearchText, value))
            {
                RefreshCatalogFilter();
            }
        }
    }

    public string CategorySearchText
    {
        get => _categorySearchText;
        set
        {
            if (SetProperty(ref _categorySearchText, value))
            {
                RefreshCategoryFilter();
            }
        }
    }

    public string UnitSearchText
    {
        get => _unitSearchText;
        set
        {
            if (SetProperty(ref _unitSearchText, value))
            {
                RefreshUnitFilter();
            }
        }
    }

    public string CustomerSearchText
    {
        get => _customerSearchText;
        set
        {
            if (SetProperty(ref _customerSearchText, value))
            {
                RefreshCustomerFilter();
            }
        }
    }

    /// <summary>
    /// Paging goes back to page 1 before filtering so the narrowed list is shown from its start.
    /// </summary>
    public string ReceiptArchiveSearchText
    {
        get => _receiptArchiveSearchText;
        set
        {
            if (SetProperty(ref _receiptArchiveSearchText, value))
            {
                _receiptCurrentPage = 1;
                RefreshReceiptArchiveFilter();
            }
        }
    }

    /// <summary>
    /// Same reset-then-filter order as the receipt archive search, for pending offline sales.
    /// </summary>
    public string PendingSyncSearchText
    {
        get => _pendingSyncSearchText;
        set
        {
            if (SetProperty(ref _pendingSyncSearchText, value))
            {
                _pendingSyncCurrentPage = 1;
                RefreshPendingOfflineSalesFilter();
            }
        }
    }

    /// <summary>
    /// Same reset-then-filter order, for memberships.
    /// </summary>
    public string MembershipSearchText
    {
        get => _membershipSearchText;
        set
        {
            if (SetProperty(ref _membershipSearchText, value))
            {
                _membershipCurrentPage = 1;
                RefreshMembershipFilter();
            }
        }
    }

    /// <summary>
    /// Only stored; unlike SalesHistoryTableSearchText it triggers no refresh from this setter.
    /// </summary>
    public string SalesHistorySearchText
    {
        get => _salesHistorySearchText;
        set => SetProperty(ref _salesHistorySearchText, value);
    }

    public string SalesHistoryTableSearchText
    {
        get => _salesHistoryTableSearchText;
        set
        {
            if (SetProperty(ref _salesHistoryTableSearchText, value))
            {
                RefreshSalesHistoryFilter();
            }
        }
    }

    /// <summary>
    /// The new text is always stored, but nothing more happens while the purchase list is closed or
    /// loading, so an edit made during a load starts no reload from here.
    /// </summary>
    public string PurchaseSearchText
    {
        get => _purchaseSearchText;
        set
        {
            if (SetProperty(ref _purchaseSearchText, value))
            {
                if (!IsPurchaseListOpen || IsPurchasesLoading)
                {
                    return;
                }

                // In local-only mode the loaded rows are filtered in memory; otherwise the page is
                // set to 1 by hand and a reload starts with resetPage false, so the load itself
                // does not reset it again.
                if (ShouldStayLocalOnly)
                {
                    RefreshPurchaseFilter();
                }
                else
                {
                    _purchaseCurrentPage = 1;
                    // The returned task is discarded, so the setter returns at once and the list
                    // updates when the load finishes.
                    _ = LoadPurchasesAsync(resetPage: false);
                }
            }
        }
    }

    /// <summary>
    /// Always filters in memory, whatever the mode, so it narrows the rows already loaded.
    /// </summary>
    public string PurchaseTableSearchText
    {
        get => _purchaseTableSearchText;
        set
        {
            if (SetProperty(ref _purchaseTableSearchText, value))
            {
                RefreshPurchaseFilter();
            }
        }
    }

    /// <summary>
    /// Same guard and local-or-remote choice as PurchaseSearchText, gated on the supplier list
    /// being open and idle.
    /// </summary>
    public string SupplierSearchText
    {
        get => _supplierSearchText;
        set
        {
            if (SetProperty(ref _supplierSearchText, value))
            {
                if (!IsSuppliersListOpen || IsSuppliersLoading)
                {
                    return;
                }

                if (ShouldStayLocalOnly)
                {
                    RefreshSupplierFilter();
                }
                else
                {
                    _supplierCurrentPage = 1;
                    _ = LoadSuppliersAsync(resetPage: false);
                }
            }
        }
    }

    public string SupplierTableSearchText
    {
        get => _supplierTableSearchText;
        set
        {
            if (SetProperty(ref _supplierTableSearchText, value))
            {
                RefreshSupplierFilter();
            }
        }
    }

    /// <summary>
    /// Gated on IsExpensesModule rather than a list-open flag; otherwise it follows the purchase
    /// search pattern.
    /// </summary>
    public string ExpenseSearchText
    {
        get => _expenseSearchText;
        set
        {
            if (SetProperty(ref _expenseSearchText, value))
            {
                if (!IsExpensesModule || IsExpensesLoading)
                {
                    return;
                }

                if (ShouldStayLocalOnly)
                {
                    RefreshExpenseFilter();
                }
                else
                {
                    _expenseCurrentPage = 1;
                    _ = LoadExpensesAsync(resetPage: false);
                }
            }
        }
    }

    public string ExpenseTableSearchText
    {
        get => _expenseTableSearchText;
        set
        {
            if (SetProperty(ref _expenseTableSearchText, value))
            {
                RefreshExpenseFilter();
            }
        }
    }

    /// <summary>
    /// Gated on IsPaymentsModule and IsPaymentsLoading, then filters locally or reloads from page
    /// 1.
    /// </summary>
    public string PaymentSearchText
    {
        get => _paymentSearchText;
        set
        {
            if (SetProperty(ref _paymentSearchText, value))
            {
                if (!IsPaymentsModule || IsPaymentsLoading)
                {
                    return;
                }

                if (ShouldStayLocalOnly)
                {
                    RefreshPaymentFilter();
                }
                else
                {
                    _paymentCurrentPage = 1;
                    _ = LoadPaymentsAsync(resetPage: false);
                }
            }
        }
    }

    public string PaymentTableSearchText
    {
        get => _paymentTableSearchText;
        set
        {
            if (SetProperty(ref _paymentTableSearchText, value))
            {
                RefreshPaymentFilter();
            }
        }
    }

    /// <summary>
    /// Same module-and-loading guard for transfers, with the same local filter or page-1 reload.
    /// </summary>
    public string TransferSearchText
    {
        get => _transferSearchText;
        set
        {
            if (SetProperty(ref _transferSearchText, value))
            {
                if (!IsTransfersModule || IsTransfersLoading)
                {
                    return;
                }

                if (ShouldStayLocalOnly)
                {
                    RefreshTransferFilter();
                }
                else
                {
                    _transferCurrentPage = 1;
                    _ = LoadTransfersAsync(resetPage: false);
                }
            }
        }
    }
}
