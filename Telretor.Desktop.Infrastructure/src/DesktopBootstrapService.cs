/*
 * Fetches and stores the hosted public configuration a desktop install needs before anyone can
 * sign in. An optional pairing code is resolved first and may replace the workspace slug and
 * server URL. The public config is then requested for that workspace, normalized and validated.
 * Validation may be relaxed when the request allows an unresolved workspace. Only after validation
 * passes are settings loaded, updated with the resolved URL, slug, host mode and configuration,
 * and saved.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class DesktopBootstrapService : IDesktopBootstrapService
{
    private readonly IApiClient _apiClient;
    private readonly IDesktopSettingsStore _settingsStore;

    public DesktopBootstrapService(IApiClient apiClient, IDesktopSettingsStore settingsStore)
    {
        _apiClient = apiClient;
        _settingsStore = settingsStore;
    }

    public async Task<DesktopBootstrapResult> FetchAsync(DesktopBootstrapRequest request, CancellationToken cancellationToken = default)
    {
        var serverUrl = request.ServerUrl.Trim();
        var workspaceSlug = request.WorkspaceSlug.Trim();
        var pairingCode = request.PairingCode.Trim();

        if (!string.IsNullOrWhiteSpace(pairingCode))
        {
            // The pairing call returns both the envelope and the base URL the client actually
            // reached.
            var (pairingEnvelope, pairingBaseUrl) = await _apiClient.PostAsync<Core.Models.Api.DesktopPairingResolveEnvelope>(
                serverUrl,
                "api/v1/public/desktop-pairing/resolve",
                new
                {
                    pairingCode,
                    deviceId = request.DeviceUuid.Trim()
                },
                cancellationToken: cancellationToken);

            if (!pairingEnvelope.Success || pairingEnvelope.Data is null)
            {
                throw new DesktopApiException(pairingEnvelope.Message ?? "The hosted server rejected the desktop pairing code.");
            }

            workspaceSlug = string.IsNullOrWhiteSpace(pairingEnvelope.Data.WorkspaceSlug)
                ? workspaceSlug
                : pairingEnvelope.Data.WorkspaceSlug.Trim();
            // Without a recommended URL from the server, the base URL that answered the pairing
            // call becomes the server URL for the config request.
            serverUrl = string.IsNullOrWhiteSpace(pairingEnvelope.Data.RecommendedServerUrl)
                ? pairingBaseUrl
                : pairingEnvelope.Data.RecommendedServerUrl.Trim();
        }

        var endpoint = "api/v1/public/config";
        if (!string.IsNullOrWhiteSpace(workspaceSlug))
        {
            // The slug goes in as an escaped query parameter, so "my shop" is sent as "my%20shop";
            // with no slug the host's default resolution applies.
            endpoint += "?workspace=" + Uri.EscapeDataString(workspaceSlug.Trim());
        }

        var (envelope, baseUrl) = await _apiClient.ResolveGetAsync<Core.Models.Api.PublicConfigEnvelope>(
            serverUrl,
            endpoint,
            cancellationToken: cancellationToken);

        if (!envelope.Success)
        {
            throw new DesktopApiException(envelope.Message ?? "The hosted server rejected the desktop bootstrap request.");
        }

        envelope = Core.Models.Api.PublicConfigNormalizer.Normalize(envelope);

        // When AllowWorkspaceRequired is set, this check and the tenant and company checks below
        // are all skipped, so an unresolved workspace can be stored.
        if (envelope.Workspace.WorkspaceRequired && !request.AllowWorkspaceRequired)
        {
            throw new DesktopApiException(
                string.IsNullOrWhiteSpace(workspaceSlug)
                    ? "This Telretor host serves multiple workspaces. Enter the workspace slug from the web login page, then fetch configuration again."
                    : "The hosted server could not resolve that workspace for desktop bootstrap. Confirm the workspace slug and try again.");
        }

        // A tenant ID of zero or less means no workspace was resolved.
        if (!request.AllowWorkspaceRequired && envelope.Workspace.TenantId <= 0)
        {
            throw new DesktopApiException("The hosted server did not resolve a workspace for desktop bootstrap.");
        }

        if (!request.AllowWorkspaceRequired && envelope.Company is null)
        {
            throw new DesktopApiException("The hosted server returned bootstrap data without a company profile.");
        }

        // Settings are touched only after every check passes, so a rejected bootstrap leaves the
        // stored settings as they were.
        var settings = await _settingsStore.LoadAsync(cancellationToken);
        settings.ServerUrl = serverUrl.Trim();
        settings.ResolvedBaseUrl = baseUrl;
        // The server's tenant slug takes precedence over the one requested or supplied by pairing.
        settings.WorkspaceSlug = !string.IsNullOrWhiteSpace(envelope.Workspace.TenantSlug)
            ? envelope.Workspace.TenantSlug.Trim()
            : workspaceSlug.Trim();
        settings.HostMode = ResolveHostMode(envelope);
        settings.ConfiguredAt = DateTimeOffset.UtcNow;
        settings.HostedConfiguration = envelope;

        await _settingsStore.SaveAsync(settings, cancellationToken);

        return new DesktopBootstrapResult
        {
            Configuration = envelope,
            UpdatedSettings = settings
        };
    }

    /// <summary>
    /// Maps the resolution mode, trimmed and lower-cased, to a host mode: "shared_host",
    /// "local_host" and "session" map to "shared_host". Anything else, including null, maps to
    /// "custom_host"; for example " Session " becomes "session" and maps to "shared_host".
    /// </summary>
    private static string ResolveHostMode(Core.Models.Api.PublicConfigEnvelope configuration)
    {
        var resolutionMode = (configuration.Workspace.WorkspaceResolutionMode ?? string.Empty).Trim().ToLowerInvariant();

        return resolutionMode switch
        {
            "shared_host" => "shared_host",
            "local_host" => "shared_host",
            "session" => "shared_host",
            _ => "custom_host"
        };
    }
}
