/*
 * View models for the purchasing and supplier screens, which turn API DTOs into display-ready
 * strings and Avalonia brushes. PurchaseOrderItemViewModel is the one editable line item: it
 * recomputes its subtotal from text input and calls back to its owner on each cost or quantity
 * change. The read-only detail, row and statement classes do all their formatting once, in their
 * constructors, from a caller-supplied money formatter and theme palette.
 * SupplierComposerViewModel holds form state for creating or editing a supplier and can be seeded
 * from a SupplierRowViewModel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Media;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// One editable purchase-order line. Cost and quantity are kept as raw text so the user can type
/// freely, and the numeric values are derived from that text on each read.
/// </summary>
public sealed class PurchaseOrderItemViewModel : ViewModelBase
{
    private readonly Func<decimal, string> _moneyFormatter;
    /// <summary>
    /// Owner callback, invoked after this item has raised its own property changes so the owner can
    /// recompute order totals.
    /// </summary>
    private readonly Action _onChanged;
    private string _batchNumber = string.Empty;
    private string _expiryDateText = string.Empty;
    private string _unitCostText;
    private string _quantityText = "1";

    public PurchaseOrderItemViewModel(
        PurchaseProductViewModel product,
        Func<decimal, string> moneyFormatter,
        Action onChanged)
    {
        _moneyFormatter = moneyFormatter;
        _onChanged = onChanged;

        ProductId = product.Id;
        ProductName = product.Name;
        Sku = product.Sku;
        UnitName = product.UnitName;
        RequiresBatch = product.RequiresBatch;
        // Seeds the editable cost from the product's cost price in invariant "0.##" form, so 10
        // becomes "10", 12.5 becomes "12.5" and 12.346 becomes "12.35".
        _unitCostText = product.CostPrice.ToString("0.##", CultureInfo.InvariantCulture);
    }

    public int ProductId { get; }

    public string ProductName { get; }

    public string Sku { get; }

    public string UnitName { get; }

    public bool RequiresBatch { get; }

    public string BatchNumber
    {
        get => _batchNumber;
        set => SetProperty(ref _batchNumber, value);
    }

    public string ExpiryDateText
    {
        get => _expiryDateText;
        set => SetProperty(ref _expiryDateText, value);
    }

    public string UnitCostText
    {
        get => _unitCostText;
        set
        {
            // Totals are re-raised only when SetProperty reports a change, so re-entering the same
            // text does not trigger the owner callback.
            if (SetProperty(ref _unitCostText, value))
            {
                RaiseTotalsChanged();
            }
        }
    }

    public string QuantityText
    {
        get => _quantityText;
        set
        {
            if (SetProperty(ref _quantityText, value))
            {
                RaiseTotalsChanged();
            }
        }
    }

    /// <summary>
    /// Unparseable text yields 0, and negative costs are kept as typed.
    /// </summary>
    public decimal UnitCost => ParseDecimal(UnitCostText);

    /// <summary>
    /// Negative or unparseable quantities count as 0, so "-2" and "abc" both give a subtotal of 0.
    /// </summary>
    public decimal Quantity => Math.Max(0m, ParseDecimal(QuantityText));

    public decimal Subtotal => UnitCost * Quantity;

    public string SubtotalDisplay => _moneyFormatter(Subtotal);

    /// <summary>
    /// Raises every derived property, because each of them reads from the two text fields. Batch
    /// and expiry edits never reach this method, so they do not notify the owner.
    /// </summary>
    private void RaiseTotalsChanged()
    {
        RaisePropertyChanged(nameof(UnitCost));
        RaisePropertyChanged(nameof(Quantity));
        RaisePropertyChanged(nameof(Subtotal));
        RaisePropertyChanged(nameof(SubtotalDisplay));
        _onChanged();
    }

    /// <summary>
    /// Parses with the invariant culture regardless of the user's locale, so a period is always the
    /// decimal separator and a comma is a group separator.
    /// </summary>
    private static decimal ParseDecimal(string value)
        => decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : 0m;
}

/// <summary>
/// Read-only snapshot of a purchase order for the details view, with every display string and brush
/// fixed at construction.
/// </summary>
public sealed class PurchaseDetailsViewModel
{
    public PurchaseDetailsViewModel(
        PurchaseDetailsDto purchase,
        Func<decimal, string> moneyFormatter,
        WorkspaceThemePalette palette)
    {
        Id = purchase.Id;
        Reference = string.IsNullOrWhiteSpace(purchase.Reference) ? "-" : purchase.Reference;
        Title = $"PO: {Reference}";
        SupplierName = string.IsNullOrWhiteSpace(purchase.SupplierName) ? "Unknown supplier" : purchase.SupplierName;
        SupplierEmail = purchase.SupplierEmail ?? string.Empty;
        SupplierPhone = purchase.SupplierPhone ?? string.Empty;
        // Joins only the non-blank values, so phone and email give "phone / email", one alone
        // appears without a separator, and neither gives an empty string.
        SupplierContact = string.Join(" / ", new[] { SupplierPhone, SupplierEmail }.Where(value => !string.IsNullOrWhiteSpace(value)));
        SupplierAddress = purchase.SupplierAddress ?? string.Empty;
        Notes = purchase.Notes ?? string.Empty;
        // Parsing uses the current culture and shows the value in local time. A missing or
        // unparseable date shows "-".
        DateDisplay = DateTimeOffset.TryParse(purchase.Date, out var purchaseDate)
            ? purchaseDate.LocalDateTime.ToString("MMM d, yyyy", CultureInfo.InvariantCulture)
            : "-";
        // When the creation timestamp will not parse, this falls back to the purchase date
        // display, which may itself be "-".
        var createdAtDisplay = DateTimeOffset.TryParse(purchase.CreatedAt, out var createdAt)
            ? createdAt.LocalDateTime.ToString("MMM d, yyyy hh:mm tt", CultureInfo.InvariantCulture)
            : DateDisplay;
        var createdBy = string.IsNullOrWhiteSpace(purchase.UserName) ? "System" : purchase.UserName.Trim();
        CreatedByLine = $"Created by {createdBy} on {createdAtDisplay}";
        // A blank status becomes "Pending", so CanReceive below is true for purchases with no
        // status at all.
        StatusText = Humanize(purchase.Status, "Pending");
        PaymentStatusLabel = ResolvePaymentStatusLabel(purchase.PaymentStatus);
        PaymentStatusText = $"Payment: {PaymentStatusLabel}";
        TotalDisplay = moneyFormatter(purchase.TotalAmount);
        PaidDisplay = moneyFormatter(purchase.PaidAmount);
        // Negative balances display as zero.
        BalanceDueDisplay = moneyFormatter(Math.Max(0m, purchase.BalanceDue));
        Items = purchase.Items
            .Select(item => new PurchaseDetailItemViewModel(item, moneyFormatter))
            .ToList();
        Payments = purchase.Payments
            .Select(payment => new PurchaseDetailPaymentViewModel(payment, moneyFormatter))
            .ToList();
        // All entries are shown at once, so the "showing" text always covers the full list, for
        // example "Showing 1 to 3 of 3 entries".
        PaymentHistoryShowingText = Payments.Count == 0
            ? "Showing 0 to 0 of 0 entries"
            : $"Showing 1 to {Payments.Count} of {Payments.Count} entries";
        ItemHistoryShowingText = Items.Count == 0
            ? "Showing 0 to 0 of 0 entries"
            : $"Showing 1 to {Items.Count} of {Items.Count} entries";
        // The 0.009 threshold ignores sub-cent remainders: a balance of 0.005 is not treated as
        // due, while 0.01 is.
        HasBalanceDue = purchase.BalanceDue > 0.009m;
        CanReceive = StatusText.Equals("Pending", StringComparison.OrdinalIgnoreCase);
        // Only "Received" gets success colours. Every other status, including "Pending", uses
        // warning colours.
        StatusBackgroundBrush = StatusText.Equals("Received", StringComparison.OrdinalIgnoreCase)
            ? palette.SoftSuccessBrush
            : palette.SoftWarningBrush;
        StatusForegroundBrush = StatusText.Equals("Received", StringComparison.OrdinalIgnoreCase)
            ? palette.SuccessBrush
            : palette.WarningBrush;
        // Payment colours follow the resolved label: full payment is success, partial is warning,
        // and every other label, including the "Unpaid" fallback, is danger.
        if (PaymentStatusLabel.Equals("Paid in Full", StringComparison.OrdinalIgnoreCase))
        {
            PaymentStatusBackgroundBrush = palette.SoftSuccessBrush;
            PaymentStatusForegroundBrush = palette.SuccessBrush;
        }
        else if (PaymentStatusLabel.Equals("Partially Paid", StringComparison.OrdinalIgnoreCase))
        {
            PaymentStatusBackgroundBrush = palette.SoftWarningBrush;
            PaymentStatusForegroundBrush = palette.WarningBrush;
        }
        else
        {
            PaymentStatusBackgroundBrush = palette.SoftDangerBrush;
            PaymentStatusForegroundBrush = palette.DangerBrush;
        }
    }

    public int Id { get; }

    public string Reference { get; }

    public string Title { get; }

    public string SupplierName { get; }

    public string SupplierEmail { get; }

    public string SupplierPhone { get; }

    public string SupplierContact { get; }

    public string SupplierAddress { get; }

    public bool HasSupplierEmail => !string.IsNullOrWhiteSpace(SupplierEmail);

    public bool HasSupplierPhone => !string.IsNullOrWhiteSpace(SupplierPhone);

    public bool HasSupplierAddress => !string.IsNullOrWhiteSpace(SupplierAddress);

    public string Notes { get; }

    public bool HasNotes => !string.IsNullOrWhiteSpace(Notes);

    public string DateDisplay { get; }

    public string CreatedByLine { get; }

    public string StatusText { get; }

    public string PaymentStatusLabel { get; }

    public string PaymentStatusText { get; }

    public string TotalDisplay { get; }

    public string PaidDisplay { get; }

    public string BalanceDueDisplay { get; }

    public bool HasBalanceDue { get; }

    public bool CanReceive { get; }

    public string PaymentHistoryShowingText { get; }

    public string ItemHistoryShowingText { get; }

    public IReadOnlyList<PurchaseDetailItemViewModel> Items { get; }

    public IReadOnlyList<PurchaseDetailPaymentViewModel> Payments { get; }

    public bool HasPayments => Payments.Count > 0;

    public IBrush StatusBackgroundBrush { get; }

    public IBrush StatusForegroundBrush { get; }

    public IBrush PaymentStatusBackgroundBrush { get; }

    public IBrush PaymentStatusForegroundBrush { get; }

    /// <summary>
    /// Maps known payment-status spellings to fixed labels after trimming, unifying hyphens and
    /// spaces as underscores and lowercasing. For example, "PAID" gives "Paid in Full" and
    /// "part-paid" gives "Partially Paid". Unknown values are humanized from the original input, so
    /// "awaiting_payment" becomes "Awaiting Payment".
    /// </summary>
    private static string ResolvePaymentStatusLabel(string? value)
    {
        var normalized = string.IsNullOrWhiteSpace(value)
            ? "unpaid"
            : value.Trim().Replace('-', '_').Replace(' ', '_').ToLowerInvariant();

        return normalized switch
        {
            "paid" or "paid_in_full" => "Paid in Full",
            "partial" or "partially_paid" or "part_paid" => "Partially Paid",
            _ => Humanize(value, "Unpaid")
        };
    }

    /// <summary>
    /// Lowercases before title-casing because TextInfo.ToTitleCase leaves all-caps words unchanged,
    /// so "IN_TRANSIT" becomes "In Transit" rather than "IN TRANSIT".
    /// </summary>
    private static string Humanize(string? value, string fallback)
    {
        var normalized = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim().Replace('_', ' ').Replace('-', ' ');
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(normalized.ToLowerInvariant());
    }
}

/// <summary>
/// Display row for one purchased item. Blank batch and expiry values show as "-".
/// </summary>
public sealed class PurchaseDetailItemViewModel
{
    public PurchaseDetailItemViewModel(
        PurchaseItemDto item,
        Func<decimal, string> moneyFormatter)
    {
        ProductName = item.ProductName;
        Sku = item.Sku;
        BatchNumber = string.IsNullOrWhiteSpace(item.BatchNumber) ? "-" : item.BatchNumber;
        ExpiryDate = string.IsNullOrWhiteSpace(item.ExpiryDate) ? "-" : item.ExpiryDate;
        // The N2 format in interpolation follows the current culture. Trim drops the trailing
        // space when there is no unit name, so 3 with "box" shows as "3.00 box" in an English
        // culture and as "3.00" without a unit.
        QuantityDisplay = $"{item.Quantity:N2} {item.UnitName}".Trim();
        UnitCostDisplay = moneyFormatter(item.UnitPrice);
        SubtotalDisplay = moneyFormatter(item.Subtotal);
    }

    public string ProductName { get; }

    public string Sku { get; }

    public string BatchNumber { get; }

    public string ExpiryDate { get; }

    public string QuantityDisplay { get; }

    public string UnitCostDisplay { get; }

    public string SubtotalDisplay { get; }
}

/// <summary>
/// Display row for one recorded payment against a purchase.
/// </summary>
public sealed class PurchaseDetailPaymentViewModel
{
    public PurchaseDetailPaymentViewModel(
        PurchasePaymentDto payment,
        Func<decimal, string> moneyFormatter)
    {
        // A missing method defaults to "cash", giving "Cash". The text is not lowercased first, so
        // "bank_transfer" becomes "Bank Transfer" while an all-caps value keeps its capitals.
        Method = CultureInfo.InvariantCulture.TextInfo.ToTitleCase((payment.PaymentMethod ?? "cash").Replace('_', ' '));
        AmountDisplay = moneyFormatter(payment.Amount);
        Reference = string.IsNullOrWhiteSpace(payment.Reference) ? "-" : payment.Reference;
        // Both displays are derived from the payment's creation timestamp, one with time of day
        // and one date-only, and each shows "-" when parsing fails.
        CreatedAtDisplay = DateTimeOffset.TryParse(payment.CreatedAt, out var createdAt)
            ? createdAt.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture)
            : "-";
        DateDisplay = DateTimeOffset.TryParse(payment.CreatedAt, out var paymentDate)
            ? paymentDate.LocalDateTime.ToString("MMM d, yyyy", CultureInfo.InvariantCulture)
            : "-";
    }

    public string Method { get; }

    public string AmountDisplay { get; }

    public string Reference { get; }

    public string CreatedAtDisplay { get; }

    public string DateDisplay { get; }
}

/// <summary>
/// Display row for one supplier in the supplier list. It can also stand for a supplier created
/// offline and still waiting to sync.
/// </summary>
public sealed class SupplierRowViewModel
{
    public SupplierRowViewModel(
        SupplierRowDto supplier,
        Func<decimal, string> moneyFormatter,
        WorkspaceThemePalette palette,
        bool isPendingSync = false,
        string? pendingSyncQueueUuid = null)
    {
        Id = supplier.Id;
        Uuid = supplier.Uuid;
        Name = string.IsNullOrWhiteSpace(supplier.Name) ? "Unnamed supplier" : supplier.Name;
        ContactPerson = supplier.ContactPerson ?? string.Empty;
        Phone = supplier.Phone ?? string.Empty;
        Email = supplier.Email ?? string.Empty;
        Address = supplier.Address ?? string.Empty;
        Balance = supplier.Balance;
        BalanceDisplay = moneyFormatter(Balance);
        CreatedAtIso = supplier.CreatedAt ?? string.Empty;
        // A row counts as pending sync either through the caller's flag or through a status of
        // exactly "pending sync", compared case-insensitively.
        IsPendingSync = isPendingSync || string.Equals(supplier.Status, "pending sync", StringComparison.OrdinalIgnoreCase);
        PendingSyncQueueUuid = pendingSyncQueueUuid;
        // The pending-sync label takes priority over the server status, and a blank status shows
        // as "Active".
        StatusText = IsPendingSync ? "Pending sync" : Humanize(supplier.Status, "Active");
        // "Active" is success, "Inactive" is danger, and anything else, such as "Pending sync" or
        // "Suspended", uses info colours.
        StatusBackgroundBrush = StatusText.Equals("Active", StringComparison.OrdinalIgnoreCase)
            ? palette.SoftSuccessBrush
            : StatusText.Equals("Inactive", StringComparison.OrdinalIgnoreCase)
                ? palette.SoftDangerBrush
                : palette.SoftInfoBrush;
        StatusForegroundBrush = StatusText.Equals("Active", StringComparison.OrdinalIgnoreCase)
            ? palette.SuccessBrush
            : StatusText.Equals("Inactive", StringComparison.OrdinalIgnoreCase)
                ? palette.DangerBrush
                : palette.InfoBrush;
    }

    public int Id { get; }

    public string Uuid { get; }

    public string Name { get; }

    public string ContactPerson { get; }

    public string Phone { get; }

    public string Email { get; }

    public string Address { get; }

    public decimal Balance { get; }

    public string BalanceDisplay { get; }

    public string StatusText { get; }

    public string CreatedAtIso { get; }

    public bool IsPendingSync { get; }

    public string? PendingSyncQueueUuid { get; }

    public bool IsDeleted => false;

    public string ContactDisplay => string.IsNullOrWhiteSpace(ContactPerson) ? "-" : ContactPerson;

    public string PhoneDisplay => string.IsNullOrWhiteSpace(Phone) ? "-" : Phone;

    public string EmailDisplay => string.IsNullOrWhiteSpace(Email) ? "-" : Email;

    public IBrush StatusBackgroundBrush { get; }

    public IBrush StatusForegroundBrush { get; }

    /// <summary>
    /// Same humanizing rule as in PurchaseDetailsViewModel: the value is lowercased before
    /// title-casing so that all-caps input is also converted.
    /// </summary>
    private static string Humanize(string? value, string fallback)
    {
        var normalized = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim().Replace('_', ' ').Replace('-', ' ');
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(normalized.ToLowerInvariant());
    }
}

/// <summary>
/// Mutable form state for the supplier create/edit dialog, with status kept as a lowercase code
/// rather than a display label.
/// </summary>
public sealed class SupplierComposerViewModel : ViewModelBase
{
    private string _name = string.Empty;
    private string _contactPerson = string.Empty;
    private string _phone = string.Empty;
    private string _email = string.Empty;
    private string _address = string.Empty;
    private string _status = "active";

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public string ContactPerson
    {
        get => _contactPerson;
        set => SetProperty(ref _contactPerson, value);
    }

    public string Phone
    {
        get => _phone;
        set => SetProperty(ref _phone, value);
    }

    public string Email
    {
        get => _email;
        set => SetProperty(ref _email, value);
    }

    public string Address
    {
        get => _address;
        set => SetProperty(ref _address, value);
    }

    public string Status
    {
        get => _status;
        // Normalizes on set, so " Inactive " is stored as "inactive" and a blank value falls back
        // to "active".
        set => SetProperty(ref _status, string.IsNullOrWhiteSpace(value) ? "active" : value.Trim().ToLowerInvariant());
    }

    /// <summary>
    /// Copies the row's already-defaulted values, so a row shown as "Unnamed supplier" seeds that
    /// text into the name field.
    /// </summary>
    public void LoadFrom(SupplierRowViewModel supplier)
    {
        Name = supplier.Name;
        ContactPerson = supplier.ContactPerson;
        Phone = supplier.Phone;
        Email = supplier.Email;
        Address = supplier.Address;
        // Reverses the display label into a status code. Every label other than "Inactive",
        // including "Pending sync", becomes "active".
        Status = supplier.StatusText.Equals("Inactive", StringComparison.OrdinalIgnoreCase) ? "inactive" : "active";
    }

    public void Reset()
    {
        Name = string.Empty;
        ContactPerson = string.Empty;
        Phone = string.Empty;
        Email = string.Empty;
        Address = string.Empty;
        Status = "active";
    }
}

/// <summary>
/// Supplier statement screen data, built either from a server envelope with transactions or from a
/// list row with none.
/// </summary>
public sealed class SupplierStatementViewModel
{
    public SupplierStatementViewModel(
        SupplierStatementEnvelope envelope,
        Func<decimal, string> moneyFormatter)
    {
        // Without supplier details in the envelope, Supplier stays null and the heading falls back
        // to "Supplier Statement".
        Supplier = envelope.Supplier is null ? null : new SupplierStatementSupplierViewModel(envelope.Supplier);
        SupplierName = Supplier?.Name ?? "Supplier Statement";
        CurrentBalance = envelope.CurrentBalance;
        CurrentBalanceDisplay = moneyFormatter(CurrentBalance);
        // The running balance starts at zero and is carried through the rows in the order listed.
        var runningBalance = 0m;
        // The local is captured by the lambda and passed by ref to each transaction's constructor.
        // ToList enumerates the sequence in order, so each row sees the value left by the row
        // before it.
        Transactions = envelope.Transactions
            .Select(transaction => new SupplierStatementTransactionViewModel(transaction, moneyFormatter, ref runningBalance))
            .ToList();
    }

    /// <summary>
    /// Used by FromSupplier when only the list row is at hand. The balance comes from the row and
    /// the transaction list is empty.
    /// </summary>
    private SupplierStatementViewModel(SupplierRowViewModel supplier, Func<decimal, string> moneyFormatter)
    {
        Supplier = new SupplierStatementSupplierViewModel(supplier);
        SupplierName = supplier.Name;
        CurrentBalance = supplier.Balance;
        CurrentBalanceDisplay = moneyFormatter(CurrentBalance);
        Transactions = Array.Empty<SupplierStatementTransactionViewModel>();
    }

    public SupplierStatementSupplierViewModel? Supplier { get; }

    public string SupplierName { get; }

    public decimal CurrentBalance { get; }

    public string CurrentBalanceDisplay { get; }

    public IReadOnlyList<SupplierStatementTransactionViewModel> Transactions { get; }

    public bool HasTransactions => Transactions.Count > 0;

    /// <summary>
    /// Only a positive balance is "Outstanding". Zero and negative balances both read "Cleared".
    /// </summary>
    public string BalanceStatusText => CurrentBalance > 0 ? "Outstanding" : "Cleared";

    public static SupplierStatementViewModel FromSupplier(
        SupplierRowViewModel supplier,
        Func<decimal, string> moneyFormatter)
        => new(supplier, moneyFormatter);
}

/// <summary>
/// Supplier contact block shown at the top of a statement.
/// </summary>
public sealed class SupplierStatementSupplierViewModel
{
    /// <summary>
    /// Copies the DTO values exactly as received, with none of the defaults that
    /// SupplierRowViewModel applies.
    /// </summary>
    public SupplierStatementSupplierViewModel(SupplierRowDto supplier)
    {
        Name = supplier.Name;
        ContactPerson = supplier.ContactPerson;
        Phone = supplier.Phone;
        Email = supplier.Email;
        Address = supplier.Address;
    }

    /// <summary>
    /// Copies values that the row has already defaulted, such as "Unnamed supplier" and empty
    /// strings in place of null.
    /// </summary>
    public SupplierStatementSupplierViewModel(SupplierRowViewModel supplier)
    {
        Name = supplier.Name;
        ContactPerson = supplier.ContactPerson;
        Phone = supplier.Phone;
        Email = supplier.Email;
        Address = supplier.Address;
    }

    public string Name { get; }

    public string ContactPerson { get; }

    public string Phone { get; }

    public string Email { get; }

    public string Address { get; }
}
