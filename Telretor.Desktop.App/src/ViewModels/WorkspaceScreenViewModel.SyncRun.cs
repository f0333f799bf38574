/*
 * Runs one workstation sync for the workspace screen and reports it through the progress,
 * result-text and notification properties. The server is probed first, then approved offline work
 * is uploaded unless the transfers module is active. Branch configuration, dashboard summary, POS
 * context and catalog context are downloaded only in Full mode or with auto sync on. Local
 * collections, the session snapshot and the open module's lists are then refreshed. IsSyncRunning
 * is shared with RaiseCatalogCommandStates, so commands reflect a running sync from start to
 * finish.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Every await resumes on the captured context (ConfigureAwait(true)), so the view-model
    /// properties are always set on the UI thread.
    /// </summary>
    private async Task RunSyncAsync()
    {
        // This is the denominator for every progress report; the final report forces the bar to 8
        // of 8 whatever count was reached.
        const int totalSteps = 8;
        IsSyncRunning = true;
        // IsSyncRunning must be set before command states are re-evaluated, or sync-related
        // commands would stay enabled during the run.
        RaiseCatalogCommandStates();
        DismissNotification();
        try
        {
            SetSyncProgress(0, totalSteps, "Checking hosted server connectivity...");
            // Returning here still passes through the finally block, so the running flag is
            // cleared even when the probe fails.
            if (!await ProbeHostedConnectionAsync(true).ConfigureAwait(true))
            {
                SyncLastResultText = "Hosted server unavailable. Reconnect to sync this workstation.";
                RaisePropertyChanged(nameof(HasSyncResult));
                ShowErrorNotification("Hosted server unavailable. Reconnect and try again.", "Sync not completed");
                return;
            }

            var completedSteps = 0;
            WorkstationSyncResult? uploadResult = null;
            var syncMode = _selectedSyncMode;
            var shouldUpload = !IsTransfersModule;
            var uploadItemCount = GetApprovedSyncUploadCount();
            // A mode other than Full with auto sync off uploads only; Full mode always downloads,
            // and so does any mode with auto sync on.
            var shouldDownload = _isAutoSyncEnabled || string.Equals(_selectedSyncMode, WorkstationSyncModeValues.Full, StringComparison.OrdinalIgnoreCase);
            var forceFullDownload = string.Equals(_selectedSyncMode, WorkstationSyncModeValues.Full, StringComparison.OrdinalIgnoreCase);

            if (shouldUpload)
            {
                // An empty upload queue still counts as one finished step so the bar moves before
                // downloading.
                if (uploadItemCount == 0)
                {
                    completedSteps++;
                    SetSyncProgress(completedSteps, totalSteps, "No queued desktop changes were waiting to upload.");
                }
                else
                {
                    // Progress<T> posts each report to the context captured here, so the
                    // callback's progress updates arrive on the UI thread.
                    var progress = new Progress<WorkstationSyncProgress>(progressUpdate =>
                    {
                        var current = progressUpdate.CompletedSteps;
                        SetSyncProgress(current, totalSteps, progressUpdate.Message);
                    });

                    var upload = await _workstationSyncService.SyncApprovedOfflineWorkAsync(Session, Configuration, progress).ConfigureAwait(true);
                    uploadResult = upload;
                    // The step counter continues from the number of uploaded items, so later
                    // download steps are numbered after them.
                    completedSteps = uploadItemCount;
                }

                // Local collections are reloaded right after upload so the uploaded items' new
                // state shows before the download starts.
                await LoadLocalCollectionsAsync().ConfigureAwait(true);
            }

            if (shouldDownload)
            {
                // Full mode clears both stored cursors first, so no position saved before the
                // repair is carried into this run.
                if (forceFullDownload)
                {
                    await _localDatabaseService.ClearSyncCursorAsync(Session, "pos_context").ConfigureAwait(true);
                    await _localDatabaseService.ClearSyncCursorAsync(Session, "catalog_context").ConfigureAwait(true);
                }

                SetSyncProgress(++completedSteps, totalSteps, "Downloading branch configuration to this app...");
                Session.BranchConfiguration = await _branchConfigurationService.GetConfigurationAsync(Session).ConfigureAwait(true);
                await _localDatabaseService.SaveBranchConfigurationAsync(Session, Session.BranchConfiguration).ConfigureAwait(true);

                SetSyncProgress(++completedSteps, totalSteps, "Downloading dashboard summary to this app...");
                _dashboardSummary = await _dashboardService.GetSummaryAsync(Session, Configuration, Session.Branch.Id).ConfigureAwait(true);
                ApplyDashboardSummary(_dashboardSummary);

                SetSyncProgress(
                    ++completedSteps,
                    totalSteps,
                    forceFullDownload
                        ? "Repairing products and POS context on this app..."
                        : "Downloading product and POS changes to this app...");
                // A null cursor asks the service for the whole POS context; otherwise only changes
                // since the stored GeneratedAt are requested.
                var posSinceGeneratedAt = forceFullDownload ? null : await _localDatabaseService.GetSyncCursorAsync(Session, "pos_context").ConfigureAwait(true);
                _posContext = await _posService.GetContextAsync(Session, Configuration, Session.Branch.Id, since: posSinceGeneratedAt).ConfigureAwait(true);
                ApplyPosContext(_posContext);
                // The new cursor is saved only after the context is applied, so the next
                // incremental run asks for changes after this download.
                await SaveSyncCursorFromGeneratedAtAsync("pos_context", _posContext.GeneratedAt).ConfigureAwait(true);

                SetSyncProgress(
                    ++completedSteps,
                    totalSteps,
                    forceFullDownload
                        ? "Repairing categories and units on this app..."
                        : "Downloading category and unit changes to this app...");
                // Full mode passes incremental false; other modes let the catalog load continue
                // from its own cursor.
                await EnsureCatalogContextLoadedAsync(force: true, incremental: !forceFullDownload).ConfigureAwait(true);
            }

            _localDatabaseStatus = await _localDatabaseService.GetStatusAsync().ConfigureAwait(true);
            await LoadLocalCollectionsAsync().ConfigureAwait(true);

            // The sync time is stamped in UTC and persisted with the session snapshot.
            Session.LastSyncedAt = DateTimeOffset.UtcNow;
            await _localDatabaseService.SaveSessionSnapshotAsync(Session).ConfigureAwait(true);

            SetOperationalConnectivity(true);

            // Sales history is not reloaded while a sale's details are open.
            if (IsSalesHistoryModule && !IsSaleDetailsOpen)
            {
                await LoadSalesHistoryAsync(false).ConfigureAwait(true);
            }

            if (IsPaymentsModule)
            {
                await LoadPaymentsAsync(false).ConfigureAwait(true);
            }

            if (IsTransfersModule && IsTransferListOpen)
            {
                await LoadTransfersAsync(false).ConfigureAwait(true);
            }

            SyncLastResultText = BuildSyncResultMessage(syncMode, uploadResult, uploadItemCount > 0);
            RaisePropertyChanged(nameof(HasSyncResult));

            SetSyncProgress(totalSteps, totalSteps, SyncLastResultText);
            StatusMessage = SyncLastResultText;
            ShowSuccessNotification(SyncLastResultText, "Sync complete");
        }
        catch (Exception ex)
        {
            var message = NormalizeDesktopMessage(ex.Message, "The workstation could not finish syncing.");
            SyncLastResultText = message;
            RaisePropertyChanged(nameof(HasSyncResult));

            ShowErrorNotification(message, "Sync not completed");
            // Connectivity is marked offline only for exceptions ShouldUseLocalFallback accepts;
            // other failures keep the current state.
            if (ShouldUseLocalFallback(ex))
            {
                SetOperationalConnectivity(false);
            }
        }
        finally
        {
            IsSyncRunning = false;
            RaiseCatalogCommandStates();
        }
    }

    private static System.DateTimeOffset? ParseDate(string? raw)
    {
        // Text without an offset is read as UTC; null, empty or unparsable input gives null.
        return DateTimeOffset.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var value) ? value : null;
    }
}
