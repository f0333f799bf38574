/*
 * Data shapes for three desktop API answers: the workspace shell, a web session for an admin page,
 * and the update check. DesktopShellEnvelope nests the other shell types, and DesktopShellItemDto
 * lists sit inside DesktopShellSectionDto. Every non-nullable string starts as an empty string,
 * every list and dictionary starts empty, and every nested object starts as a new instance. A
 * deserializer that leaves absent properties alone therefore gives empty values, not nulls. Only
 * members typed with ? can be null.
 */
namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// Answer of api/v1/desktop/shell: who is signed in where, the workspace's branding and theme,
/// plan capabilities, the admin summary and the navigation the workspace screen shows.
/// </summary>
public sealed class DesktopShellEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    /// <summary>
    /// Reading Instance, User, Workspace and the other nested parts needs no null check, because
    /// each one starts as a new, empty instance.
    /// </summary>
    public DesktopShellInstanceDto Instance { get; set; } = new();

    public DesktopShellUserDto User { get; set; } = new();

    public DesktopShellWorkspaceDto Workspace { get; set; } = new();

    public DesktopShellBrandingDto Branding { get; set; } = new();

    public PublicThemeDto Theme { get; set; } = new();

    public DesktopShellCapabilitiesEnvelopeDto Capabilities { get; set; } = new();

    public DesktopShellAdminSummaryDto AdminSummary { get; set; } = new();

    public List<WorkspaceMembershipChoiceDto> Memberships { get; set; } = [];

    /// <summary>
    /// Each section holds its own items. When the answer carries no navigation, this list stays
    /// empty rather than null.
    /// </summary>
    public List<DesktopShellSectionDto> Navigation { get; set; } = [];

    public List<string> EmbeddedRoutePrefixes { get; set; } = [];

    /// <summary>
    /// Empty when the answer names no default. Per the item comment, it is compared with
    /// DesktopShellItemDto.Key values.
    /// </summary>
    public string DefaultModuleKey { get; set; } = string.Empty;

    /// <summary>
    /// Shell and WebSession hold endpoint strings the answer supplies. Both are empty strings when
    /// they are absent.
    /// </summary>
    public DesktopShellEndpointsDto Endpoints { get; set; } = new();
}

public sealed class DesktopShellInstanceDto
{
    public string ResolvedBaseUrl { get; set; } = string.Empty;

    public string AppUrl { get; set; } = string.Empty;

    public string Environment { get; set; } = string.Empty;

    /// <summary>
    /// The only nullable instance field, so callers must tell a missing host mode from an empty
    /// one.
    /// </summary>
    public string? HostMode { get; set; }
}

public sealed class DesktopShellUserDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string RoleName { get; set; } = string.Empty;

    public int MembershipId { get; set; }

    public bool IsPlatformAdmin { get; set; }
}

public sealed class DesktopShellWorkspaceDto
{
    public int TenantId { get; set; }

    public string TenantSlug { get; set; } = string.Empty;

    public string TenantName { get; set; } = string.Empty;

    public string TenantStatus { get; set; } = string.Empty;

    public int CompanyId { get; set; }

    public string CompanyName { get; set; } = string.Empty;

    public int BranchId { get; set; }

    public string BranchName { get; set; } = string.Empty;

    /// <summary>
    /// An empty list carries no branch ids. It is not a wildcard by itself.
    /// </summary>
    public List<int> AllowedBranchIds { get; set; } = [];

    public string TenancyMode { get; set; } = string.Empty;

    public string SharedHost { get; set; } = string.Empty;
}

public sealed class DesktopShellBrandingDto
{
    public string AppName { get; set; } = string.Empty;

    public string WorkspaceName { get; set; } = string.Empty;

    public string WorkspaceShortName { get; set; } = string.Empty;

    public string BranchName { get; set; } = string.Empty;

    public string FooterText { get; set; } = string.Empty;

    public string? LogoUrl { get; set; }

    public string? ReceiptPoweredByText { get; set; }
}

