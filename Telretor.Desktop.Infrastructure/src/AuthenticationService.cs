/*
 * Signs a desktop user in, either online against the hosted API or offline against credentials
 * cached in the local database, and writes the outcome back to the desktop settings store.
 * LoginAsync switches to the offline path when the request prefers it. Otherwise it checks the
 * hosted configuration's desktop entitlement, posts the credentials and validates the reply. It
 * then saves settings, checks workspace pairing, and asks the device access service for
 * registration and bootstrap data, which it caches locally. Both paths pick the server URL and
 * workspace slug the same way, request values first and saved settings second. Workspace selection
 * and pairing are reported through dedicated exceptions that carry the memberships involved.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class AuthenticationService : IAuthenticationService
{
    private readonly IApiClient _apiClient;
    private readonly IDesktopSettingsStore _settingsStore;
    private readonly ILocalDatabaseService _localDatabaseService;
    private readonly IDeviceAccessService _deviceAccessService;

    public AuthenticationService(
        IApiClient apiClient,
        IDesktopSettingsStore settingsStore,
        ILocalDatabaseService localDatabaseService,
        IDeviceAccessService deviceAccessService)
    {
        _apiClient = apiClient;
        _settingsStore = settingsStore;
        _localDatabaseService = localDatabaseService;
        _deviceAccessService = deviceAccessService;
    }

    public async Task<AuthenticationResult> LoginAsync(
        DesktopLoginRequest request,
        CancellationToken cancellationToken = default)
    {
        if (request.PreferOffline)
        {
            return await LoginOfflineAsync(request, cancellationToken);
        }

        var settings = await _settingsStore.LoadAsync(cancellationToken);
        if (settings.HostedConfiguration is not null)
        {
            // Normalization runs before the entitlement check, so the check reads the normalized
            // configuration, and the normalized copy is what gets saved later.
            settings.HostedConfiguration = PublicConfigNormalizer.Normalize(settings.HostedConfiguration);
        }

        // Only an explicit false blocks login; a missing hosted configuration or an unset
        // entitlement lets the request through.
        if (settings.HostedConfiguration?.ClientEntitlements.DesktopClient == false)
        {
            throw new DesktopApiException("Desktop access is not enabled for this workspace plan.");
        }

        var serverUrl = ResolveServerUrl(request, settings);
        var workspaceSlug = ResolveWorkspaceSlug(request, settings);

        // Blank branch codes and workspace slugs are sent as null rather than empty strings; the
        // branch code is trimmed.
        var payload = new
        {
            email = request.Email,
            password = request.Password,
            deviceId = request.DeviceUuid,
            membershipId = request.MembershipId,
            branchCode = string.IsNullOrWhiteSpace(request.BranchCode) ? null : request.BranchCode.Trim(),
            workspace = string.IsNullOrWhiteSpace(workspaceSlug) ? null : workspaceSlug
        };

        LoginEnvelope envelope;
        string baseUrl;
        try
        {
            (envelope, baseUrl) = await _apiClient.PostAsync<LoginEnvelope>(serverUrl, "api/v1/auth/login", payload, cancellationToken: cancellationToken);

            // Checked before Success, so a reply asking for selection raises the selection
            // exception even when Success is false, provided at least one membership came back.
            if (envelope.RequiresSelection && envelope.Memberships.Count > 0)
            {
                throw new DesktopWorkspaceSelectionRequiredException(
                    envelope.Message ?? "Choose the workspace account you want to open in Telretor Desktop.",
                    envelope.Memberships);
            }

            if (!envelope.Success)
            {
                throw new DesktopApiException(envelope.Message ?? "Login was rejected by the server.");
            }

            // A successful reply must still carry a token, user, company and branch; missing any
            // one of them counts as a failed login.
            if (string.IsNullOrWhiteSpace(envelope.Token) ||
                envelope.User is null ||
                envelope.Company is null ||
                envelope.Branch is null)
            {
                throw new DesktopApiException("Login succeeded but returned an incomplete desktop session.");
            }

            // The stored server URL is replaced only when the request supplied one; the resolved
            // base URL is always replaced with the one the client actually reached.
            settings.ServerUrl = string.IsNullOrWhiteSpace(request.ServerUrl) ? settings.ServerUrl : request.ServerUrl.Trim();
            settings.ResolvedBaseUrl = baseUrl;
            // The workspace named by the server takes precedence over the slug resolved from the
            // request or settings.
            settings.WorkspaceSlug = !string.IsNullOrWhiteSpace(envelope.Workspace)
                ? envelope.Workspace.Trim()
                : workspaceSlug;
            settings.DeviceUuid = request.DeviceUuid;
            settings.DeviceName = request.DeviceName;
            settings.LastEmail = request.Email.Trim();
            settings.LastLoginAt = DateTimeOffset.UtcNow;

            // Settings are saved before the pairing check, so a login that stops for pairing still
            // keeps the resolved base URL, workspace and last-login details.
            await _settingsStore.SaveAsync(settings, cancellationToken);

            var session = new DesktopSession
            {
                AccessToken = envelope.Token,
                BaseUrl = baseUrl,
                WorkspaceSlug = settings.WorkspaceSlug,
                User = envelope.User,
                Company = envelope.Company,
                Branch = envelope.Branch,
                AllowedBranchIds = envelope.Scope?.AllowedBranchIds ?? [],
                ActiveMembership = envelope.Membership,
                IsOfflineSession = false,
                OfflineSaveModeEnabled = settings.OfflineSaveModeEnabled,
                LastSyncedAt = DateTimeOffset.UtcNow
            };

            // Pairing is required when DesktopPairingMatcher finds no entry in the saved paired
            // workspaces for the active membership; the exception carries that membership and the
            // base URL.
            if (session.ActiveMembership is not null && RequiresPairing(settings, baseUrl, session.ActiveMembership))
            {
                await _settingsStore.SaveAsync(settings, cancellationToken);
                throw new DesktopPairingRequiredException(
                    "This workspace needs a desktop pairing code before the workstation can finish sign-in.",
                    session.ActiveMembership,
                    baseUrl);
            }

            // Device registration and bootstrap failures are collected as warnings, and the login
            // still succeeds without that data; these steps run only when a hosted configuration
            // exists.
            var warnings = new List<string>();
            var configuration = settings.HostedConfiguration;
            if (configuration is not null)
            {
                try
                {
                    session.Device = await _deviceAccessService.RegisterDeviceAsync(session, configuration, request, cancellationToken);
                }
                catch (Exception exception)
                {
                    warnings.Add("Device registration could not be completed: " + exception.Message);
                }

                try
                {
                    // Offline access is requested only when the plan enables offline sync and the
                    // user may log in offline; otherwise a plain bootstrap is fetched and its
                    // offline policy used.
                    if (configuration.ClientEntitlements.OfflineSyncEnabled && envelope.User.OfflineLoginAllowed)
                    {
                        var offlineAccess = await _deviceAccessService.RequestOfflineAccessAsync(session, configuration, request, cancellationToken);
                        // Keeps the device from registration when there is one, falling back to
                        // the device returned with offline access.
                        session.Device ??= offlineAccess?.Device;
                        session.OfflinePolicy = offlineAccess?.Offline;
                        session.Bootstrap = offlineAccess?.Bootstrap;
                    }
                    else
                    {
                        session.Bootstrap = await _deviceAccessService.GetBootstrapAsync(session, configuration, request.DeviceUuid, cancellationToken);
                        session.OfflinePolicy = session.Bootstrap?.OfflinePolicy;
                    }
                }
                catch (Exception exception)
                {
                    warnings.Add("Device bootstrap could not be refreshed: " + exception.Message);
                }

                // The bootstrap is cached under the base URL and device UUID, so it is skipped
                // when the request has no device UUID.
                if (session.Bootstrap is not null && !string.IsNullOrWhiteSpace(request.DeviceUuid))
                {
                    await _localDatabaseService.SaveDeviceBootstrapAsync(baseUrl, request.DeviceUuid, session.Bootstrap, settings.WorkspaceSlug, cancellationToken);
                }
            }

            // Without an enabled offline policy, offline save mode is forced off for this session,
            // and the stored flag is cleared and saved only if it was on.
            if (session.OfflinePolicy?.Enabled != true)
            {
                session.OfflineSaveModeEnabled = false;
                if (settings.OfflineSaveModeEnabled)
                {
                    settings.OfflineSaveModeEnabled = false;
                    await _settingsStore.SaveAsync(settings, cancellationToken);
                }
            }

            return new AuthenticationResult
            {
                Session = session,
                UpdatedSettings = settings,
                IsOffline = false,
                Warnings = warnings
            };
        }
        catch (DesktopApiException exception) when (LooksLikeConnectivityFailure(exception))
        {
            // Any DesktopApiException from the try block passes this filter, including those
            // raised above, and is rewrapped with a hint to work offline.
            throw new DesktopApiException(
                "Online login could not reach the hosted API. If this workstation was synced before, use Work Offline.",
                exception);
        }
    }

    /// <summary>
    /// Lists cached workspace choices for the server URL and trimmed email. An explicit membership
    /// ID picks its slug; with no ID, two or more choices raise a selection exception. Exactly one
    /// choice is used directly, and none keeps the resolved slug.
    /// </summary>
    private async Task<AuthenticationResult> LoginOfflineAsync(DesktopLoginRequest request, CancellationToken cancellationToken)
    {
        var settings = await _settingsStore.LoadAsync(cancellationToken);
        var serverUrl = ResolveServerUrl(request, settings);
        var workspaceSlug = ResolveWorkspaceSlug(request, settings);
        var choices = await _localDatabaseService.GetOfflineWorkspaceChoicesAsync(serverUrl, request.Email.Trim(), cancellationToken);
        var selectedMembershipId = request.MembershipId ?? 0;

        if (selectedMembershipId > 0)
        {
            var selectedChoice = choices.FirstOrDefault(choice => choice.MembershipId == selectedMembershipId);
            // An ID with no matching choice keeps the slug from ResolveWorkspaceSlug.
            if (selectedChoice is not null)
            {
                workspaceSlug = selectedChoice.WorkspaceSlug;
            }
        }
        else if (choices.Count > 1)
        {
            throw new DesktopWorkspaceSelectionRequiredException(
                "Choose the paired workspace you want to open offline on this workstation.",
                choices);
        }
        else if (choices.Count == 1)
        {
            workspaceSlug = choices[0].WorkspaceSlug;
        }

        // A null result from the local database means the credentials did not match, and is
        // reported as a DesktopApiException.
        var offline = await _localDatabaseService.AuthenticateOfflineAsync(
            serverUrl,
            workspaceSlug,
            request.Email.Trim(),
            request.Password,
            cancellationToken) ?? throw new DesktopApiException("These offline credentials are not recognised on this workstation.");

        settings.ServerUrl = string.IsNullOrWhiteSpace(request.ServerUrl) ? settings.ServerUrl : request.ServerUrl.Trim();
        settings.ResolvedBaseUrl = offline.Session.BaseUrl;
        settings.WorkspaceSlug = string.IsNullOrWhiteSpace(offline.Session.WorkspaceSlug) ? workspaceSlug : offline.Session.WorkspaceSlug;
        settings.DeviceUuid = request.DeviceUuid;
        settings.DeviceName = request.DeviceName;
        settings.LastEmail = request.Email.Trim();
        settings.LastLoginAt = DateTimeOffset.UtcNow;

        // Matching credentials are still refused when the cached session's offline policy is not
        // enabled; the settings changes above are not saved in that case.
        if (offline.Session.OfflinePolicy?.Enabled != true)
        {
            throw new InvalidOperationException("Offline sync is not enabled for this workspace. Reconnect online after purchasing the offline sync add-on or upgrading the plan.");
        }

        // A successful offline login always turns on offline save mode, persists it, and copies it
        // onto the session.
        settings.OfflineSaveModeEnabled = true;

        await _settingsStore.SaveAsync(settings, cancellationToken);
        offline.Session.OfflineSaveModeEnabled = settings.OfflineSaveModeEnabled;
        return new AuthenticationResult
        {
            Session = offline.Session,
            UpdatedSettings = settings,
            IsOffline = true
        };
    }

    /// <summary>
    /// Returns the first non-blank of: the trimmed request URL, the saved resolved base URL, then
    /// the saved server URL as stored, even if blank.
    /// </summary>
    private static string ResolveServerUrl(DesktopLoginRequest request, DesktopSettings settings)
    {
        if (!string.IsNullOrWhiteSpace(request.ServerUrl))
        {
            return request.ServerUrl.Trim();
        }

        if (!string.IsNullOrWhiteSpace(settings.ResolvedBaseUrl))
        {
            return settings.ResolvedBaseUrl;
        }

        return settings.ServerUrl;
    }

    /// <summary>
    /// The request slug wins when non-blank; otherwise the saved slug is returned trimmed.
    /// </summary>
    private static string ResolveWorkspaceSlug(DesktopLoginRequest request, DesktopSettings settings)
    {
        if (!string.IsNullOrWhiteSpace(request.WorkspaceSlug))
        {
            return request.WorkspaceSlug.Trim();
        }

        return settings.WorkspaceSlug.Trim();
    }

    /// <summary>
    /// Treats HTTP 404 and messages containing known network phrases as unreachable-host failures;
    /// matching is case-insensitive, so "Connection refused" becomes "connection refused" and
    /// matches "connection".
    /// </summary>
    private static bool LooksLikeConnectivityFailure(DesktopApiException exception)
    {
        var message = exception.Message.ToLowerInvariant();

        if (exception.StatusCode == 404)
        {
            return true;
        }

        return message.Contains("no such host") ||
               message.Contains("timed out") ||
               message.Contains("connection") ||
               message.Contains("html error page") ||
               message.Contains("could not reach");
    }

    private static bool RequiresPairing(DesktopSettings settings, string baseUrl, WorkspaceMembershipChoiceDto membership)
    {
        return DesktopPairingMatcher.FindMatch(settings.PairedWorkspaces, membership) is null;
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
