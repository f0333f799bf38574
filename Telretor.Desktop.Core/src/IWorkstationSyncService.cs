/*
 * Declares one asynchronous sync operation that takes the session and configuration, can report
 * WorkstationSyncProgress through an optional IProgress, and returns a WorkstationSyncResult.
 */
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using System.Text.Json;

namespace Telretor.Desktop.Core.Services;

public interface IWorkstationSyncService
{
    Task<WorkstationSyncResult> SyncApprovedOfflineWorkAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        IProgress<WorkstationSyncProgress>? progress = null,
        CancellationToken cancellationToken = default);
}
