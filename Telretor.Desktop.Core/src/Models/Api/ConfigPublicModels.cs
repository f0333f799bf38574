/*
 * Describes the public configuration a hosted server sends back. Each nested part starts as an
 * empty object, and each string defaults to empty or null, so an absent JSON member leaves a
 * usable default. A member sent as JSON null replaces that default with null, so callers pass the
 * deserialized envelope through PublicConfigNormalizer.Normalize. Normalize repairs the same
 * instance in place and hands it back. It only fills null parts and drops null module entries; a
 * null sent for one field inside a part stays null.
 */
namespace Telretor.Desktop.Core.Models.Api;

/// <summary>
/// Public hosted configuration (api/v1/public/config): workspace resolution, branding, theme,
/// endpoint paths and plan entitlements. Run it through PublicConfigNormalizer before reading its
/// parts, since a server may leave any of them out.
/// </summary>
public sealed class PublicConfigEnvelope
{
    /// <summary>
    /// Defaults to false, so an envelope built by Normalize(null) reports failure.
    /// </summary>
    public bool Success { get; set; }

    public string? Message { get; set; }

    /// <summary>
    /// Non-nullable in declaration, yet a JSON null can still land here; Normalize swaps in an
    /// empty WorkspaceDto with TenantId 0 and WorkspaceRequired false.
    /// </summary>
    public WorkspaceDto Workspace { get; set; } = new();

    /// <summary>
    /// The only nullable part, and Normalize leaves it untouched, so it can still be null
    /// afterwards and every reader must check it.
    /// </summary>
    public CompanyDto? Company { get; set; }

    /// <summary>
    /// Branding, PlatformBrand and WorkspaceBrand share one shape; nothing here picks between them,
    /// and each is replaced separately when null.
    /// </summary>
    public PublicBrandingDto Branding { get; set; } = new();

    public PublicBrandingDto PlatformBrand { get; set; } = new();

    public PublicBrandingDto WorkspaceBrand { get; set; } = new();

    public DocumentBrandingDto DocumentBranding { get; set; } = new();

    public PublicThemeDto Theme { get; set; } = new();

    public PublicInstanceDto Instance { get; set; } = new();

    public ApiEndpointsDto Endpoints { get; set; } = new();

    public ClientEntitlementsDto ClientEntitlements { get; set; } = new();

    public PublicCapabilitiesDto Capabilities { get; set; } = new();

    /// <summary>
    /// Normalize guarantees the map exists but may leave it empty, so a lookup must allow for a
    /// missing key.
    /// </summary>
    public Dictionary<string, bool> ModuleFlags { get; set; } = [];

    public PublicOfflineDto Offline { get; set; } = new();

    public DesktopRuntimeDto Desktop { get; set; } = new();

    /// <summary>
    /// After Normalize this holds no null entries, though entries may still carry empty strings.
    /// </summary>
    public List<ModuleManifestDto> Modules { get; set; } = [];

    /// <summary>
    /// Free-form company settings by key, e.g. "currency_symbol", "company_address".
    /// </summary>
    public Dictionary<string, string> Settings { get; set; } = [];
}

public sealed class WorkspaceDto
{
    /// <summary>
    /// Zero when the server omits the field, which is also the value of the empty WorkspaceDto that
    /// Normalize creates.
    /// </summary>
    public int TenantId { get; set; }

    public string? TenantSlug { get; set; }

    /// <summary>
    /// True when the host serves several workspaces and none was resolved yet.
    /// </summary>
    public bool WorkspaceRequired { get; set; }

    /// <summary>
    /// How the host resolved the workspace, e.g. "shared_host", "local_host", "session",
    /// "direct_host".
    /// </summary>
    public string? WorkspaceResolutionMode { get; set; }

    public string TenancyMode { get; set; } = string.Empty;

    public string SharedHost { get; set; } = string.Empty;
}

public sealed class CompanyDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string CurrencyCode { get; set; } = string.Empty;

    public string Timezone { get; set; } = string.Empty;
}

