/*
 * Builds a uniform row for the pending-sync list from either an offline sale or a queued change.
 * Each row has a reference, type, detail, amount, status and last-updated time. FromOfflineSale
 * maps record fields directly, while FromQueuedMutation starts from defaults and refines them from
 * the JSON payload. In both, a default UpdatedAt falls back to CreatedAt, and text goes through
 * Humanize to become a title-cased label.
 */
using System;
using System.Globalization;
using System.Text.Json;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed class PendingSyncItemViewModel
{
    private PendingSyncItemViewModel(
        string reference,
        string type,
        string detail,
        string amountDisplay,
        string statusText,
        DateTimeOffset updatedAt)
    {
        Reference = reference;
        Type = type;
        Detail = detail;
        AmountDisplay = amountDisplay;
        StatusText = statusText;
        UpdatedAt = updatedAt;
        // The display time is fixed at construction, in invariant-culture format and in the
        // machine's local time zone.
        UpdatedAtDisplay = updatedAt.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture);
    }

    public string Reference { get; }
    public string Type { get; }
    public string Detail { get; }
    public string AmountDisplay { get; }
    public string StatusText { get; }
    public DateTimeOffset UpdatedAt { get; }
    public string UpdatedAtDisplay { get; }

    public static PendingSyncItemViewModel FromOfflineSale(OfflineSaleRecord sale, Func<decimal, string> moneyFormatter)
        => new(
            sale.LocalReference,
            "Offline sale",
            $"{Fallback(sale.CustomerName, "Walk-in Customer")} / {Humanize(sale.PaymentMethod, "Cash")}",
            moneyFormatter(sale.TotalAmount),
            Humanize(sale.Status, "Pending"),
            sale.UpdatedAt == default ? sale.CreatedAt : sale.UpdatedAt);

    public static PendingSyncItemViewModel FromQueuedMutation(QueuedSyncMutationRecord mutation, Func<decimal, string> moneyFormatter)
    {
        // These defaults hold when the payload lacks a field: the entity UUID as the reference,
        // "-" as the amount, and the humanized operation as the detail.
        var reference = mutation.EntityUuid;
        var amount = "-";
        var detail = Humanize(mutation.Operation, "Queued change");

        try
        {
            // Example: operation "create" with payload
            // {"displayLabel":"PO-7","request":{"amount":250,"method":"bank_transfer"}} gives
            // reference "PO-7", the formatted 250, and detail "Create / Bank Transfer".
            using var document = JsonDocument.Parse(mutation.PayloadJson);
            var root = document.RootElement;

            if (TryGetString(root, "displayLabel", out var displayLabel))
            {
                reference = displayLabel;
            }

            if (root.TryGetProperty("request", out var request))
            {
                if (TryGetDecimal(request, "amount", out var requestAmount))
                {
                    amount = moneyFormatter(requestAmount);
                }

                // A method takes precedence over a name, and the name is appended as written,
                // without humanizing.
                if (TryGetString(request, "method", out var method))
                {
                    // TryGetString succeeds only on non-blank text, so the fallback passed to
                    // Humanize is never used here.
                    detail = $"{detail} / {Humanize(method, method)}";
                }
                else if (TryGetString(request, "name", out var name))
                {
                    detail = $"{detail} / {name}";
                }
            }
        }
        catch
        {
            // Keep the raw queue entry usable even if payload preview parsing fails.
        }

        return new PendingSyncItemViewModel(
            reference,
            Humanize(mutation.EntityType, "Queued change"),
            detail,
            amount,
            Humanize(mutation.Status, "Pending"),
            mutation.UpdatedAt == default ? mutation.CreatedAt : mutation.UpdatedAt);
    }

    private static bool TryGetString(JsonElement element, string propertyName, out string value)
    {
        value = string.Empty;
        // Missing properties, non-string values and blank or whitespace-only strings all report
        // false; on success the trimmed text is returned.
        if (!element.TryGetProperty(propertyName, out var property) || property.ValueKind != JsonValueKind.String)
        {
            return false;
        }

        value = property.GetString()?.Trim() ?? string.Empty;
        return !string.IsNullOrWhiteSpace(value);
    }

    private static bool TryGetDecimal(JsonElement element, string propertyName, out decimal value)
    {
        value = default;
        // Returns false when the property is absent.
        return element.TryGetProperty(propertyName, out var property) && property.TryGetDecimal(out value);
    }

    private static string Fallback(string? value, string fallback)
        => string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();

    private static string? TrimToNull(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static string Humanize(string? value, string fallback)
    {
        // Example: "payment.recorded" gives "Payment Recorded". Unlike
        // InventoryHistoryRowViewModel's Humanize, dots also become spaces.
        var normalized = string.IsNullOrWhiteSpace(value)
            ? fallback
            : value.Trim().Replace('_', ' ').Replace('-', ' ').Replace('.', ' ');
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(normalized.ToLowerInvariant());
    }
}
