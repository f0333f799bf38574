/*
 * Walks through the screens before and around the workspace: server configuration with a pairing
 * code, online and offline sign-in, the admin modules, the guided tour, and leaving the workspace.
 * Each test starts from a fresh harness and reads harness.Main.CurrentScreen to see which screen
 * view model is shown, waiting with UntilAsync until the cast succeeds after asynchronous
 * navigation. Two tests restart the program to check what persists: a saved server pairing opens
 * on the login screen, and a login cached while online still works with the server stopped.
 */
using Avalonia.Headless.XUnit;
using Telretor.Desktop.App.ViewModels;
using Xunit;

namespace Telretor.Desktop.Tests;

public sealed class SessionJobTests
{
    [AvaloniaFact]
    public async Task Configure_server_shows_a_refused_pairing_code_and_saves_an_accepted_one()
    {
        await using var harness = await TestHarness.StartAsync();
        // A fresh program with no saved server starts on the configuration screen.
        var configuration = Assert.IsType<ConfigurationScreenViewModel>(harness.Main.CurrentScreen);

        // A URL of only whitespace keeps Connect disabled.
        configuration.ServerUrl = " ";
        Assert.False(configuration.ConnectCommand.CanExecute(null));

        configuration.ServerUrl = harness.BaseUrl;
        // A code the server refuses keeps this screen and shows the server's error message.
        configuration.PairingCode = "NOPE-0000";
        configuration.ConnectCommand.Execute(null);
        await TestHarness.UntilAsync(() => configuration.HasError);
        Assert.Equal("This pairing code is not valid or has expired. Generate a new code from the workspace admin page.", configuration.ErrorMessage);

        configuration.PairingCode = Users.PairingCode;
        configuration.ConnectCommand.Execute(null);
        // An accepted code moves on to the login screen, which shows the server and the workspace
        // slug.
        var login = await TestHarness.UntilAsync(() => harness.Main.CurrentScreen as LoginScreenViewModel);
        Assert.Equal(harness.BaseUrl, login.ServerSummary);
        Assert.Equal("Workspace slug: demo", login.WorkspaceSummary);

        // The pairing is saved, so a restart opens directly on the login screen.
        await harness.RestartProgramAsync();
        Assert.IsType<LoginScreenViewModel>(harness.Main.CurrentScreen);
    }

    [AvaloniaFact]
    public async Task Sign_in_online_refuses_a_wrong_password_then_chooses_a_workspace_and_pairs_it()
    {
        await using var harness = await TestHarness.StartAsync();
        var login = await harness.OpenLoginAsync();

        login.Email = Users.Manager;
        login.Password = "wrong";
        login.OnlineLoginCommand.Execute(null);
        await TestHarness.UntilAsync(() => login.HasError);
        Assert.Equal("These credentials do not match our records.", login.NotificationMessage);

        login.Password = Users.ManagerPassword;
        login.OnlineLoginCommand.Execute(null);
        // The manager has two memberships, so sign-in stops at a selection stage; choosing one and
        // signing in again leads to the pairing stage.
        await TestHarness.UntilAsync(() => login.IsSelectionStage);
        Assert.Equal(2, login.WorkspaceMemberships.Count);
        login.SelectedMembership = login.WorkspaceMemberships.Single(membership => membership.BranchName == "Second Branch");
        login.OnlineLoginCommand.Execute(null);
        await TestHarness.UntilAsync(() => login.IsPairingStage);
        login.PairingCode = Users.PairingCode;
        // Pairing finishes the sign-in and opens the workspace online on the chosen branch.
        login.PairWorkspaceCommand.Execute(null);

        var workspace = await TestHarness.UntilAsync(() => harness.Main.CurrentScreen as WorkspaceScreenViewModel);
        Assert.Equal(Users.Manager, workspace.Session.User.Email);
        Assert.Equal("Second Branch", workspace.Session.Branch.Name);
        Assert.False(workspace.Session.IsOfflineSession);
        await TestHarness.UntilAsync(() => !login.IsBusy);
        Assert.Equal("Hosted server reachable. Sync can continue.", workspace.SyncConnectionText);
    }

