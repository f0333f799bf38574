/*
 * Wraps EnqueueOfflineMutationAsync for the back-office modules. Each method passes an entity
 * group, an operation name, a typed mutation record and a display label, and returns the task that
 * yields the queue uuid. Create mutations carry the local id the caller assigned to the pending
 * row, together with the request. Updates, receives, deletes and transfer actions carry the server
 * id instead. Supplier and expense deletes, and transfer actions, read the branch from the current
 * Session, so the branch recorded is the one active when the change is queued.
 */
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// Offline-queue writers of the back-office modules (suppliers, purchases, expenses, payments,
/// transfers). Each returns the queue uuid, which the pending list rows keep as their queue
/// reference. Operation names and payloads are the ones the workstation sync replays.
/// </summary>
public sealed partial class WorkspaceScreenViewModel
{
    /// <summary>
    /// The supplier name becomes the queue entry's label, and localSupplierId is the pending id
    /// already given to the listed row.
    /// </summary>
    private Task<string> QueueSupplierCreateAsync(SupplierSaveRequest request, string supplierName, int localSupplierId)
        => EnqueueOfflineMutationAsync(
            "supplier",
            "supplier.create",
            new QueuedSupplierCreateMutation { LocalSupplierId = localSupplierId, Request = request },
            supplierName);

    private Task<string> QueueSupplierUpdateAsync(int supplierId, SupplierSaveRequest request, string supplierName)
        => EnqueueOfflineMutationAsync(
            "supplier",
            "supplier.update",
            new QueuedSupplierUpdateMutation { SupplierId = supplierId, Request = request },
            supplierName);

    /// <summary>
    /// Only the supplier id and the session branch are stored; the name serves only as the label.
    /// </summary>
    private Task<string> QueueSupplierDeleteAsync(int supplierId, string supplierName)
        => EnqueueOfflineMutationAsync(
            "supplier",
            "supplier.delete",
            new QueuedSupplierDeleteMutation { SupplierId = supplierId, BranchId = Session.Branch.Id },
            supplierName);

    /// <summary>
    /// The label is the supplier's name rather than a purchase reference.
    /// </summary>
    private Task<string> QueuePurchaseCreateAsync(PurchaseCreateRequest request, string supplierName, int localPurchaseId)
        => EnqueueOfflineMutationAsync(
            "purchase",
            "purchase.create",
            new QueuedPurchaseCreateMutation { LocalPurchaseId = localPurchaseId, Request = request },
            supplierName);

    /// <summary>
    /// Receiving stores just the purchase id; the reference is passed only as the label.
    /// </summary>
    private Task<string> QueuePurchaseReceiveAsync(int purchaseId, string reference)
        => EnqueueOfflineMutationAsync(
            "purchase",
            "purchase.receive",
            new QueuedPurchaseReceiveMutation { PurchaseId = purchaseId },
            reference);

    private Task<string> QueueExpenseCreateAsync(ExpenseSaveRequest request, string label, int localExpenseId)
        => EnqueueOfflineMutationAsync(
            "expense",
            "expense.create",
            new QueuedExpenseCreateMutation { LocalExpenseId = localExpenseId, Request = request },
            label);

    /// <summary>
    /// The request is not stored; only the expense id and the session branch are.
    /// </summary>
    private Task<string> QueueExpenseDeleteAsync(int expenseId, string reference)
        => EnqueueOfflineMutationAsync(
            "expense",
            "expense.delete",
            new QueuedExpenseDeleteMutation { ExpenseId = expenseId, BranchId = Session.Branch.Id },
            reference);

    /// <summary>
    /// A customer receipt is queued as "payment.receive" and a supplier payout as
    /// "payment.pay_supplier"; the direction is stored as well, so the pending row reads the right
    /// way.
    /// </summary>
    private Task<string> QueuePaymentAsync(PaymentSaveRequest request, string partyName, int localPaymentId, string direction)
        => EnqueueOfflineMutationAsync(
            "payment",
            direction == "pay_supplier" ? "payment.pay_supplier" : "payment.receive",
            new QueuedPaymentMutation { LocalPaymentId = localPaymentId, Direction = direction, Request = request },
            partyName);

    /// <summary>
    /// localTransferId ties the queued create to the pending row the caller already listed.
    /// </summary>
    private Task<string> QueueTransferCreateAsync(TransferCreateRequest request, string label, int localTransferId)
        => EnqueueOfflineMutationAsync(
            "transfer",
            "transfer.create",
            new QueuedTransferCreateMutation { LocalTransferId = localTransferId, Request = request },
            label);

    /// <summary>
    /// Every transfer action shares the single "transfer.action" operation, and the Action field
    /// tells them apart. The request is built here with only the session branch.
    /// </summary>
    private Task<string> QueueTransferActionAsync(int transferId, string action, string transferNumber)
        => EnqueueOfflineMutationAsync(
            "transfer",
            "transfer.action",
            new QueuedTransferActionMutation { TransferId = transferId, Action = action, Request = new TransferActionRequest { BranchId = Session.Branch.Id } },
            transferNumber);
}
