/*
 * Converts one inventory history record into fixed display text: an invariant-culture local date,
 * a humanized adjustment type, quantities to two decimals, and placeholders for a missing reason
 * or user.
 */
using System;
using System.Globalization;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed class InventoryHistoryRowViewModel
{
    public InventoryHistoryRowViewModel(InventoryHistoryDto history)
    {
        // An unparsable date shows "-".
        DateDisplay = DateTimeOffset.TryParse(history.CreatedAt, out var date)
            ? date.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture)
            : "-";
        TypeDisplay = Humanize(history.AdjustmentType);
        QuantityDisplay = history.Quantity.ToString("N2", CultureInfo.InvariantCulture);
        PreviousQuantityDisplay = history.PreviousQuantity.ToString("N2", CultureInfo.InvariantCulture);
        NewQuantityDisplay = history.NewQuantity.ToString("N2", CultureInfo.InvariantCulture);
        Reason = string.IsNullOrWhiteSpace(history.Reason) ? "-" : history.Reason;
        UserName = string.IsNullOrWhiteSpace(history.UserName) ? "System" : history.UserName;
    }

    public string DateDisplay { get; }
    public string TypeDisplay { get; }
    public string QuantityDisplay { get; }
    public string PreviousQuantityDisplay { get; }
    public string NewQuantityDisplay { get; }
    public string Reason { get; }
    public string UserName { get; }

    private static string Humanize(string value)
    {
        // Example: "stock_in" and "STOCK-IN" both give "Stock In"; a blank type gives
        // "Adjustment".
        var normalized = string.IsNullOrWhiteSpace(value)
            ? "Adjustment"
            : value.Trim().Replace('_', ' ').Replace('-', ' ');
        // Lowercasing comes first because ToTitleCase leaves words that are entirely uppercase
        // unchanged.
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(normalized.ToLowerInvariant());
    }
}
