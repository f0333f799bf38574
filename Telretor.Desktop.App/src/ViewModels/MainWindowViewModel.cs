/*
 * Moves the desktop window between three screens (server configuration, login and workspace) by
 * replacing CurrentScreen and the window title. InitializeAsync loads the local database and
 * settings, may refresh them through a bootstrap fetch, and then opens either login or
 * configuration. Each screen view model is given delegates that point back into this class, so
 * every screen change runs here. Completing login runs, in order: authentication, the branch
 * configuration fetch, local persistence, dashboard and POS priming, and shell resolution. It then
 * hands the injected services to the workspace screen. When the server supplies no configuration
 * or shell, local builders create complete ones, so later code can rely on non-null parts.
 */
using System.Linq;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;
using Telretor.Desktop.App.Services;
using Telretor.Desktop.App.Localization;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// Apart from the injected services and the two bound properties, the class keeps no state.
/// Settings, session and configuration move through method parameters, the settings store and the
/// local database.
/// </summary>
public sealed class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The preference writers and the reset reload settings from this store immediately before
    /// saving them, rather than keeping a settings copy in a field.
    /// </summary>
    private readonly IDesktopSettingsStore _settingsStore;
    private readonly IDesktopBootstrapService _desktopBootstrapService;
    private readonly IAuthenticationService _authenticationService;
    private readonly IBranchConfigurationService _branchConfigurationService;
    /// <summary>
    /// Used here for database status, the cached hosted configuration, session snapshots, branch
    /// configuration, the offline login cache and the device bootstrap cache.
    /// </summary>
    private readonly ILocalDatabaseService _localDatabaseService;
    /// <summary>
    /// Of the services from here down, only the dashboard, POS and shell services are called in
    /// this class, during startup priming after login. The branch configuration service is both
    /// called and passed on. The rest are only handed to the workspace screen.
    /// </summary>
    private readonly IDashboardService _dashboardService;
    private readonly ICatalogService _catalogService;
    private readonly IPosService _posService;
    private readonly ISalesHistoryService _salesHistoryService;
    private readonly IPurchaseService _purchaseService;
    private readonly ISupplierService _supplierService;
    private readonly IExpenseService _expenseService;
    private readonly IPaymentService _paymentService;
    private readonly ITransferService _transferService;
    private readonly IWorkstationSyncService _workstationSyncService;
    private readonly IPrintService _printService;
    private readonly IDeviceAccessService _deviceAccessService;
    private readonly IDesktopShellService _desktopShellService;
    /// <summary>
    /// Holds whichever screen view model is current. It stays null until InitializeAsync picks the
    /// first screen.
    /// </summary>
    private object? _currentScreen;
    /// <summary>
    /// The starting title before any configuration is applied. ShowConfiguration resets the title
    /// to this same text.
    /// </summary>
    private string _windowTitle = "Telretor Desktop";

    /// <summary>
    /// Only stores the dependencies. Nothing is loaded until InitializeAsync is awaited, so the
    /// caller has to invoke it after construction before any screen exists.
    /// </summary>
    public MainWindowViewModel(
        IDesktopSettingsStore settingsStore,
        IDesktopBootstrapService desktopBootstrapService,
        IAuthenticationService authenticationService,
        IBranchConfigurationService branchConfigurationService,
        ILocalDatabaseService localDatabaseService,
        IDashboardService dashboardService,
        ICatalogService catalogService,
        IPosService posService,
        ISalesHistoryService salesHistoryService,
        IPurchaseService purchaseService,
        ISupplierService supplierService,
        IExpenseService expenseService,
        IPaymentService paymentService,
        ITransferService transferService,
        IWorkstationSyncService workstationSyncService,
        IPrintService printService,
        IDeviceAccessService deviceAccessService,
        IDesktopShellService desktopShellService)
    {
        _settingsStore = settingsStore;
        _desktopBootstrapService = desktopBootstrapService;
        _authenticationService = authenticationService;
        _branchConfigurationService = branchConfigurationService;
        _localDatabaseService = localDatabaseService;
        _dashboardService = dashboardService;
        _catalogService = catalogService;
        _posService = posService;
        _salesHistoryService = salesHistoryService;
        _purchaseService = purchaseService;
        _supplierService = supplierService;
        _expenseService = expenseService;
        _paymentService = paymentService;
        _transferService = transferService;
        _workstationSyncService = workstationSyncService;
        _printService = printService;
        _deviceAccessService = deviceAccessService;
        _desktopShellService = desktopShellService;
    }

    public string WindowTitle
    {
        get => _windowTitle;
        // Assigned only through SetProperty on the base type, and only by the screen transitions
        // and configuration handling in this class.
        private set => SetProperty(ref _windowTitle, value);
    }

    public object? CurrentScreen
    {
        get => _currentScreen;
        // Replaced as a whole on every transition, so the previous screen view model is dropped.
        // Checks such as CurrentScreen is LoginScreenViewModel depend on this always holding the
        // latest screen.
        private set => SetProperty(ref _currentScreen, value);
    }

    /// <summary>
    /// Startup order: local database, then settings, then a bootstrap refresh. A stored successful
    /// configuration with a base URL goes to login; shared-host mode goes to login with a
    /// synthesized configuration; anything else goes to server configuration.
    /// </summary>
    public async Task InitializeAsync()
    {
        // Initialized before anything else because its status is passed to every screen and to the
        // bootstrap step.
        var localDatabase = await _localDatabaseService.InitializeAsync();
        var settings = await _settingsStore.LoadAsync();
        // Returns either the server's updated settings or the same settings unchanged when no
        // fetch was needed or the fetch failed.
        settings = await EnsureBootstrapConfigurationAsync(settings, localDatabase);

        // Example: a direct-host workstation with a stored successful configuration and a resolved
        // base URL skips the fetch in EnsureBootstrapConfigurationAsync and ends up here with its
        // cached envelope.
        if (settings.HostedConfiguration?.Success == true && !string.IsNullOrWhiteSpace(settings.ResolvedBaseUrl))
        {
            // ShowLogin normalizes the envelope and applies it again, so this call only sets an
            // early title from the raw envelope.
            ApplyConfiguration(settings.HostedConfiguration);
            ShowLogin(settings, localDatabase, settings.HostedConfiguration);
            return;
        }

        // Reached when shared-host bootstrap failed or left no resolved base URL; login is still
        // offered using a locally built configuration.
        if (ShouldUseHostedSignInBootstrap(settings))
        {
            // Even if a stored configuration exists here, it is not used. Reaching this branch
            // means it was unsuccessful or had no base URL, so the envelope is rebuilt from
            // settings alone.
            var fallback = BuildStoredFallbackConfiguration(settings);
            ApplyConfiguration(fallback);
            ShowLogin(settings, localDatabase, fallback);
            return;
        }

        // With no usable configuration, the title is resolved from null and the user is sent to
        // server configuration.
        ApplyConfiguration(null);
        ShowConfiguration(settings, localDatabase);
    }

    private void ShowConfiguration(DesktopSettings settings, LocalDatabaseStatus localDatabase)
    {
        // The configuration screen always shows the plain default title, whatever workspace
        // branding was shown before.
        WindowTitle = "Telretor Desktop";
        // ConfigureHostedInstanceAsync is passed as the submit callback, so a successful
        // configuration moves to login through this class.
        CurrentScreen = new ConfigurationScreenViewModel(
            settings,
            localDatabase,
            ConfigureHostedInstanceAsync);
    }

    /// <summary>
    /// Exceptions from the bootstrap fetch or the local saves are not caught here. They propagate
    /// to whoever invokes the configuration screen's callback, and in that case the screen does not
    /// change.
    /// </summary>
    private async Task ConfigureHostedInstanceAsync(DesktopBootstrapRequest request, CancellationToken cancellationToken)
    {
        // A missing device id is filled from stored settings so pairing and bootstrap always
        // identify this workstation.
        if (string.IsNullOrWhiteSpace(request.DeviceUuid))
        {
            var currentSettings = await _settingsStore.LoadAsync(cancellationToken);
            // The request object is changed in place, so the filled device id is also what the
            // bootstrap service receives.
            request.DeviceUuid = currentSettings.DeviceUuid;
        }

        // Without a pairing code or workspace slug, the server is allowed to answer that a
        // workspace must still be chosen, instead of the request failing.
        if (string.IsNullOrWhiteSpace(request.PairingCode) && string.IsNullOrWhiteSpace(request.WorkspaceSlug))
        {
            request.AllowWorkspaceRequired = true;
        }

        var result = await _desktopBootstrapService.FetchAsync(request, cancellationToken);
        // The title is set from the raw fetched envelope first. ShowLogin later replaces it with
        // the title from the normalized envelope.
        ApplyConfiguration(result.Configuration);
        // The hosted configuration is cached in the local database only when a base URL was
        // resolved. Without one, nothing is written here, but login still opens with the fetched
        // configuration.
        if (!string.IsNullOrWhiteSpace(result.UpdatedSettings.ResolvedBaseUrl))
        {
            await _localDatabaseService.SaveHostedConfigurationAsync(
                result.UpdatedSettings.ResolvedBaseUrl,
                result.Configuration,
                result.UpdatedSettings.WorkspaceSlug,
                cancellationToken);
        }
        // Status is read after the save so the login screen sees the local database as it is now.
        var localDatabase = await _localDatabaseService.GetStatusAsync(cancellationToken);
        ShowLogin(result.UpdatedSettings, localDatabase, result.Configuration);
    }

    /// <summary>
    /// Entered from startup, from a successful configuration and from sign-out. Each passes the
    /// settings, database status and configuration that login should display.
    /// </summary>
    private void ShowLogin(
        DesktopSettings settings,
        LocalDatabaseStatus localDatabase,
        PublicConfigEnvelope configuration)
    {
        // The configuration is normalized before the title and login screen see it, because
        // callers may pass raw fetched or synthesized envelopes.
        configuration = PublicConfigNormalizer.Normalize(configuration);
        ApplyConfiguration(configuration);
        WindowTitle = DesktopBrandingResolver.ResolveWindowTitle(configuration);
        // The login screen receives three callbacks: complete sign-in, pair a workspace, and
        // return to server configuration.
        CurrentScreen = new LoginScreenViewModel(
            settings,
            configuration,
            localDatabase,
            CompleteLoginAsync,
            PairWorkspaceAsync,
            ResetToConfigurationAsync);
    }

    /// <summary>
    /// Runs the whole hand-off from sign-in to workspace. Failures in authentication, the branch
    /// configuration fetch or the local saves propagate to the login screen's caller. Dashboard,
    /// POS and shell failures are turned into fallbacks or warnings instead.
    /// </summary>
    private async Task CompleteLoginAsync(DesktopLoginRequest request, CancellationToken cancellationToken)
    {
        // IsOffline on the result says whether sign-in was satisfied from the local cache. Most of
        // the persistence and network steps below branch on it.
        var authResult = await _authenticationService.LoginAsync(request, cancellationToken);
        // Offline results keep the branch configuration stored in the session; online results
        // replace it with a fresh fetch, and it is saved before anything below reads it.
        var branchConfig = authResult.Session.BranchConfiguration;
        if (!authResult.IsOffline)
        {
            branchConfig = await _branchConfigurationService.GetConfigurationAsync(authResult.Session, cancellationToken);
            authResult.Session.BranchConfiguration = branchConfig;
            // The snapshot saved here already carries the freshly fetched branch configuration,
            // but not yet the shell or memberships.
            await _localDatabaseService.SaveSessionSnapshotAsync(authResult.Session, cancellationToken);
            await _localDatabaseService.SaveBranchConfigurationAsync(authResult.Session, branchConfig, cancellationToken);
            // The offline login cache is written with the password the user just typed, so a later
            // offline sign-in can be checked against it.
            await _localDatabaseService.CacheOfflineLoginAsync(authResult.Session, branchConfig, request.Password, cancellationToken);
        }

        // The device bootstrap is cached only when the server returned one and the request carried
        // a device id.
        if (authResult.Session.Bootstrap is not null && !string.IsNullOrWhiteSpace(request.DeviceUuid))
        {
            await _localDatabaseService.SaveDeviceBootstrapAsync(
                authResult.Session.BaseUrl,
                request.DeviceUuid,
                authResult.Session.Bootstrap,
                authResult.Session.WorkspaceSlug,
                cancellationToken);
        }

        // The stored hosted configuration is preferred; a synthesized one is used when the sign-in
        // result carries none.
        var configuration = PublicConfigNormalizer.Normalize(
            authResult.UpdatedSettings.HostedConfiguration
            ?? BuildFallbackConfiguration(authResult.Session));
        // As in the configuration path, the configuration is cached locally only when a base URL
        // is resolved. The normalized envelope is what gets stored.
        if (!string.IsNullOrWhiteSpace(authResult.UpdatedSettings.ResolvedBaseUrl))
        {
            await _localDatabaseService.SaveHostedConfigurationAsync(
                authResult.UpdatedSettings.ResolvedBaseUrl,
                configuration,
                authResult.UpdatedSettings.WorkspaceSlug,
                cancellationToken);
        }
        // The workspace branding replaces whatever title the login screen had before the workspace
        // opens.
        ApplyConfiguration(configuration);
        WindowTitle = DesktopBrandingResolver.ResolveWindowTitle(configuration);
        // Read after all the saves above, so the workspace receives the current database status.
        var localDatabase = await _localDatabaseService.GetStatusAsync(cancellationToken);
        // Copied into a mutable list so the shell fallback below can add its own message before
        // the list reaches the workspace.
        var warnings = authResult.Warnings.ToList();
        // Offline sign-in and offline save mode both skip network fetches for the dashboard, POS
        // context and shell; only cached data and the session's stored shell are used.
        var localOnlyStartup = authResult.IsOffline || authResult.Session.OfflineSaveModeEnabled;
        DashboardSummaryEnvelope? dashboardSummary;
        PosContextEnvelope? posContext;
        if (localOnlyStartup)
        {
            // In local-only mode, only the signed-in branch's cached summary is read. Either value
            // may be null and is passed on as is.
            dashboardSummary = await _dashboardService.GetCachedSummaryAsync(
                authResult.Session,
                authResult.Session.Branch.Id,
                cancellationToken);
            posContext = await _posService.GetCachedContextAsync(
                authResult.Session,
                authResult.Session.Branch.Id,
                cancellationToken);
        }
        else
        {
            // Online path: a live summary is tried for every branch, and only if none succeeds
            // does it fall back to the cached summary of the signed-in branch.
            dashboardSummary = await PrimeDashboardSnapshotsAsync(authResult.Session, configuration, branchConfig, cancellationToken)
                ?? await _dashboardService.GetCachedSummaryAsync(
                    authResult.Session,
                    authResult.Session.Branch.Id,
                    cancellationToken);
            // POS context is requested only for the signed-in branch. PrimePosContextAsync turns a
            // failure into null, and the cached context is tried next. Both may still end up null.
            posContext = await PrimePosContextAsync(authResult.Session, configuration, cancellationToken)
                ?? await _posService.GetCachedContextAsync(
                    authResult.Session,
                    authResult.Session.Branch.Id,
                    cancellationToken);
        }
        DesktopShellEnvelope shell;
        if (localOnlyStartup)
        {
            // Reuses the shell stored with the session from an earlier online login. If there is
            // none, the permission-based fallback is built.
            shell = authResult.Session.Shell ?? BuildFallbackShell(authResult.Session, configuration);
        }
        else
        {
            // Any exception from the shell fetch becomes a warning shown in the workspace instead
            // of aborting sign-in.
            try
            {
                shell = await _desktopShellService.GetShellAsync(authResult.Session, configuration, cancellationToken);
            }
            catch (Exception exception)
            {
                warnings.Add($"Desktop shell bootstrap fell back to the local navigation model: {exception.Message}");
                shell = BuildFallbackShell(authResult.Session, configuration);
            }
        }

        // Normalization runs on every path, including a server-supplied shell, so the workspace
        // screen never receives null sub-objects, null list entries or an empty navigation.
        shell = NormalizeShell(shell, authResult.Session, configuration);
        // The session carries the final shell and its membership list, and the second save below
        // persists them.
        authResult.Session.Shell = shell;
        authResult.Session.Memberships = shell.Memberships;
        // The session is saved again here because the shell and memberships were attached after
        // the first save at the start of login; offline sign-in never writes back.
        if (!authResult.IsOffline && branchConfig is not null)
        {
            await _localDatabaseService.SaveSessionSnapshotAsync(authResult.Session, cancellationToken);
            await _localDatabaseService.CacheOfflineLoginAsync(
                authResult.Session,
                branchConfig,
                request.Password,
                cancellationToken);
        }

        // The welcome notification and the short pause only happen while the login screen is still
        // current; otherwise the workspace opens at once.
        if (CurrentScreen is LoginScreenViewModel activeLogin)
        {
            var welcomeMessage = authResult.IsOffline
                ? $"Offline access ready. Opening {authResult.Session.Company.Name}..."
                : $"Welcome back. Opening {authResult.Session.Company.Name}...";
            activeLogin.ShowSuccessNotification(welcomeMessage);
            // The delay uses the login cancellation token, so a cancelled login stops here before
            // the workspace is created.
            await Task.Delay(850, cancellationToken);
        }

        // The workspace receives the session, the normalized configuration and shell, whatever
        // dashboard and POS data were primed (possibly null), the collected warnings, and the
        // services. It also gets callbacks to sign out, to reset configuration and to save its
        // offline and language preferences. The starting language comes from the sign-in result's
        // settings.
        CurrentScreen = new WorkspaceScreenViewModel(
            authResult.Session,
            configuration,
            shell,
            localDatabase,
            _localDatabaseService,
            _branchConfigurationService,
            _dashboardService,
            _catalogService,
            _posService,
            _salesHistoryService,
            _purchaseService,
            _supplierService,
            _expenseService,
            _paymentService,
            _transferService,
            _workstationSyncService,
            _printService,
            _deviceAccessService,
            _desktopShellService,
            dashboardSummary,
            posContext,
            warnings,
            SignOutToLoginAsync,
            ResetToConfigurationAsync,
            SaveOfflineSaveModePreferenceAsync,
            SaveLanguagePreferenceAsync,
            authResult.UpdatedSettings.LanguageCode);
        // Initialization runs after CurrentScreen is set, so the view is bound before the
        // workspace starts its own loading.
        if (CurrentScreen is WorkspaceScreenViewModel workspaceScreen)
        {
            await workspaceScreen.InitializeAsync();
        }
    }

    /// <summary>
    /// Sign-out reloads settings and retries bootstrap, so the login screen reflects the latest
    /// hosted configuration, falling back to a synthesized one.
    /// </summary>
    private async Task SignOutToLoginAsync()
    {
        // Only the status is read. The database was already set up during InitializeAsync.
        var localDatabase = await _localDatabaseService.GetStatusAsync();
        var storedSettings = await _settingsStore.LoadAsync();
        // Same refresh as at startup: shared-host mode refetches, and other modes keep a stored
        // successful configuration that has a base URL.
        var settings = await EnsureBootstrapConfigurationAsync(storedSettings, localDatabase);
        // Unlike startup, a stored configuration is used here even when its Success flag is false
        // or no base URL is resolved. Only a missing one leads to the synthesized fallback.
        var storedConfiguration = settings.HostedConfiguration ?? BuildStoredFallbackConfiguration(settings);
        ApplyConfiguration(storedConfiguration);
        ShowLogin(
            settings,
            localDatabase,
            storedConfiguration);
    }

    /// <summary>
    /// Each preference writer reloads settings first, so it only changes its own field and keeps
    /// anything saved elsewhere in the meantime.
    /// </summary>
    private async Task SaveOfflineSaveModePreferenceAsync(bool enabled)
    {
        var settings = await _settingsStore.LoadAsync();
        settings.OfflineSaveModeEnabled = enabled;
        await _settingsStore.SaveAsync(settings);
    }

    private async Task SaveLanguagePreferenceAsync(string languageCode)
    {
        var settings = await _settingsStore.LoadAsync();
        // Saved in whatever form NormalizeLanguage returns for the input, not as the raw code the
        // workspace passed in.
        settings.LanguageCode = TelretorLocalization.NormalizeLanguage(languageCode);
        await _settingsStore.SaveAsync(settings);
    }

    /// <summary>
    /// Returns null only when every branch request throws, and the caller then falls back to the
    /// cached summary. Requests run one after another, so the time taken grows with the number of
    /// branches.
    /// </summary>
    private async Task<DashboardSummaryEnvelope?> PrimeDashboardSnapshotsAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        BranchConfigEnvelope? branchConfig,
        CancellationToken cancellationToken)
    {
        // Only positive, distinct branch ids are fetched. For example, branches with ids 0, 3, 3
        // and 7 give requests for 3 and 7 only.
        var branchIds = (branchConfig?.Branches ?? [])
            .Select(branch => branch.Id)
            .Where(branchId => branchId > 0)
            .Distinct()
            .ToList();
        // With no usable branch list, the session's own branch is fetched, so there is always at
        // least one request.
        if (branchIds.Count == 0)
        {
            // The session branch id is added without the positive check, because the filter above
            // applies only to the configured list.
            branchIds.Add(session.Branch.Id);
        }

        DashboardSummaryEnvelope? selected = null;
        foreach (var branchId in branchIds)
        {
            // Any exception from a single branch request is swallowed, so the loop continues with
            // the next branch and only the successful summaries can be selected.
            try
            {
                var summary = await _dashboardService.GetSummaryAsync(session, configuration, branchId, cancellationToken);
                // The signed-in branch's summary wins over the others. Failing that, the first one
                // that succeeds is kept. For example, with branches 3 and 7 and session branch 7:
                // 3 succeeds, 7 fails, and 3's summary is returned.
                if (branchId == session.Branch.Id || selected is null)
                {
                    selected = summary;
                }
            }
            catch
            {
            }
        }

        return selected;
    }

    private async Task<PosContextEnvelope?> PrimePosContextAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        CancellationToken cancellationToken)
    {
        // Any exception becomes null, so the caller can switch to the cached context instead of
        // failing sign-in.
        try
        {
            return await _posService.GetContextAsync(
                session,
                configuration,
                session.Branch.Id,
                cancellationToken);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// This clears host resolution and workspace, and sets custom-host mode so the next startup is
    /// not treated as shared-host. The device id and paired workspaces are kept.
    /// </summary>
    private async Task ResetToConfigurationAsync()
    {
        var settings = await _settingsStore.LoadAsync();
        settings.ResolvedBaseUrl = string.Empty;
        settings.ConfiguredAt = null;
        settings.HostedConfiguration = null;
        settings.WorkspaceSlug = string.Empty;
        settings.HostMode = "custom_host";
        await _settingsStore.SaveAsync(settings);
        // Clears the title derived from the old configuration. ShowConfiguration then sets the
        // default text.
        ApplyConfiguration(null);
        var localDatabase = await _localDatabaseService.GetStatusAsync();
        // The device id, paired workspaces, server URL and preferences stay in the saved settings
        // that are handed to the configuration screen.
        ShowConfiguration(settings, localDatabase);
    }

    private void ApplyConfiguration(PublicConfigEnvelope? configuration)
    {
        // The title is the only thing derived from configuration in this method. Null is passed
        // when the unconfigured screens are shown.
        WindowTitle = DesktopBrandingResolver.ResolveWindowTitle(configuration);
    }

    /// <summary>
    /// Builds a local configuration when none was fetched. Shared-host mode leaves the tenant slug
    /// empty and marks a workspace as required, so the workspace is chosen after sign-in.
    /// </summary>
    private static PublicConfigEnvelope BuildStoredFallbackConfiguration(DesktopSettings settings)
    {
        // Host mode is compared ignoring case. In shared mode the envelope has no tenant slug and
        // uses the server URL as the shared host. Otherwise a non-blank stored slug is trimmed and
        // used, a blank one gives null, and the shared host is empty.
        var isShared = string.Equals(settings.HostMode, "shared_host", StringComparison.OrdinalIgnoreCase);
        // The login text differs by mode. In shared mode the user is told that the workspace may
        // be chosen after sign-in.
        var loginHeadline = isShared ? "Sign in to your account" : "Sign in to the desktop client";
        var loginSubheadline = isShared
            ? "Use your Telretor email and password. If this identity belongs to multiple workspaces, you will choose the workspace next."
            : "Use the hosted configuration already synced to this workstation.";

        // Marked successful, so code that checks Success treats it like a fetched envelope.
        // Company currency, time zone and theme are fixed values, and every name field uses the
        // product name from settings. ApiBase trims trailing slashes from the resolved base URL
        // before appending the API path, which avoids a double slash. A blank base URL gives an
        // empty ApiBase. Endpoints are relative paths, and some contain an {id} placeholder.
        return new PublicConfigEnvelope
        {
            Success = true,
            Company = new CompanyDto
            {
                Name = settings.ProductName,
                CurrencyCode = "NGN",
                Timezone = "Africa/Lagos"
            },
            Branding = new PublicBrandingDto
            {
                CompanyName = settings.ProductName,
                CompanyShortName = settings.ProductName,
                LoginHeadline = loginHeadline,
                LoginSubheadline = loginSubheadline,
                FooterText = $"{settings.ProductName} desktop workstation"
            },
            PlatformBrand = new PublicBrandingDto
            {
                CompanyName = settings.ProductName,
                CompanyShortName = settings.ProductName
            },
            WorkspaceBrand = new PublicBrandingDto
            {
                CompanyName = settings.ProductName,
                CompanyShortName = settings.ProductName
            },
            Theme = new PublicThemeDto
            {
                PresetSlug = "telretor-desktop",
                PresetName = "Telretor Desktop",
                ThemeMode = "dark",
                PrimaryColor = "#22c55e",
                AccentColor = "#16a34a",
                SidebarColor = "#0f172a",
                SurfaceColor = "#111827",
                BodyColor = "#0b1120",
                CardColor = "#111827",
                TextColor = "#e5e7eb",
                MutedColor = "#94a3b8",
                BorderColor = "#1f2937",
                HoverColor = "#1e293b",
                SuccessColor = "#22c55e",
                WarningColor = "#f59e0b",
                DangerColor = "#ef4444",
                InfoColor = "#38bdf8",
                FontFamily = "Inter",
                BorderRadius = "18",
                Density = "comfortable"
            },
            Instance = new PublicInstanceDto
            {
                AppName = settings.ProductName,
                ActualSaasName = settings.ProductName,
                ApiVersion = "v1",
                FullScreen = true,
                Platform = "desktop-offline",
                AppUrl = settings.ServerUrl,
                ResolvedBaseUrl = settings.ResolvedBaseUrl,
                ApiBase = string.IsNullOrWhiteSpace(settings.ResolvedBaseUrl)
                    ? string.Empty
                    : $"{settings.ResolvedBaseUrl.TrimEnd('/')}/api/v1"
            },
            Endpoints = new ApiEndpointsDto
            {
                DashboardSummary = "api/v1/dashboard/summary",
                Login = "api/v1/auth/login",
                PosContext = "api/v1/pos/context",
                PosSale = "api/v1/pos/sale",
                PosHold = "api/v1/pos/hold",
                PosHeld = "api/v1/pos/held",
                PosRecall = "api/v1/pos/recall/{id}",
                DeviceRegister = "api/v1/devices/register",
                DeviceBootstrap = "api/v1/devices/bootstrap",
                DeviceOfflineAccess = "api/v1/devices/offline-access",
                DesktopPairingResolve = "api/v1/public/desktop-pairing/resolve",
                DesktopShell = "api/v1/desktop/shell",
                DesktopWebSession = "api/v1/desktop/web-session",
                BranchConfig = "api/v1/branch/config",
                SyncPush = "api/v1/sync/push",
                SyncPull = "api/v1/sync/pull",
                SyncAck = "api/v1/sync/ack",
                SyncHeartbeat = "api/v1/sync/heartbeat",
                PrintSale = "api/v1/print/sale/{id}"
            },
            ClientEntitlements = new ClientEntitlementsDto
            {
                DesktopClient = true
            },
            Workspace = new WorkspaceDto
            {
                TenantSlug = isShared || string.IsNullOrWhiteSpace(settings.WorkspaceSlug) ? null : settings.WorkspaceSlug.Trim(),
                WorkspaceRequired = isShared,
                WorkspaceResolutionMode = isShared ? "shared_host" : "direct_host",
                SharedHost = isShared ? settings.ServerUrl : string.Empty
            },
            Desktop = new DesktopRuntimeDto
            {
                ShellEndpoint = "api/v1/desktop/shell",
                WebSessionEndpoint = "api/v1/desktop/web-session"
            }
        };
    }

    /// <summary>
    /// Synthesizes settings from the session so sign-in results without a hosted configuration
    /// still get a complete envelope.
    /// </summary>
    private static PublicConfigEnvelope BuildFallbackConfiguration(DesktopSession session) =>
        BuildStoredFallbackConfiguration(new DesktopSettings
        {
            ProductName = "Telretor",
            ServerUrl = session.BaseUrl,
            ResolvedBaseUrl = session.BaseUrl,
            WorkspaceSlug = session.WorkspaceSlug
        });

    /// <summary>
    /// Fills every missing part from the session and configuration while keeping any non-blank
    /// server values. Each null section or item is dropped.
    /// </summary>
    private static DesktopShellEnvelope NormalizeShell(
        DesktopShellEnvelope? shell,
        DesktopSession session,
        PublicConfigEnvelope configuration)
    {
        // A null shell is replaced by the fallback, which already fills most fields. The steps
        // below then only patch what a server-supplied shell left out.
        shell ??= BuildFallbackShell(session, configuration);
        shell.Instance ??= new DesktopShellInstanceDto();
        shell.User ??= new DesktopShellUserDto();
        shell.Workspace ??= new DesktopShellWorkspaceDto();
        shell.Branding ??= new DesktopShellBrandingDto();
        // Theme, module flags and client entitlements take the configuration's values before an
        // empty default, so a shell without them follows the public configuration.
        shell.Theme ??= configuration.Theme ?? new PublicThemeDto();
        shell.Capabilities ??= new DesktopShellCapabilitiesEnvelopeDto();
        shell.Capabilities.ModuleFlags ??= configuration.ModuleFlags ?? [];
        shell.Capabilities.ClientEntitlements ??= configuration.ClientEntitlements ?? new ClientEntitlementsDto();
        shell.Capabilities.Offline ??= new DesktopShellOfflineDto();
        shell.AdminSummary ??= new DesktopShellAdminSummaryDto();
        shell.AdminSummary.Subscription ??= new DesktopShellSubscriptionSummaryDto();
        // Memberships and navigation are rebuilt as new lists even when present, which drops null
        // entries. The other collections are defaulted only when they are null.
        shell.Memberships = shell.Memberships?.Where(membership => membership is not null).ToList() ?? [];
        shell.Navigation = shell.Navigation?.Where(section => section is not null).ToList() ?? [];
        shell.EmbeddedRoutePrefixes ??= [];
        shell.Endpoints ??= new DesktopShellEndpointsDto();

        // Blank or whitespace strings count as missing, not only null, for every string field
        // filled from here on.
        if (string.IsNullOrWhiteSpace(shell.Instance.ResolvedBaseUrl))
        {
            shell.Instance.ResolvedBaseUrl = session.BaseUrl;
        }

        if (string.IsNullOrWhiteSpace(shell.Instance.AppUrl))
        {
            shell.Instance.AppUrl = session.BaseUrl;
        }

        if (string.IsNullOrWhiteSpace(shell.Instance.Environment))
        {
            shell.Instance.Environment = configuration.Instance?.Environment ?? "desktop";
        }

        if (string.IsNullOrWhiteSpace(shell.Instance.HostMode))
        {
            // Without a workspace slug the host is treated as direct; otherwise the
            // configuration's resolution mode is used, defaulting to shared-host.
            shell.Instance.HostMode = string.IsNullOrWhiteSpace(session.WorkspaceSlug)
                ? "direct_host"
                : configuration.Workspace?.WorkspaceResolutionMode ?? "shared_host";
        }

        // Ids of zero or below count as missing and take the session's value. The company and
        // branch ids below follow the same rule.
        if (shell.User.Id <= 0)
        {
            shell.User.Id = session.User.Id;
        }

        // Each field is patched on its own. For example, a server user with an email but a blank
        // name keeps that email and takes the session user's name.
        shell.User.Name = string.IsNullOrWhiteSpace(shell.User.Name) ? session.User.Name : shell.User.Name;
        shell.User.Email = string.IsNullOrWhiteSpace(shell.User.Email) ? session.User.Email : shell.User.Email;
        shell.User.RoleName = string.IsNullOrWhiteSpace(shell.User.RoleName) ? session.User.Role : shell.User.RoleName;
        shell.Workspace.CompanyId = shell.Workspace.CompanyId <= 0 ? session.Company.Id : shell.Workspace.CompanyId;
        shell.Workspace.CompanyName = string.IsNullOrWhiteSpace(shell.Workspace.CompanyName) ? session.Company.Name : shell.Workspace.CompanyName;
        shell.Workspace.BranchId = shell.Workspace.BranchId <= 0 ? session.Branch.Id : shell.Workspace.BranchId;
        shell.Workspace.BranchName = string.IsNullOrWhiteSpace(shell.Workspace.BranchName) ? session.Branch.Name : shell.Workspace.BranchName;
        shell.Workspace.TenantSlug = string.IsNullOrWhiteSpace(shell.Workspace.TenantSlug) ? session.WorkspaceSlug : shell.Workspace.TenantSlug;
        shell.Workspace.TenantName = string.IsNullOrWhiteSpace(shell.Workspace.TenantName) ? session.Company.Name : shell.Workspace.TenantName;
        shell.Workspace.TenantStatus = string.IsNullOrWhiteSpace(shell.Workspace.TenantStatus) ? "active" : shell.Workspace.TenantStatus;
        // An empty allowed list gets the session branch, but only when that branch id is positive.
        shell.Workspace.AllowedBranchIds ??= session.AllowedBranchIds.ToList();
        if (shell.Workspace.AllowedBranchIds.Count == 0 && session.Branch.Id > 0)
        {
            shell.Workspace.AllowedBranchIds.Add(session.Branch.Id);
        }

        shell.Branding.AppName = string.IsNullOrWhiteSpace(shell.Branding.AppName) ? DesktopBrandingResolver.ResolveAppName(configuration) : shell.Branding.AppName;
        shell.Branding.WorkspaceName = string.IsNullOrWhiteSpace(shell.Branding.WorkspaceName) ? session.Company.Name : shell.Branding.WorkspaceName;
        // Falls back to the WorkspaceName settled on the previous line, so these two lines must
        // stay in this order. With both blank from the server, both end up as the company name.
        shell.Branding.WorkspaceShortName = string.IsNullOrWhiteSpace(shell.Branding.WorkspaceShortName) ? shell.Branding.WorkspaceName : shell.Branding.WorkspaceShortName;
        shell.Branding.BranchName = string.IsNullOrWhiteSpace(shell.Branding.BranchName) ? session.Branch.Name : shell.Branding.BranchName;
        shell.Branding.FooterText = string.IsNullOrWhiteSpace(shell.Branding.FooterText) ? DesktopBrandingResolver.ResolveFooterText(configuration) : shell.Branding.FooterText;
        // The receipt text falls back to the configuration's document branding, then to a fixed
        // phrase.
        shell.Branding.ReceiptPoweredByText = !string.IsNullOrWhiteSpace(shell.Branding.ReceiptPoweredByText)
            ? shell.Branding.ReceiptPoweredByText
            : configuration.DocumentBranding?.ReceiptPoweredByText ?? "Powered by Telretor";

        // An empty navigation after null entries are dropped is replaced with the permission-based
        // fallback.
        if (shell.Navigation.Count == 0)
        {
            shell.Navigation = BuildFallbackShell(session, configuration).Navigation;
        }

        // Without a default module key, the dashboard opens first.
        shell.DefaultModuleKey = string.IsNullOrWhiteSpace(shell.DefaultModuleKey) ? "dashboard" : shell.DefaultModuleKey;
        // Endpoints prefer the shell's own value, then the configuration's desktop endpoints, then
        // the fixed relative paths.
        shell.Endpoints.Shell = string.IsNullOrWhiteSpace(shell.Endpoints.Shell)
            ? configuration.Endpoints?.DesktopShell ?? "api/v1/desktop/shell"
            : shell.Endpoints.Shell;
        shell.Endpoints.WebSession = string.IsNullOrWhiteSpace(shell.Endpoints.WebSession)
            ? configuration.Endpoints?.DesktopWebSession ?? "api/v1/desktop/web-session"
            : shell.Endpoints.WebSession;

        // Runs after any navigation replacement, so fallback sections are cleaned too. A section
        // with null Items gets an empty list.
        foreach (var section in shell.Navigation)
        {
            section.Items = section.Items?.Where(item => item is not null).ToList() ?? [];
        }

        // The instance passed in is changed in place and returned. A new instance is returned only
        // when the input was null.
        return shell;
    }

    /// <summary>
    /// Pairing is rejected when the code resolves to a workspace other than the one selected; the
    /// slugs are compared trimmed and ignoring case.
    /// </summary>
    private async Task PairWorkspaceAsync(DesktopPairingRequest request, CancellationToken cancellationToken)
    {
        // Sends the pairing code together with the server URL, slug and device id. Unlike the
        // configuration path, AllowWorkspaceRequired is not set here.
        var result = await _desktopBootstrapService.FetchAsync(new DesktopBootstrapRequest
        {
            ServerUrl = request.ServerUrl,
            WorkspaceSlug = request.WorkspaceSlug,
            PairingCode = request.PairingCode,
            DeviceUuid = request.DeviceUuid
        }, cancellationToken);

        // Prefers the tenant slug from the fetched configuration, then the slug in the updated
        // settings, then empty, and trims the result. Example: a resolved slug of " north "
        // against a selected slug of "North" passes, because both sides are trimmed and case is
        // ignored.
        var pairedWorkspaceSlug = (result.Configuration.Workspace.TenantSlug ?? result.UpdatedSettings.WorkspaceSlug ?? string.Empty).Trim();
        // A blank selected slug skips the check, so whatever workspace the code resolves to is
        // accepted.
        if (!string.IsNullOrWhiteSpace(request.WorkspaceSlug) &&
            !string.Equals(pairedWorkspaceSlug, request.WorkspaceSlug.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            // Thrown before anything is saved, so a mismatched code leaves the stored settings
            // untouched. The error reaches the login screen's callback caller.
            throw new InvalidOperationException("This pairing code belongs to a different workspace. Use the code generated from the selected workspace.");
        }

        // Saves the server's updated settings rather than a fresh reload from the store, so they
        // replace what was stored.
        var settings = result.UpdatedSettings;
        settings.PairedWorkspaces ??= [];
        // An existing pairing entry is refreshed in place so the list does not collect duplicates;
        // a blank workspace name keeps the stored name.
        var existing = DesktopPairingMatcher.FindMatch(settings.PairedWorkspaces, request.MembershipId, pairedWorkspaceSlug);

        if (existing is null)
        {
            // New entries record the resolved base URL and the current UTC time. A blank requested
            // name is resolved from the fetched configuration.
            settings.PairedWorkspaces.Add(new DesktopPairedWorkspace
            {
                MembershipId = request.MembershipId,
                BaseUrl = settings.ResolvedBaseUrl,
                WorkspaceSlug = pairedWorkspaceSlug,
                WorkspaceName = string.IsNullOrWhiteSpace(request.WorkspaceName)
                    ? DesktopBrandingResolver.ResolveWorkspaceName(result.Configuration)
                    : request.WorkspaceName,
                PairedAt = DateTimeOffset.UtcNow
            });
        }
        else
        {
            // The matched entry takes the new membership id, base URL, slug and time, so a
            // repeated pairing refreshes it instead of adding a second entry.
            existing.MembershipId = request.MembershipId;
            existing.BaseUrl = settings.ResolvedBaseUrl;
            existing.WorkspaceSlug = pairedWorkspaceSlug;
            existing.PairedAt = DateTimeOffset.UtcNow;
            existing.WorkspaceName = string.IsNullOrWhiteSpace(request.WorkspaceName)
                ? existing.WorkspaceName
                : request.WorkspaceName;
        }

        // The screen is not switched after saving, so the login screen stays current and only the
        // title changes.
        await _settingsStore.SaveAsync(settings, cancellationToken);
        ApplyConfiguration(result.Configuration);
    }

    /// <summary>
    /// Returns the stored settings unchanged when they already hold a successful configuration and
    /// the mode is not shared-host. Shared-host always refetches without a workspace slug. Any
    /// fetch failure returns the input settings.
    /// </summary>
    private async Task<DesktopSettings> EnsureBootstrapConfigurationAsync(
        DesktopSettings settings,
        LocalDatabaseStatus localDatabase)
    {
        // In shared-host mode the stored configuration is never accepted as is, so a fetch is
        // always attempted.
        var useHostedSignInBootstrap = ShouldUseHostedSignInBootstrap(settings);

        if (!useHostedSignInBootstrap &&
            settings.HostedConfiguration?.Success == true &&
            !string.IsNullOrWhiteSpace(settings.ResolvedBaseUrl))
        {
            return settings;
        }

        // Example: a custom host with a blank stored slug sends an empty slug and allows a
        // workspace-required answer. A shared host always sends an empty slug, whatever slug is
        // stored.
        var request = new DesktopBootstrapRequest
        {
            ServerUrl = ResolveBootstrapServerUrl(settings),
            WorkspaceSlug = useHostedSignInBootstrap ? string.Empty : settings.WorkspaceSlug,
            DeviceUuid = settings.DeviceUuid,
            AllowWorkspaceRequired = useHostedSignInBootstrap || string.IsNullOrWhiteSpace(settings.WorkspaceSlug)
        };

        try
        {
            // This call takes no cancellation token, unlike the fetch in the configuration path.
            var result = await _desktopBootstrapService.FetchAsync(request);
            // The hosted configuration is cached only when the server resolved a base URL,
            // matching the other bootstrap paths.
            if (!string.IsNullOrWhiteSpace(result.UpdatedSettings.ResolvedBaseUrl))
            {
                await _localDatabaseService.SaveHostedConfigurationAsync(
                    result.UpdatedSettings.ResolvedBaseUrl,
                    result.Configuration,
                    result.UpdatedSettings.WorkspaceSlug);
            }

            // The server's updated settings replace the input for the rest of startup or sign-out.
            return result.UpdatedSettings;
        }
        catch
        {
            // Any failure, such as being unable to reach the server, leaves the caller with the
            // input settings, so startup can still reach login or configuration.
            return settings;
        }
    }

    /// <summary>
    /// A blank server URL falls back to a fixed platform address for bootstrap.
    /// </summary>
    private static string ResolveBootstrapServerUrl(DesktopSettings settings)
    {
        if (!string.IsNullOrWhiteSpace(settings.ServerUrl))
        {
            return settings.ServerUrl;
        }

        return "https://platform.example";
    }

    /// <summary>
    /// Used by startup and EnsureBootstrapConfigurationAsync. BuildStoredFallbackConfiguration
    /// makes the same case-insensitive comparison itself.
    /// </summary>
    private static bool ShouldUseHostedSignInBootstrap(DesktopSettings settings) =>
        string.Equals(settings.HostMode, "shared_host", StringComparison.OrdinalIgnoreCase);

    private static string NormalizeBaseUrl(string? baseUrl) =>
        (baseUrl ?? string.Empty).Trim().TrimEnd('/').ToLowerInvariant();

    private static string NormalizeWorkspace(string? workspaceSlug) =>
        (workspaceSlug ?? string.Empty).Trim().ToLowerInvariant();

    /// <summary>
    /// Builds navigation from permissions. The "all" permission or an owner or super-admin role
    /// grants everything, and a user with no permissions at all still sees the main workstation
    /// modules.
    /// </summary>
    private static DesktopShellEnvelope BuildFallbackShell(
        DesktopSession session,
        PublicConfigEnvelope configuration)
    {
        // Null permissions and a null role become empty values, so none of the checks below see
        // null.
        var permissions = session.User.Permissions ?? [];
        var roleName = session.User.Role ?? string.Empty;
        // Role matching is a case-insensitive substring test, so a role named "Store Owner" counts
        // as an owner and passes every check.
        var isSuperAdmin = permissions.Contains("all") ||
                           roleName.Contains("super admin", StringComparison.OrdinalIgnoreCase) ||
                           roleName.Contains("superadmin", StringComparison.OrdinalIgnoreCase) ||
                           roleName.Contains("owner", StringComparison.OrdinalIgnoreCase);
        // Local helper used by every visibility rule. A super admin passes any permission check.
        bool can(string permission) => isSuperAdmin || permissions.Contains(permission);
        // Also a substring test. It only sets the user's platform-admin flag and does not widen
        // navigation.
        var isPlatformAdmin = roleName.Contains("platform", StringComparison.OrdinalIgnoreCase);
        var bootstrap = session.Bootstrap;
        var branding = bootstrap?.WorkspaceBrand ?? configuration.WorkspaceBrand;
        var theme = bootstrap?.Theme ?? configuration.Theme;
        // Values from the session bootstrap take precedence over the public configuration for
        // branding, theme and receipt text.
        var receiptBranding = bootstrap?.DocumentBranding ?? configuration.DocumentBranding;

        // The workstation section is always added. Items without a Visible assignment keep the
        // DTO's default. A cashier holding only sales.create sees Point of Sale but not Products.
        // A user with an empty permission list sees every workstation item.
        var sections = new List<DesktopShellSectionDto>
        {
            new()
            {
                Key = "workstation",
                Label = "Workstation",
                Items =
                [
                    new DesktopShellItemDto { Key = "dashboard", Label = "Dashboard", Icon = "layout-dashboard", Description = "Overview and branch readiness.", HostType = "desktop" },
                    new DesktopShellItemDto { Key = "pos", Label = "Point of Sale", Icon = "shopping-cart", Description = "Cashier workflow and held sales.", HostType = "desktop", Visible = can("sales.create") || can("sales.view") || permissions.Count == 0 },
                    new DesktopShellItemDto { Key = "products", Label = "Products", Icon = "package", Description = "Quick search for products and prices.", HostType = "desktop", Visible = can("products.view") || can("inventory.view") || permissions.Count == 0 },
                    new DesktopShellItemDto { Key = "categories", Label = "Categories", Icon = "group", Description = "Manage product categories.", HostType = "desktop", Visible = can("products.view") || can("products.create") || can("products.update") || permissions.Count == 0 },
                    new DesktopShellItemDto { Key = "units", Label = "Units", Icon = "ruler", Description = "Manage measurement units.", HostType = "desktop", Visible = can("products.view") || can("products.create") || can("products.update") || permissions.Count == 0 },
                    new DesktopShellItemDto { Key = "inventory_lookup", Label = "Inventory Lookup", Icon = "boxes", Description = "Branch stock lookup.", HostType = "desktop", Visible = can("inventory.view") || can("products.view") || permissions.Count == 0 },
                    new DesktopShellItemDto { Key = "customers", Label = "Customers", Icon = "users", Description = "Customer lookup and branch context.", HostType = "desktop" },
                    new DesktopShellItemDto { Key = "analytics", Label = "Detailed Analytics", Icon = "bar-chart-3", Description = "Sales trend, stock alerts, and branch performance.", HostType = "desktop", Visible = can("sales.view") || can("reports.branch.view") || can("inventory.view") || permissions.Count == 0 },
                    new DesktopShellItemDto { Key = "sales_history", Label = "Sales History", Icon = "receipt", Description = "Receipt archive and recent sales.", HostType = "desktop" },
                    new DesktopShellItemDto { Key = "receipt_center", Label = "Receipt Center", Icon = "printer", Description = "Receipts and reprints.", HostType = "desktop" },
                    new DesktopShellItemDto { Key = "sync_monitor", Label = "Sync Monitor", Icon = "refresh-cw", Description = "Queue and heartbeat visibility.", HostType = "desktop" },
                    new DesktopShellItemDto { Key = "activity_summary", Label = "Activity Summary", Icon = "history", Description = "Warnings and recent desktop activity.", HostType = "desktop" },
                    new DesktopShellItemDto { Key = "workstation_settings", Label = "Workstation Settings", Icon = "settings-2", Description = "Printer, device, and server settings.", HostType = "desktop" }
                ]
            }
        };

        var operationsItems = new List<DesktopShellItemDto>();
        // The operations modules are flagged as needing a connection, except reports; the section
        // is added only when at least one item qualifies.
        if (isSuperAdmin || can("purchases.view") || can("purchases.create") || can("payments.pay"))
        {
            // Purchases and suppliers share one check, and payments.pay alone is enough to show
            // both.
            operationsItems.Add(new DesktopShellItemDto { Key = "purchases", Label = "Purchases", Icon = "shopping-bag", Description = "Purchase orders and receiving.", HostType = "desktop", OnlineRequired = true });
            operationsItems.Add(new DesktopShellItemDto { Key = "suppliers", Label = "Suppliers", Icon = "truck", Description = "Supplier directory and statements.", HostType = "desktop", OnlineRequired = true });
        }
        // Any one of the four transfer permissions shows Transfers.
        if (isSuperAdmin || can("inventory.transfer.request") || can("inventory.transfer.approve") || can("inventory.transfer.dispatch") || can("inventory.transfer.receive"))
        {
            operationsItems.Add(new DesktopShellItemDto { Key = "transfers", Label = "Transfers", Icon = "arrow-right-left", Description = "Inter-branch transfer requests and receiving.", HostType = "desktop", OnlineRequired = true });
        }
        if (isSuperAdmin || can("payments.view") || can("payments.create"))
        {
            operationsItems.Add(new DesktopShellItemDto { Key = "payments", Label = "Payments", Icon = "banknote", Description = "Customer receipts and supplier payments.", HostType = "desktop", OnlineRequired = true });
        }
        // Expenses is shown with payments.view or reports.branch.view. No other permission is
        // checked for it.
        if (isSuperAdmin || can("payments.view") || can("reports.branch.view"))
        {
            operationsItems.Add(new DesktopShellItemDto { Key = "expenses", Label = "Expenses", Icon = "wallet", Description = "Branch expenses and petty cash capture.", HostType = "desktop", OnlineRequired = true });
        }
        if (isSuperAdmin || can("reports.branch.view") || can("reports.company.view"))
        {
            operationsItems.Add(new DesktopShellItemDto { Key = "reports", Label = "Reports", Icon = "bar-chart-3", Description = "Sales, inventory, and branch reports.", HostType = "desktop" });
        }

        // Example: a user with only reports.branch.view gets an Operations section holding
        // Expenses and Reports.
        if (operationsItems.Count > 0)
        {
            sections.Add(new DesktopShellSectionDto
            {
                Key = "operations_web",
                Label = "Operations",
                Items = operationsItems
            });
        }

        // Reads the configuration's Instance, Workspace, Offline, Endpoints, ClientEntitlements
        // and branding objects without null checks, so it expects a complete envelope such as a
        // normalized one. In the admin summary, users are counted from memberships and roles from
        // permissions, products and pairing codes are zero, and the subscription uses fixed active
        // monthly values. Host mode is direct_host for a blank session slug and otherwise the
        // configuration's resolution mode.
        return new DesktopShellEnvelope
        {
            Success = true,
            Instance = new DesktopShellInstanceDto
            {
                ResolvedBaseUrl = session.BaseUrl,
                AppUrl = session.BaseUrl,
                Environment = configuration.Instance.Environment,
                HostMode = string.IsNullOrWhiteSpace(session.WorkspaceSlug) ? "direct_host" : configuration.Workspace.WorkspaceResolutionMode
            },
            User = new DesktopShellUserDto
            {
                Id = session.User.Id,
                Name = session.User.Name,
                Email = session.User.Email,
                RoleName = roleName,
                MembershipId = 0,
                IsPlatformAdmin = isPlatformAdmin
            },
            Workspace = new DesktopShellWorkspaceDto
            {
                TenantId = configuration.Workspace.TenantId,
                TenantSlug = session.WorkspaceSlug,
                TenantName = DesktopBrandingResolver.ResolveWorkspaceName(configuration),
                TenantStatus = "active",
                CompanyId = session.Company.Id,
                CompanyName = session.Company.Name,
                BranchId = session.Branch.Id,
                BranchName = session.Branch.Name,
                AllowedBranchIds = session.AllowedBranchIds.ToList(),
                TenancyMode = configuration.Workspace.TenancyMode,
                SharedHost = configuration.Workspace.SharedHost
            },
            Branding = new DesktopShellBrandingDto
            {
                AppName = DesktopBrandingResolver.ResolveAppName(configuration),
                WorkspaceName = string.IsNullOrWhiteSpace(branding.CompanyName) ? session.Company.Name : branding.CompanyName,
                WorkspaceShortName = string.IsNullOrWhiteSpace(branding.CompanyShortName) ? session.Company.Name : branding.CompanyShortName,
                BranchName = session.Branch.Name,
                FooterText = DesktopBrandingResolver.ResolveFooterText(configuration),
                LogoUrl = branding.LogoUrl,
                ReceiptPoweredByText = receiptBranding.ReceiptPoweredByText
            },
            Theme = theme,
            Capabilities = new DesktopShellCapabilitiesEnvelopeDto
            {
                ModuleFlags = configuration.ModuleFlags,
                ClientEntitlements = configuration.ClientEntitlements,
                Offline = new DesktopShellOfflineDto
                {
                    Enabled = configuration.Offline.Enabled,
                    SessionHours = configuration.Offline.SessionHours,
                    SyncPollSeconds = configuration.Offline.SyncPollSeconds
                }
            },
            AdminSummary = new DesktopShellAdminSummaryDto
            {
                Users = session.Memberships.Count,
                Branches = branchCountFromConfig(configuration, session),
                Roles = permissions.Count,
                Products = 0,
                ActivePairingCodes = 0,
                Subscription = new DesktopShellSubscriptionSummaryDto
                {
                    PlanName = "Workspace plan",
                    PlanSlug = string.Empty,
                    Status = "active",
                    BillingInterval = "monthly",
                    DesktopClient = configuration.ClientEntitlements.DesktopClient,
                    MobileApp = configuration.ClientEntitlements.MobileApp,
                    OfflineSync = configuration.ClientEntitlements.OfflineSyncStatus
                }
            },
            Memberships = session.Memberships.ToList(),
            Navigation = sections,
            DefaultModuleKey = "dashboard",
            Endpoints = new DesktopShellEndpointsDto
            {
                Shell = string.IsNullOrWhiteSpace(configuration.Endpoints.DesktopShell) ? "api/v1/desktop/shell" : configuration.Endpoints.DesktopShell,
                WebSession = string.IsNullOrWhiteSpace(configuration.Endpoints.DesktopWebSession) ? "api/v1/desktop/web-session" : configuration.Endpoints.DesktopWebSession
            }
        };
    }

    /// <summary>
    /// The branch count prefers the session's branch configuration, then the allowed ids, and never
    /// drops below 1.
    /// </summary>
    private static int branchCountFromConfig(
        PublicConfigEnvelope configuration,
        DesktopSession session)
    {
        // Example: a branch configuration listing four branches gives 4. With no branches listed
        // and two allowed ids, it gives 2. With neither, it gives 1.
        if (session.BranchConfiguration?.Branches?.Count > 0)
        {
            return session.BranchConfiguration.Branches.Count;
        }

        if (session.AllowedBranchIds.Count > 0)
        {
            return session.AllowedBranchIds.Count;
        }

        return 1;
    }
}
