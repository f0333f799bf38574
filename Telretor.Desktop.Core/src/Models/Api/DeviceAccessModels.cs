namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// This workstation as registered with the hosted server.
/// </summary>
public sealed class DeviceRegistrationDto
{
    public int Id { get; set; }

    public string Uuid { get; set; } = string.Empty;

    public string DeviceName { get; set; } = string.Empty;
}

/// <summary>
/// Offline work rules the workspace grants this device.
/// </summary>
public sealed class OfflinePolicyDto
{
    public bool Enabled { get; set; }

    public int SessionHours { get; set; }

    public int SyncPollSeconds { get; set; }

    public int QueueRetentionDays { get; set; }

    public OfflineSessionDto? Session { get; set; }
}

/// <summary>
/// The current offline session window granted to the device.
/// </summary>
public sealed class OfflineSessionDto
{
    public DateTimeOffset? ExpiresAt { get; set; }
}

/// <summary>
/// Per-device bootstrap: offline policy plus the branding and theme the workspace wants on this
/// device (each overrides the public configuration when present).
/// </summary>
public sealed class DeviceBootstrapPayloadDto
{
    public OfflinePolicyDto? OfflinePolicy { get; set; }

    public PublicBrandingDto? WorkspaceBrand { get; set; }

    public PublicThemeDto? Theme { get; set; }

    public DocumentBrandingDto? DocumentBranding { get; set; }
}

public sealed class OfflineAccessResultDto
{
    public DeviceRegistrationDto? Device { get; set; }

    public OfflinePolicyDto? Offline { get; set; }

    public DeviceBootstrapPayloadDto? Bootstrap { get; set; }
}

public sealed class SyncHeartbeatResultDto
{
    public OfflineSessionDto? OfflineSession { get; set; }
}
