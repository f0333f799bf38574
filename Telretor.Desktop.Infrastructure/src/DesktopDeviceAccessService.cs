using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

/// <summary>
/// Registers the workstation as a device of the signed-in branch, requests offline access, loads
/// the device bootstrap and sends sync heartbeats, on the endpoints the hosted configuration names.
/// Each endpoint answers with an envelope of success, message and data.
/// </summary>
public sealed class DesktopDeviceAccessService : IDeviceAccessService
{
    private readonly IApiClient _apiClient;

    public DesktopDeviceAccessService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<DeviceRegistrationDto> RegisterDeviceAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        DesktopLoginRequest request,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(configuration.Endpoints.DeviceRegister, "api/v1/devices/register");
        var (envelope, _) = await _apiClient.PostAsync<DeviceEnvelope<DeviceRegistrationDto>>(
            session.BaseUrl,
            endpoint,
            new
            {
                deviceId = request.DeviceUuid,
                deviceName = request.DeviceName,
                branchId = session.Branch.Id,
                platform = "desktop"
            },
            session.AccessToken,
            cancellationToken);

        if (!envelope.Success || envelope.Data is null)
        {
            throw new DesktopApiException(envelope.Message ?? "The hosted server did not register this workstation.");
        }

        return envelope.Data;
    }

    public async Task<OfflineAccessResultDto> RequestOfflineAccessAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        DesktopLoginRequest request,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(configuration.Endpoints.DeviceOfflineAccess, "api/v1/devices/offline-access");
        var (envelope, _) = await _apiClient.PostAsync<DeviceEnvelope<OfflineAccessResultDto>>(
            session.BaseUrl,
            endpoint,
            new
            {
                deviceId = request.DeviceUuid,
                deviceName = request.DeviceName,
                branchId = session.Branch.Id
            },
            session.AccessToken,
            cancellationToken);

        if (!envelope.Success || envelope.Data is null)
        {
            throw new DesktopApiException(envelope.Message ?? "The hosted server refused offline access for this workstation.");
        }

        return envelope.Data;
    }

    public async Task<DeviceBootstrapPayloadDto> GetBootstrapAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        string deviceUuid,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(configuration.Endpoints.DeviceBootstrap, "api/v1/devices/bootstrap");
        endpoint = AppendQuery(endpoint, "device_id", deviceUuid);
        endpoint = AppendQuery(endpoint, "branch_id", session.Branch.Id.ToString());

        var (envelope, _) = await _apiClient.ResolveGetAsync<DeviceEnvelope<DeviceBootstrapPayloadDto>>(
            session.BaseUrl,
            endpoint,
            session.AccessToken,
            cancellationToken);

        if (!envelope.Success || envelope.Data is null)
        {
            throw new DesktopApiException(envelope.Message ?? "Failed to load the device bootstrap.");
        }

        return envelope.Data;
    }

    public async Task<SyncHeartbeatResultDto> SendHeartbeatAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        string deviceUuid,
        LocalDatabaseStatus localDatabaseStatus,
        string? lastError = null,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(configuration.Endpoints.SyncHeartbeat, "api/v1/sync/heartbeat");
        var (envelope, _) = await _apiClient.PostAsync<DeviceEnvelope<SyncHeartbeatResultDto>>(
            session.BaseUrl,
            endpoint,
            new
            {
                deviceId = deviceUuid,
                branchId = session.Branch.Id,
                pendingQueueCount = localDatabaseStatus.PendingQueueCount,
                lastSequence = localDatabaseStatus.LastSequence,
                lastSnapshotAt = localDatabaseStatus.LastSnapshotAt,
                lastError
            },
            session.AccessToken,
            cancellationToken);

        if (!envelope.Success || envelope.Data is null)
        {
            throw new DesktopApiException(envelope.Message ?? "The hosted server rejected the sync heartbeat.");
        }

        return envelope.Data;
    }

    private static string ResolveEndpoint(string? configuredEndpoint, string fallback)
        => string.IsNullOrWhiteSpace(configuredEndpoint) ? fallback : configuredEndpoint;

    private static string AppendQuery(string relativePath, string key, string value)
    {
        var separator = relativePath.Contains('?', StringComparison.Ordinal) ? "&" : "?";
        return $"{relativePath}{separator}{Uri.EscapeDataString(key)}={Uri.EscapeDataString(value)}";
    }

    private sealed class DeviceEnvelope<T>
        where T : class
    {
        public bool Success { get; set; }

        public string? Message { get; set; }

        public T? Data { get; set; }
    }
}
