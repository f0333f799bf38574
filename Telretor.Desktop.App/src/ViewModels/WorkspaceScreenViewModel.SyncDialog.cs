using Telretor.Desktop.Core.Models;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel
{
    /// <summary>
    /// The sync modes the sync command accepts. Standard uploads the queue and downloads changes
    /// since the stored cursors; Full clears the cursors first and downloads everything again.
    /// </summary>
    private static class WorkstationSyncModeValues
    {
        public const string Standard = "standard";
        public const string Full = "full";
    }

    private string _selectedSyncMode = WorkstationSyncModeValues.Standard;

    /// <summary>
    /// No switch for automatic sync exists on this screen, so every pass also downloads branch
    /// changes after the upload.
    /// </summary>
    private bool _isAutoSyncEnabled = true;

    /// <summary>
    /// Runs a sync pass in the requested mode. A blank or unknown mode runs a standard pass.
    /// </summary>
    private Task RunSyncAsync(string? syncMode)
    {
        _selectedSyncMode = string.Equals(syncMode?.Trim(), WorkstationSyncModeValues.Full, StringComparison.OrdinalIgnoreCase)
            ? WorkstationSyncModeValues.Full
            : WorkstationSyncModeValues.Standard;
        return RunSyncAsync();
    }

    private async Task OpenSyncDialogAsync()
    {
        SetSyncProgress(0, 0, "Choose how you want to sync this workstation.");
        ShowSyncDialog = true;
        await RefreshPendingSyncStatusAsync();
        await ProbeHostedConnectionAsync();
        _runSyncCommand.RaiseCanExecuteChanged();
    }

    private void CloseSyncDialog()
    {
        // A running pass keeps the dialog open so its progress stays visible.
        if (_isSyncRunning)
        {
            return;
        }

        ShowSyncDialog = false;
    }

    /// <summary>
    /// Moves the progress bar to completed of total, as a percentage with one decimal. A total of
    /// zero shows an empty bar.
    /// </summary>
    private void SetSyncProgress(int completedSteps, int totalSteps, string message)
    {
        SyncProgressPercent = totalSteps <= 0
            ? 0
            : Math.Round(Math.Clamp(completedSteps, 0, totalSteps) * 100d / totalSteps, 1);
        SyncProgressText = message;
    }

    /// <summary>
    /// Everything an upload pass would send: offline sales and queued changes (both listed in
    /// PendingSyncItems) plus held sales kept on this workstation.
    /// </summary>
    private int GetApprovedSyncUploadCount()
        => PendingSyncItems.Count + LocalHeldTransactions.Count;

    /// <summary>
    /// One line for the dialog, status bar and toast: what was uploaded (or why nothing was), then
    /// what was downloaded.
    /// </summary>
    private string BuildSyncResultMessage(string syncMode, WorkstationSyncResult? uploadResult, bool hadUploads)
    {
        var uploadText = uploadResult is not null
            ? uploadResult.Summary
            : hadUploads
                ? "Queued desktop changes were not uploaded"
                : "No queued desktop changes were waiting to upload";
        var isFull = string.Equals(syncMode, WorkstationSyncModeValues.Full, StringComparison.OrdinalIgnoreCase);
        var downloadText = isFull
            ? "products, categories and units were fully repaired from the hosted workspace"
            : _isAutoSyncEnabled
                ? "the latest branch changes were downloaded"
                : "downloads were skipped";
        return $"{uploadText}; {downloadText}.";
    }

    /// <summary>
    /// Re-reads the queue counters and the pending-sync list after a change was queued or
    /// withdrawn, without re-projecting the queue onto the other lists.
    /// </summary>
    private async Task RefreshPendingSyncStatusAsync()
    {
        _localDatabaseStatus = await _localDatabaseService.GetStatusAsync();
        var pendingMutations = await _localDatabaseService.GetPendingSyncMutationsAsync(Session, Session.Branch.Id);
        PendingSyncItems.Clear();
        foreach (var sale in PendingOfflineSales)
        {
            PendingSyncItems.Add(PendingSyncItemViewModel.FromOfflineSale(sale, FormatMoney));
        }

        foreach (var mutation in pendingMutations)
        {
            PendingSyncItems.Add(PendingSyncItemViewModel.FromQueuedMutation(mutation, FormatMoney));
        }

        RefreshPendingOfflineSalesFilter();
        RaiseDashboardProperties();
    }

    /// <summary>
    /// Hands out a negative id for a record created offline. The id comes from the clock, so it
    /// does not repeat an id queued in an earlier session, and it stays below the ranges that
    /// StablePendingEntityId uses (down to -1,799,999).
    /// </summary>
    private int NextPendingEntityId()
    {
        var fromClock = -(int)(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % 1_000_000_000L) - 2_000_000;
        _nextPendingEntityId = Math.Min(fromClock, _nextPendingEntityId - 1);
        return _nextPendingEntityId;
    }
}
