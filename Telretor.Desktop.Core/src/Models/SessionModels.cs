using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Core.Models;

/// <summary>
/// Workstation settings kept between runs: the hosted server, the workspace, this device's
/// identity, the last sign-in and the user's preferences.
/// </summary>
public sealed class DesktopSettings
{
    public string ProductName { get; set; } = "Telretor";

    public string ServerUrl { get; set; } = string.Empty;

    /// <summary>
    /// The base URL that actually answered, which may differ from the typed ServerUrl.
    /// </summary>
    public string ResolvedBaseUrl { get; set; } = string.Empty;

    public string WorkspaceSlug { get; set; } = string.Empty;

    /// <summary>
    /// "shared_host" or "custom_host".
    /// </summary>
    public string HostMode { get; set; } = string.Empty;

    public DateTimeOffset? ConfiguredAt { get; set; }

    public PublicConfigEnvelope? HostedConfiguration { get; set; }

    public string DeviceUuid { get; set; } = string.Empty;

    public string DeviceName { get; set; } = string.Empty;

    public string LastEmail { get; set; } = string.Empty;

    public DateTimeOffset? LastLoginAt { get; set; }

    public bool OfflineSaveModeEnabled { get; set; }

    public string LanguageCode { get; set; } = string.Empty;

    public List<DesktopPairedWorkspace> PairedWorkspaces { get; set; } = [];
}

/// <summary>
/// A workspace membership this workstation was paired with through a desktop pairing code.
/// </summary>
public sealed class DesktopPairedWorkspace
{
    public int MembershipId { get; set; }

    public string BaseUrl { get; set; } = string.Empty;

    public string WorkspaceSlug { get; set; } = string.Empty;

    public string WorkspaceName { get; set; } = string.Empty;

    public DateTimeOffset PairedAt { get; set; }
}

/// <summary>
/// Finds the saved pairing for a membership: by membership id when both sides have one, otherwise
/// by workspace slug (trimmed, ignoring case).
/// </summary>
public static class DesktopPairingMatcher
{
    public static DesktopPairedWorkspace? FindMatch(
        IEnumerable<DesktopPairedWorkspace>? pairedWorkspaces,
        WorkspaceMembershipChoiceDto membership)
    {
        return FindMatch(pairedWorkspaces, membership.MembershipId, membership.WorkspaceSlug);
    }

    public static DesktopPairedWorkspace? FindMatch(
        IEnumerable<DesktopPairedWorkspace>? pairedWorkspaces,
        int membershipId,
        string? workspaceSlug)
    {
        if (pairedWorkspaces is null)
        {
            return null;
        }

        var entries = pairedWorkspaces.Where(entry => entry is not null).ToList();
        if (membershipId > 0)
        {
            var byMembership = entries.FirstOrDefault(entry => entry.MembershipId == membershipId);
            if (byMembership is not null)
            {
                return byMembership;
            }
        }

        var slug = (workspaceSlug ?? string.Empty).Trim();
        if (slug.Length == 0)
        {
            return null;
        }

        // A slug match only counts for an entry saved without a membership id or with the same one.
        return entries.FirstOrDefault(entry =>
            (entry.MembershipId <= 0 || membershipId <= 0 || entry.MembershipId == membershipId) &&
            string.Equals((entry.WorkspaceSlug ?? string.Empty).Trim(), slug, StringComparison.OrdinalIgnoreCase));
    }

    public static bool IsPaired(
        IEnumerable<DesktopPairedWorkspace>? pairedWorkspaces,
        WorkspaceMembershipChoiceDto membership)
    {
        return FindMatch(pairedWorkspaces, membership) is not null;
    }
}

/// <summary>
/// Input of the configuration step. Blank fields are empty strings, never null.
/// </summary>
public sealed class DesktopBootstrapRequest
{
    public string ServerUrl { get; set; } = string.Empty;

    public string WorkspaceSlug { get; set; } = string.Empty;

    public string PairingCode { get; set; } = string.Empty;

    public string DeviceUuid { get; set; } = string.Empty;

    /// <summary>
    /// Accepts a host that answers "workspace required" instead of rejecting it.
    /// </summary>
    public bool AllowWorkspaceRequired { get; set; }
}

public sealed class DesktopBootstrapResult
{
    public PublicConfigEnvelope Configuration { get; set; } = new();

    public DesktopSettings UpdatedSettings { get; set; } = new();
}

public sealed class DesktopLoginRequest
{
    public string ServerUrl { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;

    public string WorkspaceSlug { get; set; } = string.Empty;

    public int? MembershipId { get; set; }

    public string BranchCode { get; set; } = string.Empty;

    public string DeviceName { get; set; } = string.Empty;

    public string DeviceUuid { get; set; } = string.Empty;

    public bool PreferOffline { get; set; }
}

public sealed class DesktopPairingRequest
{
    public string ServerUrl { get; set; } = string.Empty;

    public int MembershipId { get; set; }

    public string WorkspaceSlug { get; set; } = string.Empty;

    public string WorkspaceName { get; set; } = string.Empty;

    public string PairingCode { get; set; } = string.Empty;

    public string DeviceUuid { get; set; } = string.Empty;
}

/// <summary>
/// The signed-in workstation session, online or offline. It is also stored locally as a snapshot,
/// so it stays a plain serializable class.
/// </summary>
public sealed class DesktopSession
{
    public string AccessToken { get; set; } = string.Empty;

    public string BaseUrl { get; set; } = string.Empty;

    public string WorkspaceSlug { get; set; } = string.Empty;

    public SessionUserDto User { get; set; } = new();

    public CompanyDto Company { get; set; } = new();

    public BranchDto Branch { get; set; } = new();

    public List<int> AllowedBranchIds { get; set; } = [];

    public WorkspaceMembershipChoiceDto? ActiveMembership { get; set; }

    public List<WorkspaceMembershipChoiceDto> Memberships { get; set; } = [];

    public bool IsOfflineSession { get; set; }

    public bool OfflineSaveModeEnabled { get; set; }

    public DateTimeOffset? LastSyncedAt { get; set; }

    public DeviceRegistrationDto? Device { get; set; }

    public OfflinePolicyDto? OfflinePolicy { get; set; }

    public DeviceBootstrapPayloadDto? Bootstrap { get; set; }

    public BranchConfigEnvelope? BranchConfiguration { get; set; }

    public DesktopShellEnvelope? Shell { get; set; }
}

public sealed class AuthenticationResult
{
    public DesktopSession Session { get; set; } = new();

    public DesktopSettings UpdatedSettings { get; set; } = new();

    public bool IsOffline { get; set; }

    public List<string> Warnings { get; set; } = [];
}

public sealed class OfflineAuthenticationResult
{
    public DesktopSession Session { get; set; } = new();
}

/// <summary>
/// Health and counters of the local SQLite store.
/// </summary>
public sealed class LocalDatabaseStatus
{
    public string DatabasePath { get; set; } = string.Empty;

    public bool IsInitialized { get; set; }

    public int SchemaVersion { get; set; }

    public int PendingQueueCount { get; set; }

    public long LastSequence { get; set; }

    public DateTimeOffset? LastSnapshotAt { get; set; }

    public int CachedOfflineUsers { get; set; }

    public DateTimeOffset? LastOfflineAuthAt { get; set; }

    public DateTimeOffset? LastBootstrapAt { get; set; }

    public int ReceiptArchiveCount { get; set; }
}
