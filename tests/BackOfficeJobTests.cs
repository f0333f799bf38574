using Avalonia.Headless.XUnit;
using Telretor.Desktop.App.ViewModels;
using Xunit;
using Xunit.Abstractions;

namespace Telretor.Desktop.Tests;

public sealed class BackOfficeJobTests
{
    private readonly ITestOutputHelper _output;

    public BackOfficeJobTests(ITestOutputHelper output) => _output = output;

    [AvaloniaFact]
    public async Task Probe()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        foreach (var key in new[] { "sales_history", "purchases", "suppliers", "expenses", "payments", "transfers" })
        {
            Open(workspace, key);
            await Task.Delay(1500);
            _output.WriteLine($"{key}: busy={workspace.IsBusy} status={workspace.StatusMessage} note={workspace.NotificationTitle}/{workspace.NotificationMessage}");
        }
        _output.WriteLine($"sales {workspace.SalesHistoryRows.Count}/{workspace.FilteredSalesHistoryRows.Count} purch {workspace.PurchaseRows.Count}/{workspace.FilteredPurchaseRows.Count} supp {workspace.SupplierRows.Count}/{workspace.FilteredSupplierRows.Count} exp {workspace.ExpenseRows.Count}/{workspace.FilteredExpenseRows.Count} pay {workspace.PaymentRows.Count}/{workspace.FilteredPaymentRows.Count} tr {workspace.TransferRows.Count}/{workspace.FilteredTransferRows.Count}");
    }

    private static void Open(WorkspaceScreenViewModel workspace, string key)
        => workspace.SelectModuleCommand.Execute(workspace.NavigationSections.SelectMany(section => section.Items).Single(item => item.Key == key));
}
