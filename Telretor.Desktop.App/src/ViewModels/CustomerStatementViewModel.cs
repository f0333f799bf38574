/*
 * Builds a read-only customer statement from a server envelope. Contact fields get placeholder
 * text, the current balance is formatted, and each transaction becomes a row carrying a running
 * balance. The public constructor passes one running balance by ref through every row in envelope
 * order, so each row's balance includes all earlier rows. Empty builds a statement from a selected
 * customer alone, with a zero balance and no rows.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed class CustomerStatementViewModel
{
    public CustomerStatementViewModel(CustomerStatementEnvelope envelope, Func<decimal, string> moneyFormatter)
    {
        var customer = envelope.Customer ?? new PosCustomerDto { Name = "Customer" };

        CustomerName = string.IsNullOrWhiteSpace(customer.Name) ? "Customer" : customer.Name;
        PhoneDisplay = string.IsNullOrWhiteSpace(customer.Phone) ? "No phone" : customer.Phone!;
        EmailDisplay = string.IsNullOrWhiteSpace(customer.Email) ? "No email" : customer.Email!;
        AddressDisplay = string.IsNullOrWhiteSpace(customer.Address) ? "No address" : customer.Address!;
        CurrentBalanceDisplay = moneyFormatter(envelope.CurrentBalance);
        // Zero and negative balances both read "Cleared / Advance"; only a positive balance is
        // outstanding.
        BalanceStatus = envelope.CurrentBalance > 0 ? "Outstanding" : "Cleared / Advance";
        // An unparsable or missing timestamp shows "Just now" instead of failing.
        GeneratedDisplay = DateTimeOffset.TryParse(envelope.GeneratedAt, out var generated)
            ? generated.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture)
            : "Just now";

        // The running balance starts at zero and does not depend on envelope.CurrentBalance, so
        // the last row's balance need not equal it.
        var runningBalance = 0m;
        foreach (var transaction in envelope.Transactions)
        {
            var row = new CustomerStatementRowViewModel(transaction, moneyFormatter, ref runningBalance);
            Transactions.Add(row);
        }
    }

    /// <summary>
    /// Only Empty calls this. It reuses the customer's display fallbacks and replaces a blank email
    /// or address with the statement's own placeholders.
    /// </summary>
    private CustomerStatementViewModel(CustomerChoiceViewModel customer, Func<decimal, string> moneyFormatter)
    {
        CustomerName = customer.Name;
        PhoneDisplay = customer.PhoneDisplay;
        EmailDisplay = string.IsNullOrWhiteSpace(customer.EmailDisplay) ? "No email" : customer.EmailDisplay;
        AddressDisplay = string.IsNullOrWhiteSpace(customer.AddressDisplay) ? "No address" : customer.AddressDisplay;
        CurrentBalanceDisplay = moneyFormatter(0m);
        BalanceStatus = "Cleared / Advance";
        GeneratedDisplay = "Unavailable";
    }

    public string CustomerName { get; }
    public string PhoneDisplay { get; }
    public string EmailDisplay { get; }
    public string AddressDisplay { get; }
    public string CurrentBalanceDisplay { get; }
    public string BalanceStatus { get; }
    public string GeneratedDisplay { get; }
    public ObservableCollection<CustomerStatementRowViewModel> Transactions { get; } = new();

    public static CustomerStatementViewModel Empty(CustomerChoiceViewModel customer, Func<decimal, string> moneyFormatter)
        => new(customer, moneyFormatter);
}

public sealed class CustomerStatementRowViewModel
{
    public CustomerStatementRowViewModel(CustomerStatementTransactionDto transaction, Func<decimal, string> moneyFormatter, ref decimal runningBalance)
    {
        DateDisplay = DateTimeOffset.TryParse(transaction.Date, out var date)
            ? date.LocalDateTime.ToString("dd MMM yyyy hh:mm tt", CultureInfo.InvariantCulture)
            : "-";
        Reference = string.IsNullOrWhiteSpace(transaction.Reference) ? "-" : transaction.Reference;
        Description = string.IsNullOrWhiteSpace(transaction.Description) ? "-" : transaction.Description;

        // A type that contains "payment" or "credit", in any case, counts as a credit; every other
        // type is a debit.
        var isCredit = transaction.Type.Contains("payment", StringComparison.OrdinalIgnoreCase)
            || transaction.Type.Contains("credit", StringComparison.OrdinalIgnoreCase);

        DebitAmount = isCredit ? 0m : transaction.Amount;
        CreditAmount = isCredit ? transaction.Amount : 0m;
        // Example: a 500 sale and then a 200 payment give balances of 500 and 300. The caller's
        // variable keeps the total for the next row.
        runningBalance += DebitAmount - CreditAmount;

        // Zero or negative amounts show "-" instead of a formatted value.
        DebitDisplay = DebitAmount <= 0 ? "-" : moneyFormatter(DebitAmount);
        CreditDisplay = CreditAmount <= 0 ? "-" : moneyFormatter(CreditAmount);
        BalanceDisplay = moneyFormatter(runningBalance);
    }

    public string DateDisplay { get; }
    public string Reference { get; }
    public string Description { get; }
    public decimal DebitAmount { get; }
    public decimal CreditAmount { get; }
    public string DebitDisplay { get; }
    public string CreditDisplay { get; }
    public string BalanceDisplay { get; }
}
