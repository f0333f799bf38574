/*
 * Keeps the screen's local row collections for expenses, payments, transfers, suppliers and
 * purchases in step with server envelopes and with edits queued for later sync. The Load methods
 * store the envelope, rebuild rows from it and then refresh dependent lists and filters. The
 * AddOrUpdate methods replace a row by Id or append it, then refresh that list's filter. The
 * Create and Mark methods build rows flagged as pending sync with a queue UUID, filling gaps with
 * local references and placeholder names. The Sync methods rebuild the picker lists from the row
 * collections and try to keep the current selection by Id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Infrastructure;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// The envelope is kept in _expenseList before the rows are rebuilt. The old rows are cleared,
    /// one row is built per expense sharing FormatMoney and the palette, and the filter refresh
    /// runs only once the collection is complete.
    /// </summary>
    private void LoadExpenseRowsFromEnvelope(ExpenseListEnvelope envelope)
    {
        _expenseList = envelope;
        ExpenseRows.Clear();
        foreach (var expense in envelope.Expenses)
        {
            ExpenseRows.Add(new ExpenseRowViewModel(expense, FormatMoney, _themePalette));
        }

        RefreshExpenseFilter();
    }

    /// <summary>
    /// _paymentList must be assigned before SyncPaymentParties runs, because that method reads its
    /// Suppliers and Customers lists to fill out the party picker for the composer's current
    /// direction.
    /// </summary>
    private void LoadPaymentRowsFromEnvelope(PaymentListEnvelope envelope)
    {
        _paymentList = envelope;
        PaymentRows.Clear();
        foreach (var payment in envelope.Payments)
        {
            PaymentRows.Add(new PaymentRowViewModel(payment, FormatMoney, _themePalette));
        }

        SyncPaymentParties(PaymentComposer.Direction);
        RefreshPaymentFilter();
    }

    /// <summary>
    /// Transfer rows take no money formatter. Branch and product lists are synced from the same
    /// envelope before the filter refresh.
    /// </summary>
    private void LoadTransferRowsFromEnvelope(TransferListEnvelope envelope)
    {
        _transferList = envelope;
        TransferRows.Clear();
        foreach (var transfer in envelope.Transfers)
        {
            TransferRows.Add(new TransferRowViewModel(transfer, _themePalette));
        }

        SyncTransferBranchesFromEnvelope(envelope);
        SyncTransferProductsFromEnvelope(envelope);
        RefreshTransferFilter();
    }

    /// <summary>
    /// Matches on Id and swaps the row in at the same index rather than removing and re-adding it,
    /// so the row keeps its position. Only the first match is replaced. The purchase supplier
    /// picker is rebuilt afterwards so it shows the new name or row. The argument itself is
    /// returned.
    /// </summary>
    private SupplierRowViewModel AddOrUpdateSupplier(SupplierRowViewModel supplier)
    {
        var existing = SupplierRows.FirstOrDefault(entry => entry.Id == supplier.Id);
        if (existing is not null)
        {
            SupplierRows[SupplierRows.IndexOf(existing)] = supplier;
        }
        else
        {
            SupplierRows.Add(supplier);
        }

        RefreshSupplierFilter();
        SyncPurchaseSuppliersFromSupplierRows();
        return supplier;
    }

    /// <summary>
    /// A missing row is not an error; the filter and picker are still refreshed.
    /// </summary>
    private void RemoveSupplierFromLocalState(SupplierRowViewModel supplier)
    {
        var existing = SupplierRows.FirstOrDefault(entry => entry.Id == supplier.Id);
        if (existing is not null)
        {
            SupplierRows.Remove(existing);
        }

        // PurchaseSuppliers still holds the removed supplier at this point, so the Id check skips
        // it. The selection becomes null if no other option exists, and the sync below then
        // re-picks from the rebuilt list.
        if (SelectedPurchaseSupplier?.Id == supplier.Id)
        {
            SelectedPurchaseSupplier = PurchaseSuppliers.FirstOrDefault(option => option.Id != supplier.Id);
        }

        RefreshSupplierFilter();
        SyncPurchaseSuppliersFromSupplierRows();
    }

    /// <summary>
    /// Same replace-or-append by Id as suppliers. Dashboard properties are raised as well, since
    /// the totals may change.
    /// </summary>
    private ExpenseRowViewModel AddOrUpdateExpense(ExpenseRowViewModel expense)
    {
        var existing = ExpenseRows.FirstOrDefault(entry => entry.Id == expense.Id);
        if (existing is not null)
        {
            ExpenseRows[ExpenseRows.IndexOf(existing)] = expense;
        }
        else
        {
            ExpenseRows.Add(expense);
        }

        RefreshExpenseFilter();
        RaiseDashboardProperties();
        return expense;
    }

    /// <summary>
    /// The filter and dashboard are refreshed even when no row had this Id.
    /// </summary>
    private void RemoveExpenseFromLocalState(ExpenseRowViewModel expense)
    {
        var existing = ExpenseRows.FirstOrDefault(entry => entry.Id == expense.Id);
        if (existing is not null)
        {
            ExpenseRows.Remove(existing);
        }

        RefreshExpenseFilter();
        RaiseDashboardProperties();
    }

    /// <summary>
    /// Replace-or-append by Id, then refresh the payment filter and the dashboard.
    /// </summary>
    private PaymentRowViewModel AddOrUpdatePayment(PaymentRowViewModel payment)
    {
        var existing = PaymentRows.FirstOrDefault(entry => entry.Id == payment.Id);
        if (existing is not null)
        {
            PaymentRows[PaymentRows.IndexOf(existing)] = payment;
        }
        else
        {
            PaymentRows.Add(payment);
        }

        RefreshPaymentFilter();
        RaiseDashboardProperties();
        return payment;
    }

    /// <summary>
    /// Replace-or-append by Id, then refresh the transfer filter and the dashboard.
    /// </summary>
    private TransferRowViewModel AddOrUpdateTransfer(TransferRowViewModel transfer)
    {
        var existing = TransferRows.FirstOrDefault(entry => entry.Id == transfer.Id);
        if (existing is not null)
        {
            TransferRows[TransferRows.IndexOf(existing)] = transfer;
        }
        else
        {
            TransferRows.Add(transfer);
        }

        RefreshTransferFilter();
        RaiseDashboardProperties();
        return transfer;
    }

    /// <summary>
    /// Replace-or-append by Id. The two purchase adjustment methods below also go through here to
    /// publish their rebuilt rows.
    /// </summary>
    private PurchaseRowViewModel AddOrUpdatePurchase(PurchaseRowViewModel purchase)
    {
        var existing = PurchaseRows.FirstOrDefault(entry => entry.Id == purchase.Id);
        if (existing is not null)
        {
            PurchaseRows[PurchaseRows.IndexOf(existing)] = purchase;
        }
        else
        {
            PurchaseRows.Add(purchase);
        }

        RefreshPurchaseFilter();
        RaiseDashboardProperties();
        return purchase;
    }

    /// <summary>
    /// Builds a placeholder row under a caller-supplied local Id. Null optional contact fields
    /// become empty strings, the status reads "pending sync", and CreatedAt is the current UTC time
    /// in round-trip "O" form.
    /// </summary>
    private SupplierRowViewModel CreatePendingSupplierRow(SupplierSaveRequest request, string queueUuid, int localSupplierId)
    {
        return new SupplierRowViewModel(
            new SupplierRowDto
            {
                Id = localSupplierId,
                Name = request.Name,
                ContactPerson = request.ContactPerson ?? string.Empty,
                Phone = request.Phone ?? string.Empty,
                Email = request.Email ?? string.Empty,
                Address = request.Address ?? string.Empty,
                Status = "pending sync",
                CreatedAt = DateTimeOffset.UtcNow.ToString("O")
            },
            FormatMoney,
            _themePalette,
            isPendingSync: true,
            pendingSyncQueueUuid: queueUuid);
    }

    /// <summary>
    /// A blank or whitespace reference is replaced by a locally built one. The user name comes from
    /// the current session, not from the request.
    /// </summary>
    private ExpenseRowViewModel CreatePendingExpenseRow(ExpenseSaveRequest request, string queueUuid, int localExpenseId)
    {
        return new ExpenseRowViewModel(
            new ExpenseRowDto
            {
                Id = localExpenseId,
                Reference = string.IsNullOrWhiteSpace(request.Reference) ? BuildLocalExpenseReference() : request.Reference,
                Date = request.Date,
                Category = request.Category,
                Description = request.Description ?? string.Empty,
                UserName = Session.User.Name,
                Amount = request.Amount,
                CreatedAt = DateTimeOffset.UtcNow.ToString("O")
            },
            FormatMoney,
            _themePalette,
            isPendingSync: true,
            pendingSyncQueueUuid: queueUuid);
    }

    /// <summary>
    /// Any direction other than "pay_supplier" counts as incoming, so it is treated as a customer
    /// payment.
    /// </summary>
    private PaymentRowViewModel CreatePendingPaymentRow(PaymentSaveRequest request, string queueUuid, int localPaymentId, string direction)
    {
        var isIncoming = direction != "pay_supplier";
        // The party name is resolved in order: the composer's selected party, then a lookup by the
        // request's CustomerId or SupplierId, then a generic label. For example, with
        // "pay_supplier", no selection and an unknown SupplierId, the name becomes "Supplier".
        var partyName = PaymentComposer.SelectedParty?.Name
            ?? (isIncoming
                ? Customers.FirstOrDefault(customer => customer.Id == request.CustomerId)?.Name
                : SupplierRows.FirstOrDefault(supplier => supplier.Id == request.SupplierId)?.Name)
            ?? (isIncoming ? "Customer" : "Supplier");

        return new PaymentRowViewModel(
            new PaymentRowDto
            {
                Id = localPaymentId,
                Reference = string.IsNullOrWhiteSpace(request.Reference) ? BuildLocalPaymentReference(isIncoming) : request.Reference,
                Type = isIncoming ? "customer_payment" : "supplier_payment",
                PartyName = partyName,
                PaymentMethod = request.PaymentMethod,
                Amount = request.Amount,
                IsIncoming = isIncoming,
                CreatedAt = DateTimeOffset.UtcNow.ToString("O")
            },
            FormatMoney,
            _themePalette,
            isPendingSync: true,
            pendingSyncQueueUuid: queueUuid);
    }

    /// <summary>
    /// Branch names are looked up in TransferBranches and fall back to placeholder labels when an
    /// Id is not found.
    /// </summary>
    private TransferRowViewModel CreatePendingTransferRow(TransferCreateRequest request, string queueUuid, int localTransferId)
    {
        var sourceBranch = TransferBranches.FirstOrDefault(branch => branch.Id == request.SourceBranchId)?.Name ?? "Source branch";
        var destinationBranch = TransferBranches.FirstOrDefault(branch => branch.Id == request.DestinationBranchId)?.Name ?? "Destination branch";

        return new TransferRowViewModel(
            new TransferRowDto
            {
                Id = localTransferId,
                TransferNumber = BuildLocalTransferNumber(),
                SourceBranchId = request.SourceBranchId,
                DestinationBranchId = request.DestinationBranchId,
                SourceBranchName = sourceBranch,
                DestinationBranchName = destinationBranch,
                RequestedByName = Session.User.Name,
                Status = "requested",
                Notes = request.Notes ?? string.Empty,
                CreatedAt = DateTimeOffset.UtcNow.ToString("O")
            },
            _themePalette,
            isPendingSync: true,
            pendingSyncQueueUuid: queueUuid);
    }

    /// <summary>
    /// Builds an edited supplier row that keeps Id, Uuid, Balance and CreatedAt from the existing
    /// row. Only the editable contact fields come from the request, and the status is shown as
    /// "pending sync".
    /// </summary>
    private SupplierRowViewModel CreateSupplierUpdatePreview(SupplierRowViewModel existing, SupplierSaveRequest request, string queueUuid)
    {
        return new SupplierRowViewModel(
            new SupplierRowDto
            {
                Id = existing.Id,
                Uuid = existing.Uuid,
                Name = request.Name,
                ContactPerson = request.ContactPerson ?? string.Empty,
                Phone = request.Phone ?? string.Empty,
                Email = request.Email ?? string.Empty,
                Address = request.Address ?? string.Empty,
                Status = "pending sync",
                Balance = existing.Balance,
                CreatedAt = existing.CreatedAtIso
            },
            FormatMoney,
            _themePalette,
            isPendingSync: true,
            pendingSyncQueueUuid: queueUuid);
    }

    private PurchaseRowViewModel CreatePendingPurchaseRow(PurchaseCreateRequest request, string queueUuid, int localPurchaseId, DateTimeOffset createdAt)
    {
        // The total is the sum of UnitPrice × Quantity. The paid amount is clamped to between 0
        // and the total. For example, a total of 100 with 150 paid gives 100 paid, a balance of 0
        // and "paid", while -5 paid gives 0 and "unpaid".
        var totalAmount = request.Items.Sum(item => item.UnitPrice * item.Quantity);
        var paidAmount = Math.Min(totalAmount, Math.Max(0m, request.PaidAmount));
        // The supplier name is taken from the purchase picker first, then from SupplierRows, then
        // the "Unknown supplier" label.
        var supplierName = PurchaseSuppliers.FirstOrDefault(supplier => supplier.Id == request.SupplierId)?.Name
            ?? SupplierRows.FirstOrDefault(supplier => supplier.Id == request.SupplierId)?.Name
            ?? "Unknown supplier";
        var resolvedStatus = string.IsNullOrWhiteSpace(request.Status) ? "pending" : request.Status;
        // With no items the total is 0, so a zero paid amount still satisfies paid >= total and
        // the status becomes "paid".
        var paymentStatus = paidAmount >= totalAmount ? "paid" : paidAmount > 0m ? "partial" : "unpaid";
        return new PurchaseRowViewModel(
            new PurchaseRowDto
            {
                Id = localPurchaseId,
                Reference = string.IsNullOrWhiteSpace(request.Reference) ? BuildLocalPurchaseReference() : request.Reference,
                Date = request.Date,
                SupplierName = supplierName,
                UserName = Session.User.Name,
                TotalAmount = totalAmount,
                PaidAmount = paidAmount,
                BalanceDue = Math.Max(0m, totalAmount - paidAmount),
                PaymentStrategy = paidAmount > 0m ? "Manual payment" : "Pay later",
                PaymentStatus = paymentStatus,
                Status = resolvedStatus,
                Notes = request.Notes,
                CreatedAt = createdAt.ToString("O")
            },
            FormatMoney,
            _themePalette,
            isPendingSync: true,
            pendingSyncQueueUuid: queueUuid);
    }

    /// <summary>
    /// Rebuilds the purchase row with status "received" and copies the other shown fields. An
    /// unknown Id does nothing. The row is marked pending and keeps its existing queue UUID unless
    /// a new one is given.
    /// </summary>
    private void MarkPurchaseReceivedLocally(int purchaseId, string? queueUuid = null)
    {
        var purchase = PurchaseRows.FirstOrDefault(entry => entry.Id == purchaseId);
        if (purchase is null)
        {
            return;
        }

        AddOrUpdatePurchase(new PurchaseRowViewModel(
            new PurchaseRowDto
            {
                Id = purchase.Id,
                Reference = purchase.Reference,
                Date = purchase.SortDate == DateTimeOffset.MinValue ? DateTimeOffset.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : purchase.SortDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                SupplierName = purchase.SupplierName,
                UserName = purchase.UserName,
                TotalAmount = purchase.TotalAmount,
                PaidAmount = purchase.PaidAmount,
                BalanceDue = purchase.BalanceDue,
                PaymentStrategy = purchase.PaymentStrategy,
                PaymentStatus = purchase.PaymentStatusText.ToLowerInvariant(),
                Status = "received",
                CreatedAt = purchase.SortDate == DateTimeOffset.MinValue ? DateTimeOffset.UtcNow.ToString("O") : purchase.SortDate.ToString("O")
            },
            FormatMoney,
            _themePalette,
            isPendingSync: true,
            pendingSyncQueueUuid: queueUuid ?? purchase.PendingSyncQueueUuid));
    }

    /// <summary>
    /// Adds a queued payment to a visible purchase row without contacting the server. An unknown Id
    /// does nothing.
    /// </summary>
    private void ApplyQueuedPaymentToVisiblePurchase(int purchaseId, decimal amount, string? queueUuid = null)
    {
        var purchase = PurchaseRows.FirstOrDefault(entry => entry.Id == purchaseId);
        if (purchase is null)
        {
            return;
        }

        // Negative amounts add nothing, and the new paid amount is capped at the total. For
        // example, a total of 200, 150 already paid and 80 more gives 200 paid, a balance of 0 and
        // "paid".
        var newPaidAmount = Math.Min(purchase.TotalAmount, purchase.PaidAmount + Math.Max(0m, amount));

        AddOrUpdatePurchase(new PurchaseRowViewModel(
            new PurchaseRowDto
            {
                Id = purchase.Id,
                Reference = purchase.Reference,
                Date = purchase.SortDate == DateTimeOffset.MinValue ? DateTimeOffset.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : purchase.SortDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                SupplierName = purchase.SupplierName,
                UserName = purchase.UserName,
                TotalAmount = purchase.TotalAmount,
                PaidAmount = newPaidAmount,
                BalanceDue = Math.Max(0m, purchase.TotalAmount - newPaidAmount),
                PaymentStrategy = "Manual payment",
                PaymentStatus = newPaidAmount >= purchase.TotalAmount ? "paid" : newPaidAmount > 0m ? "partial" : "unpaid",
                Status = purchase.StatusText.ToLowerInvariant(),
                CreatedAt = purchase.SortDate == DateTimeOffset.MinValue ? DateTimeOffset.UtcNow.ToString("O") : purchase.SortDate.ToString("O")
            },
            FormatMoney,
            _themePalette,
            isPendingSync: true,
            pendingSyncQueueUuid: queueUuid ?? purchase.PendingSyncQueueUuid));
    }

    /// <summary>
    /// Builds a details view straight from a local row, using the same MinValue date fallback and
    /// lower-cased status texts as the row rebuilders above.
    /// </summary>
    private PurchaseDetailsViewModel CreateLocalPurchaseDetails(PurchaseRowViewModel row)
    {
        return new PurchaseDetailsViewModel(
            new PurchaseDetailsDto
            {
                Id = row.Id,
                Reference = row.Reference,
                Date = row.SortDate == DateTimeOffset.MinValue ? DateTimeOffset.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : row.SortDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                SupplierName = row.SupplierName,
                UserName = row.UserName,
                TotalAmount = row.TotalAmount,
                PaidAmount = row.PaidAmount,
                BalanceDue = row.BalanceDue,
                PaymentStrategy = row.PaymentStrategy,
                PaymentStatus = row.PaymentStatusText.ToLowerInvariant(),
                Status = row.StatusText.ToLowerInvariant(),
                CreatedAt = row.SortDate == DateTimeOffset.MinValue ? DateTimeOffset.UtcNow.ToString("O") : row.SortDate.ToString("O")
            },
            FormatMoney,
            _themePalette);
    }

    /// <summary>
    /// Remembers the selected Id, then rebuilds the list from suppliers that are not deleted,
    /// sorted by name ignoring case.
    /// </summary>
    private void SyncPurchaseSuppliersFromSupplierRows()
    {
        var selectedId = SelectedPurchaseSupplier?.Id;
        PurchaseSuppliers.Clear();
        foreach (var supplier in SupplierRows.Where(supplier => !supplier.IsDeleted).OrderBy(supplier => supplier.Name, StringComparer.OrdinalIgnoreCase))
        {
            PurchaseSuppliers.Add(new PurchaseSupplierViewModel(new PurchaseSupplierDto
            {
                Id = supplier.Id,
                Name = supplier.Name,
                Uuid = supplier.Uuid
            }));
        }

        // The previous selection is restored by Id. If it is gone, or there was none, the first
        // entry is selected, which is null when the list is empty.
        SelectedPurchaseSupplier = selectedId.HasValue
            ? PurchaseSuppliers.FirstOrDefault(supplier => supplier.Id == selectedId.Value) ?? PurchaseSuppliers.FirstOrDefault()
            : PurchaseSuppliers.FirstOrDefault();
    }

    private void SyncPurchaseProductsFromCatalog()
    {
        var selectedId = SelectedPurchaseProduct?.Id;
        PurchaseProducts.Clear();
        // Only products with a positive ProductId that are not pending sync are offered for
        // purchases.
        foreach (var product in Products.Where(product => product.ProductId > 0 && !product.IsPendingSync).OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase))
        {
            PurchaseProducts.Add(new PurchaseProductViewModel(new PurchaseProductDto
            {
                Id = product.ProductId,
                Name = product.Name,
                Sku = product.Sku,
                Barcode = product.Barcode,
                CostPrice = product.CostPrice,
                UnitId = product.ProductUnitId,
                UnitName = product.UnitLabel
            }, FormatMoney));
        }

        // Unlike the supplier picker, this does not fall back to the first item. If the previous
        // product is gone, or none was selected, the selection becomes null.
        SelectedPurchaseProduct = selectedId.HasValue
            ? PurchaseProducts.FirstOrDefault(product => product.Id == selectedId.Value)
            : null;
        RefreshPurchaseProductFilter();
    }

    private void SyncPaymentParties(string direction)
    {
        var selectedId = PaymentComposer.SelectedParty?.Id;
        PaymentParties.Clear();

        if (direction == "pay_supplier")
        {
            // Local supplier rows that are not deleted come first, sorted by name.
            foreach (var supplier in SupplierRows.Where(supplier => !supplier.IsDeleted).OrderBy(supplier => supplier.Name, StringComparer.OrdinalIgnoreCase))
            {
                PaymentParties.Add(new PaymentPartyViewModel(supplier.Id, supplier.Name, supplier.Phone, supplier.Email, "supplier"));
            }

            // Envelope suppliers are appended only when their Id is not already listed. They are
            // sorted as a separate block, so the list is two sorted runs rather than one.
            foreach (var supplier in _paymentList.Suppliers.Where(supplier => PaymentParties.All(existing => existing.Id != supplier.Id)).OrderBy(supplier => supplier.Name, StringComparer.OrdinalIgnoreCase))
            {
                PaymentParties.Add(new PaymentPartyViewModel(supplier, "supplier"));
            }
        }
        else
        {
            // Customers are not filtered for deletion. Envelope customers with new Ids follow as a
            // second sorted block.
            foreach (var customer in Customers.OrderBy(customer => customer.Name, StringComparer.OrdinalIgnoreCase))
            {
                PaymentParties.Add(new PaymentPartyViewModel(customer.Id, customer.Name, customer.Phone, customer.Email, "customer"));
            }

            foreach (var customer in _paymentList.Customers.Where(customer => PaymentParties.All(existing => existing.Id != customer.Id)).OrderBy(customer => customer.Name, StringComparer.OrdinalIgnoreCase))
            {
                PaymentParties.Add(new PaymentPartyViewModel(customer, "customer"));
            }
        }

        // A previous selection is kept only if its Id is still listed, otherwise the selection
        // becomes null. When nothing was selected before, the first party is chosen.
        PaymentComposer.SelectedParty = selectedId.HasValue
            ? PaymentParties.FirstOrDefault(party => party.Id == selectedId.Value)
            : PaymentParties.FirstOrDefault();
    }
}
