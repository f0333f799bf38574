/*
 * Drives the workspace view model through its dashboard, analytics, reports and
 * workstation-settings modules after signing in through the shared harness. Each test acts as a
 * user would, by executing commands and setting bound properties, then polls with UntilAsync until
 * the asynchronous work has landed before it asserts. Figures are checked against what the
 * dashboard first shows, so the tests hold for whatever data the server seeds. One test stops the
 * server to check the cached fallback, and another restarts the program to check that the language
 * choice persists.
 */
using Avalonia.Headless.XUnit;
using Telretor.Desktop.App.ViewModels;
using Xunit;

namespace Telretor.Desktop.Tests;

public sealed class InsightsJobTests
{
    [AvaloniaFact]
    public async Task Dashboard_shows_the_summary_and_a_POS_sale_after_a_refresh_and_analytics_follow()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();

        Assert.Equal("dashboard", workspace.ActiveDesktopModuleKey);
        Assert.NotEmpty(workspace.RecentSales);
        Assert.NotEmpty(workspace.LowStockAlerts);
        Assert.NotEmpty(workspace.DashboardTransactionSeries);
        // The transaction count before the sale; the refreshed dashboard must show exactly one
        // more.
        var transactions = int.Parse(workspace.TransactionsValue);

        TestHarness.SelectModule(workspace, "pos");
        await TestHarness.UntilAsync(() => workspace.Products.Count > 0);
        workspace.AddProductCommand.Execute(workspace.Products.Single(product => product.Name == "Cola 50cl"));
        // Pays exactly the grand total; invariant culture keeps a dot as the decimal separator
        // whatever the machine's locale is.
        workspace.PaidAmountText = workspace.GrandTotal.ToString(System.Globalization.CultureInfo.InvariantCulture);
        var invoice = await TestHarness.CompleteSaleAsync(workspace);

        TestHarness.SelectModule(workspace, "dashboard");
        // Refresh runs asynchronously, so the wait needs both IsBusy to clear and the new invoice
        // to appear among recent sales.
        workspace.RefreshCommand.Execute(null);
        await TestHarness.UntilAsync(() => !workspace.IsBusy && workspace.RecentSales.Any(sale => sale.InvoiceNumber == invoice));
        Assert.Equal(transactions + 1, int.Parse(workspace.TransactionsValue));
        Assert.Contains($"{transactions + 1} transactions", workspace.DashboardSummaryText);

