/*
 * Declares asynchronous shell operations, each taking the current DesktopSession and a
 * PublicConfigEnvelope, so a caller needs both before making any call.
 */
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Core.Services;

public interface IDesktopShellService
{
    Task<DesktopShellEnvelope> GetShellAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        CancellationToken cancellationToken = default);

    Task<DesktopWebSessionDataDto> CreateWebSessionAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        string target,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// currentVersion is a plain string, so any parsing or format rule for it is left to the
    /// implementation.
    /// </summary>
    Task<DesktopUpdateEnvelope> CheckForUpdatesAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        string currentVersion,
        CancellationToken cancellationToken = default);
}
