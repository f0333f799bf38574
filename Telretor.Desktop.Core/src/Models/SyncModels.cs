namespace Telretor.Desktop.Core.Models;

/// <summary>
/// Progress report of one upload step: CompletedSteps out of TotalSteps, with a readable message.
/// </summary>
public sealed class WorkstationSyncProgress
{
    public int CompletedSteps { get; set; }

    public int TotalSteps { get; set; }

    public string Message { get; set; } = string.Empty;
}

/// <summary>
/// Outcome of uploading offline work. Errors holds one message per group that stopped early; the
/// counts cover only the items that reached the server.
/// </summary>
public sealed class WorkstationSyncResult
{
    public int SyncedSalesCount { get; set; }

    public int SyncedHeldSalesCount { get; set; }

    public int SyncedQueuedMutationsCount { get; set; }

    public List<string> Errors { get; set; } = new();

    /// <summary>
    /// True when anything was uploaded or anything failed, that is when Summary has something to
    /// tell.
    /// </summary>
    public bool HasChanges => SyncedSalesCount + SyncedHeldSalesCount + SyncedQueuedMutationsCount > 0 || Errors.Count > 0;

    /// <summary>
    /// One line for the status bar, for example "Uploaded 2 sale(s), 0 held sale(s) and 1 queued
    /// change(s)", followed by the first error when there is one.
    /// </summary>
    public string Summary
    {
        get
        {
            var summary = $"Uploaded {SyncedSalesCount} sale(s), {SyncedHeldSalesCount} held sale(s) and {SyncedQueuedMutationsCount} queued change(s)";
            return Errors.Count == 0 ? summary : $"{summary}; {Errors[0]}";
        }
    }
}