        TestHarness.SelectModule(workspace, "analytics");
        // The analytics low-stock summary must include the same alert count the dashboard holds.
        Assert.Contains(workspace.LowStockAlerts.Count.ToString(), workspace.AnalyticsLowStockSummary);
        Assert.NotEmpty(workspace.AnalyticsTransactionSeries);
        // Matches if any digit from 1 to 9 appears, so the total only has to be non-zero, not a
        // set amount.
        Assert.Matches("[1-9]", workspace.AnalyticsTotalSalesValue);
        TestHarness.SelectModule(workspace, "activity_summary");
        Assert.True(workspace.IsActivitySummaryModule);
    }

    [AvaloniaFact]
    public async Task With_the_server_down_a_refresh_keeps_the_cached_dashboard_and_the_update_check_is_refused()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        // The figures are captured before the server stops; after the failed refresh they must be
        // unchanged.
        var recent = workspace.RecentSales.Select(sale => sale.InvoiceNumber).ToList();
        var today = workspace.TodaySalesValue;

        await harness.StopStubAsync();
        workspace.RefreshCommand.Execute(null);
        // The status prefix is how the refresh reports that the server could not be reached.
        await TestHarness.UntilAsync(() => !workspace.IsBusy && workspace.StatusMessage.StartsWith("Hosted server unavailable"));

        Assert.Equal(recent, workspace.RecentSales.Select(sale => sale.InvoiceNumber));
        Assert.Equal(today, workspace.TodaySalesValue);
        Assert.True(workspace.IsOfflineMode);
        // Once the workspace is in offline mode, the update check cannot run.
        Assert.False(workspace.CheckForUpdatesCommand.CanExecute(null));
    }

    [AvaloniaFact]
    public async Task Reports_open_each_report_and_the_table_and_chart_follow_the_filters()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        TestHarness.SelectModule(workspace, "reports");
        await TestHarness.UntilAsync(() => workspace.SalesHistoryRows.Count > 0 && !workspace.IsBusy);

        // Every report card must open, refresh, show metrics and rows, and then return to the
        // index.
        foreach (var card in workspace.ReportCards)
        {
            workspace.OpenReportCommand.Execute(card);
            // Waits for the report key and the refreshed status together before checking the
            // report's contents.
            await TestHarness.UntilAsync(() => workspace.ActiveReportKey == card.Key && workspace.StatusMessage.Contains("refreshed"));
            Assert.True(workspace.IsReportDetailOpen);
            Assert.NotEmpty(workspace.ReportMetrics);
            Assert.True(workspace.HasReportRows, card.Key);
            workspace.BackToReportsCommand.Execute(null);
            Assert.True(workspace.IsReportsIndexOpen);
        }

        workspace.OpenReportCommand.Execute(workspace.ReportCards.Single(card => card.Key == "sales"));
        await TestHarness.UntilAsync(() => workspace.IsSalesReportDetail);
        Assert.True(workspace.ShowReportCharts);
        // The sum of the first series' values; a positive total shows that the chart holds sales.
        var points = ((LiveChartsCore.ISeries<decimal>)workspace.ReportSalesTrendSeries[0]).Values!.Sum();
        Assert.True(points > 0);
        // A start date of tomorrow excludes every sale, so the table shows its empty state and the
        // chart sums to zero. Applying the filter is checked with no wait.
        workspace.ReportDateFrom = DateTimeOffset.Now.Date.AddDays(1);
        workspace.ApplyReportFiltersCommand.Execute(null);
        Assert.True(workspace.ShowReportPrimaryEmptyState);
        Assert.Equal(0m, ((LiveChartsCore.ISeries<decimal>)workspace.ReportSalesTrendSeries[0]).Values!.Sum());

        workspace.BackToReportsCommand.Execute(null);
        workspace.OpenReportCommand.Execute(workspace.ReportCards.Single(card => card.Key == "products"));
        await TestHarness.UntilAsync(() => workspace.IsProductReportDetail);
        var allProducts = workspace.ReportRows.Count;
        // The Snacks category narrows the product rows to three, which is fewer than the
        // unfiltered count.
        workspace.SelectedReportCategoryFilter = workspace.ProductCategoryFilters.Single(filter => filter.Name == "Snacks");
        Assert.Equal(3, workspace.ReportRows.Count);
        Assert.True(allProducts > 3);
    }

    [AvaloniaFact]
    public async Task Workstation_settings_list_no_printers_off_Windows_offer_no_save_keep_the_language_and_check_for_updates()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        TestHarness.SelectModule(workspace, "workstation_settings");

        // No printers are listed here, so saving and test printing stay disabled even after the
        // width and auto-print are changed.
        Assert.Empty(workspace.InstalledPrinters);
        Assert.True(workspace.ShowInstalledPrintersEmptyState);
        Assert.StartsWith("No Windows printer was found", workspace.WorkstationSettingsStatus);
        workspace.SelectedReceiptWidthOption = workspace.ReceiptWidthOptions.Last();
        workspace.AutoPrintEnabled = true;
        Assert.False(workspace.SaveWorkstationSettingsCommand.CanExecute(null));
        Assert.False(workspace.PrintWorkstationTestCommand.CanExecute(null));

        workspace.SelectedLanguageOption = workspace.LanguageOptions.Single(option => option.Value == "ha");
        Assert.Equal("ha", workspace.SelectedLanguageOption.Value);
        // With the server's default latest version, the check reports that the program is up to
        // date, and the version text includes 1.0.0.
        workspace.CheckForUpdatesCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.UpdateStatusText == "Telretor Desktop is up to date.");
        Assert.False(workspace.UpdateAvailable);
        Assert.Contains("1.0.0", workspace.LatestUpdateVersionText);
        // The restart must wait until the file holds the language, or the reopened program would
        // not see it.
        await TestHarness.UntilAsync(() => SettingsText(harness).Contains("\"languageCode\": \"ha\""));
        await harness.RestartProgramAsync();
        var reopened = await harness.SignInAsync();
        // After the restart and a new sign-in, the saved language is restored.
        Assert.Equal("ha", reopened.SelectedLanguageOption.Value);
        TestHarness.SelectModule(reopened, "workstation_settings");
        Assert.Empty(reopened.InstalledPrinters);
    }

    [AvaloniaFact]
    public async Task Check_for_updates_shows_a_newer_version_with_its_download_address()
    {
        // The extra arguments make the server report 9.0.0 as the latest version, which is newer
        // than the 1.0.0 that the previous test found up to date.
        await using var harness = await TestHarness.StartAsync("--DesktopLatestVersion", "9.0.0");
        var workspace = await harness.SignInAsync();
        workspace.CheckForUpdatesCommand.Execute(null);
        await TestHarness.UntilAsync(() => workspace.UpdateAvailable);
        Assert.Equal("AVAILABLE", workspace.UpdateBadgeText);
        Assert.Equal("Latest version: 9.0.0", workspace.LatestUpdateVersionText);
        // The download address is built from the server's base URL and the version.
        Assert.Equal(harness.BaseUrl + "/downloads/telretor-desktop-9.0.0", workspace.UpdateDownloadUrl);
    }

    /// <summary>
    /// The saved settings file; the language choice is written without being awaited, as a user
    /// would wait a moment before reopening the program.
    /// </summary>
    private static string SettingsText(TestHarness harness)
    {
        try
        {
            // Reading can collide with the program's write. An IOException yields an empty string,
            // which UntilAsync treats as not yet written and retries.
            return File.ReadAllText(harness.SettingsPath);
        }
        catch (IOException)
        {
            return string.Empty;
        }
    }
}
