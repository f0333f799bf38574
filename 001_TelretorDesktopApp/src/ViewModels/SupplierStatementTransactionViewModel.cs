using System;
using System.Globalization;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// One display row of a supplier statement; every field is formatted once in the constructor and
/// never changes.
/// </summary>
public sealed class SupplierStatementTransactionViewModel
{
    public SupplierStatementTransactionViewModel(
        SupplierStatementTransactionDto transaction,
        Func<decimal, string> moneyFormatter)
    {
        // An unparseable date string is shown as given rather than dropped, so the row never shows
        // a blank date.
        DateDisplay = DateTimeOffset.TryParse(transaction.Date, out var date)
            ? date.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture)
            : transaction.Date;
        Reference = string.IsNullOrWhiteSpace(transaction.Reference)
            ? "-"
            : transaction.Reference;
        Description = string.IsNullOrWhiteSpace(transaction.Description)
            ? "-"
            : transaction.Description;
        // A missing type counts as a debit, and the value is lowercased so the checks below see
        // one spelling.
        Type = string.IsNullOrWhiteSpace(transaction.Type)
            ? "debit"
            : transaction.Type.Trim().ToLowerInvariant();

        // Only debit or purchase fills this column and only credit or payment fills the next; any
        // other type leaves both as "-".
        DebitDisplay = Type.Equals("debit", StringComparison.OrdinalIgnoreCase) || Type.Equals("purchase", StringComparison.OrdinalIgnoreCase)
            ? moneyFormatter(transaction.Amount)
            : "-";
        CreditDisplay = Type.Equals("credit", StringComparison.OrdinalIgnoreCase) || Type.Equals("payment", StringComparison.OrdinalIgnoreCase)
            ? moneyFormatter(transaction.Amount)
            : "-";
        // The balance column shows this entry's own amount, whatever its type.
        BalanceDisplay = moneyFormatter(transaction.Amount);
    }

    public string DateDisplay { get; }

    public string Reference { get; }

    public string Description { get; }

    public string Type { get; }

    public string DebitDisplay { get; }

    public string CreditDisplay { get; }

    public string BalanceDisplay { get; }
}
