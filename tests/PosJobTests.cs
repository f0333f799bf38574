/*
 * Runs point-of-sale flows end to end against the running server. Each test signs in, opens the
 * POS module and waits for products, then drives the cart, payment, hold and sync commands on the
 * workspace view model. Results are checked in the view model and also on the server, by fetching
 * JSON through a client the harness provides for the workspace. Stock is read from the server
 * before an action and again after it, so the assertions rest on differences rather than on seeded
 * quantities. Offline save mode is toggled to keep sales and holds on this workstation.
 */
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Telretor.Desktop.App.ViewModels;
using Xunit;

namespace Telretor.Desktop.Tests;

public sealed class PosJobTests
{
    [AvaloniaFact]
    public async Task Sell_at_the_POS_filters_builds_the_cart_completes_with_an_invoice_and_lowers_stock()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await OpenPosAsync(harness);

        // The Snacks filter leaves exactly three products, all in that category; the filter whose
        // Id is null brings back every product.
        workspace.SelectProductCategoryFilterCommand.Execute(workspace.ProductCategoryFilters.Single(filter => filter.Name == "Snacks"));
        Assert.Equal(3, workspace.FilteredProducts.Count);
        Assert.All(workspace.FilteredProducts, product => Assert.Equal("Snacks", product.CategoryName));
        workspace.SelectProductCategoryFilterCommand.Execute(workspace.ProductCategoryFilters.Single(filter => filter.Id is null));
        // Lowercase partial text still finds exactly one product.
        workspace.ProductSearchText = "cola 50";
        var cola = Assert.Single(workspace.FilteredProducts);

        // Adding the same product twice raises one line to quantity 2 instead of adding a second
        // line.
        workspace.AddProductCommand.Execute(cola);
        workspace.AddProductCommand.Execute(cola);
        var line = Assert.Single(workspace.Cart);
        Assert.Equal(2m, line.Quantity);
        // An increment followed by a decrement brings the quantity back to 2.
        workspace.IncrementCartLineCommand.Execute(line);
        workspace.DecrementCartLineCommand.Execute(line);
        Assert.Equal(2m, line.Quantity);
        workspace.ProductSearchText = string.Empty;
        // Clearing the search restores the full list; adding and then removing Bath Soap leaves
        // only the cola line.
        workspace.AddProductCommand.Execute(workspace.FilteredProducts.First(product => product.Name == "Bath Soap"));
        workspace.RemoveCartLineCommand.Execute(workspace.Cart.Single(item => item.ProductName == "Bath Soap"));
        Assert.Single(workspace.Cart);

        // A positive Id picks a customer that is registered on the server.
        workspace.SelectedCustomer = workspace.Customers.First(customer => customer.Id > 0);
        workspace.SelectPaymentMethodCommand.Execute("card");
        Assert.Equal("card", workspace.SelectedPaymentMethod);
        workspace.PaidAmountText = workspace.GrandTotal.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // Server stock is read just before completing, so the later check is a difference of
        // exactly the two colas sold.
        var stock = await StockOnStubAsync(harness, workspace, "Cola 50cl");
        var invoice = await TestHarness.CompleteSaleAsync(workspace);

