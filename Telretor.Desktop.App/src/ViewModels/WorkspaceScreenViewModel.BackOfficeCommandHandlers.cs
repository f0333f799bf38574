/*
 * Provides the command handlers and can-execute checks behind the back-office screens: receipts
 * and print preview, purchases, suppliers, expenses, payments, transfers and reports. Each execute
 * method either starts an async worker and discards the returned task, or calls a synchronous
 * helper. Where a command takes a parameter, the handler first casts it to the row or view-model
 * type that section uses. Each check reads shared state: the global IsBusy flag, per-section
 * loading, saving or deleting flags, and permission flags such as CanManageSuppliers. The handlers
 * return as soon as the work is started, so only these checks decide whether a command can run
 * again.
 */
using Avalonia;
using Telretor.Desktop.App.Localization;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;
using Telretor.Desktop.Infrastructure;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using SkiaSharp;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// A receipt needs an active sale. It is blocked while any busy work runs or while a print
    /// preview is being prepared.
    /// </summary>
    private bool CanCreateReceipt()
    {
        return !IsBusy && !IsPreparingPrintPreview && ActiveSaleDetails is not null;
    }

    /// <summary>
    /// Unlike CanCreateReceipt, this ignores IsBusy. The queue can be printed during other work,
    /// but not while a preview is being prepared or printed.
    /// </summary>
    private bool CanPrintReceiptQueue()
    {
        return !IsPreparingPrintPreview && !IsPrintingPreviewDocument;
    }

    /// <summary>
    /// The mode argument is the only difference between the thermal and PDF preview commands. The
    /// task is discarded so the command returns at once.
    /// </summary>
    private void PreviewLatestThermal()
    {
        _ = PreviewLatestCompletedSaleAsync(ReceiptPrintMode.Thermal);
    }

    /// <summary>
    /// Both preview modes share CanPreviewLatestCompletedSale, so they are enabled and disabled
    /// together.
    /// </summary>
    private bool CanPreviewLatestThermal()
    {
        return CanPreviewLatestCompletedSale();
    }

    private void PreviewLatestPdf()
    {
        _ = PreviewLatestCompletedSaleAsync(ReceiptPrintMode.Pdf);
    }

    private bool CanPreviewLatestPdf()
    {
        return CanPreviewLatestCompletedSale();
    }

    /// <summary>
    /// This check blocks only while a print is in progress. CanPrintCurrentPreviewDocument below
    /// delegates to CanPrintCurrentPreview instead.
    /// </summary>
    private bool CanPrintPreviewDocument()
    {
        return !IsPrintingPreviewDocument;
    }

    private void PrintPreviewDocument()
    {
        _ = PrintPreviewAsync();
    }

    private bool CanPrintCurrentPreviewDocument()
    {
        return CanPrintCurrentPreview();
    }

    /// <summary>
    /// Passing resetPage: false tells the loader that a refresh should not reset the page position.
    /// </summary>
    private void RefreshPurchases()
    {
        _ = LoadPurchasesAsync(resetPage: false);
    }

    /// <summary>
    /// Both the global busy flag and the list's own loading flag must be clear. This keeps a
    /// refresh from starting while the purchase list is still loading.
    /// </summary>
    private bool CanRefreshPurchases()
    {
        return !IsBusy && !IsPurchasesLoading;
    }

    private void OpenPurchaseCreate()
    {
        _ = OpenPurchaseCreateAsync();
    }

    private bool CanOpenPurchaseCreate()
    {
        return !IsBusy;
    }

    private bool CanClosePurchase()
    {
        return !IsBusy;
    }

    private void SavePurchase()
    {
        _ = SavePurchaseOrderAsync();
    }

    private bool CanSavePurchase()
    {
        return CanSavePurchaseOrder;
    }

    /// <summary>
    /// An item can be added only after a product has been selected.
    /// </summary>
    private bool CanAddPurchaseItem()
    {
        return !IsBusy && SelectedPurchaseProduct is not null;
    }

    /// <summary>
    /// The as cast turns any other parameter type into null. CanRemoveItem rejects such parameters,
    /// so a command that honours it passes only real items.
    /// </summary>
    private void RemoveItem(object? parameter)
    {
        RemovePurchaseItem(parameter as PurchaseOrderItemViewModel);
    }

    private bool CanRemoveItem(object? parameter)
    {
        return !IsBusy && parameter is PurchaseOrderItemViewModel;
    }

    private void OpenPurchaseDetails(object? parameter)
    {
        _ = OpenPurchaseDetailsAsync(parameter as PurchaseRowViewModel);
    }

    private bool CanOpenPurchaseDetails(object? parameter)
    {
        return !IsBusy && parameter is PurchaseRowViewModel;
    }

    /// <summary>
    /// Printing works on a PurchaseDetailsViewModel, not on a list row. Both the handler and its
    /// check cast to that type.
    /// </summary>
    private void PrintPurchase(object? parameter)
    {
        _ = PrintPurchaseOrderAsync(parameter as PurchaseDetailsViewModel);
    }

    private bool CanPrintPurchase(object? parameter)
    {
        return CanPrintPurchaseOrder(parameter as PurchaseDetailsViewModel);
    }

    private void ReceivePurchase(object? parameter)
    {
        _ = ReceivePurchaseAsync(parameter as PurchaseRowViewModel);
    }

    /// <summary>
    /// The argument's static type is PurchaseRowViewModel?, so overload resolution picks the typed
    /// CanReceivePurchase overload. It does not recurse into this method.
    /// </summary>
    private bool CanReceivePurchase(object? parameter)
    {
        return CanReceivePurchase(parameter as PurchaseRowViewModel);
    }

    /// <summary>
    /// The -1 and +1 arguments are page steps. Whether a step is allowed comes from
    /// CanGoPreviousPurchasePage and CanGoNextPurchasePage.
    /// </summary>
    private void PreviousPurchasePage()
    {
        _ = ChangePurchasePageAsync(-1);
    }

    private bool CanGoPreviousPurchaseSection()
    {
        return CanGoPreviousPurchasePage;
    }

    private void NextPurchasePage()
    {
        _ = ChangePurchasePageAsync(1);
    }

    private bool CanGoNextPurchaseSection()
    {
        return CanGoNextPurchasePage;
    }

    private void RefreshSuppliers()
    {
        _ = LoadSuppliersAsync(resetPage: false);
    }

    private bool CanRefreshSuppliers()
    {
        return !IsBusy && !IsSuppliersLoading;
    }

    private bool CanCreateSuppliers()
    {
        return CanManageSuppliers && !IsBusy;
    }

    /// <summary>
    /// Closing the supplier form ignores IsBusy. Only an in-progress supplier save blocks it.
    /// </summary>
    private bool CanCloseSupplier()
    {
        return !_isSavingSupplier;
    }

    private void SaveSupplier()
    {
        _ = SaveSupplierAsync();
    }

    private bool CanSaveSupplierShell()
    {
        return CanSaveSupplier;
    }

    private void OpenSupplierStatement(object? parameter)
    {
        _ = OpenSupplierStatementAsync(parameter as SupplierRowViewModel);
    }

    /// <summary>
    /// A statement needs a supplier row that is not deleted and has a nonzero Id. For example, a
    /// row with Id 0 leaves the command disabled.
    /// </summary>
    private bool CanOpenSupplierStatement(object? parameter)
    {
        return !IsBusy && parameter is SupplierRowViewModel supplier && supplier.Id != 0 && !supplier.IsDeleted;
    }

    /// <summary>
    /// Printing a statement requires one to be open, and nothing else may be busy.
    /// </summary>
    private bool CanPrintSupplierStatement()
    {
        return !IsBusy && IsSupplierStatementOpen;
    }

    private void EditSupplierShell(object? parameter)
    {
        EditSupplier(parameter as SupplierRowViewModel);
    }

    private bool CanEditSupplier(object? parameter)
    {
        return CanManageSuppliers && !IsBusy && parameter is SupplierRowViewModel;
    }

    private void DeleteSupplierShell(object? parameter)
    {
        DeleteSupplier(parameter as SupplierRowViewModel);
    }

    private bool CanDeleteSupplier(object? parameter)
    {
        return CanManageSuppliers && !IsBusy && parameter is SupplierRowViewModel;
    }

    private void ConfirmDeleteSupplier()
    {
        _ = ConfirmDeleteSupplierAsync();
    }

    /// <summary>
    /// Confirming needs a pending supplier. Cancelling does not, but both are blocked while the
    /// deletion runs.
    /// </summary>
    private bool CanConfirmDeleteSupplier()
    {
        return !IsBusy && !_isDeletingSupplier && PendingDeleteSupplier is not null;
    }

    private bool CanCancelDeleteSupplier()
    {
        return !IsBusy && !_isDeletingSupplier;
    }

    private void PreviousSupplierPage()
    {
        _ = ChangeSupplierPageAsync(-1);
    }

    private bool CanGoPreviousSupplierSection()
    {
        return CanGoPreviousSupplierPage;
    }

    private void NextSupplierPage()
    {
        _ = ChangeSupplierPageAsync(1);
    }

    private bool CanGoNextSupplierSection()
    {
        return CanGoNextSupplierPage;
    }

    private void RefreshExpenses()
    {
        _ = LoadExpensesAsync(resetPage: false);
    }

    private bool CanRefreshExpenses()
    {
        return !IsBusy && !IsExpensesLoading;
    }

    private bool CanCreateExpenses()
    {
        return CanManageExpenses && !IsBusy;
    }

    private bool CanCloseExpense()
    {
        return !_isSavingExpense;
    }

    private void SaveExpense()
    {
        _ = SaveExpenseAsync();
    }

    private bool CanSaveExpenseShell()
    {
        return CanSaveExpense;
    }

    /// <summary>
    /// Deletion takes two steps. This calls DeleteExpense synchronously, and ConfirmDeleteExpense
    /// later runs the async delete only when PendingDeleteExpense is set.
    /// </summary>
    private void DeleteExpenseShell(object? parameter)
    {
        DeleteExpense(parameter as ExpenseRowViewModel);
    }

    private bool CanDeleteExpense(object? parameter)
    {
        return CanManageExpenses && !IsBusy && parameter is ExpenseRowViewModel;
    }

    private void ConfirmDeleteExpense()
    {
        _ = ConfirmDeleteExpenseAsync();
    }

    private bool CanConfirmDeleteExpense()
    {
        return !IsBusy && !_isDeletingExpense && PendingDeleteExpense is not null;
    }

    /// <summary>
    /// Cancel stays available with no pending expense. It is locked only while busy or while a
    /// delete is running.
    /// </summary>
    private bool CanCancelDeleteExpense()
    {
        return !IsBusy && !_isDeletingExpense;
    }

    private void PreviousExpensePage()
    {
        _ = ChangeExpensePageAsync(-1);
    }

    private bool CanGoPreviousExpenseSection()
    {
        return CanGoPreviousExpensePage;
    }

    private void NextExpensePage()
    {
        _ = ChangeExpensePageAsync(1);
    }

    private bool CanGoNextExpenseSection()
    {
        return CanGoNextExpensePage;
    }

    private void RefreshPayments()
    {
        _ = LoadPaymentsAsync(resetPage: false);
    }

    private bool CanRefreshPayments()
    {
        return !IsBusy && !IsPaymentsLoading;
    }

    /// <summary>
    /// Receiving a payment and paying a supplier open the same composer. The mode strings "receive"
    /// and "pay_supplier" select which kind is recorded, so they must match what
    /// OpenPaymentComposer accepts.
    /// </summary>
    private void OpenReceivePayment()
    {
        OpenPaymentComposer("receive");
    }

    private bool CanRecordPayment()
    {
        return CanManagePayments && !IsBusy;
    }

    private void OpenPayToSupplier()
    {
        OpenPaymentComposer("pay_supplier");
    }

    /// <summary>
    /// This check is identical to CanRecordPayment; both payment directions share the
    /// CanManagePayments permission.
    /// </summary>
    private bool CanRecordSupplierPayment()
    {
        return CanManagePayments && !IsBusy;
    }

    /// <summary>
    /// The payment form can be closed at any time except during a save.
    /// </summary>
    private bool CanClosePayment()
    {
        return !IsSavingPayment;
    }

    private void SavePayment()
    {
        _ = SavePaymentAsync();
    }

    private bool CanSavePaymentShell()
    {
        return CanSavePayment;
    }

    private void PreviousPaymentPage()
    {
        _ = ChangePaymentPageAsync(-1);
    }

    private bool CanGoPreviousPaymentSection()
    {
        return CanGoPreviousPaymentPage;
    }

    private void NextPaymentPage()
    {
        _ = ChangePaymentPageAsync(1);
    }

    private bool CanGoNextPaymentSection()
    {
        return CanGoNextPaymentPage;
    }

    private void RefreshTransfers()
    {
        _ = LoadTransfersAsync(resetPage: false);
    }

    private bool CanRefreshTransfers()
    {
        return !IsBusy && !IsTransfersLoading;
    }

    private bool CanOpenTransferRequest()
    {
        return CanRequestTransfers && !IsBusy;
    }

    private bool CanCloseTransfer()
    {
        return !IsSavingTransfer;
    }

    private void SaveTransfer()
    {
        _ = SaveTransferAsync();
    }

    private bool CanSaveTransferShell()
    {
        return CanSaveTransfer;
    }

    /// <summary>
    /// A transfer line requires a selected product, mirroring CanAddPurchaseItem.
    /// </summary>
    private bool CanAddTransferItem()
    {
        return !IsBusy && SelectedTransferProduct is not null;
    }

    private void RemoveTransferItemShell(object? parameter)
    {
        RemoveTransferItem(parameter as TransferItemViewModel);
    }

    private bool CanRemoveTransferItem(object? parameter)
    {
        return !IsBusy && parameter is TransferItemViewModel;
    }

    private void OpenTransferDetailsShell(object? parameter)
    {
        _ = OpenTransferDetailsAsync(parameter as TransferRowViewModel);
    }

    private bool CanOpenTransferDetailsShell(object? parameter)
    {
        return !IsBusy && parameter is TransferRowViewModel;
    }

    /// <summary>
    /// Closing transfer details is blocked while the details load and while an action on the
    /// transfer runs.
    /// </summary>
    private bool CanCloseTransferDetails()
    {
        return !IsLoadingTransferDetails && !IsRunningTransferAction;
    }

    /// <summary>
    /// The parameter is expected to be an action name string; any other type becomes null.
    /// CanRunTransferAction receives the same cast value, so the check and the execution judge the
    /// same input.
    /// </summary>
    private void RunTransferAction(object? parameter)
    {
        _ = RunTransferActionAsync(parameter as string);
    }

    private bool CanRunTransferActionCommand(object? parameter)
    {
        return CanRunTransferAction(parameter as string);
    }

    private void PreviousTransferPage()
    {
        _ = ChangeTransferPageAsync(-1);
    }

    private bool CanGoPreviousTransferSection()
    {
        return CanGoPreviousTransferPage;
    }

    private void NextTransferPage()
    {
        _ = ChangeTransferPageAsync(1);
    }

    private bool CanGoNextTransferSection()
    {
        return CanGoNextTransferPage;
    }

    private void OpenReport(object? parameter)
    {
        _ = OpenReportAsync(parameter as ReportCardViewModel);
    }

    private bool CanOpenReport(object? parameter)
    {
        return !IsBusy && parameter is ReportCardViewModel;
    }

    /// <summary>
    /// Closing is allowed only when a report detail is open and nothing else is busy.
    /// </summary>
    private bool CanCloseReport()
    {
        return !IsBusy && IsReportDetailOpen;
    }

    private void RefreshReports()
    {
        // Passing loadSources: false asks RefreshReportsAsync not to load the report sources again
        // on a manual refresh.
        _ = RefreshReportsAsync(loadSources: false);
    }

    private bool CanRefreshReports()
    {
        return !IsBusy;
    }

    private void PrintReport()
    {
        _ = PrintActiveReportAsync();
    }

    /// <summary>
    /// Printing needs an open report detail. It also waits for any preview being prepared, because
    /// print preparation is shared with receipts.
    /// </summary>
    private bool CanPrintReport()
    {
        return !IsBusy && IsReportDetailOpen && !IsPreparingPrintPreview;
    }
}
