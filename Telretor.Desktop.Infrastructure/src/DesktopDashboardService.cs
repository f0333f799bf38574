/*
 * Loads the dashboard summary from the server, optionally for one branch, and stores each
 * successful result as a local snapshot. GetCachedSummaryAsync reads that snapshot back without a
 * network call, so a view can show cached figures first and refresh afterwards.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class DesktopDashboardService(
    IApiClient apiClient,
    ILocalDatabaseService localDatabaseService) : IDashboardService
{
    public async Task<DashboardSummaryEnvelope> GetSummaryAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        int? branchId = null,
        CancellationToken cancellationToken = default)
    {
        var endpoint = string.IsNullOrWhiteSpace(configuration.Endpoints.DashboardSummary)
            ? "api/v1/dashboard/summary"
            : configuration.Endpoints.DashboardSummary;
        // The filter is only added for a positive branch: 7 gives "...?branch_id=7", while null or
        // 0 asks for the unfiltered summary.
        var requestPath = branchId is > 0 ? $"{endpoint}?branch_id={branchId.Value}" : endpoint;

        var (envelope, _) = await apiClient.ResolveGetAsync<DashboardSummaryEnvelope>(
            session.BaseUrl,
            requestPath,
            session.AccessToken,
            cancellationToken);

        if (!envelope.Success)
        {
            throw new DesktopApiException(envelope.Message ?? "Failed to load dashboard summary.");
        }

        // The snapshot is only saved after the success check, so a failed call never overwrites
        // the cached summary.
        await localDatabaseService.SaveDashboardSnapshotAsync(session, envelope, cancellationToken);
        return envelope;
    }

    public Task<DashboardSummaryEnvelope?> GetCachedSummaryAsync(
        Core.Models.DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default)
    {
        return localDatabaseService.GetDashboardSnapshotAsync(session, branchId, cancellationToken);
    }
}
