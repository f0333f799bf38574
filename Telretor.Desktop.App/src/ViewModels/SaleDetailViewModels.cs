/*
 * Turns sale-detail DTOs into display-ready values. The caller supplies the money formatter, and
 * for the sale header also a theme palette. Each constructor works out every string, flag and
 * brush once. Missing fields get defaults, status text is normalized through Humanize, and the
 * brush chosen for each badge depends on that normalized text. Only HasBalanceDue, CanVoid and
 * CanRecordPayment are worked out on each read, from stored values.
 */
using System;
using System.Globalization;
using Avalonia.Media;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed class SaleDetailsViewModel
{
    public SaleDetailsViewModel(SaleDetailsDto sale, Func<decimal, string> moneyFormatter, WorkspaceThemePalette palette)
    {
        Id = sale.Id;
        InvoiceNumber = sale.InvoiceNumber;
        // A blank CreatedAt is replaced by the current UTC time in round-trip "O" format.
        // DateDisplay below still parses the original value and shows "-" when that fails.
        CreatedAtIso = string.IsNullOrWhiteSpace(sale.CreatedAt) ? DateTimeOffset.UtcNow.ToString("O") : sale.CreatedAt;
        // A parsed value is converted to local time and formatted with the invariant culture as
        // day, abbreviated month, year and 12-hour time.
        DateDisplay = DateTimeOffset.TryParse(sale.CreatedAt, out var parsedDate)
            ? parsedDate.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture)
            : "-";
        CashierName = string.IsNullOrWhiteSpace(sale.UserName) ? "-" : sale.UserName;
        CustomerName = string.IsNullOrWhiteSpace(sale.CustomerName) ? "Walk-in Customer" : sale.CustomerName;
        // Humanize turns "voided" into "Voided", and a blank status into "Completed".
        StatusText = Humanize(sale.Status, "Completed");
        var paymentStatus = Humanize(sale.PaymentStatus, "Paid");
        // The raw values are kept next to the display text, with lowercase defaults, whereas the
        // display text uses title-cased ones.
        PaymentStatusValue = string.IsNullOrWhiteSpace(sale.PaymentStatus) ? "paid" : sale.PaymentStatus;
        PaymentMethodValue = string.IsNullOrWhiteSpace(sale.PaymentMethod) ? "cash" : sale.PaymentMethod;
        PaymentStatusText = $"Payment: {paymentStatus}";
        SubtotalDisplay = moneyFormatter(sale.Subtotal);
        DiscountDisplay = moneyFormatter(sale.DiscountAmount);
        TaxDisplay = moneyFormatter(sale.TaxAmount);
        TotalDisplay = moneyFormatter(sale.TotalAmount);
        PaidDisplay = moneyFormatter(sale.PaidAmount);
        ChangeDisplay = moneyFormatter(sale.ChangeAmount);
        TotalAmount = sale.TotalAmount;
        PaidAmount = sale.PaidAmount;
        // The balance is clamped at zero, so a total of 100 with 120 paid gives 0 rather than -20.
        BalanceDue = Math.Max(0, sale.TotalAmount - sale.PaidAmount);
        BalanceDisplay = moneyFormatter(BalanceDue);
        Notes = sale.Notes ?? string.Empty;
        HasDiscount = sale.DiscountAmount > 0;
        HasChange = sale.ChangeAmount > 0;
        HasNotes = !string.IsNullOrWhiteSpace(Notes);
        // Completed maps to success, Voided to danger, and any other status to warning.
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
        // Paid maps to success, Partial to warning, and any other payment status to danger.
        PaymentStatusBackgroundBrush = paymentStatus.Equals("Paid", StringComparison.OrdinalIgnoreCase)
            ? palette.SoftSuccessBrush
            : paymentStatus.Equals("Partial", StringComparison.OrdinalIgnoreCase)
                ? palette.SoftWarningBrush
                : palette.SoftDangerBrush;
        PaymentStatusForegroundBrush = paymentStatus.Equals("Paid", StringComparison.OrdinalIgnoreCase)
            ? palette.SuccessBrush
            : paymentStatus.Equals("Partial", StringComparison.OrdinalIgnoreCase)
                ? palette.WarningBrush
                : palette.DangerBrush;
    }

    public int Id { get; }
    public string InvoiceNumber { get; }
    public string CreatedAtIso { get; }
    public string DateDisplay { get; }
    public string CashierName { get; }
    public string CustomerName { get; }
    public string StatusText { get; }
    public string PaymentStatusText { get; }
    public string PaymentStatusValue { get; }
    public string PaymentMethodValue { get; }
    public decimal TotalAmount { get; }
    public decimal PaidAmount { get; }
    public decimal BalanceDue { get; }
    public string SubtotalDisplay { get; }
    public string DiscountDisplay { get; }
    public string TaxDisplay { get; }
    public string TotalDisplay { get; }
    public string PaidDisplay { get; }
    public string ChangeDisplay { get; }
    public string BalanceDisplay { get; }
    public string Notes { get; }
    public bool HasDiscount { get; }
    public bool HasChange { get; }
    public bool HasNotes { get; }
    public bool HasBalanceDue => BalanceDue > 0;
    /// <summary>
    /// A sale can be voided only when its status humanizes to Completed.
    /// </summary>
    public bool CanVoid => StatusText.Equals("Completed", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Recording a payment also needs a positive balance, so a completed sale with a total of 100
    /// and 60 paid qualifies.
    /// </summary>
    public bool CanRecordPayment => StatusText.Equals("Completed", StringComparison.OrdinalIgnoreCase) && HasBalanceDue;
    public IBrush StatusBackgroundBrush { get; }
    public IBrush StatusForegroundBrush { get; }
    public IBrush PaymentStatusBackgroundBrush { get; }
    public IBrush PaymentStatusForegroundBrush { get; }

    private static string Humanize(string value, string fallback)
    {
        // A blank value uses the fallback. Otherwise the value is trimmed and hyphens and
        // underscores become spaces. It is then lowercased and title-cased, so " PARTIAL-refund "
        // becomes "Partial Refund".
        var source = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim().Replace('_', ' ').Replace('-', ' ');
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(source.ToLowerInvariant());
    }
}

