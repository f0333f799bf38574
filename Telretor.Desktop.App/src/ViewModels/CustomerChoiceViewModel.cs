/*
 * Describes a customer offered for selection and turns optional contact fields and totals into
 * display text with fixed fallbacks. ToString returns DisplayName, so a control that shows the
 * item as text gets the name and the phone.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Telretor.Desktop.App.ViewModels;

public sealed class CustomerChoiceViewModel
{
    public int? Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Phone { get; init; }
    public string TypeText { get; init; } = "Registered";
    public string StatusText { get; init; } = "Active";
    public string? Email { get; init; }
    public string? Address { get; init; }
    public string? PendingSyncQueueUuid { get; init; }
    public int TotalOrders { get; init; }
    public decimal TotalSpent { get; init; }
    public int LoyaltyPoints { get; init; }

    /// <summary>
    /// Example: Name "Corner Shop" with Phone "0800" gives "Corner Shop / 0800"; a blank phone
    /// gives just the name.
    /// </summary>
    public string DisplayName => string.IsNullOrWhiteSpace(Phone)
        ? Name
        : $"{Name} / {Phone}";

    public string PhoneDisplay => string.IsNullOrWhiteSpace(Phone)
        ? "No phone"
        : Phone!;

    public string EmailDisplay => string.IsNullOrWhiteSpace(Email)
        ? string.Empty
        : Email!;

    public string AddressDisplay => string.IsNullOrWhiteSpace(Address)
        ? string.Empty
        : Address!;

    public string OrdersDisplay => TotalOrders.ToString("N0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Unlike OrdersDisplay, this and LoyaltyPointsDisplay format with the current culture.
    /// </summary>
    public string TotalSpentDisplay => $"₦{TotalSpent:N2}";

    public string LoyaltyPointsDisplay => $"{LoyaltyPoints:N0} pts";

    public string Initials
    {
        get
        {
            // RemoveEmptyEntries together with TrimEntries drops blank words, so part[0] always
            // exists. "corner shop ltd" gives "CS", and a blank name gives "CU".
            var initials = Name
                .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Take(2)
                .Select(part => char.ToUpperInvariant(part[0]))
                .ToArray();

            return initials.Length == 0 ? "CU" : new string(initials);
        }
    }

    public override string ToString() => DisplayName;
}