public sealed class PublicBrandingDto
{
    /// <summary>
    /// Unlike the theme fields, these stay null when absent, and Normalize never fills them in.
    /// </summary>
    public string? CompanyName { get; set; }

    public string? CompanyShortName { get; set; }

    public string? LogoUrl { get; set; }

    public string? LoginHeadline { get; set; }

    public string? LoginSubheadline { get; set; }

    public string? FooterText { get; set; }

    public string? SupportPhone { get; set; }

    public string? SupportEmail { get; set; }

    public string? SupportWebsite { get; set; }
}

public sealed class DocumentBrandingDto
{
    public string? ReceiptPoweredByText { get; set; }
}

public sealed class PublicThemeDto
{
    /// <summary>
    /// Empty string is the absent value for every theme field. Normalize does not replace
    /// individual fields, so a field sent as JSON null arrives as null rather than empty.
    /// </summary>
    public string PresetSlug { get; set; } = string.Empty;

    public string PresetName { get; set; } = string.Empty;

    /// <summary>
    /// "light" or "dark".
    /// </summary>
    public string ThemeMode { get; set; } = string.Empty;

    public string PrimaryColor { get; set; } = string.Empty;

    public string AccentColor { get; set; } = string.Empty;

    public string SidebarColor { get; set; } = string.Empty;

    public string SurfaceColor { get; set; } = string.Empty;

    public string BodyColor { get; set; } = string.Empty;

    public string CardColor { get; set; } = string.Empty;

    public string TextColor { get; set; } = string.Empty;

    public string MutedColor { get; set; } = string.Empty;

    public string BorderColor { get; set; } = string.Empty;

    public string HoverColor { get; set; } = string.Empty;

    public string SuccessColor { get; set; } = string.Empty;

    public string WarningColor { get; set; } = string.Empty;

    public string DangerColor { get; set; } = string.Empty;

    public string InfoColor { get; set; } = string.Empty;

    public string FontFamily { get; set; } = string.Empty;

    public string BorderRadius { get; set; } = string.Empty;

    public string Density { get; set; } = string.Empty;
}

public sealed class PublicInstanceDto
{
    public string? AppName { get; set; }

    public string ActualSaasName { get; set; } = string.Empty;

    public string ApiVersion { get; set; } = string.Empty;

    public bool FullScreen { get; set; }

    public string Platform { get; set; } = string.Empty;

    public string AppUrl { get; set; } = string.Empty;

    public string ResolvedBaseUrl { get; set; } = string.Empty;

    public string ApiBase { get; set; } = string.Empty;

    public string Environment { get; set; } = string.Empty;
}

/// <summary>
/// Endpoint paths the host names for each operation. A blank path means the service falls back to
/// its built-in route.
/// </summary>
public sealed class ApiEndpointsDto
{
    public string Login { get; set; } = string.Empty;

    public string DashboardSummary { get; set; } = string.Empty;

    public string BranchConfig { get; set; } = string.Empty;

    public string PosContext { get; set; } = string.Empty;

    public string PosSale { get; set; } = string.Empty;

    public string PosHold { get; set; } = string.Empty;

    public string PosHeld { get; set; } = string.Empty;

    public string PosRecall { get; set; } = string.Empty;

    public string CatalogContext { get; set; } = string.Empty;

    public string CatalogProductDetail { get; set; } = string.Empty;

    public string CatalogCreateProduct { get; set; } = string.Empty;

    public string CatalogUpdateProduct { get; set; } = string.Empty;

    public string CatalogDeleteProduct { get; set; } = string.Empty;

    public string CatalogCreateCategory { get; set; } = string.Empty;

    public string CatalogUpdateCategory { get; set; } = string.Empty;

    public string CatalogDeleteCategory { get; set; } = string.Empty;

    public string CatalogCreateUnit { get; set; } = string.Empty;

    public string CatalogUpdateUnit { get; set; } = string.Empty;

