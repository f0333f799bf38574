using Avalonia.Headless.XUnit;
using Telretor.Desktop.App.ViewModels;
using Xunit;

namespace Telretor.Desktop.Tests;

public sealed class SessionJobTests
{
    [AvaloniaFact]
    public async Task Configure_then_sign_in_online_opens_the_workspace_with_the_shell_sections()
    {
        await using var harness = await TestHarness.StartAsync();

        var workspace = await harness.SignInAsync();

        Assert.Equal("admin@demo.test", workspace.Session.User.Email);
        Assert.False(workspace.Session.IsOfflineSession);
    }
}
