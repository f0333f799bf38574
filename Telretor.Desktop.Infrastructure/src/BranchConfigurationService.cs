/*
 * Fetches the branch configuration for a signed-in session, calling the API with the session's
 * base URL and access token. A reply whose Success flag is false becomes a DesktopApiException,
 * using the server's message or a fixed fallback.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class BranchConfigurationService : IBranchConfigurationService
{
    private readonly IApiClient _apiClient;

    public BranchConfigurationService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<BranchConfigEnvelope> GetConfigurationAsync(DesktopSession session, CancellationToken cancellationToken = default)
    {
        var result = await _apiClient.GetAsync<BranchConfigEnvelope>(
            session.BaseUrl,
            "api/v1/branch/config",
            session.AccessToken,
            cancellationToken);

        if (!result.Success)
        {
            throw new DesktopApiException(result.Message ?? "Failed to load branch configuration.");
        }

        return result;
    }
}
