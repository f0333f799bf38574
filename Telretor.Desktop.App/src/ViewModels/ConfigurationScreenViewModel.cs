/*
 * Backs the custom-host setup screen, which collects a server URL, an optional workspace slug and
 * an optional pairing code. ConnectCommand passes them, trimmed, to the handler given to the
 * constructor. While the handler runs, IsBusy turns off the command and changes the button text
 * and the status line. Any exception becomes ErrorMessage instead of escaping. Read-only summaries
 * of the local database and of the last hosted configuration are built once in the constructor,
 * and visible texts go through the localization lookup with the English literals as fallbacks.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.App.Localization;

namespace Telretor.Desktop.App.ViewModels;

public sealed class ConfigurationScreenViewModel : ViewModelBase
{
    private readonly Func<DesktopBootstrapRequest, CancellationToken, Task> _configureHandler;
    private readonly AsyncRelayCommand _connectCommand;
    private readonly string _languageCode;
    private bool _isBusy;
    private string _serverUrl = string.Empty;
    private string _workspaceSlug = string.Empty;
    private string _pairingCode = string.Empty;
    /// <summary>
    /// English default that the constructor passes as the fallback for the localized status text,
    /// so it shows when no translation exists.
    /// </summary>
    private string _statusText = "Use Custom Host only when this workstation should connect to a custom domain, enterprise host, or a locally hosted Telretor environment. Pairing code is still the fastest way to bind a workspace to this device.";

    private string _errorMessage = string.Empty;

    public ConfigurationScreenViewModel(
        DesktopSettings settings,
        LocalDatabaseStatus localDatabaseStatus,
        Func<DesktopBootstrapRequest, CancellationToken, Task> configureHandler)
    {
        _configureHandler = configureHandler;
        _languageCode = TelretorLocalization.NormalizeLanguage(settings.LanguageCode);
        _connectCommand = new AsyncRelayCommand(ConnectAsync, CanConnect);

        // A blank or whitespace stored URL falls back to the public host, so the command can run
        // on first launch without typing a URL.
        _serverUrl = string.IsNullOrWhiteSpace(settings.ServerUrl) ? "https://telretor.ng" : settings.ServerUrl;
        _workspaceSlug = settings.WorkspaceSlug;
        _statusText = T("config.status", _statusText);

        ProductName = "Telretor";
        LogoSource = "avares://Telretor.Desktop.App/Assets/Icons/telretor_logo.png";
        LocalDatabaseSummary = localDatabaseStatus.IsInitialized
            ? $"Local SQLite ready · {Path.GetFileName(localDatabaseStatus.DatabasePath)} · schema v{localDatabaseStatus.SchemaVersion}"
            : "Local SQLite will be prepared for offline sync on this workstation.";
        // Shown only when the stored configuration reports Success and a configuration time
        // exists; a stored slug of " acme " appends " Workspace slug: acme.", while a blank slug
        // appends nothing.
        LastConfiguredSummary = settings.HostedConfiguration?.Success == true && settings.ConfiguredAt.HasValue
            ? $"Last configured for {DisplayName(settings.HostedConfiguration)} on {settings.ConfiguredAt.Value.LocalDateTime:g}.{(string.IsNullOrWhiteSpace(settings.WorkspaceSlug) ? string.Empty : $" Workspace slug: {settings.WorkspaceSlug.Trim()}." )}"
            : "No hosted client has been configured on this workstation yet.";
    }

    public string ProductName { get; }

    public string LogoSource { get; }

    public string LocalDatabaseSummary { get; }

    public string LastConfiguredSummary { get; }

    public string CustomHostTitle => T("config.title", "Custom Host");

    public string CustomHostSubtitle => T("config.subtitle", "Connect this workstation to a custom domain, enterprise deployment, or local development host.");

    public string ConnectButtonText => IsBusy
        ? T("config.connecting", "Fetching host details...")
        : T("config.connect", "Fetch host details");

    public string ServerUrl
    {
        get => _serverUrl;
        set
        {
            // Only a real change re-queries the command, because CanConnect requires a non-blank
            // URL.
            if (SetProperty(ref _serverUrl, value))
            {
                _connectCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string WorkspaceSlug
    {
        get => _workspaceSlug;
        set => SetProperty(ref _workspaceSlug, value);
    }

    public string PairingCode
    {
        get => _pairingCode;
        set => SetProperty(ref _pairingCode, value);
    }

    public string StatusText
    {
        get => _statusText;
        private set => SetProperty(ref _statusText, value);
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        private set
        {
            if (SetProperty(ref _errorMessage, value))
            {
                RaisePropertyChanged(nameof(HasError));
            }
        }
    }

    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // IsNotBusy and ConnectButtonText are computed from IsBusy, so they are announced
            // here; the command is re-queried because CanConnect also checks IsBusy.
            if (SetProperty(ref _isBusy, value))
            {
                RaisePropertyChanged(nameof(IsNotBusy));
                RaisePropertyChanged(nameof(ConnectButtonText));
                _connectCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsNotBusy => !IsBusy;

    public AsyncRelayCommand ConnectCommand => _connectCommand;

    private bool CanConnect()
        => !string.IsNullOrWhiteSpace(ServerUrl) && !IsBusy;

    private async Task ConnectAsync()
    {
        ErrorMessage = string.Empty;
        IsBusy = true;
        // A non-blank pairing code takes precedence, and the slug-specific message appears only
        // when no pairing code is given.
        StatusText = !string.IsNullOrWhiteSpace(PairingCode)
            ? "Resolving the desktop pairing code and fetching the workspace details for this workstation..."
            : string.IsNullOrWhiteSpace(WorkspaceSlug)
                ? "Fetching host branding, login contract, and desktop runtime settings..."
                : "Fetching workspace-specific desktop configuration from the selected host...";

        try
        {
            // Values are trimmed before sending; no cancellation is offered, so the call runs
            // until the handler finishes or throws.
            await _configureHandler(new DesktopBootstrapRequest
            {
                ServerUrl = ServerUrl.Trim(),
                WorkspaceSlug = WorkspaceSlug.Trim(),
                PairingCode = PairingCode.Trim(),
            }, CancellationToken.None);
            StatusText = T("config.loaded", "Configuration loaded successfully.");
        }
        catch (Exception ex)
        {
            // The handler's exception message is shown as is, next to a localized generic status.
            ErrorMessage = ex.Message;
            StatusText = T("config.failed", "Host lookup failed. Confirm the custom host URL or pairing code and try again.");
        }
        finally
        {
            // Runs on success and on failure alike, turning the command back on and restoring the
            // button text.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Takes the first non-null name in this order and ends at the product name; empty strings are
    /// not skipped, because ?? only tests for null.
    /// </summary>
    private static string DisplayName(PublicConfigEnvelope configuration)
        => configuration.WorkspaceBrand.CompanyShortName
           ?? configuration.WorkspaceBrand.CompanyName
           ?? configuration.Company?.Name
           ?? configuration.Instance.AppName
           ?? "Telretor";

    /// <summary>
    /// Uses the language code normalized once in the constructor.
    /// </summary>
    private string T(string key, string fallback)
        => TelretorLocalization.T(_languageCode, key, fallback);
}