        Assert.StartsWith("INV-", invoice);
        Assert.Contains(invoice, workspace.StatusMessage);
        Assert.Empty(workspace.Cart);
        Assert.Equal(stock - 2, await StockOnStubAsync(harness, workspace, "Cola 50cl"));
        // The local product list must show the same lowered stock as the server.
        Assert.Equal(stock - 2, workspace.Products.Single(product => product.Name == "Cola 50cl").StockQuantity);
    }

    [AvaloniaFact]
    public async Task Completing_a_sale_is_refused_for_an_empty_cart_a_credit_sale_without_customer_and_stock_the_server_lacks()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await OpenPosAsync(harness);

        // With an empty cart, neither completing nor holding a sale is allowed.
        Assert.False(workspace.CompleteSaleCommand.CanExecute(null));
        Assert.False(workspace.HoldSaleCommand.CanExecute(null));

        workspace.AddProductCommand.Execute(workspace.Products.Single(product => product.Name == "Cola 50cl"));
        // A credit sale with no customer chosen is refused with a notification, and the cart is
        // kept.
        workspace.SelectPaymentMethodCommand.Execute("credit");
        workspace.CompleteSaleCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.IsErrorNotification);
        Assert.Equal("Choose a registered customer for a credit sale.", workspace.NotificationMessage);
        Assert.Single(workspace.Cart);

        // More than the branch holds: the server's own refusal shows and the cart stays.
        workspace.SelectPaymentMethodCommand.Execute("cash");
        var liquid = workspace.Products.Single(product => product.Name == "Dishwashing Liquid");
        var stock = await StockOnStubAsync(harness, workspace, liquid.Name);
        // The loop runs stock + 1 times because i goes from 0 to stock inclusive, which is one
        // unit more than the server holds. For a stock of 4, i takes the values 0 to 4 and five
        // units are added.
        for (var i = 0; i <= stock; i++)
        {
            workspace.AddProductCommand.Execute(liquid);
        }

        workspace.PaidAmountText = "100";
        workspace.CompleteSaleCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.NotificationMessage.Contains("Not enough stock"));
        // The expected text formats the stock with at most two decimals. The cart keeps both the
        // cola and liquid lines, and server stock is unchanged.
        Assert.Equal($"Not enough stock for Dishwashing Liquid: {stock:0.##} left.", workspace.NotificationMessage);
        Assert.Equal(2, workspace.Cart.Count);
        Assert.Equal(stock, await StockOnStubAsync(harness, workspace, liquid.Name));
    }

    [AvaloniaFact]
    public async Task Hold_and_recall_a_sale_on_the_server_and_on_this_workstation()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await OpenPosAsync(harness);
        var cola = workspace.Products.Single(product => product.Name == "Cola 50cl");

        workspace.AddProductCommand.Execute(cola);
        workspace.AddProductCommand.Execute(cola);
        workspace.HoldSaleCommand.Execute(null);
        // Holding while online empties the cart and puts it on the server's held list; UntilAsync
        // returns the first held item once there is one.
        var held = await TestHarness.UntilAsync(() => workspace.ServerHeldTransactions.FirstOrDefault());
        Assert.Empty(workspace.Cart);
        Assert.Equal(1, (await GetFromStubAsync(harness, workspace, "api/v1/pos/held")).GetProperty("heldTransactions").GetArrayLength());

        // Recalling restores the two-unit line and removes the hold from the server.
        workspace.RecallHeldSaleCommand.Execute(held);
        await TestHarness.UntilAsync(() => workspace.Cart.Count == 1);
        Assert.Equal(2m, workspace.Cart[0].Quantity);
        Assert.Empty(workspace.ServerHeldTransactions);
        Assert.Equal(0, (await GetFromStubAsync(harness, workspace, "api/v1/pos/held")).GetProperty("heldTransactions").GetArrayLength());

        // With offline save mode on, the next hold is kept in the workstation's local list
        // instead.
        workspace.ToggleOfflineSaveModeCommand.Execute(null);
        Assert.True(workspace.OfflineSaveModeEnabled);
        workspace.HoldSaleCommand.Execute(null);
        var local = await TestHarness.UntilAsync(() => workspace.LocalHeldTransactions.FirstOrDefault());
        Assert.Empty(workspace.Cart);

        workspace.RecallHeldSaleCommand.Execute(local);
        await TestHarness.UntilAsync(() => workspace.Cart.Count == 1 && workspace.LocalHeldTransactions.Count == 0);
        Assert.Equal("Cola 50cl", workspace.Cart[0].ProductName);
        Assert.Equal(2m, workspace.Cart[0].Quantity);
    }

    [AvaloniaFact]
    public async Task Offline_sale_is_queued_listed_in_the_sync_monitor_and_pushed_by_run_sync_then_heartbeat_answers()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await OpenPosAsync(harness);
        // Offline save mode is turned on first, so both the new customer and the sale are queued
        // on this workstation.
        workspace.ToggleOfflineSaveModeCommand.Execute(null);

        workspace.OpenCustomersModuleCommand.Execute(null);
        workspace.CustomerComposer.Name = "Offline Olga";
        workspace.SaveCustomerCommand.Execute(null);
        await TestHarness.UntilAsync(() => !workspace.ShowCustomerComposer && !workspace.IsBusy);

        workspace.AddProductCommand.Execute(workspace.Products.Single(product => product.Name == "Bath Soap"));
        workspace.PaidAmountText = "5";
        var reference = await TestHarness.CompleteSaleAsync(workspace);
        // Offline sales get a reference that starts with OFF- instead of a server invoice number.
        Assert.StartsWith("OFF-", reference);
        Assert.Single(workspace.PendingOfflineSales);

        TestHarness.SelectModule(workspace, "sync_monitor");
        Assert.Contains(workspace.FilteredPendingOfflineSales, item => item.Reference == reference);
        // The sync monitor lists the queued customer by name next to the sale's reference.
        Assert.Contains(workspace.FilteredPendingOfflineSales, item => item.Reference == "Offline Olga");
        var stock = await StockOnStubAsync(harness, workspace, "Bath Soap");

        workspace.RunSyncCommand.Execute("standard");
        // The second argument raises the wait limit to 30 for the sync run.
        await TestHarness.UntilAsync(() => workspace.PendingSyncItems.Count == 0 && !workspace.IsSyncRunning, 30);
        Assert.Empty(workspace.FilteredPendingOfflineSales);
        Assert.Equal(stock - 1, await StockOnStubAsync(harness, workspace, "Bath Soap"));
        // After sync, the archived receipt for the offline reference carries an invoice number
        // that the server's history search finds exactly once.
        var synced = workspace.ReceiptArchive.Single(receipt => receipt.Reference == reference);
        var history = await GetFromStubAsync(harness, workspace, "api/v1/sales/history?search=" + synced.InvoiceNumber);
        Assert.Equal(1, history.GetProperty("sales").GetArrayLength());
        var customers = await GetFromStubAsync(harness, workspace, "api/v1/pos/context");
        Assert.Contains(customers.GetProperty("customers").EnumerateArray(), customer => customer.GetProperty("name").GetString() == "Offline Olga");

        // The button bound to the heartbeat command is looked up first; it must be enabled once
        // offline save mode is turned off again.
        var heartbeat = TestHarness.ButtonFor(workspace.RefreshHeartbeatCommand);
        workspace.ToggleOfflineSaveModeCommand.Execute(null);
        Assert.True(heartbeat.IsEffectivelyEnabled);
        workspace.RefreshHeartbeatCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.StatusMessage.Contains("Heartbeat sent successfully"));
    }

    [AvaloniaFact]
    public async Task Receipt_center_lists_searches_and_reprints_the_sale_and_refuses_a_receipt_still_pending_sync()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await OpenPosAsync(harness);
        workspace.AddProductCommand.Execute(workspace.Products.Single(product => product.Name == "Bath Soap"));
        workspace.PaidAmountText = "5";
        var invoice = await TestHarness.CompleteSaleAsync(workspace);
        // The second sale is made in offline save mode, so its receipt is still pending sync.
        workspace.ToggleOfflineSaveModeCommand.Execute(null);
        workspace.AddProductCommand.Execute(workspace.Products.Single(product => product.Name == "Bath Soap"));
        workspace.PaidAmountText = "5";
        var pending = await TestHarness.CompleteSaleAsync(workspace);

        TestHarness.SelectModule(workspace, "receipt_center");
        Assert.Contains(workspace.FilteredReceiptArchive, receipt => receipt.InvoiceNumber == invoice);
        // Searching by invoice narrows the list to one receipt, and an unknown text leaves none.
        workspace.ReceiptArchiveSearchText = invoice;
        var receipt = Assert.Single(workspace.FilteredReceiptArchive);
        workspace.ReceiptArchiveSearchText = "no-such-receipt";
        Assert.Empty(workspace.FilteredReceiptArchive);

        workspace.ReceiptArchiveSearchText = invoice;
        workspace.SelectedReceiptArchiveRecord = receipt;
        // Thermal printing ends in a "Windows workstations only" notification titled "Preview
        // unavailable".
        workspace.PrintThermalCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.NotificationMessage.Contains("Windows workstations only"));
        Assert.Equal("Preview unavailable", workspace.NotificationTitle);

        workspace.ReceiptArchiveSearchText = pending;
        workspace.SelectedReceiptArchiveRecord = Assert.Single(workspace.FilteredReceiptArchive);
        // A receipt still pending sync cannot be printed to PDF; a notification says so instead.
        workspace.PrintPdfCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.NotificationTitle == "Receipt pending sync");
    }

    [AvaloniaFact]
    public async Task Sale_print_choice_loads_the_print_payload_then_shows_the_windows_only_message()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await OpenPosAsync(harness);
        workspace.AddProductCommand.Execute(workspace.Products.Single(product => product.Name == "Bath Soap"));
        workspace.PaidAmountText = "5";
        var invoice = await TestHarness.CompleteSaleAsync(workspace);

        // Completing a sale opens the print choice dialog, with the invoice in its summary.
        Assert.True(workspace.ShowSalePrintChoiceDialog);
        Assert.Contains(invoice, workspace.SalePrintChoiceSummary);
        workspace.PreviewThermalFromSaleChoiceCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.NotificationMessage.Contains("Windows workstations only"));
        Assert.False(workspace.ShowSalePrintChoiceDialog);

        // The sale id comes from the history search, and the print endpoint must then return a
        // payload for the same invoice.
        var sale = (await GetFromStubAsync(harness, workspace, "api/v1/sales/history?search=" + invoice)).GetProperty("sales")[0];
        var payload = await GetFromStubAsync(harness, workspace, $"api/v1/print/sale/{sale.GetProperty("id").GetInt32()}");
        Assert.Equal(invoice, payload.GetProperty("payload").GetProperty("sale").GetProperty("invoiceNumber").GetString());
    }

    private static async Task<WorkspaceScreenViewModel> OpenPosAsync(TestHarness harness)
    {
        var workspace = await harness.SignInAsync();
        TestHarness.SelectModule(workspace, "pos");
        // Products load asynchronously after the module opens, and every caller needs them
        // present.
        await TestHarness.UntilAsync(() => workspace.Products.Count > 0);
        return workspace;
    }

    private static async Task<decimal> StockOnStubAsync(TestHarness harness, WorkspaceScreenViewModel workspace, string productName)
    {
        var context = await GetFromStubAsync(harness, workspace, "api/v1/pos/context");
        // Single throws unless exactly one product has that name.
        return context.GetProperty("products").EnumerateArray()
            .Single(product => product.GetProperty("name").GetString() == productName)
            .GetProperty("stockQuantity").GetDecimal();
    }

    private static async Task<JsonElement> GetFromStubAsync(TestHarness harness, WorkspaceScreenViewModel workspace, string path)
    {
        // The client comes from the harness for this workspace and is disposed after the one
        // request.
        using var client = harness.StandIn(workspace);
        using var document = JsonDocument.Parse(await client.GetStringAsync(path));
        // Clone copies the element out of the document, which is disposed when the method returns.
        return document.RootElement.Clone();
    }
}
