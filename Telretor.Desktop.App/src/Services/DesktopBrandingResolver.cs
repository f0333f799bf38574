using System.Linq;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.Services;

/// <summary>
/// Picks the names, footer and logo the desktop shows from the hosted public configuration. Each
/// value is the first non-blank candidate, trimmed, so a missing configuration or brand block never
/// leaves a blank title.
/// </summary>
public static class DesktopBrandingResolver
{
    private const string ProductName = "Telretor";

    /// <summary>
    /// The instance's app name, then the instance brand, then the platform brand, then "Telretor".
    /// </summary>
    public static string ResolveAppName(PublicConfigEnvelope? configuration)
        => FirstNonBlank(
               configuration?.Instance?.AppName,
               configuration?.Branding?.CompanyName,
               configuration?.PlatformBrand?.CompanyName)
           ?? ProductName;

    /// <summary>
    /// The workspace brand (full name, then short name), then the company, then the app name.
    /// </summary>
    public static string ResolveWorkspaceName(PublicConfigEnvelope? configuration)
        => FirstNonBlank(
               configuration?.WorkspaceBrand?.CompanyName,
               configuration?.WorkspaceBrand?.CompanyShortName,
               configuration?.Company?.Name)
           ?? ResolveAppName(configuration);

    /// <summary>
    /// The workspace footer, then the instance and platform footers, then "{app name} desktop
    /// workstation".
    /// </summary>
    public static string ResolveFooterText(PublicConfigEnvelope? configuration)
        => FirstNonBlank(
               configuration?.WorkspaceBrand?.FooterText,
               configuration?.Branding?.FooterText,
               configuration?.PlatformBrand?.FooterText)
           ?? $"{ResolveAppName(configuration)} desktop workstation";

    /// <summary>
    /// The workspace logo, then the instance and platform logos; empty when none is set, which the
    /// views treat as "no logo".
    /// </summary>
    public static string ResolveLogoSource(PublicConfigEnvelope? configuration)
        => FirstNonBlank(
               configuration?.WorkspaceBrand?.LogoUrl,
               configuration?.Branding?.LogoUrl,
               configuration?.PlatformBrand?.LogoUrl)
           ?? string.Empty;

    /// <summary>
    /// "{app name} Desktop", e.g. "Telretor Desktop" as before any configuration is loaded.
    /// </summary>
    public static string ResolveWindowTitle(PublicConfigEnvelope? configuration)
        => $"{ResolveAppName(configuration)} Desktop";

    private static string? FirstNonBlank(params string?[] candidates)
        => candidates.FirstOrDefault(candidate => !string.IsNullOrWhiteSpace(candidate))?.Trim();
}