public sealed class SaleDetailItemViewModel
{
    public SaleDetailItemViewModel(SaleDetailsItemDto item, Func<decimal, string> moneyFormatter)
    {
        ProductName = item.ProductName;
        UnitName = item.UnitName;
        // Quantity always shows four decimals with the invariant separators, so 2.5 becomes
        // "2.5000".
        QuantityDisplay = item.Quantity.ToString("N4", CultureInfo.InvariantCulture);
        PriceDisplay = moneyFormatter(item.UnitPrice);
        TotalDisplay = moneyFormatter(item.TotalPrice);
    }

    public string ProductName { get; }
    public string UnitName { get; }
    public string QuantityDisplay { get; }
    public string PriceDisplay { get; }
    public string TotalDisplay { get; }
}

public sealed class SaleDetailPaymentViewModel
{
    public SaleDetailPaymentViewModel(SaleDetailsPaymentDto payment, Func<decimal, string> moneyFormatter)
    {
        // A blank method shows "Cash", and "bank_transfer" becomes "Bank Transfer". Unlike
        // Humanize, this doesn't trim the value or replace hyphens.
        PaymentMethod = string.IsNullOrWhiteSpace(payment.PaymentMethod)
            ? "Cash"
            : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(payment.PaymentMethod.Replace('_', ' ').ToLowerInvariant());
        AmountDisplay = moneyFormatter(payment.Amount);
        // A null reference becomes an empty string.
        Reference = payment.Reference ?? string.Empty;
    }

    public string PaymentMethod { get; }
    public string AmountDisplay { get; }
    public string Reference { get; }
}
