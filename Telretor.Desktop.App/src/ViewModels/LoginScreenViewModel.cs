/*
 * Drives the desktop sign-in screen through three stages held as a string: credentials entry,
 * workspace selection and workstation pairing. Online or offline sign-in builds a
 * DesktopLoginRequest and awaits the injected login handler. The handler redirects the screen by
 * throwing DesktopWorkspaceSelectionRequiredException, which fills the membership list, or
 * DesktopPairingRequiredException, which opens pairing for one membership. Pairing awaits the
 * injected pairing handler, records the workspace in the shared DesktopSettings.PairedWorkspaces
 * list and then retries online sign-in. Each state change re-raises the computed display
 * properties and the commands' can-execute state so the bound view stays in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.App.Localization;
using Telretor.Desktop.App.Services;

namespace Telretor.Desktop.App.ViewModels;

public sealed class LoginScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Stage keys compared by the IsXxxStage properties. StagePairing is also written to _busyMode
    /// while pairing runs, so IsPairingBusy and IsPairingStage compare against the same string.
    /// </summary>
    private const string StageCredentials = "credentials";
    private const string StageSelection = "selection";
    private const string StagePairing = "pairing";

    private readonly DesktopSettings _settings;
    private readonly PublicConfigEnvelope _configuration;
    /// <summary>
    /// Awaited for both online and offline sign-in. Completing normally counts as success, while
    /// the two workspace exceptions caught in PerformLoginAsync move the screen to selection or
    /// pairing instead of reporting an error.
    /// </summary>
    private readonly Func<DesktopLoginRequest, CancellationToken, Task> _loginHandler;
    private readonly Func<DesktopPairingRequest, CancellationToken, Task> _pairWorkspaceHandler;
    private readonly RelayCommand _changeServerCommand;
    private readonly RelayCommand _backCommand;
    private readonly RelayCommand _toggleAdvancedCommand;
    private readonly RelayCommand _dismissNotificationCommand;
    private readonly AsyncRelayCommand _onlineLoginCommand;
    private readonly AsyncRelayCommand _offlineLoginCommand;
    private readonly AsyncRelayCommand _pairWorkspaceCommand;
    /// <summary>
    /// Passed in at construction and not refreshed here. CachedOfflineUsers decides whether offline
    /// sign-in is offered at all.
    /// </summary>
    private readonly LocalDatabaseStatus _localDatabaseStatus;
    private readonly string _languageCode;
    private bool _isBusy;
    private bool _showAdvancedOptions;
    /// <summary>
    /// Taken from the preferOffline flag of the attempt that produced the membership list. A list
    /// obtained offline only offers offline continuation and changes the selection wording.
    /// </summary>
    private bool _selectionSupportsOffline;
    private WorkspaceMembershipOptionViewModel? _selectedMembership;
    private WorkspaceMembershipOptionViewModel? _pairingMembership;
    private string _email = string.Empty;
    private string _password = string.Empty;
    private string _branchCode = string.Empty;
    private string _deviceName = string.Empty;
    private string _deviceUuid = string.Empty;
    private string _errorMessage = string.Empty;
    private string _successMessage = string.Empty;
    /// <summary>
    /// English default text; the constructor passes it as the fallback when looking up the
    /// localized status key.
    /// </summary>
    private string _statusText = "Use your Telretor email and password. If this identity belongs to more than one workspace, you will choose the account to open next.";
    /// <summary>
    /// Empty when idle; otherwise "online", "offline" or the pairing stage key. It is read together
    /// with IsBusy to decide which button shows its busy label.
    /// </summary>
    private string _busyMode = string.Empty;
    private string _activeStage = StageCredentials;
    private string _pairingCode = string.Empty;

    public LoginScreenViewModel(
        DesktopSettings settings,
        PublicConfigEnvelope configuration,
        LocalDatabaseStatus localDatabaseStatus,
        Func<DesktopLoginRequest, CancellationToken, Task> loginHandler,
        Func<DesktopPairingRequest, CancellationToken, Task> pairWorkspaceHandler,
        Func<Task> changeServerHandler)
    {
        _settings = settings;
        _configuration = configuration;
        _localDatabaseStatus = localDatabaseStatus;
        // Normalized once, so every later T lookup uses this code even if the settings object
        // changes afterwards.
        _languageCode = TelretorLocalization.NormalizeLanguage(settings.LanguageCode);
        _loginHandler = loginHandler;
        _pairWorkspaceHandler = pairWorkspaceHandler;
        // Each predicate is re-evaluated only when RaiseCommandState or a direct
        // RaiseCanExecuteChanged call fires. That is why the state setters below raise them
        // explicitly.
        _changeServerCommand = new RelayCommand(() => changeServerHandler(), () => !IsBusy);
        // Back only applies from selection or pairing; the credentials stage has nothing to return
        // to.
        _backCommand = new RelayCommand(GoBack, () => !IsBusy && (IsSelectionStage || IsPairingStage));
        _toggleAdvancedCommand = new RelayCommand(() => ShowAdvancedOptions = !ShowAdvancedOptions, () => !IsBusy && IsCredentialsStage);
        _dismissNotificationCommand = new RelayCommand(ClearNotifications, () => HasNotification);
        _onlineLoginCommand = new AsyncRelayCommand(LoginOnlineAsync, CanLoginOnline);
        _offlineLoginCommand = new AsyncRelayCommand(LoginOfflineAsync, CanLoginOffline);
        _pairWorkspaceCommand = new AsyncRelayCommand(PairWorkspaceAsync, CanPairWorkspace);
        _email = settings.LastEmail;
        // A blank saved name falls back to the operating system's machine name.
        _deviceName = string.IsNullOrWhiteSpace(settings.DeviceName) ? Environment.MachineName : settings.DeviceName;
        // A blank saved UUID gets a fresh random GUID in the hyphenated 36-character "D" format.
        // It is held only in this view model, so a later construction with a blank setting
        // generates a different one.
        _deviceUuid = string.IsNullOrWhiteSpace(settings.DeviceUuid) ? Guid.NewGuid().ToString("D") : settings.DeviceUuid;
        _statusText = T("login.status", _statusText);
    }

    public string LogoSource => DesktopBrandingResolver.ResolveLogoSource(_configuration);

    public string CompanyName => DesktopBrandingResolver.ResolveAppName(_configuration);

    /// <summary>
    /// When the server requires choosing a workspace, there is no single workspace name before
    /// sign-in, so a fixed label replaces the resolved name.
    /// </summary>
    public string WorkspaceName => _configuration.Workspace.WorkspaceRequired
        ? "Telretor hosted sign-in"
        : DesktopBrandingResolver.ResolveWorkspaceName(_configuration);

    public string LoginHeadline => IsSelectionStage
        ? T("login.select_workspace", "Select the workspace you want to open")
        : IsPairingStage
            ? T("login.pair_workspace", "Pair this workspace to the workstation")
            : T("login.headline", "Sign in to your account");

    public string LoginSubheadline => IsSelectionStage
        ? T("login.select_workspace_help", "This Telretor identity belongs to multiple workspace accounts. Choose the one you want to use for this session.")
        : IsPairingStage
            ? T("login.pair_workspace_help", "First-time workstation access requires an online desktop pairing code from the current workspace.")
            : T("login.subheadline", "Access your branch operations securely.");

    public string ThemeSummary => $"{_configuration.Theme.PresetName} / {_configuration.Theme.ThemeMode}";

    public string HostLabel => _settings.HostMode == "custom_host" ? T("common.custom_host", "Custom host") : T("login.hosted_server", "Telretor hosted server");

    public string CustomHostButtonText => _settings.HostMode == "custom_host"
        ? T("login.change_custom_host", "Change custom host")
        : T("common.custom_host", "Custom host");

    /// <summary>
    /// ResolvedBaseUrl wins when non-blank. The same fallback rule is repeated when building the
    /// login and pairing requests.
    /// </summary>
    public string ServerSummary => string.IsNullOrWhiteSpace(_settings.ResolvedBaseUrl)
        ? _settings.ServerUrl
        : _settings.ResolvedBaseUrl;

    public string WorkspaceSummary => _configuration.Workspace.WorkspaceRequired
        ? T("login.workspace_choose", "Choose your workspace after sign-in or pair this workstation with a desktop pairing code.")
        : string.IsNullOrWhiteSpace(_settings.WorkspaceSlug)
            ? T("login.workspace_direct", "Workspace is resolved directly from this host.")
            : $"Workspace slug: {_settings.WorkspaceSlug.Trim()}";

    public string SupportSummary
    {
        get
        {
            // Blank entries are dropped before joining. With only a phone and a website set, the
            // result is those two joined by " / " with no empty gap.
            var parts = new[]
            {
                _configuration.PlatformBrand.SupportPhone,
                _configuration.PlatformBrand.SupportEmail,
                _configuration.PlatformBrand.SupportWebsite
            }.Where(part => !string.IsNullOrWhiteSpace(part)).ToArray();

            return parts.Length == 0
                ? "Support details will sync from the hosted server."
                : string.Join(" / ", parts);
        }
    }

    /// <summary>
    /// Offline wording is chosen in this order: status "addon", then "advanced", and only otherwise
    /// the OfflineSyncEnabled flag. So an "addon" status reads as an add-on even when the flag is
    /// true.
    /// </summary>
    public string EntitlementSummary => _configuration.Workspace.WorkspaceRequired
        ? "Desktop access is checked after you choose the workspace account."
        : $"{(_configuration.ClientEntitlements.DesktopClient ? "Desktop enabled" : "Desktop blocked")} / {(_configuration.ClientEntitlements.OfflineSyncStatus == "addon" ? "Offline sync available as add-on" : _configuration.ClientEntitlements.OfflineSyncStatus == "advanced" ? "Offline sync available with advanced setup" : _configuration.ClientEntitlements.OfflineSyncEnabled ? "Offline sync enabled" : "Offline sync blocked")}";

    public ObservableCollection<WorkspaceMembershipOptionViewModel> WorkspaceMemberships { get; } = new();

    public string OfflineAvailabilitySummary
    {
        get
        {
            // Zero or a negative count means no account has completed an online sign-in on this
            // device yet.
            if (_localDatabaseStatus.CachedOfflineUsers <= 0)
            {
                return T("login.offline_after_online", "Offline login becomes available after a successful online sign-in on this device.");
            }

            // The stored offset time is converted to local time and formatted with the current
            // culture's short "g" pattern.
            var lastOfflineText = _localDatabaseStatus.LastOfflineAuthAt.HasValue
                ? $"Last offline sign-in: {_localDatabaseStatus.LastOfflineAuthAt.Value.LocalDateTime:g}."
                : "No previous offline sign-in yet.";

            return $"{_localDatabaseStatus.CachedOfflineUsers} cached offline account(s) ready. {lastOfflineText}";
        }
    }

    public bool IsOfflineAvailable => _localDatabaseStatus.CachedOfflineUsers > 0;

    /// <summary>
    /// Busy wording takes priority over stage wording, so during a selection-stage sign-in the
    /// button reads as signing in, not continue.
    /// </summary>
    public string OnlineButtonText => IsOnlineBusy ? T("login.signing_in", "Signing in...") : IsSelectionStage ? T("login.continue_workspace", "Continue to workspace") : T("login.sign_in", "Sign in");

    public string OfflineButtonText => IsOfflineBusy ? T("login.opening_offline", "Opening offline...") : IsSelectionStage ? T("login.open_selected_offline", "Open selected workspace offline") : T("login.work_offline", "Work offline");

    public string PairWorkspaceButtonText => IsPairingBusy ? T("login.pairing", "Pairing...") : T("login.pair_continue", "Pair workspace and continue");

    public string Email
    {
        get => _email;
        set
        {
            // A change to the credentials invalidates any membership list obtained for the old
            // ones, so the selection is cleared and the screen returns to the credentials stage.
            // For example, editing the email while choosing a workspace drops the list and the
            // chosen entry.
            if (SetProperty(ref _email, value))
            {
                ResetSelection();
                RaiseCommandState();
            }
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            if (SetProperty(ref _password, value))
            {
                ResetSelection();
                RaiseCommandState();
            }
        }
    }

    public string BranchCode
    {
        get => _branchCode;
        // Branch code, device name and UUID are only read when a request is built. They do not
        // affect command availability, so their setters raise no command state.
        set => SetProperty(ref _branchCode, value);
    }

    public string DeviceName
    {
        get => _deviceName;
        set => SetProperty(ref _deviceName, value);
    }

    public string DeviceUuid
    {
        get => _deviceUuid;
        set => SetProperty(ref _deviceUuid, value);
    }

    public string PairingCode
    {
        get => _pairingCode;
        set
        {
            if (SetProperty(ref _pairingCode, value))
            {
                // The code only gates the pair command, so only that command is re-evaluated.
                _pairWorkspaceCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        // The setter is private because errors come from failed attempts inside this class.
        // Outside code can clear them through DismissNotificationCommand or replace them through
        // ShowSuccessNotification.
        private set
        {
            if (SetProperty(ref _errorMessage, value))
            {
                // Every notification display property is derived from the two messages, so each
                // change raises all of them.
                RaiseNotificationStateChanged();
            }
        }
    }

    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    public string SuccessMessage
    {
        get => _successMessage;
        private set
        {
            if (SetProperty(ref _successMessage, value))
            {
                RaiseNotificationStateChanged();
            }
        }
    }

    public bool HasSuccess => !string.IsNullOrWhiteSpace(SuccessMessage);

    public bool HasNotification => HasError || HasSuccess;

    public bool IsErrorNotification => HasError;

    public bool IsSuccessNotification => HasSuccess;

    /// <summary>
    /// When both messages are set, the error wins for the title, text, icon and all three colour
    /// values.
    /// </summary>
    public string NotificationTitle => IsErrorNotification ? "Sign-in failed" : "Signed in";

    public string NotificationMessage => IsErrorNotification ? ErrorMessage : SuccessMessage;

    public string NotificationIconName => IsErrorNotification ? "circle-alert" : "check";

    /// <summary>
    /// The three colour strings switch together between an error palette and a success palette.
    /// </summary>
    public string NotificationAccentBackground => IsErrorNotification ? "#fef2f2" : "#dcfce7";

    public string NotificationAccentBrush => IsErrorNotification ? "#dc2626" : "#16a34a";

    public string NotificationBorderBrush => IsErrorNotification ? "#fecaca" : "#bbf7d0";

    public WorkspaceMembershipOptionViewModel? SelectedMembership
    {
        get => _selectedMembership;
        set
        {
            // The selection updates each list item's IsSelected flag. It can also enable or
            // disable both sign-in commands, because the selection stage requires a chosen
            // membership.
            if (SetProperty(ref _selectedMembership, value))
            {
                UpdateMembershipSelection();
                RaisePropertyChanged(nameof(SelectionSummary));
                RaiseCommandState();
            }
        }
    }

    public WorkspaceMembershipOptionViewModel? PairingMembership
    {
        get => _pairingMembership;
        private set
        {
            // Pairing requires a target membership, so setting or clearing it re-evaluates the
            // pair command.
            if (SetProperty(ref _pairingMembership, value))
            {
                RaisePropertyChanged(nameof(PairingSummary));
                _pairWorkspaceCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string SelectionSummary => WorkspaceMemberships.Count == 0
        ? "Telretor Desktop will open directly when this identity belongs to a single workspace."
        : _selectionSupportsOffline
            ? "Choose the paired workspace you want to open offline on this workstation. Only already synced workspaces can continue without network."
            : "Choose the workspace account you want to open. Paired accounts continue immediately. New accounts need a one-time pairing code on this device.";

    /// <summary>
    /// Shows the pairing target's workspace, role and branch separated by " / ".
    /// </summary>
    public string PairingSummary => PairingMembership is null
        ? "Choose a workspace to pair."
        : $"{PairingMembership.WorkspaceName} / {PairingMembership.RoleName} / {PairingMembership.BranchName}";

    public string StatusText
    {
        get => _statusText;
        private set => SetProperty(ref _statusText, value);
    }

    /// <summary>
    /// In the selection stage the offline button appears only when the list came from an offline
    /// attempt.
    /// </summary>
    public bool ShowOfflineActionButton => IsCredentialsStage || (IsSelectionStage && _selectionSupportsOffline);

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // Many properties are computed from IsBusy and _busyMode, so each transition raises
            // them all. Callers assign _busyMode before IsBusy so the raised values already read
            // the new mode.
            if (SetProperty(ref _isBusy, value))
            {
                RaisePropertyChanged(nameof(IsNotBusy));
                RaisePropertyChanged(nameof(IsOnlineBusy));
                RaisePropertyChanged(nameof(IsOnlineIdle));
                RaisePropertyChanged(nameof(IsOfflineBusy));
                RaisePropertyChanged(nameof(IsPairingBusy));
                RaisePropertyChanged(nameof(IsPairingIdle));
                RaisePropertyChanged(nameof(OnlineButtonText));
                RaisePropertyChanged(nameof(OfflineButtonText));
                RaisePropertyChanged(nameof(PairWorkspaceButtonText));
                RaiseCommandState();
            }
        }
    }

    public bool ShowAdvancedOptions
    {
        get => _showAdvancedOptions;
        set => SetProperty(ref _showAdvancedOptions, value);
    }

    /// <summary>
    /// Compares against the literals "online" and "offline", which must match what
    /// PerformLoginAsync writes to _busyMode.
    /// </summary>
    public bool IsOnlineBusy => IsBusy && _busyMode == "online";

    public bool IsOnlineIdle => !IsOnlineBusy;

    public bool IsOfflineBusy => IsBusy && _busyMode == "offline";

    public bool IsPairingBusy => IsBusy && _busyMode == StagePairing;

    public bool IsPairingIdle => !IsPairingBusy;

    public bool IsNotBusy => !IsBusy;

    public bool IsCredentialsStage => _activeStage == StageCredentials;

    public bool IsSelectionStage => _activeStage == StageSelection;

    public bool IsPairingStage => _activeStage == StagePairing;

    public bool ShowPrimaryLoginActions => IsCredentialsStage;

    public AsyncRelayCommand OnlineLoginCommand => _onlineLoginCommand;

    public AsyncRelayCommand OfflineLoginCommand => _offlineLoginCommand;

    public AsyncRelayCommand PairWorkspaceCommand => _pairWorkspaceCommand;

    public RelayCommand ChangeServerCommand => _changeServerCommand;

    public RelayCommand BackCommand => _backCommand;

    public RelayCommand ToggleAdvancedCommand => _toggleAdvancedCommand;

    public RelayCommand DismissNotificationCommand => _dismissNotificationCommand;

    /// <summary>
    /// Closes the program from the sign-in screen's exit confirmation.
    /// </summary>
    public void ExitApplication()
        => (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.Shutdown();

    private bool CanLoginOnline()
    {
        // Online sign-in requires non-blank email and password, no running operation, and any
        // stage except pairing. In the selection stage it also needs a chosen membership.
        return !string.IsNullOrWhiteSpace(Email)
               && !string.IsNullOrWhiteSpace(Password)
               && !IsBusy
               && !IsPairingStage
               && (!IsSelectionStage || SelectedMembership is not null);
    }

    private bool CanLoginOffline()
    {
        // Offline sign-in also needs at least one cached offline account. In the selection stage
        // it applies only when the list came from an offline attempt and a membership is chosen.
        return IsOfflineAvailable
               && !string.IsNullOrWhiteSpace(Email)
               && !string.IsNullOrWhiteSpace(Password)
               && !IsBusy
               && (IsCredentialsStage || (IsSelectionStage && _selectionSupportsOffline && SelectedMembership is not null));
    }

    private bool CanPairWorkspace()
    {
        // Pairing needs a target membership, a non-blank code and no running operation; the active
        // stage is not checked.
        return PairingMembership is not null
               && !string.IsNullOrWhiteSpace(PairingCode)
               && !IsBusy;
    }

    private Task LoginOnlineAsync() => PerformLoginAsync(false);

    private Task LoginOfflineAsync() => PerformLoginAsync(true);

    private async Task PerformLoginAsync(bool preferOffline)
    {
        // Continuing online with an unpaired selected membership does not call the handler. It
        // switches to the pairing stage and returns without touching the busy state.
        if (!preferOffline && IsSelectionStage && SelectedMembership is not null && !SelectedMembership.IsPaired)
        {
            OpenPairingStage(SelectedMembership);
            return;
        }

        // Messages are cleared and _busyMode is set before IsBusy, so the busy change raises
        // button labels that read the right mode.
        ErrorMessage = string.Empty;
        SuccessMessage = string.Empty;
        _busyMode = preferOffline ? "offline" : "online";
        IsBusy = true;
        StatusText = preferOffline
            ? "Opening the last synced offline profile for this workstation..."
            : "Verifying your Telretor identity and preparing the active workspace session...";

        try
        {
            // With CancellationToken.None the attempt cannot be cancelled here, so busy state
            // lasts until the handler returns or throws. MembershipId uses a lifted comparison:
            // with no selection, null > 0 is false and null is sent; an id of 0 is also sent as
            // null, while an id of 42 is sent as 42.
            await _loginHandler(new DesktopLoginRequest
            {
                ServerUrl = string.IsNullOrWhiteSpace(_settings.ResolvedBaseUrl) ? _settings.ServerUrl : _settings.ResolvedBaseUrl,
                Email = Email.Trim(),
                Password = Password,
                WorkspaceSlug = SelectedMembership?.WorkspaceSlug ?? _settings.WorkspaceSlug,
                MembershipId = SelectedMembership?.MembershipId > 0 ? SelectedMembership.MembershipId : null,
                BranchCode = BranchCode.Trim(),
                DeviceName = DeviceName.Trim(),
                DeviceUuid = DeviceUuid.Trim(),
                PreferOffline = preferOffline
            }, CancellationToken.None);

            // Reached only when the handler completes without throwing.
            StatusText = preferOffline ? "Offline login successful." : "Online login successful.";
            // Clearing Password goes through its setter, which also empties the membership list
            // and returns the screen to the credentials stage.
            Password = string.Empty;
        }
        catch (DesktopWorkspaceSelectionRequiredException selectionRequired)
        {
            // A selection request is an expected outcome, not a failure, so no error is shown and
            // nothing is logged; the exception's message becomes the status.
            ErrorMessage = string.Empty;
            PopulateMemberships(selectionRequired.Memberships, preferOffline);
            StatusText = selectionRequired.Message;
        }
        catch (DesktopPairingRequiredException pairingRequired)
        {
            ErrorMessage = string.Empty;
            // The server's membership is wrapped as unpaired. If the list already holds the same
            // id, that existing instance is updated and selected, so the IsSelected reference
            // checks still match a list item.
            var membership = new WorkspaceMembershipOptionViewModel(pairingRequired.Membership, false);
            ReplaceOrAddMembership(membership);
            SelectedMembership = WorkspaceMemberships.FirstOrDefault(item => item.MembershipId == membership.MembershipId) ?? membership;
            OpenPairingStage(SelectedMembership);
            StatusText = pairingRequired.Message;
        }
        catch (Exception exception)
        {
            // Any other exception is written to the error log first, and the returned path goes
            // into the status text so the details can be found.
            var logPath = DesktopErrorLog.Write(preferOffline ? "offline sign-in" : "online sign-in", exception);
            ErrorMessage = exception.Message;
            StatusText = preferOffline
                ? $"Offline login failed. Details were saved to {logPath}."
                : $"We could not sign you in right now. Details were saved to {logPath}.";
        }
        finally
        {
            // Runs after success, expected redirects and failures alike, so the commands are
            // re-enabled in every case.
            _busyMode = string.Empty;
            IsBusy = false;
        }
    }

    private async Task PairWorkspaceAsync()
    {
        // Guards again even though the command predicate requires a target, because the method
        // dereferences PairingMembership throughout.
        if (PairingMembership is null)
        {
            return;
        }

        ErrorMessage = string.Empty;
        SuccessMessage = string.Empty;
        _busyMode = StagePairing;
        IsBusy = true;
        StatusText = $"Pairing {PairingMembership.WorkspaceName} to this workstation...";

        try
        {
            await _pairWorkspaceHandler(new DesktopPairingRequest
            {
                ServerUrl = string.IsNullOrWhiteSpace(_settings.ResolvedBaseUrl) ? _settings.ServerUrl : _settings.ResolvedBaseUrl,
                MembershipId = PairingMembership.MembershipId,
                WorkspaceSlug = PairingMembership.WorkspaceSlug,
                WorkspaceName = PairingMembership.WorkspaceName,
                PairingCode = PairingCode.Trim(),
                DeviceUuid = DeviceUuid.Trim()
            }, CancellationToken.None);

            // Marking the shared option instance as paired lets the follow-up PerformLoginAsync
            // pass its unpaired check and actually call the login handler.
            PairingMembership.IsPaired = true;
            PairingCode = string.Empty;
            SuccessMessage = $"{PairingMembership.WorkspaceName} paired successfully. Signing you in...";

            StatusText = "Workspace paired successfully. Preparing your session...";
            // Adds an entry only when no saved entry has this membership id, so repeated pairing
            // creates no duplicates. BaseUrl follows the same resolved-or-server rule as
            // ServerSummary.
            if (_settings.PairedWorkspaces.All(entry => entry.MembershipId != PairingMembership.MembershipId))
            {
                _settings.PairedWorkspaces.Add(new DesktopPairedWorkspace
                {
                    MembershipId = PairingMembership.MembershipId,
                    BaseUrl = ServerSummary,
                    WorkspaceSlug = PairingMembership.WorkspaceSlug,
                    WorkspaceName = PairingMembership.WorkspaceName,
                    PairedAt = DateTimeOffset.UtcNow
                });
            }

            // Busy is cleared before the delay so the follow-up sign-in can set its own busy mode;
            // the finally block later assigns the same values again.
            _busyMode = string.Empty;
            IsBusy = false;
            // Keeps the success message on screen for 1.5 seconds before it is cleared and sign-in
            // starts.
            await Task.Delay(1500);
            SuccessMessage = string.Empty;
            // Returns to selection when a list exists, so PerformLoginAsync sends the selected
            // membership; otherwise it returns to credentials.
            SetStage(WorkspaceMemberships.Count > 0 ? StageSelection : StageCredentials);
            // PerformLoginAsync catches its own exceptions, so a failure here appears as a sign-in
            // error rather than a pairing failure.
            await PerformLoginAsync(false);
        }
        catch (Exception exception)
        {
            // Reached when the pairing handler throws. Unlike sign-in failures, nothing is written
            // to the error log.
            ErrorMessage = exception.Message;
            SuccessMessage = string.Empty;
            StatusText = "Pairing failed. Confirm the one-time desktop pairing code and try again.";
        }
        finally
        {
            _busyMode = string.Empty;
            IsBusy = false;
        }
    }

    private void GoBack()
    {
        ErrorMessage = string.Empty;
        SuccessMessage = string.Empty;

        if (IsPairingStage)
        {
            // Leaving pairing discards the code and the target but keeps the membership list, so
            // another entry can be picked.
            PairingCode = string.Empty;
            PairingMembership = null;
            SetStage(WorkspaceMemberships.Count > 0 ? StageSelection : StageCredentials);
            StatusText = WorkspaceMemberships.Count > 0
                ? "Choose the workspace you want to open for this session."
                : "Use your Telretor email and password to continue.";
            return;
        }

        if (IsSelectionStage)
        {
            // Leaving selection discards the list through ResetSelection, which also switches to
            // the credentials stage; email and password are kept.
            ResetSelection();
            StatusText = "Use your Telretor email and password. Workspace selection appears only when this identity belongs to multiple workspaces.";
        }
    }

    private void PopulateMemberships(IReadOnlyList<WorkspaceMembershipChoiceDto> memberships, bool allowOffline = false)
    {
        // The list is rebuilt from scratch, and each entry's paired flag comes from matching it
        // against the saved paired workspaces.
        WorkspaceMemberships.Clear();
        foreach (var membership in memberships)
        {
            WorkspaceMemberships.Add(new WorkspaceMembershipOptionViewModel(
                membership,
                IsMembershipPaired(membership)));
        }

        _selectionSupportsOffline = allowOffline;
        // Preselects the first membership, or null for an empty list. The explicit
        // UpdateMembershipSelection call sets the IsSelected flags even when the setter saw no
        // change.
        SelectedMembership = WorkspaceMemberships.FirstOrDefault();
        UpdateMembershipSelection();
        SetStage(StageSelection);
    }

    private void ReplaceOrAddMembership(WorkspaceMembershipOptionViewModel membership)
    {
        // Matches by MembershipId only. An existing entry keeps its other fields and takes just
        // the new paired flag.
        var existing = WorkspaceMemberships.FirstOrDefault(item => item.MembershipId == membership.MembershipId);
        if (existing is null)
        {
            WorkspaceMemberships.Add(membership);
            return;
        }

        existing.IsPaired = membership.IsPaired;
    }

    private void OpenPairingStage(WorkspaceMembershipOptionViewModel membership)
    {
        // SelectedMembership is left as it is; callers pass the selected entry, so both properties
        // point at the same instance.
        PairingMembership = membership;
        SetStage(StagePairing);
        StatusText = $"Enter the one-time pairing code for {membership.WorkspaceName}.";
    }

    private void ResetSelection()
    {
        // Both membership references and the code are cleared through their setters, so dependent
        // summaries and command states are raised. The stage switch comes last and raises the
        // stage-derived properties.
        WorkspaceMemberships.Clear();
        SelectedMembership = null;
        PairingMembership = null;
        PairingCode = string.Empty;
        _selectionSupportsOffline = false;
        SetStage(StageCredentials);
    }

    private void UpdateMembershipSelection()
    {
        foreach (var membership in WorkspaceMemberships)
        {
            // Uses reference equality, not id equality, so only the exact instance held in
            // SelectedMembership is flagged.
            membership.IsSelected = ReferenceEquals(membership, SelectedMembership);
        }
    }

    private void ClearNotifications()
    {
        ErrorMessage = string.Empty;
        SuccessMessage = string.Empty;
    }

    /// <summary>
    /// Called from outside this class. The error is cleared first because an error would otherwise
    /// take priority over the success message in the notification.
    /// </summary>
    public void ShowSuccessNotification(string message)
    {
        ErrorMessage = string.Empty;
        SuccessMessage = message;
    }

    private bool IsMembershipPaired(WorkspaceMembershipChoiceDto membership)
    {
        // Passes the settings' paired list to DesktopPairingMatcher, so pairings recorded by
        // PairWorkspaceAsync count for lists built later.
        return DesktopPairingMatcher.IsPaired(_settings.PairedWorkspaces, membership);
    }

    private void SetStage(string stage)
    {
        // Setting the current stage again raises nothing, including command state.
        if (_activeStage == stage)
        {
            return;
        }

        // The field changes first; then every stage-derived property and every command predicate
        // is raised.
        _activeStage = stage;
        RaisePropertyChanged(nameof(IsCredentialsStage));
        RaisePropertyChanged(nameof(IsSelectionStage));
        RaisePropertyChanged(nameof(IsPairingStage));
        RaisePropertyChanged(nameof(ShowPrimaryLoginActions));
        RaisePropertyChanged(nameof(ShowOfflineActionButton));
        RaisePropertyChanged(nameof(LoginHeadline));
        RaisePropertyChanged(nameof(LoginSubheadline));
        RaisePropertyChanged(nameof(SelectionSummary));
        RaisePropertyChanged(nameof(PairingSummary));
        RaiseCommandState();
    }

    private void RaiseCommandState()
    {
        _onlineLoginCommand.RaiseCanExecuteChanged();
        _offlineLoginCommand.RaiseCanExecuteChanged();
        _pairWorkspaceCommand.RaiseCanExecuteChanged();
        _dismissNotificationCommand.RaiseCanExecuteChanged();
        _changeServerCommand.RaiseCanExecuteChanged();
        _backCommand.RaiseCanExecuteChanged();
        _toggleAdvancedCommand.RaiseCanExecuteChanged();
    }

    private void RaiseNotificationStateChanged()
    {
        RaisePropertyChanged(nameof(HasError));
        RaisePropertyChanged(nameof(HasSuccess));
        RaisePropertyChanged(nameof(HasNotification));
        RaisePropertyChanged(nameof(IsErrorNotification));
        RaisePropertyChanged(nameof(IsSuccessNotification));
        RaisePropertyChanged(nameof(NotificationTitle));
        RaisePropertyChanged(nameof(NotificationMessage));
        RaisePropertyChanged(nameof(NotificationIconName));
        RaisePropertyChanged(nameof(NotificationAccentBackground));
        RaisePropertyChanged(nameof(NotificationAccentBrush));
        RaisePropertyChanged(nameof(NotificationBorderBrush));
        _dismissNotificationCommand.RaiseCanExecuteChanged();
    }

    private string T(string key, string fallback)
    {
        // Passes the key and the English fallback to TelretorLocalization.T, along with the
        // language code fixed at construction.
        return TelretorLocalization.T(_languageCode, key, fallback);
    }

    private static string NormalizeBaseUrl(string? baseUrl)
    {
        return (baseUrl ?? string.Empty).Trim().TrimEnd('/').ToLowerInvariant();
    }

    private static string NormalizeWorkspace(string? workspaceSlug)
    {
        return (workspaceSlug ?? string.Empty).Trim().ToLowerInvariant();
    }
}
