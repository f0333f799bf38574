/*
 * Declares asynchronous device-access operations, each taking a DesktopSession and a
 * PublicConfigEnvelope. Registration and offline access take the login request, while bootstrap
 * and heartbeat are keyed by a device UUID string.
 */
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Core.Services;

public interface IDeviceAccessService
{
    Task<DeviceRegistrationDto> RegisterDeviceAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        DesktopLoginRequest request,
        CancellationToken cancellationToken = default);

    Task<OfflineAccessResultDto> RequestOfflineAccessAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        DesktopLoginRequest request,
        CancellationToken cancellationToken = default);

    Task<DeviceBootstrapPayloadDto> GetBootstrapAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        string deviceUuid,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// lastError defaults to null, so callers may omit it and send only the device UUID with the
    /// local database status; the optional cancellation token comes last.
    /// </summary>
    Task<SyncHeartbeatResultDto> SendHeartbeatAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        string deviceUuid,
        LocalDatabaseStatus localDatabaseStatus,
        string? lastError = null,
        CancellationToken cancellationToken = default);
}
