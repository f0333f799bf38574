/*
 * Starts the Avalonia application and builds its main screen. A handler on the UI dispatcher logs
 * each unhandled exception and marks it handled. Under the classic desktop lifetime, the main
 * window gets a view model from CreateMainWindowViewModel. That method builds every service around
 * one ApiClient, one settings store and one local database, and hands the same catalog, pos and
 * back-office instances to both the view model and the sync service.
 */
using System.Net.Http;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Telretor.Desktop.App.Services;
using Telretor.Desktop.App.ViewModels;
using Telretor.Desktop.App.Views;
using Telretor.Desktop.Infrastructure.Http;
using Telretor.Desktop.Infrastructure.Services;

namespace Telretor.Desktop.App;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // A failure a command has already shown to the user is logged instead of closing the program.
        Dispatcher.UIThread.UnhandledException += (_, e) =>
        {
            DesktopErrorLog.Write("unhandled", e.Exception);
            // Setting Handled stops the exception from going any further, so the application keeps
            // running once the entry is written.
            e.Handled = true;
        };

        // A window and view model are created only under the classic desktop lifetime; any other
        // lifetime gets neither.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var viewModel = CreateMainWindowViewModel();
            desktop.MainWindow = new MainWindow { DataContext = viewModel };
            // The task is discarded, so the window is shown at once while initialization carries
            // on.
            _ = viewModel.InitializeAsync();
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Composition root: the real services of the infrastructure layer, sharing one API client,
    /// one settings store and one local database.
    /// </summary>
    public static MainWindowViewModel CreateMainWindowViewModel(string? settingsPath = null, string? databasePath = null)
    {
        // The 30-second timeout applies to every request made through this one shared client.
        var apiClient = new ApiClient(new HttpClient { Timeout = TimeSpan.FromSeconds(30) });
        var settingsStore = new DesktopSettingsStore(settingsPath);
        var localDatabase = new SqliteLocalDatabaseService(databasePath);
        var deviceAccess = new DesktopDeviceAccessService(apiClient);
        var catalog = new DesktopCatalogService(apiClient, localDatabase);
        // The pos and catalog instances are passed again to WorkstationSyncService below, so sync
        // and the screens work on the same objects.
        var pos = new DesktopPosService(apiClient, localDatabase);
        var salesHistory = new DesktopSalesHistoryService(apiClient);
        var purchases = new DesktopPurchaseService(apiClient);
        var suppliers = new DesktopSupplierService(apiClient);
        var expenses = new DesktopExpenseService(apiClient);
        var payments = new DesktopPaymentService(apiClient);
        var transfers = new DesktopTransferService(apiClient);

        return new MainWindowViewModel(
            settingsStore,
            new DesktopBootstrapService(apiClient, settingsStore),
            new AuthenticationService(apiClient, settingsStore, localDatabase, deviceAccess),
            new BranchConfigurationService(apiClient),
            localDatabase,
            new DesktopDashboardService(apiClient, localDatabase),
            catalog,
            pos,
            salesHistory,
            purchases,
            suppliers,
            expenses,
            payments,
            transfers,
            new WorkstationSyncService(pos, catalog, salesHistory, purchases, suppliers, expenses, payments, transfers, localDatabase),
            new DesktopPrintService(apiClient),
            deviceAccess,
            new DesktopShellService(apiClient));
    }
}
