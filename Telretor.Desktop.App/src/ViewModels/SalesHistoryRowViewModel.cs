/*
 * Builds one immutable row of the sales history list from a sale DTO, computing the balance, the
 * display strings and the status brushes once in the constructor. Money text comes from the
 * caller's formatter and colors from the palette. The local flags decide which actions the row
 * offers. The Can* properties build on each other, so recording a payment needs every condition
 * for voiding plus an open balance.
 */
using System;
using System.Globalization;
using Avalonia.Media;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed class SalesHistoryRowViewModel
{
    public SalesHistoryRowViewModel(
        SalesHistoryRowDto sale,
        Func<decimal, string> moneyFormatter,
        WorkspaceThemePalette palette,
        bool isLocalPending = false,
        bool isLocalCached = false)
    {
        IsLocalPending = isLocalPending;
        IsLocalCached = isLocalCached;
        Id = sale.Id;
        InvoiceNumber = sale.InvoiceNumber;
        CustomerName = string.IsNullOrWhiteSpace(sale.CustomerName) ? "Walk-in Customer" : sale.CustomerName;
        CashierName = string.IsNullOrWhiteSpace(sale.UserName) ? "-" : sale.UserName;
        ItemCount = sale.ItemCount;
        TotalAmount = sale.TotalAmount;
        PaidAmount = sale.PaidAmount;
        ProfitAmount = sale.ProfitAmount;
        // Overpayment clamps to zero: a total of 100 with 120 paid gives 0, so HasBalanceDue and
        // CanRecordPayment stay false.
        BalanceDue = Math.Max(0, TotalAmount - PaidAmount);
        StatusText = Humanize(sale.Status, "Completed");
        PaymentStatusText = Humanize(sale.PaymentStatus, "Paid");
        PaymentMethod = Humanize(sale.PaymentMethod, "Cash");
        // An unparseable date becomes MinValue, which DateDisplay then treats as unknown and shows
        // as "-".
        CreatedAt = DateTimeOffset.TryParse(sale.CreatedAt, out var createdAt) ? createdAt : DateTimeOffset.MinValue;
        DateDisplay = CreatedAt == DateTimeOffset.MinValue
            ? "-"
            : CreatedAt.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture);
        TotalDisplay = moneyFormatter(TotalAmount);
        PaidDisplay = moneyFormatter(PaidAmount);
        ProfitDisplay = moneyFormatter(ProfitAmount);
        BalanceDisplay = moneyFormatter(BalanceDue);
        DueDisplay = $"DUE: {BalanceDisplay}";
        // The brushes compare the humanized text, not the raw status, so "completed" matches
        // "Completed". Any status other than completed or voided gets the warning colors.
        StatusBackgroundBrush = StatusText.Equals("Completed", StringComparison.OrdinalIgnoreCase)
            ? palette.SoftSuccessBrush
            : StatusText.Equals("Voided", StringComparison.OrdinalIgnoreCase)
                ? palette.SoftDangerBrush
                : palette.SoftWarningBrush;
        StatusForegroundBrush = StatusText.Equals("Completed", StringComparison.OrdinalIgnoreCase)
            ? palette.SuccessBrush
            : StatusText.Equals("Voided", StringComparison.OrdinalIgnoreCase)
                ? palette.DangerBrush
                : palette.WarningBrush;
        // Only "Paid" and "Partial" get the success and warning colors. Anything else falls to
        // danger, such as "unpaid", or "partially_paid", which is humanized to "Partially Paid".
        PaymentStatusBackgroundBrush = PaymentStatusText.Equals("Paid", StringComparison.OrdinalIgnoreCase)
            ? palette.SoftSuccessBrush
            : PaymentStatusText.Equals("Partial", StringComparison.OrdinalIgnoreCase)
                ? palette.SoftWarningBrush
                : palette.SoftDangerBrush;
        PaymentStatusForegroundBrush = PaymentStatusText.Equals("Paid", StringComparison.OrdinalIgnoreCase)
            ? palette.SuccessBrush
            : PaymentStatusText.Equals("Partial", StringComparison.OrdinalIgnoreCase)
                ? palette.WarningBrush
                : palette.DangerBrush;
    }

    public int Id { get; }

    public string InvoiceNumber { get; }

    public DateTimeOffset CreatedAt { get; }

    public string DateDisplay { get; }

    public string CustomerName { get; }

    public string CashierName { get; }

    public decimal ItemCount { get; }

    /// <summary>
    /// Formats with thousands separators and no decimals, so a fractional count is rounded for
    /// display.
    /// </summary>
    public string ItemCountDisplay => ItemCount.ToString("N0", CultureInfo.InvariantCulture);

    public decimal TotalAmount { get; }

    public decimal PaidAmount { get; }

    public decimal ProfitAmount { get; }

    public decimal BalanceDue { get; }

    public string TotalDisplay { get; }

    public string PaidDisplay { get; }

    public string ProfitDisplay { get; }

    public string BalanceDisplay { get; }

    public string DueDisplay { get; }

    public string PaymentMethod { get; }

    public string StatusText { get; }

    public string PaymentStatusText { get; }

    public bool IsLocalPending { get; }

    public bool IsLocalCached { get; }

    /// <summary>
    /// True for any row held locally, whether it is still pending upload or only cached.
    /// </summary>
    public bool IsLocalOnly => IsLocalPending || IsLocalCached;

    /// <summary>
    /// Pending local sales and rows without a positive server Id offer no actions; cached rows that
    /// have a real Id still do.
    /// </summary>
    public bool CanOpenActions => !IsLocalPending && Id > 0;

    /// <summary>
    /// Only completed sales can be voided, on top of the CanOpenActions conditions.
    /// </summary>
    public bool CanVoid =>
        CanOpenActions &&
        StatusText.Equals("Completed", StringComparison.OrdinalIgnoreCase);

    public bool HasBalanceDue => BalanceDue > 0m;

    public bool CanRecordPayment => CanVoid && HasBalanceDue;

    public IBrush StatusBackgroundBrush { get; }

    public IBrush StatusForegroundBrush { get; }

    public IBrush PaymentStatusBackgroundBrush { get; }

    public IBrush PaymentStatusForegroundBrush { get; }

    /// <summary>
    /// Same normalization as the other rows: "credit_card" becomes "Credit Card", and blank input
    /// uses the fallback.
    /// </summary>
    private static string Humanize(string? value, string fallback)
    {
        var source = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        var normalized = source.Replace('_', ' ').Replace('-', ' ');
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(normalized.ToLowerInvariant());
    }
}
