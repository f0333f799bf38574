/*
 * Holds one cart line. Quantity is the only value that changes after creation, and the line total
 * is recomputed from it on each read.
 */
using System;
using System.Globalization;

namespace Telretor.Desktop.App.ViewModels;

public sealed class CartLineViewModel : ViewModelBase
{
    private decimal _quantity;

    public int ProductId { get; init; }
    public int ProductUnitId { get; init; }
    public string ProductName { get; init; } = string.Empty;
    public string UnitLabel { get; init; } = "pc";
    public decimal UnitPrice { get; init; }

    public decimal Quantity
    {
        get => _quantity;
        set
        {
            // The totals have no backing fields, so they are announced here, and only when
            // SetProperty reports a change.
            if (SetProperty(ref _quantity, value))
            {
                RaisePropertyChanged(nameof(LineTotal));
                RaisePropertyChanged(nameof(LineTotalDisplay));
            }
        }
    }

    public Func<decimal, string>? MoneyFormatter { get; init; }

    public decimal LineTotal => Quantity * UnitPrice;

    /// <summary>
    /// Without a formatter, 3 × 2.50 shows as "7.50".
    /// </summary>
    public string LineTotalDisplay => MoneyFormatter?.Invoke(LineTotal)
        ?? LineTotal.ToString("N2", CultureInfo.InvariantCulture);
}
