/*
 * Calls the desktop-specific endpoints of the hosted API: the shell bootstrap, creation of a web
 * session for an embedded view, and the update check. Each endpoint path is read from the public
 * configuration and replaced by a built-in default when that setting is null, empty or whitespace.
 * Rejected responses become a DesktopApiException with the server's message or a fixed fallback.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class DesktopShellService : IDesktopShellService
{
    private readonly IApiClient _apiClient;

    public DesktopShellService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<DesktopShellEnvelope> GetShellAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        CancellationToken cancellationToken = default)
    {
        // The configured path wins; a missing or blank DesktopShell setting falls back to the
        // default path.
        var endpoint = string.IsNullOrWhiteSpace(configuration.Endpoints.DesktopShell)
            ? "api/v1/desktop/shell"
            : configuration.Endpoints.DesktopShell;

        // GetAsync yields the envelope directly, whereas the ResolveGetAsync and PostAsync calls
        // here return a response whose Envelope property holds it.
        var envelope = await _apiClient.GetAsync<DesktopShellEnvelope>(
            session.BaseUrl,
            endpoint,
            session.AccessToken,
            cancellationToken);

        if (!envelope.Success)
        {
            throw new DesktopApiException(envelope.Message ?? "Desktop shell bootstrap was rejected by the hosted server.");
        }

        return envelope;
    }

    public async Task<DesktopWebSessionDataDto> CreateWebSessionAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        string target,
        CancellationToken cancellationToken = default)
    {
        var endpoint = string.IsNullOrWhiteSpace(configuration.Endpoints.DesktopWebSession)
            ? "api/v1/desktop/web-session"
            : configuration.Endpoints.DesktopWebSession;

        // The target is sent as the only body field, serialised under the name target.
        var response = await _apiClient.PostAsync<DesktopWebSessionEnvelope>(
            session.BaseUrl,
            endpoint,
            new { target },
            session.AccessToken,
            cancellationToken);

        // A successful envelope without Data is also treated as failure, so the method always
        // returns a non-null payload or throws.
        if (!response.Envelope.Success || response.Envelope.Data is null)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Embedded desktop web session could not be prepared.");
        }

        return response.Envelope.Data;
    }

    public async Task<DesktopUpdateEnvelope> CheckForUpdatesAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        string currentVersion,
        CancellationToken cancellationToken = default)
    {
        var endpoint = string.IsNullOrWhiteSpace(configuration.Endpoints.DesktopUpdateCheck)
            ? "api/v1/desktop/update"
            : configuration.Endpoints.DesktopUpdateCheck;

        // A configured endpoint may already carry a query string. For example, "x?a=1" becomes
        // "x?a=1&current_version=…" while "x" becomes "x?current_version=…".
        var separator = endpoint.Contains('?') ? '&' : '?';
        // Platform and channel are fixed to windows and stable; only the version is escaped, so a
        // version such as 1.2 beta is sent as 1.2%20beta. A null currentVersion makes
        // Uri.EscapeDataString throw ArgumentNullException before any request is sent.
        var path = $"{endpoint}{separator}current_version={Uri.EscapeDataString(currentVersion)}&platform=windows&channel=stable";
        var response = await _apiClient.ResolveGetAsync<DesktopUpdateEnvelope>(
            session.BaseUrl,
            path,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Desktop update check could not be completed.");
        }

        return response.Envelope;
    }
}
