using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Core.Services;

public interface IDashboardService
{
    /// <summary>
    /// Only a positive branchId filters the summary.
    /// </summary>
    Task<DashboardSummaryEnvelope> GetSummaryAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int? branchId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads the last stored summary without a network call; null when nothing is cached.
    /// </summary>
    Task<DashboardSummaryEnvelope?> GetCachedSummaryAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default);
}
