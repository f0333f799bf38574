using Telretor.Desktop.Core.Models;

namespace Telretor.Desktop.Core.Services;

/// <summary>
/// Signs a workstation in, online against the hosted API or offline from cached local data,
/// depending on DesktopLoginRequest.PreferOffline.
/// </summary>
public interface IAuthenticationService
{
    Task<AuthenticationResult> LoginAsync(
        DesktopLoginRequest request,
        CancellationToken cancellationToken = default);
}
