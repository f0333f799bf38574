using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Core.Services;

public interface IBranchConfigurationService
{
    /// <summary>
    /// Returns only successful envelopes; a failure reported by the server throws.
    /// </summary>
    Task<BranchConfigEnvelope> GetConfigurationAsync(
        DesktopSession session,
        CancellationToken cancellationToken = default);
}
