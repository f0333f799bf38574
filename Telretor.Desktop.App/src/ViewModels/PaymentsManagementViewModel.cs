/*
 * Turns payment API records into read-only display rows, wraps payment parties for selection, and
 * holds the editable state of a payment entry form. PaymentRowViewModel does all its work in the
 * constructor. Raw DTO fields become text with placeholders, a caller-supplied money formatter
 * produces the amount string, and the palette supplies the direction and status brushes, so a row
 * does not change after it is built. PaymentComposerViewModel normalizes its fields on every set
 * and raises change notifications through ViewModelBase. Its Amount is recomputed from AmountText
 * on each read.
 */
using System;
using System.Globalization;
using Avalonia.Media;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// Snapshot of one payment for a list; the pending-sync state comes from the caller's arguments,
/// not from the DTO.
/// </summary>
public sealed class PaymentRowViewModel
{
    public PaymentRowViewModel(
        PaymentRowDto payment,
        Func<decimal, string> moneyFormatter,
        WorkspaceThemePalette palette,
        bool isPendingSync = false,
        string? pendingSyncQueueUuid = null)
    {
        Id = payment.Id;
        Uuid = payment.Uuid;
        Reference = string.IsNullOrWhiteSpace(payment.Reference) ? "-" : payment.Reference;
        SaleReference = payment.SaleReference;
        PurchaseReference = payment.PurchaseReference;
        // A type sent by the server wins when present; otherwise the fallback is chosen from
        // IsIncoming. Both pass through Humanize, so "customer_payment" and the fallback render
        // alike as "Customer Payment".
        TypeText = Humanize(payment.Type, payment.IsIncoming ? "Customer Payment" : "Supplier Payment");
        PartyName = string.IsNullOrWhiteSpace(payment.PartyName) ? "-" : payment.PartyName;
        MethodText = Humanize(payment.PaymentMethod, "Cash");
        Amount = payment.Amount;
        AmountDisplay = moneyFormatter(payment.Amount);
        IsIncoming = payment.IsIncoming;
        IsVoided = payment.IsVoided;
        IsPendingSync = isPendingSync;
        PendingSyncQueueUuid = pendingSyncQueueUuid;
        // A missing or unparseable CreatedAt falls back to the current time, so such rows sort as
        // the newest at the moment they were built and show that time as their date.
        SortDate = DateTimeOffset.TryParse(payment.CreatedAt, out var createdAt)
            ? createdAt
            : DateTimeOffset.UtcNow;
        DateDisplay = SortDate.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture);
        DirectionText = IsIncoming ? "Incoming" : "Outgoing";
        DirectionBackgroundBrush = IsIncoming ? palette.SoftSuccessBrush : palette.SoftDangerBrush;
        DirectionForegroundBrush = IsIncoming ? palette.SuccessBrush : palette.DangerBrush;
        // Pending sync outranks voided: a voided payment still queued for sync shows "Pending
        // sync" with the info brushes. The three status properties must keep this same order of
        // precedence.
        StatusText = IsPendingSync ? "Pending sync" : IsVoided ? "Voided" : "Recorded";
        StatusBackgroundBrush = IsPendingSync ? palette.SoftInfoBrush : IsVoided ? palette.SoftDangerBrush : palette.SoftSuccessBrush;
        StatusForegroundBrush = IsPendingSync ? palette.InfoBrush : IsVoided ? palette.DangerBrush : palette.SuccessBrush;
    }

    public int Id { get; }

    public string? Uuid { get; }

    public string Reference { get; }

    public string? SaleReference { get; }

    public string? PurchaseReference { get; }

    public string TypeText { get; }

    public string PartyName { get; }

    public string MethodText { get; }

    public decimal Amount { get; }

    public string AmountDisplay { get; }

    public bool IsIncoming { get; }

    public bool IsVoided { get; }

    public bool IsPendingSync { get; }

    public string? PendingSyncQueueUuid { get; }

    public DateTimeOffset SortDate { get; }

    public string DateDisplay { get; }

    public string DirectionText { get; }

    public IBrush DirectionBackgroundBrush { get; }

    public IBrush DirectionForegroundBrush { get; }

    public string StatusText { get; }

    public IBrush StatusBackgroundBrush { get; }

    public IBrush StatusForegroundBrush { get; }

    /// <summary>
    /// Trims the value, turns underscores and hyphens into spaces, lowercases it, then title-cases
    /// it with the invariant culture; blank input uses the fallback instead. Example: "
    /// BANK-transfer" becomes "Bank Transfer".
    /// </summary>
    private static string Humanize(string? value, string fallback)
    {
        var source = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        var normalized = source.Replace('_', ' ').Replace('-', ' ');
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(normalized.ToLowerInvariant());
    }
}

