/*
 * Turns one purchase record into a table row with display text, a derived balance, a sort date and
 * status brushes from the theme palette. A row flagged as pending sync always shows "Pending sync"
 * as its status with info brushes, whatever the record's own status is. CanReceive and
 * CanRecordPayment are computed from the stored status text and balance.
 */
using System;
using System.Globalization;
using Avalonia.Media;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed class PurchaseRowViewModel
{
    public PurchaseRowViewModel(
        PurchaseRowDto purchase,
        Func<decimal, string> moneyFormatter,
        WorkspaceThemePalette palette,
        bool isPendingSync = false,
        string? pendingSyncQueueUuid = null)
    {
        IsPendingSync = isPendingSync;
        PendingSyncQueueUuid = pendingSyncQueueUuid;
        Id = purchase.Id;
        Reference = string.IsNullOrWhiteSpace(purchase.Reference) ? "-" : purchase.Reference;
        SupplierName = string.IsNullOrWhiteSpace(purchase.SupplierName) ? "Unknown supplier" : purchase.SupplierName;
        UserName = string.IsNullOrWhiteSpace(purchase.UserName) ? "-" : purchase.UserName;
        TotalAmount = purchase.TotalAmount;
        PaidAmount = purchase.PaidAmount;
        // A positive server balance is used as it is; otherwise the balance is total minus paid,
        // clamped at zero. Example: total 100, paid 30 and balance 0 give 70, while paid 120 gives
        // 0.
        BalanceDue = Math.Max(0m, purchase.BalanceDue > 0 ? purchase.BalanceDue : purchase.TotalAmount - purchase.PaidAmount);
        PaymentStrategy = string.IsNullOrWhiteSpace(purchase.PaymentStrategy) ? "Pay later" : purchase.PaymentStrategy;
        PaymentStatusText = Humanize(purchase.PaymentStatus, "Unpaid");
        StatusText = IsPendingSync ? "Pending sync" : Humanize(purchase.Status, "Pending");
        // Date is tried first, then CreatedAt. If neither parses, MinValue marks the row as
        // undated, is the smallest possible sort value, and shows "-".
        SortDate = DateTimeOffset.TryParse(purchase.Date, out var date)
            ? date
            : DateTimeOffset.TryParse(purchase.CreatedAt, out var created)
                ? created
                : DateTimeOffset.MinValue;
        DateDisplay = SortDate == DateTimeOffset.MinValue
            ? "-"
            : SortDate.LocalDateTime.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
        TotalDisplay = moneyFormatter(TotalAmount);
        PaidDisplay = moneyFormatter(PaidAmount);
        BalanceDueDisplay = moneyFormatter(BalanceDue);
        // Status brushes: Received is success, Cancelled is danger, pending sync is info, and any
        // other status is warning.
        StatusBackgroundBrush = StatusText.Equals("Received", StringComparison.OrdinalIgnoreCase) ? palette.SoftSuccessBrush :
            StatusText.Equals("Cancelled", StringComparison.OrdinalIgnoreCase) ? palette.SoftDangerBrush :
            IsPendingSync ? palette.SoftInfoBrush : palette.SoftWarningBrush;
        StatusForegroundBrush = StatusText.Equals("Received", StringComparison.OrdinalIgnoreCase) ? palette.SuccessBrush :
            StatusText.Equals("Cancelled", StringComparison.OrdinalIgnoreCase) ? palette.DangerBrush :
            IsPendingSync ? palette.InfoBrush : palette.WarningBrush;
        // Payment brushes: Paid is success, Partial is warning, and everything else, including the
        // "Unpaid" fallback, is danger.
        PaymentStatusBackgroundBrush = PaymentStatusText.Equals("Paid", StringComparison.OrdinalIgnoreCase) ? palette.SoftSuccessBrush :
            PaymentStatusText.Equals("Partial", StringComparison.OrdinalIgnoreCase) ? palette.SoftWarningBrush : palette.SoftDangerBrush;
        PaymentStatusForegroundBrush = PaymentStatusText.Equals("Paid", StringComparison.OrdinalIgnoreCase) ? palette.SuccessBrush :
            PaymentStatusText.Equals("Partial", StringComparison.OrdinalIgnoreCase) ? palette.WarningBrush : palette.DangerBrush;
    }

    public int Id { get; }
    public string Reference { get; }
    public DateTimeOffset SortDate { get; }
    public string DateDisplay { get; }
    public string SupplierName { get; }
    public string UserName { get; }
    public decimal TotalAmount { get; }
    public decimal PaidAmount { get; }
    public decimal BalanceDue { get; }
    public string TotalDisplay { get; }
    public string PaidDisplay { get; }
    public string BalanceDueDisplay { get; }
    public string PaymentStrategy { get; }
    public string PaymentStatusText { get; }
    public string StatusText { get; }
    public bool IsPendingSync { get; }
    public string? PendingSyncQueueUuid { get; }
    /// <summary>
    /// The comparison ignores case, so the "Pending sync" text set for pending rows matches
    /// "Pending Sync".
    /// </summary>
    public bool CanReceive => StatusText.Equals("Pending", StringComparison.OrdinalIgnoreCase) ||
                              StatusText.Equals("Pending Sync", StringComparison.OrdinalIgnoreCase);
    public bool CanRecordPayment => BalanceDue > 0;
    public IBrush StatusBackgroundBrush { get; }
    public IBrush StatusForegroundBrush { get; }
    public IBrush PaymentStatusBackgroundBrush { get; }
    public IBrush PaymentStatusForegroundBrush { get; }

    /// <summary>
    /// Example: "RECEIVED" gives "Received", which matches the brush checks; lowercasing first lets
    /// ToTitleCase change all-caps input.
    /// </summary>
    private static string Humanize(string value, string fallback)
    {
        var normalized = string.IsNullOrWhiteSpace(value)
            ? fallback
            : value.Trim().Replace('_', ' ').Replace('-', ' ');
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(normalized.ToLowerInvariant());
    }
}
