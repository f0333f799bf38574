/*
 * Drives the signed-in workspace view model through the customer, product, category, unit and
 * stock-adjustment flows against a harness, then checks the result in the view model lists and,
 * for customers and products, on the server. Each test starts a harness, signs in, opens a module
 * by key and executes commands as the UI would. Saves and deletes run asynchronously, so the tests
 * wait on IsBusy together with the expected list state before asserting. Blank-field checks are
 * asserted right after Execute, while refusals from the server are awaited. The private helpers at
 * the end read the server's POS context so that assertions don't rely only on the client's cached
 * lists.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Telretor.Desktop.App.ViewModels;
using Telretor.Desktop.Core.Models.Api;
using Xunit;

namespace Telretor.Desktop.Tests;

/// <summary>
/// Customers (job 8), products, categories and units (job 9) and inventory (job 10).
/// </summary>
public sealed class CatalogJobTests
{
    /// <summary>
    /// Covers the full customer lifecycle: create, edit, open a statement, go back to the list and
    /// delete after confirmation, each step checked on the client and, where it matters, on the
    /// server.
    /// </summary>
    [AvaloniaFact]
    public async Task Customers_create_edit_statement_and_delete_after_confirmation()
    {
        // await using disposes the harness when the test ends, including when an assertion throws.
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        await OpenAsync(workspace, "customers");

        workspace.OpenCustomersModuleCommand.Execute(null);
        Assert.True(workspace.ShowCustomerComposer);
        // Leading and trailing spaces are added on purpose; the save must trim them, because the
        // lookup below and the server check both expect "Lydia Park".
        workspace.CustomerComposer.Name = "  Lydia Park ";
        workspace.CustomerComposer.Phone = "+1 555 0199";
        workspace.SaveCustomerCommand.Execute(null);
        // The lambda returns null while a save is running, so the wait ends only after the save
        // has finished and the trimmed name is in the list; the found customer's Id is used in all
        // later steps.
        var created = await TestHarness.UntilAsync(() => workspace.IsBusy ? null : workspace.Customers.FirstOrDefault(c => c.Name == "Lydia Park"));
        Assert.False(workspace.ShowCustomerComposer);
        // Reads the customers from the server's POS context, which proves the create went through
        // the API and did not only change the local list.
        Assert.Contains(await ServerCustomersAsync(harness, workspace), c => c.Name == "Lydia Park" && c.Phone == "+1 555 0199");

        // Editing fills the shared composer with the stored values, so the name check also
        // confirms that the saved name was trimmed.
        workspace.EditCustomerCommand.Execute(created);
        Assert.Equal("Lydia Park", workspace.CustomerComposer.Name);
        workspace.CustomerComposer.Email = "lydia@example.com";
        workspace.SaveCustomerCommand.Execute(null);
        // Matching on the same Id shows that the edit changed the existing record and did not add
        // a second customer.
        await TestHarness.UntilAsync(() => workspace.Customers.Any(c => c.Id == created.Id && c.Email == "lydia@example.com") && !workspace.IsBusy);

        // Grace Mensah bought twice in cash in the first branch: two sales, two payments.
        // The Back button follows the command's CanExecuteChanged, as a bound button does.
        var backEnabled = false;
        // The handler recomputes backEnabled each time CanExecuteChanged fires; if the command
        // never raises it once the statement is open, the flag stays false and the later assertion
        // fails.
        workspace.BackToCustomersCommand.CanExecuteChanged += (_, _) => backEnabled = workspace.BackToCustomersCommand.CanExecute(null);
        var grace = workspace.Customers.Single(c => c.Name == "Grace Mensah");
        workspace.ViewCustomerStatementCommand.Execute(grace);
        // Returns the statement only after loading has stopped, so a statement left over from an
        // earlier view is not read while the new one is still loading.
        var statement = await TestHarness.UntilAsync(() => workspace.IsLoadingCustomerStatement ? null : workspace.ActiveCustomerStatement);
        Assert.Equal("Grace Mensah", statement.CustomerName);
        // Counts only rows with a positive amount, so rows with a zero debit or credit don't add
        // to the two expected on each side.
        Assert.Equal(2, statement.Transactions.Count(t => t.DebitAmount > 0m));
        Assert.Equal(2, statement.Transactions.Count(t => t.CreditAmount > 0m));
        Assert.True(backEnabled);
        workspace.BackToCustomersCommand.Execute(null);
        Assert.True(workspace.IsCustomersListOpen);

        // Looks the customer up again by Id to pass the list's current entry, the one that carries
        // the edited email.
        var edited = workspace.Customers.Single(c => c.Id == created.Id);
        // Delete only opens the confirmation; nothing is removed until the confirm command runs.
        workspace.DeleteCustomerCommand.Execute(edited);
        Assert.True(workspace.ShowDeleteCustomerConfirmation);
        workspace.ConfirmDeleteCustomerCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.Customers.All(c => c.Id != created.Id) && !workspace.IsBusy);
        Assert.False(workspace.ShowDeleteCustomerConfirmation);
        Assert.DoesNotContain(await ServerCustomersAsync(harness, workspace), c => c.Id == created.Id);
    }

    /// <summary>
    /// Checks two refusals: a blank name is stopped in the view model before any save, and deleting
    /// a customer with unpaid credit is rejected by the server.
    /// </summary>
    [AvaloniaFact]
    public async Task Customer_with_a_blank_name_or_an_open_credit_balance_is_refused()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        await OpenAsync(workspace, "customers");
        // The count is taken before the attempt so that the test can prove no customer was added.
        var count = workspace.Customers.Count;

        workspace.OpenCustomersModuleCommand.Execute(null);
        // A name made only of spaces counts as blank, just as the trimming in the first test
        // implies.
        workspace.CustomerComposer.Name = "   ";
        workspace.SaveCustomerCommand.Execute(null);
        Assert.True(workspace.IsErrorNotification);
        Assert.Equal("Enter a customer name before saving.", workspace.NotificationMessage);
        Assert.True(workspace.ShowCustomerComposer);
        Assert.Equal(count, workspace.Customers.Count);
        // Dismissing the error and closing the composer leaves the workspace idle before the
        // delete flow starts.
        workspace.DismissNotificationCommand.Execute(null);
        workspace.CloseCustomerComposerCommand.Execute(null);

        // Corner Cafe Ltd bought on credit and has not paid: the server keeps the customer.
        var cafe = workspace.Customers.Single(c => c.Name == "Corner Cafe Ltd");
        // The server's refusal shows up as an error notification titled "Delete failed", and the
        // customer stays both in the local list and on the server.
        workspace.DeleteCustomerCommand.Execute(cafe);
        workspace.ConfirmDeleteCustomerCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.IsErrorNotification && !workspace.IsBusy);
        Assert.Equal("Delete failed", workspace.NotificationTitle);
        Assert.Contains(workspace.Customers, c => c.Id == cafe.Id);
        Assert.Contains(await ServerCustomersAsync(harness, workspace), c => c.Id == cafe.Id);
    }

    /// <summary>
    /// A product created in the catalog must also appear in the POS product list, and later edits
    /// and its deletion must reach both lists and the server.
    /// </summary>
    [AvaloniaFact]
    public async Task Product_create_view_edit_and_delete_reach_the_catalog_and_the_pos()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        await OpenAsync(workspace, "products");

        // In the products module the primary catalog action opens the product composer; the test
        // waits for it instead of asserting at once.
        workspace.CatalogPrimaryActionCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.ShowProductComposer);
        workspace.ProductComposer.Name = "Green Tea 20 bags";
        // The category comes from the filter list and the unit from the catalog units, the same
        // collections the composer pickers use.
        workspace.SelectedProductComposerCategory = workspace.ProductCategoryFilters.Single(c => c.Name == "Beverages");
        workspace.SelectedProductComposerUnit = workspace.CatalogUnits.Single(u => u.Name == "Pack");
        workspace.ProductComposer.SellingPrice = 4.50m;
        workspace.ProductComposer.CostPrice = 3.00m;
        // InitialStock turns into the product's StockQuantity, and SellingPrice turns into
        // UnitPrice, as the assertions below check: 12 and 4.50.
        workspace.ProductComposer.InitialStock = 12m;
        workspace.SaveProductCommand.Execute(null);
        var product = await TestHarness.UntilAsync(() => workspace.IsBusy ? null : workspace.Products.FirstOrDefault(p => p.Name == "Green Tea 20 bags"));
        Assert.False(workspace.ShowProductComposer);
        Assert.Equal(12m, product.StockQuantity);
        Assert.Equal(4.50m, product.UnitPrice);
        // FilteredCatalogProducts is the catalog grid and FilteredProducts the POS list; both must
        // contain the new product without a manual reload.
        Assert.Contains(workspace.FilteredCatalogProducts, p => p.ProductId == product.ProductId);
        Assert.Contains(workspace.FilteredProducts, p => p.ProductId == product.ProductId);

        workspace.ViewCatalogProductCommand.Execute(product);
        // Details load asynchronously; CategoryLabel is expected to show the name of the chosen
        // category.
        var detail = await TestHarness.UntilAsync(() => workspace.IsProductDetailsLoading ? null : workspace.ActiveProductDetail);
        Assert.Equal("Green Tea 20 bags", detail.Name);
        Assert.Equal("Beverages", detail.CategoryLabel);
        workspace.CloseProductDetailsCommand.Execute(null);

        workspace.EditCatalogProductCommand.Execute(product);
        // Waiting also on IsBusy gives the edit time to load the stored product into the composer
        // before its fields are changed.
        await TestHarness.UntilAsync(() => workspace.ShowProductComposer && !workspace.IsBusy);
        Assert.Equal("Green Tea 20 bags", workspace.ProductComposer.Name);
        workspace.ProductComposer.SellingPrice = 4.95m;
        workspace.SaveProductCommand.Execute(null);
        // The price moves from 4.50 to 4.95, and the change must show in Products and in the POS
        // list.
        await TestHarness.UntilAsync(() => workspace.Products.Any(p => p.ProductId == product.ProductId && p.UnitPrice == 4.95m) && !workspace.IsBusy);
        Assert.Contains(workspace.FilteredProducts, p => p.ProductId == product.ProductId && p.UnitPrice == 4.95m);

        workspace.DeleteCatalogProductCommand.Execute(workspace.Products.Single(p => p.ProductId == product.ProductId));
        Assert.True(workspace.ShowDeleteProductConfirmation);
        workspace.ConfirmDeleteProductCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.Products.All(p => p.ProductId != product.ProductId) && !workspace.IsBusy);
        Assert.DoesNotContain(workspace.FilteredProducts, p => p.ProductId == product.ProductId);
        // A product missing from the server's POS context proves the delete reached the API.
        Assert.DoesNotContain(await ServerProductsAsync(harness, workspace), p => p.Id == product.ProductId);
    }

    /// <summary>
    /// A missing category is refused locally with a fixed message, while an SKU that is already
    /// taken is refused by the server; in both cases the composer stays open and no product is
    /// added.
    /// </summary>
    [AvaloniaFact]
    public async Task Product_without_a_category_or_with_a_taken_sku_is_not_saved()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        await OpenAsync(workspace, "products");
        var count = workspace.Products.Count;

        workspace.CatalogPrimaryActionCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.ShowProductComposer);
        workspace.ProductComposer.Name = "Green Tea 20 bags";
        workspace.SelectedProductComposerCategory = null;
        workspace.SaveProductCommand.Execute(null);
        // Asserted without waiting, because the category check runs before any server call.
        Assert.Equal("Choose a category before saving the product.", workspace.NotificationMessage);

        workspace.SelectedProductComposerCategory = workspace.ProductCategoryFilters.Single(c => c.Name == "Beverages");
        // The test expects a seeded product to hold this SKU already, so the server rejects the
        // save.
        workspace.ProductComposer.Sku = "SKU-0001";
        workspace.SaveProductCommand.Execute(null);
        // Waits for the server's refusal, which comes with the title "Product not saved" and a
        // message naming the SKU conflict.
        await TestHarness.UntilAsync(() => workspace.NotificationTitle == "Product not saved" && !workspace.IsBusy);
        Assert.Contains("already uses this SKU", workspace.NotificationMessage);
        Assert.True(workspace.ShowProductComposer);
        Assert.Equal(count, workspace.Products.Count);
    }

    /// <summary>
    /// Category and unit changes must also update the lists that product forms and POS filters
    /// read: ProductCategoryFilters and CatalogUnits.
    /// </summary>
    [AvaloniaFact]
    public async Task Categories_and_units_create_edit_and_delete_refresh_the_catalog_and_the_pos()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        await OpenAsync(workspace, "categories");

        workspace.OpenCategoryComposerCommand.Execute(null);
        workspace.CategoryComposer.Name = "Frozen Food";
        workspace.SaveCategoryCommand.Execute(null);
        // Returns null while busy, so the category is read only after the save has completed.
        var category = await TestHarness.UntilAsync(() => workspace.IsBusy ? null : workspace.CatalogCategories.FirstOrDefault(c => c.Name == "Frozen Food"));
        Assert.Contains(workspace.ProductCategoryFilters, f => f.Id == category.Id);

        // Renaming keeps the Id, so the filter list must show the new name under the same Id.
        workspace.EditCategoryCommand.Execute(category);
        workspace.CategoryComposer.Name = "Frozen Goods";
        workspace.SaveCategoryCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.CatalogCategories.Any(c => c.Id == category.Id && c.Name == "Frozen Goods") && !workspace.IsBusy);
        Assert.Contains(workspace.ProductCategoryFilters, f => f.Id == category.Id && f.Name == "Frozen Goods");

        workspace.DeleteCategoryCommand.Execute(workspace.CatalogCategories.Single(c => c.Id == category.Id));
        Assert.True(workspace.ShowDeleteCategoryConfirmation);
        workspace.ConfirmDeleteCategoryCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.CatalogCategories.All(c => c.Id != category.Id) && !workspace.IsBusy);
        Assert.DoesNotContain(workspace.ProductCategoryFilters, f => f.Id == category.Id);

        // Switches to the units module using the same helper, which waits for the module load to
        // finish.
        await OpenAsync(workspace, "units");
        workspace.OpenUnitComposerCommand.Execute(null);
        workspace.UnitComposer.Name = "Carton";
        workspace.UnitComposer.Symbol = "ctn";
        // The new unit is defined against the seeded Piece unit with a conversion factor of 24,
        // which the saved record must keep.
        workspace.SelectedUnitComposerBaseUnit = workspace.CatalogUnits.Single(u => u.Name == "Piece");
        workspace.UnitComposer.ConversionFactor = 24m;
        workspace.SaveUnitCommand.Execute(null);
        // CatalogUnitRecords is the unit management list and CatalogUnits the picker list; a
        // created unit must appear in both.
        var unit = await TestHarness.UntilAsync(() => workspace.IsBusy ? null : workspace.CatalogUnitRecords.FirstOrDefault(u => u.Name == "Carton"));
        Assert.Equal(24m, unit.ConversionFactor);
        Assert.Contains(workspace.CatalogUnits, u => u.Id == unit.Id);

        // Only the symbol changes, from ctn to box; the record is matched by Id.
        workspace.EditUnitCommand.Execute(unit);
        workspace.UnitComposer.Symbol = "box";
        workspace.SaveUnitCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.CatalogUnitRecords.Any(u => u.Id == unit.Id && u.Symbol == "box") && !workspace.IsBusy);

        workspace.DeleteUnitCommand.Execute(workspace.CatalogUnitRecords.Single(u => u.Id == unit.Id));
        Assert.True(workspace.ShowDeleteUnitConfirmation);
        workspace.ConfirmDeleteUnitCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.CatalogUnitRecords.All(u => u.Id != unit.Id) && !workspace.IsBusy);
        Assert.DoesNotContain(workspace.CatalogUnits, u => u.Id == unit.Id);
    }

    /// <summary>
    /// Deleting the seeded Beverages category or the Piece unit is refused by the server, and its
    /// message is passed to the notification unchanged while both records stay in place.
    /// </summary>
    [AvaloniaFact]
    public async Task Category_and_unit_still_in_use_are_kept_with_the_servers_message()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        await OpenAsync(workspace, "categories");

        var beverages = workspace.CatalogCategories.Single(c => c.Name == "Beverages");
        workspace.DeleteCategoryCommand.Execute(beverages);
        workspace.ConfirmDeleteCategoryCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.IsErrorNotification && !workspace.IsBusy);
        Assert.Contains("still has products", workspace.NotificationMessage);
        Assert.Contains(workspace.CatalogCategories, c => c.Id == beverages.Id);
        workspace.DismissNotificationCommand.Execute(null);
        // Dismissing the error and cancelling the delete clear the category flow before the unit
        // module opens.
        workspace.CancelDeleteCategoryCommand.Execute(null);

        await OpenAsync(workspace, "units");
        var piece = workspace.CatalogUnitRecords.Single(u => u.Name == "Piece");
        workspace.DeleteUnitCommand.Execute(piece);
        workspace.ConfirmDeleteUnitCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.IsErrorNotification && !workspace.IsBusy);
        Assert.Contains("still used", workspace.NotificationMessage);
        Assert.Contains(workspace.CatalogUnitRecords, u => u.Id == piece.Id);
    }

    /// <summary>
    /// Adds 5 to Bottled Water and expects the new level in the list and a matching line in its
    /// history.
    /// </summary>
    [AvaloniaFact]
    public async Task Stock_adjustment_shows_the_new_level_and_its_history_line()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        await OpenAsync(workspace, "inventory_lookup");
        var water = workspace.Products.Single(p => p.Name == "Bottled Water 75cl");

        workspace.OpenInventoryAdjustmentCommand.Execute(water);
        Assert.True(workspace.ShowInventoryAdjustment);
        workspace.SelectedInventoryAdjustmentType = workspace.InventoryAdjustmentTypeOptions.Single(o => o.Value == "add");
        workspace.InventoryAdjustmentComposer.QuantityText = "5";
        workspace.InventoryAdjustmentComposer.Reason = "Delivery recount";
        workspace.SaveInventoryAdjustmentCommand.Execute(null);
        // Uses the stock captured before the change: if it was 40, the wait ends once the product
        // shows 45 and nothing is busy.
        var adjusted = await TestHarness.UntilAsync(() => workspace.IsBusy ? null : workspace.Products.FirstOrDefault(p => p.ProductId == water.ProductId && p.StockQuantity == water.StockQuantity + 5m));
        Assert.False(workspace.ShowInventoryAdjustment);

        workspace.OpenInventoryHistoryCommand.Execute(adjusted);
        await TestHarness.UntilAsync(() => workspace.ShowInventoryHistory && !workspace.IsInventoryHistoryLoading);
        // The test takes the first history row to be the adjustment just saved.
        var line = workspace.InventoryHistoryRows.First();
        Assert.Equal("Delivery recount", line.Reason);
        Assert.Contains("5", line.QuantityDisplay);
        // The "0" format gives whole numbers, so a new level of 45 is looked for as "45".
        Assert.Contains((water.StockQuantity + 5m).ToString("0"), line.NewQuantityDisplay);
    }

    /// <summary>
    /// Checks the order of refusals: a zero quantity and a blank reason are stopped locally, and a
    /// subtraction that would go below zero is refused by the server while the stock stays the
    /// same.
    /// </summary>
    [AvaloniaFact]
    public async Task Stock_adjustment_without_quantity_or_reason_or_below_zero_is_refused()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        await OpenAsync(workspace, "inventory_lookup");
        var juice = workspace.Products.Single(p => p.Name == "Orange Juice 1L");

        workspace.OpenInventoryAdjustmentCommand.Execute(juice);
        workspace.SelectedInventoryAdjustmentType = workspace.InventoryAdjustmentTypeOptions.Single(o => o.Value == "subtract");
        workspace.InventoryAdjustmentComposer.QuantityText = "0";
        workspace.InventoryAdjustmentComposer.Reason = "Breakage";
        workspace.SaveInventoryAdjustmentCommand.Execute(null);
        // A quantity of 0 fails the local check at once, with no wait.
        Assert.Equal("Quantity required", workspace.NotificationTitle);

        // One more than the current stock: with 10 in stock, subtracting 11 would leave -1.
        workspace.InventoryAdjustmentComposer.QuantityText = (juice.StockQuantity + 1m).ToString("0");
        // A reason made only of spaces counts as missing.
        workspace.InventoryAdjustmentComposer.Reason = " ";
        workspace.SaveInventoryAdjustmentCommand.Execute(null);
        Assert.Equal("Reason required", workspace.NotificationTitle);

        workspace.InventoryAdjustmentComposer.Reason = "Breakage";
        workspace.SaveInventoryAdjustmentCommand.Execute(null);
        // With a valid reason the request goes to the server, which rejects the negative result;
        // the dialog stays open and the stock stays the same.
        await TestHarness.UntilAsync(() => workspace.NotificationTitle == "Adjustment failed" && !workspace.IsBusy);
        Assert.Contains("below zero", workspace.NotificationMessage);
        Assert.True(workspace.ShowInventoryAdjustment);
        Assert.Equal(juice.StockQuantity, workspace.Products.Single(p => p.ProductId == juice.ProductId).StockQuantity);
    }

    /// <summary>
    /// Selects a module by key through the harness and returns once the workspace is no longer
    /// busy, so its lists are loaded before a test uses them.
    /// </summary>
    private static async Task OpenAsync(WorkspaceScreenViewModel workspace, string key)
    {
        TestHarness.SelectModule(workspace, key);
        await TestHarness.UntilAsync(() => !workspace.IsBusy);
    }

    /// <summary>
    /// Reads the POS context from the server with web JSON defaults, using a client from the
    /// harness that is disposed after this single request.
    /// </summary>
    private static async Task<PosContextEnvelope> ServerPosContextAsync(TestHarness harness, WorkspaceScreenViewModel workspace)
    {
        using var client = harness.StandIn(workspace);
        return (await client.GetFromJsonAsync<PosContextEnvelope>("api/v1/pos/context", new JsonSerializerOptions(JsonSerializerDefaults.Web)))!;
    }

    /// <summary>
    /// The server's customer list, used to confirm that creates and deletes really reached the API.
    /// </summary>
    private static async Task<List<PosCustomerDto>> ServerCustomersAsync(TestHarness harness, WorkspaceScreenViewModel workspace)
        => (await ServerPosContextAsync(harness, workspace)).Customers;

    /// <summary>
    /// The server's product list, used to confirm that a deleted product is gone from the POS
    /// context.
    /// </summary>
    private static async Task<List<PosProductDto>> ServerProductsAsync(TestHarness harness, WorkspaceScreenViewModel workspace)
        => (await ServerPosContextAsync(harness, workspace)).Products;
}
