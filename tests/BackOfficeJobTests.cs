/*
 * Drives each back-office screen of the signed-in workspace view model the way a user would: it
 * sets properties, executes commands and then polls with TestHarness.UntilAsync until the
 * asynchronous reload settles. Each test starts its own harness and signs in, so no state carries
 * over between tests, and every test begins from the same seeded data, whose row counts it checks
 * first. Where the screen alone cannot prove an effect, a test calls the back-office API directly
 * over HTTP through harness.StandIn and compares stock quantities or records before and after.
 * Refusal tests check both the notification text and that nothing changed on the server.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Telretor.Desktop.App.ViewModels;
using Telretor.Desktop.Core.Models.Api;
using Xunit;

namespace Telretor.Desktop.Tests;

/// <summary>
/// Sales history, purchases, suppliers, expenses, payments and transfers, driven through the
/// workspace screen against the back-office stand-in.
/// </summary>
public sealed class BackOfficeJobTests
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading, matching the JSON
    /// the back-office routes send and expect.
    /// </summary>
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// AvaloniaFact runs the test on the Avalonia headless UI thread, so commands and property
    /// setters run on the thread the view model expects.
    /// </summary>
    [AvaloniaFact]
    public async Task Sales_history_filters_pages_opens_details_takes_a_payment_voids_and_exports()
    {
        // await using disposes the harness when the test ends, even when an assertion throws, so
        // each test gets fresh data.
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        // The HttpClient reaches the back-office API directly, beside the screen, so the test can
        // post sales and read stock without going through the view model.
        using var stub = harness.StandIn(workspace);
        // Product 3 in branch 1 is looked up first because each sale line needs its ProductUnitId
        // and SellingPrice; Single throws if the product is missing.
        var juice = (await StockListAsync(stub, 1)).Single(product => product.Id == 3);
        // Five cash sales, each paid in full at the selling price, push the history past one page
        // of ten.
        for (var i = 0; i < 5; i++)
        {
            (await stub.PostAsJsonAsync("api/v1/pos/sale", new PosSaleRequest
            {
                BranchId = 1,
                Items = [new PosSaleLineRequest { ProductId = juice.Id, ProductUnitId = juice.ProductUnitId, Quantity = 1m }],
                PaymentMethod = "cash",
                PaidAmount = juice.SellingPrice
            }, Web)).EnsureSuccessStatusCode();
        }

        // Nothing is loaded until the module is selected, so every count below waits on
        // UntilAsync.
        TestHarness.SelectModule(workspace, "sales_history");
        // 11 rows means the five sales just posted plus the rows already in the history, all on
        // one page at the default page size.
        await TestHarness.UntilAsync(() => workspace.SalesHistoryRows.Count == 11);
        // Changing the page size reloads on its own; with 11 rows and 10 per page there are
        // ceil(11 / 10) = 2 pages, the first holding 10.
        workspace.SelectedSalesPageSizeOption = workspace.SalesPageSizeOptions.Single(option => option.Value == "10");
        await TestHarness.UntilAsync(() => workspace.SalesHistoryTotalPages == 2 && workspace.SalesHistoryRows.Count == 10);
        // Page 2 then holds the one row left over: 11 − 10 = 1.
        workspace.NextSalesHistoryPageCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.SalesHistoryPageLabel == "2" && workspace.SalesHistoryRows.Count == 1);

        // Setting the search text alone does not reload; the filter command applies it and returns
        // to page 1.
        workspace.SalesHistorySearchText = "Corner Cafe";
        workspace.FilterSalesHistoryCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.SalesHistoryPageLabel == "1" && workspace.SalesHistoryRows.Count == 1);
        // The only match is a credit sale with an open balance, which is why CanRecordPayment is
        // true and the payment steps below can run.
        var credit = workspace.SalesHistoryRows[0];
        Assert.Equal("Corner Cafe Ltd", credit.CustomerName);
        Assert.True(credit.CanRecordPayment);

        // Opening details loads the sale from the server, so the test waits for IsSaleDetailsOpen
        // before reading its invoice and lines.
        workspace.ViewSaleHistoryCommand.Execute(credit);
        await TestHarness.UntilAsync(() => workspace.IsSaleDetailsOpen);
        Assert.Equal(credit.InvoiceNumber, workspace.ActiveSaleDetails!.InvoiceNumber);
        Assert.Single(workspace.SaleDetailItems);

        // With a null parameter the command acts on the open sale; it only shows the dialog, and
        // no request is made until confirmation.
        workspace.RecordSalePaymentCommand.Execute(null);
        Assert.True(workspace.ShowRecordSalePaymentDialog);
        workspace.RecordPaymentAmountText = "10";
        workspace.ConfirmRecordSalePaymentCommand.Execute(null);
        // Both conditions are awaited because the dialog closes only after the server accepts the
        // payment and the details reload.
        await TestHarness.UntilAsync(() => workspace.ActiveSaleDetails?.PaidAmount == 10m && !workspace.ShowRecordSalePaymentDialog);
        // The balance falls by exactly the amount paid: total − 10.
        Assert.Equal(credit.TotalAmount - 10m, workspace.ActiveSaleDetails!.BalanceDue);
        Assert.Single(workspace.SaleDetailPayments);

        // Stock of product 2 in branch 1 is read from the server before the void so the change can
        // be measured.
        var stockBefore = await StockAsync(stub, 2, 1);
        // Voiding needs two steps; the first only shows ShowVoidSaleConfirmation and changes
        // nothing.
        workspace.VoidActiveSaleCommand.Execute(null);
        Assert.True(workspace.ShowVoidSaleConfirmation);
        workspace.ConfirmVoidSaleCommand.Execute(null);
        // IsBusy is awaited as well as the status so that the history list has reloaded before its
        // row is checked.
        await TestHarness.UntilAsync(() => workspace.ActiveSaleDetails?.StatusText == "Voided" && !workspace.IsBusy);
        // The void returns stock to the branch, checked as a rise of exactly 24 in product 2 at
        // branch 1.
        Assert.Equal(stockBefore + 24m, await StockAsync(stub, 2, 1));
        Assert.Equal("Voided", workspace.SalesHistoryRows.Single(row => row.Id == credit.Id).StatusText);

        // Going back to the list keeps the search filter, so the export below covers only the
        // filtered rows.
        workspace.BackToSalesHistoryCommand.Execute(null);
        workspace.ExportSalesHistoryCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.NotificationTitle == "Export complete");
        // The file path is cut from the notice: everything after the fixed prefix, minus the last
        // character of the message.
        var path = workspace.NotificationMessage["Sales history exported to ".Length..^1];
        var lines = await File.ReadAllLinesAsync(path);
        // The file is deleted before the assertions so a failing check does not leave it behind.
        File.Delete(path);
        Assert.Equal("Invoice,Date,Customer,Cashier,Items,Total,Paid,Profit,Status,Payment Status", lines[0]);
        Assert.StartsWith($"\"{credit.InvoiceNumber}\",", lines[1]);
        // Two lines, the header and one data row, show that the export follows the active search
        // and not the whole history.
        Assert.Equal(2, lines.Length);
    }

    [AvaloniaFact]
    public async Task A_sale_payment_above_the_balance_due_is_refused_and_nothing_is_recorded()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        TestHarness.SelectModule(workspace, "sales_history");
        // The first row that can take a payment is used, whatever its balance, and UntilAsync
        // returns it once the list has loaded.
        var credit = await TestHarness.UntilAsync(() => workspace.SalesHistoryRows.FirstOrDefault(row => row.CanRecordPayment));

        // Here the row is passed as the parameter, unlike the first test, which used the open
        // details.
        workspace.RecordSalePaymentCommand.Execute(credit);
        // Invariant culture keeps the decimal point a dot, whatever the machine's culture, so the
        // amount text parses the same way on every machine.
        workspace.RecordPaymentAmountText = (credit.BalanceDue + 1m).ToString(System.Globalization.CultureInfo.InvariantCulture);
        workspace.ConfirmRecordSalePaymentCommand.Execute(null);

        // No wait is needed: the over-balance check runs on the client before any request, and the
        // dialog stays open for correction.
        Assert.Equal("Payment amount cannot exceed the balance due.", workspace.NotificationMessage);
        Assert.True(workspace.ShowRecordSalePaymentDialog);
        using var stub = harness.StandIn(workspace);
        // The server copy of the sale is read to prove that nothing was recorded: its paid amount
        // is still zero.
        var sale = await stub.GetFromJsonAsync<SaleDetailsEnvelope>($"api/v1/sales/{credit.Id}", Web);
        Assert.Equal(0m, sale!.Sale!.PaidAmount);
    }

    [AvaloniaFact]
    public async Task Purchase_order_with_lines_is_placed_viewed_received_into_stock_and_paid()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        using var stub = harness.StandIn(workspace);
        TestHarness.SelectModule(workspace, "purchases");
        // Two purchase orders exist before this test adds one.
        await TestHarness.UntilAsync(() => workspace.PurchaseRows.Count == 2);
        // The filter button is captured so the test can check that it is enabled again once the
        // save and the receipt have finished.
        var filter = TestHarness.ButtonFor(workspace.FilterPurchasesCommand);

        workspace.NewPurchaseOrderCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.IsPurchaseCreateOpen);
        // A supplier and a product are chosen before AddPurchaseItemCommand, which adds one line
        // for the selected product.
        workspace.SelectedPurchaseSupplier = workspace.PurchaseSuppliers.Single(supplier => supplier.Name == "Prime Household Supplies");
        workspace.SelectedPurchaseProduct = workspace.PurchaseProducts[0];
        workspace.AddPurchaseItemCommand.Execute(null);
        var line = Assert.Single(workspace.PurchaseOrderItems);
        line.QuantityText = "10";
        line.UnitCostText = "2.50";
        workspace.PurchaseAmountPaidText = "5";
        // The total is worked out on the client from the line: 10 × 2.50 = 25.
        Assert.Equal(25m, workspace.PurchaseOrderTotal);
        workspace.SavePurchaseOrderCommand.Execute(null);
        // The save returns to the list and reloads it, so three rows and a cleared IsBusy together
        // mark the end of the round trip.
        await TestHarness.UntilAsync(() => workspace.IsPurchaseListOpen && workspace.PurchaseRows.Count == 3 && !workspace.IsBusy);
        Assert.True(filter.IsEffectivelyEnabled);

        var order = workspace.PurchaseRows.Single(row => row.SupplierName == "Prime Household Supplies");
        Assert.Equal(5m, order.PaidAmount);
        // The balance due is the total minus what was paid up front: 25 − 5 = 20, and an
        // unreceived order can still be received.
        Assert.Equal(20m, order.BalanceDue);
        Assert.True(order.CanReceive);

        workspace.ViewPurchaseCommand.Execute(order);
        await TestHarness.UntilAsync(() => workspace.IsPurchaseDetailsOpen && workspace.ActivePurchaseDetails?.Id == order.Id);
        Assert.Equal(line.ProductName, Assert.Single(workspace.ActivePurchaseDetails!.Items).ProductName);
        // The single payment is the 5 paid when the order was placed.
        Assert.Single(workspace.ActivePurchaseDetails.Payments);
        workspace.PrintPurchaseOrderCommand.Execute(workspace.ActivePurchaseDetails);
        // Printing does not complete here; the test only waits for the notice refusing it.
        await TestHarness.UntilAsync(() => workspace.NotificationMessage.Contains("Windows workstations only"));

        // Stock is read before receiving so that the rise can be compared with the line quantity.
        var stockBefore = await StockAsync(stub, line.ProductId, 1);
        workspace.ReceivePurchaseCommand.Execute(order);
        // Receiving reloads the details; CanReceive turning false shows the server marked the
        // order received.
        await TestHarness.UntilAsync(() => workspace.ActivePurchaseDetails is { CanReceive: false } && !workspace.IsBusy);
        // Receiving adds the ordered quantity of 10 to branch 1.
        Assert.Equal(stockBefore + 10m, await StockAsync(stub, line.ProductId, 1));
        Assert.False(workspace.PurchaseRows.Single(row => row.Id == order.Id).CanReceive);
        Assert.True(filter.IsEffectivelyEnabled);
    }

    [AvaloniaFact]
    public async Task Supplier_is_created_edited_shown_on_a_statement_and_deleted_after_confirmation()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        TestHarness.SelectModule(workspace, "suppliers");
        // Three suppliers are seeded, so the new one makes four.
        await TestHarness.UntilAsync(() => workspace.SupplierRows.Count == 3);
        // Buttons are bound to the commands here so that IsEffectivelyEnabled can show they come
        // back after each save or reload.
        var newSupplier = TestHarness.ButtonFor(workspace.NewSupplierCommand);
        var filter = TestHarness.ButtonFor(workspace.FilterSuppliersCommand);

        workspace.NewSupplierCommand.Execute(null);
        workspace.SupplierComposer.Name = "Lagoon Paper Co";
        workspace.SupplierComposer.Phone = "+234 804 555 0404";
        workspace.SaveSupplierCommand.Execute(null);
        // UntilAsync returns the new row once it appears, and that row's Id identifies it through
        // the edit and the delete.
        var created = await TestHarness.UntilAsync(() => workspace.SupplierRows.FirstOrDefault(row => row.Name == "Lagoon Paper Co"));
        Assert.False(workspace.ShowSupplierComposer);
        Assert.True(newSupplier.IsEffectivelyEnabled);

        // Editing fills the composer from the row, which is why the phone saved earlier reappears.
        workspace.EditSupplierCommand.Execute(created);
        Assert.Equal("+234 804 555 0404", workspace.SupplierComposer.Phone);
        workspace.SupplierComposer.ContactPerson = "Tunde Ade";
        workspace.SaveSupplierCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.SupplierRows.Any(row => row.Id == created.Id && row.ContactPerson == "Tunde Ade"));
        // The edit updates the same supplier and does not add one, so the count stays at 3 + 1 =
        // 4.
        Assert.Equal(4, workspace.SupplierRows.Count);
        Assert.True(filter.IsEffectivelyEnabled);

        var fresh = workspace.SupplierRows.Single(row => row.Name == "Fresh Farm Foods");
        // The statement is loaded from the server; ShowSupplierStatementContent turns true only
        // once it has loaded.
        workspace.ViewSupplierStatementCommand.Execute(fresh);
        await TestHarness.UntilAsync(() => workspace.ShowSupplierStatementContent);
        Assert.Equal(fresh.Balance, workspace.ActiveSupplierStatement!.CurrentBalance);
        Assert.Equal(["Opening balance", "Purchase order (received)"], workspace.ActiveSupplierStatement.Transactions.Take(2).Select(entry => entry.Description));
        // The running balance on the last transaction equals the statement's current balance, so
        // the entries add up to it.
        Assert.Equal(workspace.ActiveSupplierStatement.CurrentBalanceDisplay, workspace.ActiveSupplierStatement.Transactions[^1].BalanceDisplay);
        workspace.BackToSuppliersCommand.Execute(null);

        var edited = workspace.SupplierRows.Single(row => row.Id == created.Id);
        // The first step only asks for confirmation; the row must still be in the list until it is
        // confirmed.
        workspace.DeleteSupplierCommand.Execute(edited);
        Assert.True(workspace.ShowDeleteSupplierConfirmation);
        Assert.Contains(workspace.SupplierRows, row => row.Id == created.Id);
        workspace.ConfirmDeleteSupplierCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.SupplierRows.All(row => row.Id != created.Id) && !workspace.IsBusy);

        // A fresh filter query from the server, back to the three seeded suppliers, proves the
        // delete reached the server and did not just change the local list.
        workspace.FilterSuppliersCommand.Execute(null);
        await TestHarness.UntilAsync(() => !workspace.IsSuppliersLoading && workspace.SupplierRows.Count == 3);
    }

    [AvaloniaFact]
    public async Task Expense_is_recorded_found_by_filter_and_deleted_after_confirmation()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        TestHarness.SelectModule(workspace, "expenses");
        // Two expenses are seeded for the default period.
        await TestHarness.UntilAsync(() => workspace.ExpenseRows.Count == 2);
        var newExpense = TestHarness.ButtonFor(workspace.NewExpenseCommand);

        workspace.NewExpenseCommand.Execute(null);
        workspace.ExpenseComposer.Category = "Supplies";
        workspace.ExpenseComposer.Description = "Till rolls";
        workspace.ExpenseComposer.AmountText = "12.50";
        workspace.SaveExpenseCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.ExpenseRows.Count == 3 && !workspace.IsBusy);
        // The period total includes the new 12.50, so the two seeded expenses come to 137.5 − 12.5
        // = 125.
        Assert.Equal(137.5m, workspace.ExpensePeriodTotal);
        Assert.True(newExpense.IsEffectivelyEnabled);

        // Narrowing the From date to four days ago leaves two expenses, the new one and one older
        // expense, in the order asserted below.
        workspace.ExpenseDateFrom = new DateTimeOffset(DateTime.Today.AddDays(-4));
        workspace.FilterExpensesCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.ExpenseRows.Count == 2);
        Assert.Equal(["Supplies", "Transport"], workspace.ExpenseRows.Select(row => row.Category));

        // The first row after filtering is the one deleted, and a confirmation is required before
        // anything is sent.
        var expense = workspace.ExpenseRows[0];
        workspace.DeleteExpenseCommand.Execute(expense);
        Assert.True(workspace.ShowDeleteExpenseConfirmation);
        workspace.ConfirmDeleteExpenseCommand.Execute(null);
        // The list is checked only after the confirmation closes and IsBusy clears, because the
        // removal follows the server's answer.
        await TestHarness.UntilAsync(() => !workspace.ShowDeleteExpenseConfirmation && !workspace.IsBusy);
        Assert.DoesNotContain(workspace.ExpenseRows, row => row.Id == expense.Id);

        // Filtering again with the same dates asks the server, and one row shows the delete was
        // stored.
        workspace.FilterExpensesCommand.Execute(null);
        await TestHarness.UntilAsync(() => !workspace.IsExpensesLoading && workspace.ExpenseRows.Count == 1);
    }

    [AvaloniaFact]
    public async Task Payments_are_received_and_paid_out_then_filtered_and_paged()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        TestHarness.SelectModule(workspace, "payments");
        // Seven payments exist before any are recorded.
        await TestHarness.UntilAsync(() => workspace.PaymentRows.Count == 7);

        // Records one payment through the composer: opens it with the given command, picks the
        // party by name, enters the amount and saves, then waits for the status line ending in the
        // party name and a full stop.
        async Task RecordAsync(RelayCommand open, string party, string amount)
        {
            // The opening button is bound before use so the test can check that it is enabled
            // again once the save is done.
            var button = TestHarness.ButtonFor(open);
            open.Execute(null);
            workspace.PaymentComposer.SelectedParty = workspace.PaymentParties.Single(choice => choice.Name == party);
            workspace.PaymentComposer.AmountText = amount;
            workspace.SavePaymentCommand.Execute(null);
            await TestHarness.UntilAsync(() => workspace.StatusMessage.EndsWith(party + ".") && !workspace.IsBusy);
            Assert.False(workspace.ShowPaymentComposer);
            Assert.True(button.IsEffectivelyEnabled);
        }

        // Two payments are received from customers and two are paid to suppliers, so the list
        // mixes both directions.
        await RecordAsync(workspace.ReceivePaymentCommand, "Corner Cafe Ltd", "20");
        await RecordAsync(workspace.ReceivePaymentCommand, "Daniel Okafor", "15");
        await RecordAsync(workspace.PaySupplierCommand, "City Beverages Ltd", "20");
        await RecordAsync(workspace.PaySupplierCommand, "Prime Household Supplies", "60");
        // After the four saves the list holds 12 rows at the default page size.
        Assert.Equal(12, workspace.PaymentRows.Count);
        // A received payment is tied to a sale of that customer, which gives it a SaleReference.
        Assert.Contains(workspace.PaymentRows, row => row.PartyName == "Corner Cafe Ltd" && row.IsIncoming && row.Amount == 20m && row.SaleReference is not null);
        Assert.Contains(workspace.PaymentRows, row => row.PartyName == "City Beverages Ltd" && !row.IsIncoming && row.PurchaseReference is not null);
        Assert.Contains(workspace.PaymentRows, row => row.PartyName == "Prime Household Supplies" && !row.IsIncoming && row.Amount == 60m);

        // The payment list reuses the sales page-size options; with 12 rows and 10 per page it
        // splits into 2 pages.
        workspace.SelectedPaymentPageSizeOption = workspace.SalesPageSizeOptions.Single(option => option.Value == "10");
        await TestHarness.UntilAsync(() => workspace.PaymentTotalPages == 2 && workspace.PaymentRows.Count == 10);
        workspace.NextPaymentPageCommand.Execute(null);
        // The second page holds the remaining 12 − 10 = 2 rows.
        await TestHarness.UntilAsync(() => workspace.PaymentPageLabel == "2" && workspace.PaymentRows.Count == 2);

        workspace.PaymentSearchText = "Corner Cafe";
        workspace.FilterPaymentsCommand.Execute(null);
        // Filtering returns to page 1 and, at the assertion that follows, leaves the single
        // payment of that customer.
        await TestHarness.UntilAsync(() => workspace.PaymentPageLabel == "1" && workspace.PaymentRows.All(row => row.PartyName == "Corner Cafe Ltd"));
        Assert.Single(workspace.PaymentRows);
    }

    [AvaloniaFact]
    public async Task Transfer_is_requested_approved_dispatched_and_received_with_the_stock_of_both_branches_following()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        using var stub = harness.StandIn(workspace);
        TestHarness.SelectModule(workspace, "transfers");
        // One transfer is seeded; SingleOrDefault gives null until the list loads, so UntilAsync
        // keeps polling, and it would also keep waiting if more than one row appeared.
        var seeded = await TestHarness.UntilAsync(() => workspace.TransferRows.SingleOrDefault());
        // The view button for the seeded row is bound so the test can check it is enabled again
        // after the save.
        var viewSeeded = TestHarness.ButtonFor(workspace.ViewTransferCommand, seeded);

        workspace.NewTransferCommand.Execute(null);
        workspace.SelectedTransferSourceBranch = workspace.TransferBranches.Single(branch => branch.Id == 1);
        workspace.SelectedTransferDestinationBranch = workspace.TransferBranches.Single(branch => branch.Id == 2);
        workspace.SelectedTransferProduct = workspace.TransferProducts.Single(product => product.Id == 5);
        workspace.AddTransferItemCommand.Execute(null);
        // The single added line gets a quantity of 3, which the stock checks below depend on.
        Assert.Single(workspace.TransferItems).QuantityText = "3";
        workspace.SaveTransferCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.TransferRows.Count == 2 && !workspace.IsBusy);
        var transfer = workspace.TransferRows.Single(row => row.Id != seeded.Id);
        Assert.Equal("requested", transfer.StatusValue);
        Assert.True(viewSeeded.IsEffectivelyEnabled);

        workspace.ViewTransferCommand.Execute(transfer);
        await TestHarness.UntilAsync(() => workspace.ShowTransferDetails && workspace.ActiveTransferDetails is { HasItems: true });
        // The requested quantity is shown with two decimals: 3 becomes "3.00".
        Assert.Equal("3.00", workspace.ActiveTransferDetails!.Items[0].RequestedQuantityDisplay);

        // Stock of product 5 is read from the server in both branches before any action moves it.
        var mainBefore = await StockAsync(stub, 5, 1);
        var secondBefore = await StockAsync(stub, 5, 2);
        // One button per action is bound to TransferActionCommand with that action as its
        // parameter, so each button's enabled state follows CanExecute for that action.
        var actionButtons = new[] { "approve", "dispatch", "receive" }.ToDictionary(action => action, action => TestHarness.ButtonFor(workspace.TransferActionCommand, action));
        // The actions have to run in this order; each one waits for the status it sets and for
        // IsBusy to clear before the next.
        foreach (var (action, status) in new[] { ("approve", "approved"), ("dispatch", "dispatched"), ("receive", "received") })
        {
            Assert.True(actionButtons[action].IsEffectivelyEnabled);
            workspace.TransferActionCommand.Execute(action);
            await TestHarness.UntilAsync(() => workspace.ActiveTransferDetails?.StatusValue == status && !workspace.IsBusy);
            // After dispatch the 3 units have left branch 1 but have not yet reached branch 2, so
            // the goods are counted in neither branch.
            if (action == "dispatch")
            {
                Assert.Equal(mainBefore - 3m, await StockAsync(stub, 5, 1));
                Assert.Equal(secondBefore, await StockAsync(stub, 5, 2));
            }
        }

        Assert.Equal(mainBefore - 3m, await StockAsync(stub, 5, 1));
        // Receiving adds the 3 units to branch 2 only, while branch 1 stays 3 lower.
        Assert.Equal(secondBefore + 3m, await StockAsync(stub, 5, 2));
        Assert.Equal("received", workspace.TransferRows.Single(row => row.Id == transfer.Id).StatusValue);
        // A received transfer can no longer be cancelled.
        Assert.False(workspace.TransferActionCommand.CanExecute("cancel"));

        workspace.CloseTransferDetailsCommand.Execute(null);
        // The seeded transfer is opened next; the pattern checks that the details shown are its
        // own, and not the ones just closed.
        workspace.ViewTransferCommand.Execute(seeded);
        await TestHarness.UntilAsync(() => workspace.ActiveTransferDetails is { Id: var id, HasItems: true } && id == seeded.Id);
        workspace.TransferActionCommand.Execute("cancel");
        await TestHarness.UntilAsync(() => workspace.ActiveTransferDetails?.StatusValue == "cancelled" && !workspace.IsBusy);
        // Cancelling the seeded transfer leaves branch 1 stock of product 5 where the received
        // transfer put it.
        Assert.Equal(mainBefore - 3m, await StockAsync(stub, 5, 1));
    }

    [AvaloniaFact]
    public async Task A_purchase_line_without_a_quantity_is_refused_and_a_received_order_cannot_be_received_again()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        TestHarness.SelectModule(workspace, "purchases");
        await TestHarness.UntilAsync(() => workspace.PurchaseRows.Count == 2);
        // One seeded order is already received, and the command refuses to receive it again.
        Assert.False(workspace.ReceivePurchaseCommand.CanExecute(workspace.PurchaseRows.Single(row => !row.CanReceive)));

        workspace.NewPurchaseOrderCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.IsPurchaseCreateOpen);
        workspace.SelectedPurchaseSupplier = workspace.PurchaseSuppliers[0];
        workspace.SelectedPurchaseProduct = workspace.PurchaseProducts[0];
        workspace.AddPurchaseItemCommand.Execute(null);
        var line = workspace.PurchaseOrderItems[0];
        // A zero quantity is refused on the client before any request is sent.
        line.QuantityText = "0";
        workspace.SavePurchaseOrderCommand.Execute(null);

        Assert.Equal("Enter a quantity above zero for " + line.ProductName + ".", workspace.NotificationMessage);
        // The create form stays open so the line can be corrected.
        Assert.True(workspace.IsPurchaseCreateOpen);
        using var stub = harness.StandIn(workspace);
        var purchases = await stub.GetFromJsonAsync<PurchaseListEnvelope>("api/v1/purchases", Web);
        // The server still holds only the two seeded orders, so nothing was created.
        Assert.Equal(2, purchases!.Pagination.TotalRecords);
    }

    [AvaloniaFact]
    public async Task A_blank_supplier_name_cannot_be_saved()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        TestHarness.SelectModule(workspace, "suppliers");
        await TestHarness.UntilAsync(() => workspace.SupplierRows.Count == 3);

        workspace.NewSupplierCommand.Execute(null);
        // A name of only spaces counts as blank, so saving is disabled and the composer stays
        // open.
        workspace.SupplierComposer.Name = "   ";
        workspace.SupplierComposer.Phone = "+234 805 555 0505";

        Assert.False(workspace.SaveSupplierCommand.CanExecute(null));
        Assert.True(workspace.ShowSupplierComposer);
    }

    [AvaloniaFact]
    public async Task Expenses_refuse_an_inverted_date_range_and_show_the_server_refusal_of_a_blank_category()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        TestHarness.SelectModule(workspace, "expenses");
        await TestHarness.UntilAsync(() => workspace.ExpenseRows.Count == 2);

        workspace.ExpenseDateFrom = new DateTimeOffset(DateTime.Today);
        // From today and To five days ago gives a reversed range; the filter refuses it on the
        // client and leaves the two loaded rows in place.
        workspace.ExpenseDateTo = new DateTimeOffset(DateTime.Today.AddDays(-5));
        workspace.FilterExpensesCommand.Execute(null);
        Assert.Equal("From date cannot be after To date.", workspace.NotificationMessage);
        Assert.Equal(2, workspace.ExpenseRows.Count);

        // No category is set, so this save reaches the server and shows its refusal.
        workspace.NewExpenseCommand.Execute(null);
        workspace.ExpenseComposer.AmountText = "9";
        workspace.SaveExpenseCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.NotificationTitle == "Expense not saved");
        Assert.Equal("A category and an amount above zero are required.", workspace.NotificationMessage);
        Assert.True(workspace.ShowExpenseComposer);
        // The composer stays open with the typed amount kept, so the user does not have to type it
        // again.
        Assert.Equal("9", workspace.ExpenseComposer.AmountText);
    }

    [AvaloniaFact]
    public async Task A_dispatch_without_enough_stock_at_the_source_is_refused_and_no_stock_moves()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        using var stub = harness.StandIn(workspace);
        TestHarness.SelectModule(workspace, "transfers");
        var seeded = await TestHarness.UntilAsync(() => workspace.TransferRows.SingleOrDefault());

        workspace.NewTransferCommand.Execute(null);
        workspace.SelectedTransferSourceBranch = workspace.TransferBranches.Single(branch => branch.Id == 1);
        // The same branch as source and destination keeps Save disabled.
        workspace.SelectedTransferDestinationBranch = workspace.TransferBranches.Single(branch => branch.Id == 1);
        workspace.SelectedTransferProduct = workspace.TransferProducts.Single(product => product.Id == 3);
        workspace.AddTransferItemCommand.Execute(null);
        // 500 units is more than branch 1 holds; the request is accepted anyway, because stock is
        // checked only at dispatch.
        workspace.TransferItems[0].QuantityText = "500";
        Assert.False(workspace.SaveTransferCommand.CanExecute(null));
        // Choosing another destination enables Save even though the quantity is too large.
        workspace.SelectedTransferDestinationBranch = workspace.TransferBranches.Single(branch => branch.Id == 2);
        workspace.SaveTransferCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.TransferRows.Count == 2 && !workspace.IsBusy);

        workspace.ViewTransferCommand.Execute(workspace.TransferRows.Single(row => row.Id != seeded.Id));
        await TestHarness.UntilAsync(() => workspace.ActiveTransferDetails is { HasItems: true } && !workspace.IsBusy);
        // Approval succeeds; the stock check happens only when the goods are dispatched.
        workspace.TransferActionCommand.Execute("approve");
        await TestHarness.UntilAsync(() => workspace.ActiveTransferDetails?.StatusValue == "approved" && !workspace.IsBusy);
        var stockBefore = await StockAsync(stub, 3, 1);
        workspace.TransferActionCommand.Execute("dispatch");
        // The refusal comes back as a notification titled "Transfer not updated" and not as a
        // status change.
        await TestHarness.UntilAsync(() => workspace.NotificationTitle == "Transfer not updated");

        Assert.Equal("Not enough stock of Orange Juice 1L in Main Branch.", workspace.NotificationMessage);
        // The transfer stays approved, and neither branch's stock moves.
        Assert.Equal("approved", workspace.ActiveTransferDetails!.StatusValue);
        Assert.Equal(stockBefore, await StockAsync(stub, 3, 1));
        Assert.Equal(18m, await StockAsync(stub, 3, 2));
    }

    /// <summary>
    /// Reads the products of one branch, with their stock, from the POS context route; the
    /// null-forgiving operator turns an empty body into a NullReferenceException.
    /// </summary>
    private static async Task<List<PosProductDto>> StockListAsync(HttpClient stub, int branchId)
        => (await stub.GetFromJsonAsync<PosContextEnvelope>($"api/v1/pos/context?branch_id={branchId}", Web))!.Products;

    /// <summary>
    /// Picks one product's stock from that list; Single throws if the branch does not list the
    /// product.
    /// </summary>
    private static async Task<decimal> StockAsync(HttpClient stub, int productId, int branchId)
        => (await StockListAsync(stub, branchId)).Single(product => product.Id == productId).StockQuantity;
}