public sealed class DesktopShellCapabilitiesEnvelopeDto
{
    /// <summary>
    /// Uses the default string comparer, so lookups are case-sensitive. A module with no key gives
    /// no flag at all, so read it with TryGetValue or a default.
    /// </summary>
    public Dictionary<string, bool> ModuleFlags { get; set; } = [];

    public ClientEntitlementsDto ClientEntitlements { get; set; } = new();

    public DesktopShellOfflineDto Offline { get; set; } = new();
}

public sealed class DesktopShellOfflineDto
{
    public bool Enabled { get; set; }

    /// <summary>
    /// Zero when the answer omits it, as is SyncPollSeconds. Check for zero before using either as
    /// an interval.
    /// </summary>
    public int SessionHours { get; set; }

    public int SyncPollSeconds { get; set; }
}

/// <summary>
/// Counts and plan details shown on the admin overview.
/// </summary>
public sealed class DesktopShellAdminSummaryDto
{
    public int Users { get; set; }

    public int Branches { get; set; }

    public int Roles { get; set; }

    public int Products { get; set; }

    public int ActivePairingCodes { get; set; }

    public DesktopShellSubscriptionSummaryDto Subscription { get; set; } = new();
}

public sealed class DesktopShellSubscriptionSummaryDto
{
    public string PlanName { get; set; } = string.Empty;

    public string PlanSlug { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;

    public string BillingInterval { get; set; } = string.Empty;

    /// <summary>
    /// Kept as raw text, unlike DesktopWebSessionDataDto.ExpiresAt, which is parsed into a
    /// DateTimeOffset.
    /// </summary>
    public string? NextBillingAt { get; set; }

    public bool DesktopClient { get; set; }

    public bool MobileApp { get; set; }

    /// <summary>
    /// Offline sync availability as the plan states it, e.g. "enabled", "addon", "blocked".
    /// </summary>
    public string OfflineSync { get; set; } = string.Empty;
}

public sealed class DesktopShellSectionDto
{
    /// <summary>
    /// Unlike item Key and Label, section Key and Label may be null. A section can be unnamed.
    /// </summary>
    public string? Key { get; set; }

    public string? Label { get; set; }

    public List<DesktopShellItemDto> Items { get; set; } = [];
}

/// <summary>
/// One navigation entry. Key is the module key the workspace screen switches on.
/// </summary>
public sealed class DesktopShellItemDto
{
    public string Key { get; set; } = string.Empty;

    public string Label { get; set; } = string.Empty;

    public string Icon { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// "desktop" for native modules.
    /// </summary>
    public string HostType { get; set; } = string.Empty;

    /// <summary>
    /// Entries are shown unless the server hides them.
    /// </summary>
    public bool Visible { get; set; } = true;

    /// <summary>
    /// False when the answer does not send it.
    /// </summary>
    public bool OnlineRequired { get; set; }
}

public sealed class DesktopShellEndpointsDto
{
    public string Shell { get; set; } = string.Empty;

    public string WebSession { get; set; } = string.Empty;
}

/// <summary>
/// Answer of api/v1/desktop/web-session.
/// </summary>
public sealed class DesktopWebSessionEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    /// <summary>
    /// Null is possible even when Success is true, so check both before reading Url.
    /// </summary>
    public DesktopWebSessionDataDto? Data { get; set; }
}

/// <summary>
/// A short-lived signed-in web address for an admin page opened from the desktop.
/// </summary>
public sealed class DesktopWebSessionDataDto
{
    public string Url { get; set; } = string.Empty;

    /// <summary>
    /// Null when the answer gives no expiry.
    /// </summary>
    public DateTimeOffset? ExpiresAt { get; set; }
}

/// <summary>
/// Answer of api/v1/desktop/update for the running version.
/// </summary>
public sealed class DesktopUpdateEnvelope
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public bool UpdateAvailable { get; set; }

    /// <summary>
    /// False unless the answer sets it. It only matters together with UpdateAvailable.
    /// </summary>
    public bool Required { get; set; }

    public string LatestVersion { get; set; } = string.Empty;

    /// <summary>
    /// May be null even when an update is available. Check it before offering a download.
    /// </summary>
    public string? DownloadUrl { get; set; }

    public string? ReleaseNotes { get; set; }
}
