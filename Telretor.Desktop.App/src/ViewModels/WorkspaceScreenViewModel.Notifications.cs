namespace Telretor.Desktop.App.ViewModels;

public sealed partial class WorkspaceScreenViewModel
{
    /// <summary>
    /// How long a toast stays up before it dismisses itself. A newer toast restarts the wait.
    /// </summary>
    private static readonly TimeSpan NotificationDisplayDuration = TimeSpan.FromSeconds(6);

    private void ShowErrorNotification(string message, string title)
        => ShowNotification(message, title, isError: true);

    private void ShowSuccessNotification(string message, string title)
        => ShowNotification(message, title, isError: false);

    private void DismissNotification()
    {
        // Bumping the sequence also cancels the pending auto-dismiss of the toast being closed.
        _notificationSequence++;
        _notificationTitle = string.Empty;
        _notificationMessage = string.Empty;
        _isErrorNotification = false;
        RaiseNotificationProperties();
    }

    /// <summary>
    /// Shows one toast, replacing whatever toast was up. The sequence number ties the delayed
    /// dismiss to this toast, so an older timer never closes a newer message.
    /// </summary>
    private void ShowNotification(string message, string title, bool isError)
    {
        var sequence = ++_notificationSequence;
        _notificationTitle = title;
        _notificationMessage = message;
        _isErrorNotification = isError;
        RaiseNotificationProperties();
        _ = DismissNotificationLaterAsync(sequence);
    }

    private async Task DismissNotificationLaterAsync(int sequence)
    {
        await Task.Delay(NotificationDisplayDuration);
        if (sequence == _notificationSequence)
        {
            DismissNotification();
        }
    }

    private void RaiseNotificationProperties()
    {
        RaisePropertyChanged(nameof(HasNotification));
        RaisePropertyChanged(nameof(NotificationTitle));
        RaisePropertyChanged(nameof(NotificationMessage));
        RaisePropertyChanged(nameof(IsErrorNotification));
        RaisePropertyChanged(nameof(NotificationIconName));
        RaisePropertyChanged(nameof(NotificationAccentBrush));
        RaisePropertyChanged(nameof(NotificationAccentBackground));
        RaisePropertyChanged(nameof(NotificationBorderBrush));
        _dismissNotificationCommand.RaiseCanExecuteChanged();
    }
}
