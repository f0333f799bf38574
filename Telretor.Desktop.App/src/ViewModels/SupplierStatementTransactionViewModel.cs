using System;
using System.Globalization;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// One display row of a supplier statement; every field is formatted once in the constructor and
/// never changes. It advances the caller's running balance by reference, so construction order
/// decides every balance shown.
/// </summary>
public sealed class SupplierStatementTransactionViewModel
{
    public SupplierStatementTransactionViewModel(
        SupplierStatementTransactionDto transaction,
        Func<decimal, string> moneyFormatter,
        ref decimal runningBalance)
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
        var isDebit = Type.Equals("debit", StringComparison.OrdinalIgnoreCase) || Type.Equals("purchase", StringComparison.OrdinalIgnoreCase);
        var isCredit = Type.Equals("credit", StringComparison.OrdinalIgnoreCase) || Type.Equals("payment", StringComparison.OrdinalIgnoreCase);
        DebitDisplay = isDebit
            ? moneyFormatter(transaction.Amount)
            : "-";
        CreditDisplay = isCredit
            ? moneyFormatter(transaction.Amount)
            : "-";
        // The balance column carries the running balance from row to row, as on the customer
        // statement: a debit or purchase raises it, a credit or payment lowers it.
        runningBalance += isDebit ? transaction.Amount : isCredit ? -transaction.Amount : 0m;
        BalanceDisplay = moneyFormatter(runningBalance);
    }

    public string DateDisplay { get; }

    public string Reference { get; }

    public string Description { get; }

    public string Type { get; }

    public string DebitDisplay { get; }

    public string CreditDisplay { get; }

    public string BalanceDisplay { get; }
}
