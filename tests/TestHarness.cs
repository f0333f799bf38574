using System.Net.Http.Headers;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Microsoft.AspNetCore.Builder;
using Telretor.BackOfficeStub;
using Xunit;
using DesktopApp = Telretor.Desktop.App.App;
using Telretor.Desktop.App.ViewModels;

[assembly: AvaloniaTestApplication(typeof(Telretor.Desktop.Tests.TestHarness))]

// Every test drives the program on the one headless UI thread; run them one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telretor.Desktop.Tests;

/// <summary>
/// Starts the back-office stand-in in-process on a free 127.0.0.1 port and the program's own
/// composition root against a settings file and local database in a fresh temporary folder.
/// </summary>
public sealed class TestHarness : IAsyncDisposable
{
    private readonly string _folder;

    private TestHarness(WebApplication stub, string folder)
    {
        Stub = stub;
        _folder = folder;
        BaseUrl = stub.Urls.First();
        Main = DesktopApp.CreateMainWindowViewModel(SettingsPath, Path.Combine(folder, "desktop.db"));
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<DesktopApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public WebApplication Stub { get; private set; }

    public string BaseUrl { get; }

    public string SettingsPath => Path.Combine(_folder, "settings.json");

    public MainWindowViewModel Main { get; private set; }

    public static async Task<TestHarness> StartAsync(params string[] stubSettings)
    {
        var folder = Path.Combine(Path.GetTempPath(), "telretor-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var stub = BackOffice.Create(["--urls", "http://127.0.0.1:0", .. stubSettings]);
        await stub.StartAsync();
        var harness = new TestHarness(stub, folder);
        await harness.Main.InitializeAsync();
        return harness;
    }

    /// <summary>
    /// Restarts the program on the same settings and local database, as a user reopening it.
    /// </summary>
    public async Task RestartProgramAsync()
    {
        Main = DesktopApp.CreateMainWindowViewModel(SettingsPath, Path.Combine(_folder, "desktop.db"));
        await Main.InitializeAsync();
    }

    public async Task StopStubAsync()
    {
        await Stub.StopAsync();
        await Stub.DisposeAsync();
    }

    /// <summary>
    /// Configures the server by pairing code, signs in online and pairs the workstation on the
    /// first sign-in, returning the workspace screen once its first load has finished.
    /// </summary>
    public async Task<WorkspaceScreenViewModel> SignInAsync(string email = Users.Owner, string password = Users.OwnerPassword)
    {
        var login = await OpenLoginAsync();
        login.Email = email;
        login.Password = password;
        login.OnlineLoginCommand.Execute(null);
        await UntilAsync(() => Main.CurrentScreen is WorkspaceScreenViewModel || login.IsPairingStage);
        if (login.IsPairingStage)
        {
            login.PairingCode = Users.PairingCode;
            login.PairWorkspaceCommand.Execute(null);
        }

        // The sign-in stays busy until the workspace has run its first load (refresh, catalog and
        // heartbeat), which it starts after the workspace is already on screen.
        var workspace = await UntilAsync(() => Main.CurrentScreen as WorkspaceScreenViewModel);
        await UntilAsync(() => !login.IsBusy && !workspace.IsBusy);
        return workspace;
    }

    /// <summary>
    /// Fills the configuration screen with the stand-in's URL and workspace slug.
    /// </summary>
    public async Task<LoginScreenViewModel> OpenLoginAsync()
    {
        if (Main.CurrentScreen is ConfigurationScreenViewModel configuration)
        {
            configuration.ServerUrl = BaseUrl;
            configuration.WorkspaceSlug = "demo";
            configuration.ConnectCommand.Execute(null);
        }

        return await UntilAsync(() => Main.CurrentScreen as LoginScreenViewModel);
    }

    /// <summary>
    /// Opens a module from the sidebar, as a user clicks it.
    /// </summary>
    public static void SelectModule(WorkspaceScreenViewModel workspace, string key)
    {
        workspace.SelectModuleCommand.Execute(workspace.NavigationSections.SelectMany(section => section.Items).Single(item => item.Key == key));
        Assert.Equal(key, workspace.ActiveDesktopModuleKey);
    }

    /// <summary>
    /// A button bound to the command in a shown window: as on the screen, it re-reads whether it
    /// is enabled only when the command announces a change.
    /// </summary>
    public static Button ButtonFor(ICommand command, object? parameter = null)
    {
        var button = new Button { Command = command, CommandParameter = parameter };
        new Window { Content = button }.Show();
        return button;
    }

    /// <summary>
    /// Completes the sale in the cart and returns the invoice number or local reference the
    /// screen reports.
    /// </summary>
    public static async Task<string> CompleteSaleAsync(WorkspaceScreenViewModel workspace)
    {
        workspace.CompleteSaleCommand.Execute(null);
        var status = await UntilAsync(() =>
            workspace.Cart.Count == 0 && !workspace.IsBusy && workspace.StatusMessage.Contains("Sale ") ? workspace.StatusMessage : null);
        return status.Split(' ', '/').Last(word => word.StartsWith("INV-") || word.StartsWith("OFF-")).TrimEnd('.');
    }

    /// <summary>
    /// An HTTP client on the stand-in with the signed-in user's token, to see what the server holds.
    /// </summary>
    public HttpClient StandIn(WorkspaceScreenViewModel workspace)
    {
        var client = new HttpClient { BaseAddress = new Uri(BaseUrl) };
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", workspace.Session.AccessToken);
        return client;
    }

    /// <summary>
    /// Waits on the UI thread until the value is there (commands run as async void).
    /// </summary>
    public static async Task<T> UntilAsync<T>(Func<T?> read, int seconds = 20)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            var value = read();
            if (value is not null && value is not false)
            {
                return value;
            }

            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException("The program did not reach the expected state.");
            }

            await Task.Delay(25);
        }
    }

    public static Task UntilAsync(Func<bool> condition, int seconds = 20)
        => UntilAsync<object>(() => condition() ? true : null, seconds);

    public async ValueTask DisposeAsync()
    {
        try
        {
            await StopStubAsync();
        }
        catch (ObjectDisposedException)
        {
        }

        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }
}

/// <summary>
/// Sign-ins seeded by the stand-in (stubs/Seed.cs).
/// </summary>
public static class Users
{
    public const string Owner = "admin@demo.test";
    public const string OwnerPassword = "admin123";
    public const string Manager = "manager@demo.test";
    public const string ManagerPassword = "manager123";
    public const string PairingCode = "DEMO-PAIR-2468";
}
