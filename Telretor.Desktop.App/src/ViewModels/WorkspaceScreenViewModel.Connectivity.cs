using System.Net;
using Avalonia.Threading;
using Telretor.Desktop.Core.Exceptions;

namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel
{
    /// <summary>
    /// True when the hosted server answered the last probe and the screen is operationally online.
    /// </summary>
    private bool HasHostedConnection => IsHostedConnectionAvailable && !IsOfflineMode;

    private bool IsOfflineOperationsMode => ShouldStayLocalOnly;

    /// <summary>
    /// Records the outcome of the latest hosted call. Only a real change is raised, together with
    /// everything that reads the online state.
    /// </summary>
    private void SetOperationalConnectivity(bool isOnline)
    {
        if (_isOperationalOnline == isOnline)
        {
            return;
        }

        _isOperationalOnline = isOnline;
        RaisePropertyChanged(nameof(IsOfflineMode));
        RaiseDashboardProperties();
        RaiseCatalogCommandStates();
        _checkForUpdatesCommand.RaiseCanExecuteChanged();
        _refreshHeartbeatCommand.RaiseCanExecuteChanged();
        _toggleOfflineSaveModeCommand.RaiseCanExecuteChanged();
        _runSyncCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// The workspace grants this device offline work through its offline policy. Without it
    /// nothing may be queued locally.
    /// </summary>
    private bool CanQueueOfflineWork()
        => Session.OfflinePolicy?.Enabled == true;

    /// <summary>
    /// A session opened from the offline login cache has no hosted token, so hosted calls are not
    /// even tried until the user signs in online.
    /// </summary>
    private bool CanAttemptHostedOperations()
        => !Session.IsOfflineSession;

    /// <summary>
    /// Catalog, customer and sales-history changes go straight to the local queue whenever the
    /// screen stays local-only.
    /// </summary>
    private bool ShouldSaveMutationOfflineFirst()
        => ShouldStayLocalOnly;

    /// <summary>
    /// Failures that mean "the hosted server could not be reached": no connection, a timeout, or a
    /// gateway that answered for an unavailable server. Validation and permission errors are not
    /// included, so they are shown instead of being queued.
    /// </summary>
    private static bool ShouldUseLocalFallback(Exception exception)
    {
        return exception switch
        {
            HttpRequestException or TimeoutException => true,
            TaskCanceledException => true,
            DesktopApiException { InnerException: HttpRequestException or TaskCanceledException } => true,
            DesktopApiException
            {
                StatusCode: (int)HttpStatusCode.BadGateway
                    or (int)HttpStatusCode.ServiceUnavailable
                    or (int)HttpStatusCode.GatewayTimeout
            } => true,
            _ => false
        };
    }

    /// <summary>
    /// A connection failure may only be turned into a queued change when queuing is allowed on
    /// this workstation.
    /// </summary>
    private bool ShouldUseQueuedOfflineFallback(Exception exception)
        => CanQueueOfflineWork() && ShouldUseLocalFallback(exception);

    /// <summary>
    /// Reloads the dashboard summary and POS context from the hosted server. Returns false when
    /// either load fails, so the caller falls back to cached data; an unreachable server also
    /// marks the screen offline.
    /// </summary>
    private async Task<bool> TryRefreshHostedStateAsync(bool force = false)
    {
        if (!force && ShouldStayLocalOnly)
        {
            return false;
        }

        try
        {
            _dashboardSummary = await _dashboardService.GetSummaryAsync(Session, Configuration, Session.Branch.Id);
            ApplyDashboardSummary(_dashboardSummary);
            _posContext = await _posService.GetContextAsync(Session, Configuration, Session.Branch.Id);
            ApplyPosContext(_posContext);
            SetOperationalConnectivity(true);
            return true;
        }
        catch (Exception exception) when (ShouldUseLocalFallback(exception))
        {
            SetOperationalConnectivity(false);
            return false;
        }
        catch (Exception exception)
        {
            ShowErrorNotification(NormalizeDesktopMessage(exception.Message, "The hosted workspace could not be refreshed."), "Refresh incomplete");
            return false;
        }
    }

    /// <summary>
    /// Saves the session snapshot and hands the offline-save choice to the owner. It is started
    /// without being awaited, so failures are kept to the status line.
    /// </summary>
    private async Task PersistSessionStateAsync()
    {
        try
        {
            await _localDatabaseService.SaveSessionSnapshotAsync(Session);
            await _offlineSaveModeChangedHandler(_offlineSaveModeEnabled);
        }
        catch (Exception exception)
        {
            StatusMessage = NormalizeDesktopMessage(exception.Message, "The workstation session could not be saved.");
        }
    }

    private static async Task RunOnUiThreadAsync(Action action)
    {
        if (Dispatcher.UIThread.CheckAccess())
        {
            action();
            return;
        }

        await Dispatcher.UIThread.InvokeAsync(action);
    }

    /// <summary>
    /// Turning offline mode on needs offline approval for this device; turning it off is always
    /// allowed.
    /// </summary>
    private void ToggleOfflineSaveMode()
    {
        if (!OfflineSaveModeEnabled && !CanQueueOfflineWork())
        {
            ShowErrorNotification("Offline mode needs offline sync approval for this workstation.", "Offline mode unavailable");
            return;
        }

        OfflineSaveModeEnabled = !OfflineSaveModeEnabled;
        RaiseCatalogCommandStates();
        _refreshHeartbeatCommand.RaiseCanExecuteChanged();
        _toggleOfflineSaveModeCommand.RaiseCanExecuteChanged();
        _runSyncCommand.RaiseCanExecuteChanged();
        if (OfflineSaveModeEnabled)
        {
            ShowSuccessNotification("Sales and changes are now saved on this workstation until you sync.", "Offline mode on");
            StatusMessage = "Offline mode is on. Use Sync when you are ready to upload.";
        }
        else
        {
            ShowSuccessNotification("Sales and changes go to the hosted workspace again.", "Offline mode off");
            StatusMessage = "Offline mode is off.";
        }
    }

    /// <summary>
    /// Workspaces are chosen on the sign-in screen, so switching goes back there.
    /// </summary>
    private async Task SwitchWorkspaceAsync()
    {
        StatusMessage = "Returning to workspace selection.";
        await _signOutHandler();
    }
}
