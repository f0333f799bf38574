using Telretor.Desktop.Core.Models;

namespace Telretor.Desktop.Core.Services;

public interface IDesktopBootstrapService
{
    /// <summary>
    /// Fetches the public hosted configuration (resolving a pairing code first when one is given)
    /// and saves the connection settings.
    /// </summary>
    Task<DesktopBootstrapResult> FetchAsync(
        DesktopBootstrapRequest request,
        CancellationToken cancellationToken = default);
}