    [AvaloniaFact]
    public async Task Sign_in_offline_with_the_server_down_opens_the_cached_workspace_and_refuses_a_wrong_password()
    {
        await using var harness = await TestHarness.StartAsync();
        // Signing in online once caches the login and the products; the server is then stopped and
        // the program restarted.
        var productCount = (await harness.SignInAsync()).Products.Count;
        await harness.StopStubAsync();
        await harness.RestartProgramAsync();

        var login = Assert.IsType<LoginScreenViewModel>(harness.Main.CurrentScreen);
        // The login screen offers offline sign-in because a login is cached.
        Assert.True(login.IsOfflineAvailable);
        login.Password = Users.OwnerPassword;
        // Online sign-in fails with the server down, and the message points to Work Offline.
        login.OnlineLoginCommand.Execute(null);
        await TestHarness.UntilAsync(() => login.HasError);
        Assert.Equal("Online login could not reach the hosted API. If this workstation was synced before, use Work Offline.", login.ErrorMessage);

        login.Password = "wrong";
        // Offline sign-in with a wrong password is refused.
        login.OfflineLoginCommand.Execute(null);
        await TestHarness.UntilAsync(() => login.HasError);
        Assert.Equal("These offline credentials are not recognised on this workstation.", login.ErrorMessage);

        login.Password = Users.OwnerPassword;
        login.OfflineLoginCommand.Execute(null);
        var workspace = await TestHarness.UntilAsync(() => harness.Main.CurrentScreen as WorkspaceScreenViewModel);
        await TestHarness.UntilAsync(() => !login.IsBusy && !workspace.IsBusy);
        Assert.True(workspace.Session.IsOfflineSession);
        Assert.Equal("Offline session active. Manual sync requires signing in online first.", workspace.SyncConnectionText);
        Assert.Equal(Users.Owner, workspace.Session.User.Email);
        Assert.True(productCount > 0);
        // The offline workspace shows as many products as the earlier online session did.
        Assert.Equal(productCount, workspace.Products.Count);
    }

    [AvaloniaFact]
    public async Task Web_admin_modules_show_the_workspace_figures()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();

        TestHarness.SelectModule(workspace, "admin_overview");
        Assert.True(workspace.IsAdminOverviewModule);
        // The product count is taken from the view model itself; only the user, branch and role
        // counts are fixed in the expected text.
        Assert.Equal("3 users / 2 branches / 3 roles / " + workspace.AdminProductsCount + " products", workspace.AdminOverviewSummary);

        TestHarness.SelectModule(workspace, "admin_users");
        Assert.True(workspace.IsAdminUsersModule);
        Assert.Equal("3", workspace.AdminUsersCount);

        TestHarness.SelectModule(workspace, "admin_subscription");
        Assert.True(workspace.IsAdminSubscriptionModule);
        Assert.Equal("Business", workspace.SubscriptionPlanSummary);
        Assert.Equal("Offline sync is enabled for approved desktop flows.", workspace.OfflineReadinessSummary);
    }

    [AvaloniaFact]
    public async Task Guided_tour_starts_steps_forward_and_back_and_skips()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();

        workspace.StartTourCommand.Execute(null);
        Assert.True(workspace.ShowWorkspaceTour);
        // At the first tour step there is nothing to go back to.
        Assert.False(workspace.PreviousTourCommand.CanExecute(null));

        // Tour steps select modules: the first Next shows dashboard, the second shows pos, and
        // Previous returns to dashboard.
        workspace.NextTourCommand.Execute(null);
        Assert.Equal("dashboard", workspace.ActiveDesktopModuleKey);
        workspace.NextTourCommand.Execute(null);
        Assert.Equal("pos", workspace.ActiveDesktopModuleKey);
        workspace.PreviousTourCommand.Execute(null);
        Assert.Equal("dashboard", workspace.ActiveDesktopModuleKey);

        workspace.SkipTourCommand.Execute(null);
        Assert.False(workspace.ShowWorkspaceTour);
    }

    [AvaloniaFact]
    public async Task Sign_out_asks_first_and_switch_workspace_and_change_server_leave_the_workspace()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();

        // Sign-out asks for confirmation first, and cancelling keeps the same workspace screen.
        workspace.SignOutCommand.Execute(null);
        Assert.True(workspace.ShowSignOutConfirmation);
        workspace.CancelSignOutCommand.Execute(null);
        Assert.False(workspace.ShowSignOutConfirmation);
        Assert.Same(workspace, harness.Main.CurrentScreen);

        workspace.SignOutCommand.Execute(null);
        workspace.ConfirmSignOutCommand.Execute(null);
        await TestHarness.UntilAsync(() => harness.Main.CurrentScreen as LoginScreenViewModel);

        workspace = await harness.SignInAsync();
        // Switching workspace returns to the login screen; changing server goes to configuration
        // with the slug empty and no saved server summary.
        workspace.SwitchWorkspaceCommand.Execute(null);
        await TestHarness.UntilAsync(() => harness.Main.CurrentScreen as LoginScreenViewModel);

        workspace = await harness.SignInAsync();
        workspace.ChangeServerCommand.Execute(null);
        var configuration = await TestHarness.UntilAsync(() => harness.Main.CurrentScreen as ConfigurationScreenViewModel);
        Assert.Equal(string.Empty, configuration.WorkspaceSlug);
        Assert.Equal("No hosted client has been configured on this workstation yet.", configuration.LastConfiguredSummary);
    }
}