    public string CatalogDeleteUnit { get; set; } = string.Empty;

    public string PrintSale { get; set; } = string.Empty;

    public string PrintPurchase { get; set; } = string.Empty;

    public string DeviceRegister { get; set; } = string.Empty;

    public string DeviceBootstrap { get; set; } = string.Empty;

    public string DeviceOfflineAccess { get; set; } = string.Empty;

    public string DesktopPairingResolve { get; set; } = string.Empty;

    public string DesktopShell { get; set; } = string.Empty;

    public string DesktopWebSession { get; set; } = string.Empty;

    public string DesktopUpdateCheck { get; set; } = string.Empty;

    public string SyncPush { get; set; } = string.Empty;

    public string SyncPull { get; set; } = string.Empty;

    public string SyncAck { get; set; } = string.Empty;

    public string SyncHeartbeat { get; set; } = string.Empty;
}

/// <summary>
/// What the workspace plan allows on client apps.
/// </summary>
public sealed class ClientEntitlementsDto
{
    /// <summary>
    /// Defaults to false, so a configuration whose entitlements are missing or null reads as not
    /// permitted for every client.
    /// </summary>
    public bool DesktopClient { get; set; }

    public bool MobileApp { get; set; }

    public bool OfflineSyncEnabled { get; set; }

    /// <summary>
    /// Plan state of offline sync, e.g. "enabled", "addon", "advanced", "blocked".
    /// </summary>
    public string OfflineSyncStatus { get; set; } = string.Empty;
}

public sealed class PublicCapabilitiesDto
{
    public bool AdvancedCatalogMetadata { get; set; }
}

public sealed class PublicOfflineDto
{
    public bool Enabled { get; set; }

    /// <summary>
    /// Zero when omitted or when Normalize supplied a fresh PublicOfflineDto; the same holds for
    /// SyncPollSeconds.
    /// </summary>
    public int SessionHours { get; set; }

    public int SyncPollSeconds { get; set; }
}

public sealed class DesktopRuntimeDto
{
    public string ShellEndpoint { get; set; } = string.Empty;

    public string WebSessionEndpoint { get; set; } = string.Empty;
}

public sealed class ModuleManifestDto
{
    public string Key { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public string Group { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// Fills the parts of a public configuration a server left out (JSON null) with empty defaults,
/// so later code reads workspace, branding, theme, endpoints and entitlements without null checks.
/// </summary>
public static class PublicConfigNormalizer
{
    /// <summary>
    /// Mutates and returns the instance it receives, or a new envelope when given null, so the
    /// caller may keep using either reference.
    /// </summary>
    public static PublicConfigEnvelope Normalize(PublicConfigEnvelope? configuration)
    {
        // A null argument yields an envelope of defaults only: Success false, Company null and
        // every collection empty.
        configuration ??= new PublicConfigEnvelope();
        configuration.Workspace ??= new WorkspaceDto();
        configuration.Branding ??= new PublicBrandingDto();
        configuration.PlatformBrand ??= new PublicBrandingDto();
        configuration.WorkspaceBrand ??= new PublicBrandingDto();
        configuration.DocumentBranding ??= new DocumentBrandingDto();
        configuration.Theme ??= new PublicThemeDto();
        configuration.Instance ??= new PublicInstanceDto();
        configuration.Endpoints ??= new ApiEndpointsDto();
        configuration.ClientEntitlements ??= new ClientEntitlementsDto();
        configuration.Capabilities ??= new PublicCapabilitiesDto();
        configuration.ModuleFlags ??= [];
        configuration.Offline ??= new PublicOfflineDto();
        configuration.Desktop ??= new DesktopRuntimeDto();
        // Always assigns a new list, even when nothing is removed. For example, [a, null, b]
        // becomes [a, b], and a null list becomes empty.
        configuration.Modules = configuration.Modules?.Where(module => module is not null).ToList() ?? [];
        configuration.Settings ??= [];
        return configuration;
    }
}