public sealed class PaymentPartyViewModel
{
    public PaymentPartyViewModel(PaymentPartyDto party, string type)
        : this(party.Id, party.Name, party.Phone, party.Email, type)
    {
    }

    /// <summary>
    /// A null id maps to 0 and a blank name to "Unknown party"; a null phone or email becomes
    /// empty, so DisplayName can test it.
    /// </summary>
    public PaymentPartyViewModel(int? id, string? name, string? phone, string? email, string type)
    {
        Id = id ?? 0;
        Name = string.IsNullOrWhiteSpace(name) ? "Unknown party" : name;
        Phone = phone ?? string.Empty;
        Email = email ?? string.Empty;
        Type = type;
    }

    public int Id { get; }

    public string Name { get; }

    public string Phone { get; }

    public string Email { get; }

    public string Type { get; }

    /// <summary>
    /// Shows "Name / Phone" only when a phone is present, and just the name otherwise.
    /// </summary>
    public string DisplayName => string.IsNullOrWhiteSpace(Phone) ? Name : $"{Name} / {Phone}";
}

public sealed class PaymentComposerViewModel : ViewModelBase
{
    private string _direction = "receive";
    private PaymentPartyViewModel? _selectedParty;
    private string _amountText = string.Empty;
    private string _paymentMethod = "cash";
    private string _reference = string.Empty;

    public string Direction
    {
        get => _direction;
        // Stored trimmed and lowercase; blank input resets it to "receive", the same default the
        // field starts with.
        set => SetProperty(ref _direction, string.IsNullOrWhiteSpace(value) ? "receive" : value.Trim().ToLowerInvariant());
    }

    public PaymentPartyViewModel? SelectedParty
    {
        get => _selectedParty;
        set => SetProperty(ref _selectedParty, value);
    }

    public string AmountText
    {
        get => _amountText;
        set
        {
            // Amount has no backing field, so its change notification is raised here whenever the
            // text actually changes.
            if (SetProperty(ref _amountText, value))
            {
                RaisePropertyChanged(nameof(Amount));
            }
        }
    }

    /// <summary>
    /// Parsed on each read with the invariant culture and NumberStyles.Number, so "1,250.50" gives
    /// 1250.50. Empty or unparseable text gives 0, and negative values are not clamped.
    /// </summary>
    public decimal Amount
    {
        get
        {
            return decimal.TryParse(
                AmountText,
                NumberStyles.Number,
                CultureInfo.InvariantCulture,
                out var value)
                ? value
                : 0m;
        }
    }

    public string PaymentMethod
    {
        get => _paymentMethod;
        set => SetProperty(ref _paymentMethod, string.IsNullOrWhiteSpace(value) ? "cash" : value.Trim().ToLowerInvariant());
    }

    public string Reference
    {
        get => _reference;
        set => SetProperty(ref _reference, value);
    }

    /// <summary>
    /// Goes through the property setters so each field is normalized and raises notifications; a
    /// blank direction ends up as "receive".
    /// </summary>
    public void Reset(string direction)
    {
        Direction = direction;
        SelectedParty = null;
        AmountText = string.Empty;
        PaymentMethod = "cash";
        Reference = string.Empty;
    }
}
