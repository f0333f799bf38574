// Stand-in for the back-office server: configuration, pairing, login, devices, sync, shell, update and web-session routes.
using System.Net;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.BackOfficeStub;

internal sealed record LoginBody(string? Email, string? Password, string? DeviceId, int? MembershipId, string? BranchCode, string? Workspace);

internal sealed record PairingBody(string? PairingCode, string? DeviceId);

internal sealed record DeviceBody(string? DeviceId, string? DeviceName, int? BranchId, int PendingQueueCount, string? LastError);

internal sealed record SyncAckBody(string? DeviceId, int Sequence);

internal sealed record WebSessionBody(string? Target);

/// <summary>
/// One navigation entry of the desktop shell with the permissions that show it (none: always shown,
/// "all": owners only).
/// </summary>
internal sealed record ShellModule(string Section, string Key, string Label, string Icon, string Description, bool OnlineRequired, string[] Permissions);

public static partial class BackOffice
{
    private const string DesktopLatestVersion = "1.0.0";

    private static readonly (string Key, string Label)[] ShellSections =
        [("workstation", "Workstation"), ("operations_web", "Operations"), ("admin", "Administration")];

    private static readonly ShellModule[] ShellModules =
    [
        new("workstation", "dashboard", "Dashboard", "layout-dashboard", "Overview and branch readiness.", false, []),
        new("workstation", "activity_summary", "Activity Summary", "history", "Warnings and recent desktop activity.", false, []),
        new("workstation", "analytics", "Detailed Analytics", "bar-chart-3", "Sales trend, stock alerts, and branch performance.", false, ["sales.view", "reports.branch.view", "inventory.view"]),
        new("workstation", "pos", "Point of Sale", "shopping-cart", "Cashier workflow and held sales.", false, ["sales.create", "sales.view"]),
        new("workstation", "sync_monitor", "Sync Monitor", "refresh-cw", "Queue and heartbeat visibility.", false, []),
        new("workstation", "customers", "Customers", "users", "Customer lookup and statements.", false, []),
        new("workstation", "products", "Products", "package", "Products and prices.", false, ["products.view", "inventory.view"]),
        new("workstation", "categories", "Categories", "group", "Manage product categories.", false, ["products.view", "products.create", "products.update"]),
        new("workstation", "units", "Units", "ruler", "Manage measurement units.", false, ["products.view", "products.create", "products.update"]),
        new("workstation", "inventory_lookup", "Inventory Lookup", "boxes", "Branch stock lookup.", false, ["inventory.view", "products.view"]),
        new("workstation", "sales_history", "Sales History", "receipt", "Receipt archive and recent sales.", false, []),
        new("workstation", "receipt_center", "Receipt Center", "printer", "Receipts and reprints.", false, []),
        new("operations_web", "purchases", "Purchases", "shopping-bag", "Purchase orders and receiving.", true, ["purchases.view", "purchases.create", "payments.pay"]),
        new("operations_web", "suppliers", "Suppliers", "truck", "Supplier directory and statements.", true, ["purchases.view", "purchases.create", "payments.pay"]),
        new("operations_web", "expenses", "Expenses", "wallet", "Branch expenses and petty cash capture.", true, ["payments.view", "reports.branch.view"]),
        new("operations_web", "payments", "Payments", "banknote", "Customer receipts and supplier payments.", true, ["payments.view", "payments.create"]),
        new("operations_web", "transfers", "Transfers", "arrow-right-left", "Inter-branch transfer requests and receiving.", true, ["inventory.transfer.request", "inventory.transfer.approve", "inventory.transfer.dispatch", "inventory.transfer.receive"]),
        new("operations_web", "reports", "Reports", "bar-chart-3", "Sales, inventory, and branch reports.", false, ["reports.branch.view", "reports.company.view"]),
        new("workstation", "workstation_settings", "Workstation Settings", "settings-2", "Printer, device, and server settings.", false, []),
        new("admin", "admin_overview", "Admin Overview", "shield", "Workspace users, branches and pairing codes.", true, ["all"]),
        new("admin", "admin_users", "Users", "user-cog", "Workspace members and their roles.", true, ["all"]),
        new("admin", "admin_subscription", "Subscription", "credit-card", "Plan, billing and client entitlements.", true, ["all"])
    ];

    static partial void MapSession(WebApplication app, StubState state)
    {
        app.MapGet("api/v1/public/config", (HttpContext http, string? workspace) =>
        {
            if (!string.IsNullOrWhiteSpace(workspace) && !IsDemoWorkspace(workspace))
            {
                return Fail($"No workspace named \"{workspace.Trim()}\" exists on this server.", 404);
            }

            return Results.Json(PublicConfig(state, BaseUrlOf(http)));
        });

        app.MapPost("api/v1/public/desktop-pairing/resolve", (HttpContext http, PairingBody body) =>
        {
            var code = (body.PairingCode ?? string.Empty).Trim();
            lock (state.Lock)
            {
                if (!state.PairingCodes.Contains(code, StringComparer.OrdinalIgnoreCase))
                {
                    return Fail("This pairing code is not valid or has expired. Generate a new code from the workspace admin page.", 404);
                }
            }

            return Results.Json(new DesktopPairingResolveEnvelope
            {
                Success = true,
                Message = "Pairing code accepted.",
                Data = new DesktopPairingResolveDataDto { WorkspaceSlug = StubState.WorkspaceSlug, RecommendedServerUrl = BaseUrlOf(http) }
            });
        });

        app.MapPost("api/v1/auth/login", (LoginBody body) => Login(state, body));

        app.MapGet("api/v1/branch/config", (HttpContext http) => WithSession(http, state, session => Results.Json(new BranchConfigEnvelope
        {
            Success = true,
            Branches = state.Branches.Where(branch => session.Membership.AllowedBranchIds.Contains(branch.Id)).ToList()
        })));

        app.MapPost("api/v1/devices/register", (HttpContext http, DeviceBody body) => WithSession(http, state, session =>
        {
            if (string.IsNullOrWhiteSpace(body.DeviceId))
            {
                return Fail("A device id is required to register this workstation.", 422);
            }

            var branchId = body.BranchId ?? session.BranchId;
            if (!session.Membership.AllowedBranchIds.Contains(branchId))
            {
                return Fail("You do not have access to that branch.", 403);
            }

            return SessionOk(DeviceDto(state.RegisterDevice(body.DeviceId.Trim(), body.DeviceName, branchId)));
        }));

        app.MapPost("api/v1/devices/offline-access", (HttpContext http, DeviceBody body) => WithSession(http, state, session =>
        {
            if (string.IsNullOrWhiteSpace(body.DeviceId))
            {
                return Fail("A device id is required for offline access.", 422);
            }

            if (!OfflineAllowed(state, session))
            {
                return Fail(state.Plan.OfflineSyncEnabled
                    ? "Offline sign-in is not allowed for this user."
                    : "Offline sync is not part of this workspace plan.", 403);
            }

            var branchId = body.BranchId ?? session.BranchId;
            if (!session.Membership.AllowedBranchIds.Contains(branchId))
            {
                return Fail("You do not have access to that branch.", 403);
            }

            var device = state.RegisterDevice(body.DeviceId.Trim(), body.DeviceName, branchId);
            device.OfflineExpiresAt = DateTimeOffset.UtcNow.AddHours(StubState.OfflineSessionHours);
            var bootstrap = Bootstrap(state, session, device);
            return SessionOk(new OfflineAccessResultDto { Device = DeviceDto(device), Offline = bootstrap.OfflinePolicy, Bootstrap = bootstrap });
        }));

        app.MapGet("api/v1/devices/bootstrap", (HttpContext http, string? device_id) => WithSession(http, state, session =>
        {
            var device = state.Devices.FirstOrDefault(item => item.Uuid == device_id?.Trim());
            return device is null
                ? Fail("This workstation is not registered with the workspace.", 404)
                : SessionOk(Bootstrap(state, session, device));
        }));

        app.MapPost("api/v1/sync/heartbeat", (HttpContext http, DeviceBody body) => WithSession(http, state, session =>
        {
            var device = state.Devices.FirstOrDefault(item => item.Uuid == body.DeviceId?.Trim());
            if (device is null)
            {
                return Fail("This workstation is not registered with the workspace.", 404);
            }

            device.LastSeenAt = DateTimeOffset.UtcNow;
            device.PendingQueueCount = body.PendingQueueCount;
            device.LastError = body.LastError;
            if (OfflineAllowed(state, session))
            {
                device.OfflineExpiresAt = DateTimeOffset.UtcNow.AddHours(StubState.OfflineSessionHours);
            }

            return SessionOk(new SyncHeartbeatResultDto
            {
                OfflineSession = device.OfflineExpiresAt is null ? null : new OfflineSessionDto { ExpiresAt = device.OfflineExpiresAt }
            });
        }));

        // Server-side stock changes of a branch since a sequence (default: the device's last ack).
        app.MapGet("api/v1/sync/pull", (HttpContext http, string? device_id, int? branch_id, int? since) => WithSession(http, state, session =>
        {
            var device = state.Devices.FirstOrDefault(item => item.Uuid == device_id?.Trim());
            if (device is null)
            {
                return Fail("This workstation is not registered with the workspace.", 404);
            }

            var branchId = branch_id ?? device.BranchId;
            var from = Math.Clamp(since ?? device.AcknowledgedSequence, 0, state.StockMoves.Count);
            var changes = state.StockMoves
                .Select((move, index) => (Move: move, Sequence: index + 1))
                .Skip(from)
                .Where(change => change.Move.BranchId == branchId)
                .Select(change => new
                {
                    sequence = change.Sequence,
                    entity = "stock",
                    productId = change.Move.ProductId,
                    branchId = change.Move.BranchId,
                    stockQuantity = change.Move.NewQuantity,
                    reason = change.Move.Reason,
                    createdAt = change.Move.CreatedAt.ToString("o")
                })
                .ToList();
            return SessionOk(new { sequence = state.StockMoves.Count, changes });
        }));

        app.MapPost("api/v1/sync/ack", (HttpContext http, SyncAckBody body) => WithSession(http, state, _ =>
        {
            var device = state.Devices.FirstOrDefault(item => item.Uuid == body.DeviceId?.Trim());
            if (device is null)
            {
                return Fail("This workstation is not registered with the workspace.", 404);
            }

            device.AcknowledgedSequence = Math.Clamp(body.Sequence, 0, state.StockMoves.Count);
            return SessionOk(new { deviceId = device.Uuid, acknowledgedSequence = device.AcknowledgedSequence });
        }));

        app.MapGet("api/v1/desktop/shell", (HttpContext http) => WithSession(http, state, session => Results.Json(Shell(state, session, BaseUrlOf(http)))));

        // The latest version comes from the DesktopLatestVersion setting (e.g. --DesktopLatestVersion 1.1.0).
        app.MapGet("api/v1/desktop/update", (HttpContext http, IConfiguration settings, string? current_version) => WithSession(http, state, _ =>
        {
            var latestText = settings["DesktopLatestVersion"] ?? DesktopLatestVersion;
            var latest = Version.Parse(latestText);
            var available = Version.TryParse(current_version, out var current) && current < latest;
            return Results.Json(new DesktopUpdateEnvelope
            {
                Success = true,
                UpdateAvailable = available,
                LatestVersion = latestText,
                DownloadUrl = available ? $"{BaseUrlOf(http)}/downloads/telretor-desktop-{latestText}" : null,
                ReleaseNotes = available ? $"Telretor Desktop {latestText}." : null
            });
        }));

        app.MapPost("api/v1/desktop/web-session", (HttpContext http, WebSessionBody body) => WithSession(http, state, session =>
        {
            var target = (body.Target ?? string.Empty).Trim();
            if (target.Length == 0)
            {
                return Fail("Name the admin page to open.", 422);
            }

            var module = ShellModules.FirstOrDefault(item => item.Key == target);
            if (module is not null && !CanSee(session.Membership, module))
            {
                return Fail("Your role cannot open this admin page.", 403);
            }

            var token = StubState.NewToken();
            var expiresAt = DateTimeOffset.UtcNow.AddMinutes(10);
            state.WebSessions[token] = (target, expiresAt);
            return Results.Json(new DesktopWebSessionEnvelope
            {
                Success = true,
                Data = new DesktopWebSessionDataDto { Url = $"{BaseUrlOf(http)}/desktop/web/{token}", ExpiresAt = expiresAt }
            });
        }));

        app.MapGet("desktop/web/{token}", (string token) =>
        {
            (string Target, DateTimeOffset ExpiresAt) entry;
            lock (state.Lock)
            {
                entry = state.WebSessions.GetValueOrDefault(token);
            }

            if (entry.Target is null || entry.ExpiresAt < DateTimeOffset.UtcNow)
            {
                return Results.Content("<!doctype html><html><body><h1>Session expired</h1><p>Open the page again from the desktop.</p></body></html>", "text/html", statusCode: 410);
            }

            var title = WebUtility.HtmlEncode(ShellModules.FirstOrDefault(item => item.Key == entry.Target)?.Label ?? entry.Target);
            return Results.Content(
                $"<!doctype html><html><head><title>{title}</title></head><body><h1>{title}</h1><p>{WebUtility.HtmlEncode(state.Company.Name)} admin section, opened from the desktop.</p></body></html>",
                "text/html");
        });

        MapSessionDashboard(app, state);
    }

    private static IResult Login(StubState state, LoginBody body)
    {
        if (string.IsNullOrWhiteSpace(body.Email) || string.IsNullOrEmpty(body.Password))
        {
            return Fail("Email and password are required.", 422);
        }

        if (!string.IsNullOrWhiteSpace(body.Workspace) && !IsDemoWorkspace(body.Workspace))
        {
            return Fail($"No workspace named \"{body.Workspace.Trim()}\" exists on this server.", 404);
        }

        lock (state.Lock)
        {
            var identity = state.Identities.FirstOrDefault(item => string.Equals(item.Email, body.Email.Trim(), StringComparison.OrdinalIgnoreCase));
            if (identity is null || identity.Password != body.Password)
            {
                return Fail("These credentials do not match our records.", 401);
            }

            var memberships = state.Memberships.Where(item => item.IdentityId == identity.Id).ToList();
            var membership = body.MembershipId is > 0
                ? memberships.FirstOrDefault(item => item.Id == body.MembershipId)
                : memberships.Count == 1 ? memberships[0] : null;
            if (body.MembershipId is > 0 && membership is null)
            {
                return Fail("That workspace account is not linked to this sign-in.", 422);
            }

            if (membership is null)
            {
                return Results.Json(new LoginEnvelope
                {
                    Success = false,
                    RequiresSelection = true,
                    Message = "Choose the workspace account you want to open.",
                    Memberships = memberships.Select(item => state.ToChoice(item, null)).ToList()
                });
            }

            var branchId = membership.BranchId;
            if (!string.IsNullOrWhiteSpace(body.BranchCode))
            {
                var code = body.BranchCode.Trim();
                branchId = state.BranchCodes.FirstOrDefault(item => string.Equals(item.Value, code, StringComparison.OrdinalIgnoreCase)).Key;
                if (!membership.AllowedBranchIds.Contains(branchId))
                {
                    return Fail($"Branch code \"{code}\" is not valid for this account.", 422);
                }
            }

            var session = state.StartSession(identity, membership, branchId);
            return Results.Json(new LoginEnvelope
            {
                Success = true,
                Message = "Signed in.",
                Token = session.Token,
                Workspace = StubState.WorkspaceSlug,
                User = StubState.ToUserDto(identity, membership),
                Company = state.Company,
                Branch = new BranchDto { Id = branchId, Name = state.BranchName(branchId) },
                Scope = new LoginScopeDto { AllowedBranchIds = [.. membership.AllowedBranchIds] },
                Membership = state.ToChoice(membership, membership.Id)
            });
        }
    }

    private static PublicConfigEnvelope PublicConfig(StubState state, string baseUrl) => new()
    {
        Success = true,
        Workspace = new WorkspaceDto
        {
            TenantId = StubState.TenantId,
            TenantSlug = StubState.WorkspaceSlug,
            WorkspaceResolutionMode = "direct_host",
            TenancyMode = "single_workspace"
        },
        Company = state.Company,
        Branding = Branding(state),
        PlatformBrand = new PublicBrandingDto { CompanyName = "Telretor", CompanyShortName = "Telretor" },
        WorkspaceBrand = Branding(state),
        DocumentBranding = new DocumentBrandingDto { ReceiptPoweredByText = "Powered by Telretor" },
        Theme = Theme(),
        Instance = new PublicInstanceDto
        {
            AppName = "Telretor",
            ActualSaasName = "Telretor",
            ApiVersion = "v1",
            Platform = "desktop",
            AppUrl = baseUrl,
            ResolvedBaseUrl = baseUrl,
            ApiBase = baseUrl + "/api/v1",
            Environment = "local"
        },
        Endpoints = new ApiEndpointsDto
        {
            Login = "api/v1/auth/login",
            DashboardSummary = "api/v1/dashboard/summary",
            BranchConfig = "api/v1/branch/config",
            PosContext = "api/v1/pos/context",
            PosSale = "api/v1/pos/sale",
            PosHold = "api/v1/pos/hold",
            PosHeld = "api/v1/pos/held",
            PosRecall = "api/v1/pos/recall/{id}",
            CatalogContext = "api/v1/catalog/context",
            CatalogProductDetail = "api/v1/catalog/product/{id}",
            CatalogCreateProduct = "api/v1/catalog/product",
            CatalogUpdateProduct = "api/v1/catalog/product/{id}/update",
            CatalogDeleteProduct = "api/v1/catalog/product/{id}/delete",
            CatalogCreateCategory = "api/v1/catalog/category",
            CatalogUpdateCategory = "api/v1/catalog/category/{id}/update",
            CatalogDeleteCategory = "api/v1/catalog/category/{id}/delete",
            CatalogCreateUnit = "api/v1/catalog/unit",
            CatalogUpdateUnit = "api/v1/catalog/unit/{id}/update",
            CatalogDeleteUnit = "api/v1/catalog/unit/{id}/delete",
            PrintSale = "api/v1/print/sale/{id}",
            PrintPurchase = "api/v1/print/purchase/{id}",
            DeviceRegister = "api/v1/devices/register",
            DeviceBootstrap = "api/v1/devices/bootstrap",
            DeviceOfflineAccess = "api/v1/devices/offline-access",
            DesktopPairingResolve = "api/v1/public/desktop-pairing/resolve",
            DesktopShell = "api/v1/desktop/shell",
            DesktopWebSession = "api/v1/desktop/web-session",
            DesktopUpdateCheck = "api/v1/desktop/update",
            SyncPush = "api/v1/sync/push",
            SyncPull = "api/v1/sync/pull",
            SyncAck = "api/v1/sync/ack",
            SyncHeartbeat = "api/v1/sync/heartbeat"
        },
        ClientEntitlements = state.Plan,
        Capabilities = new PublicCapabilitiesDto { AdvancedCatalogMetadata = false },
        ModuleFlags = ShellModules.ToDictionary(module => module.Key, _ => true),
        Offline = new PublicOfflineDto
        {
            Enabled = state.Plan.OfflineSyncEnabled,
            SessionHours = StubState.OfflineSessionHours,
            SyncPollSeconds = StubState.SyncPollSeconds
        },
        Desktop = new DesktopRuntimeDto { ShellEndpoint = "api/v1/desktop/shell", WebSessionEndpoint = "api/v1/desktop/web-session" },
        Modules = ShellModules.Select(module => new ModuleManifestDto
        {
            Key = module.Key,
            Title = module.Label,
            Group = module.Section,
            Description = module.Description
        }).ToList(),
        Settings = new Dictionary<string, string>(state.CompanySettings)
    };

    private static DesktopShellEnvelope Shell(StubState state, StubSession session, string baseUrl)
    {
        var membership = session.Membership;
        return new DesktopShellEnvelope
        {
            Success = true,
            Instance = new DesktopShellInstanceDto { ResolvedBaseUrl = baseUrl, AppUrl = baseUrl, Environment = "local", HostMode = "direct_host" },
            User = new DesktopShellUserDto
            {
                Id = session.Identity.Id,
                Name = session.Identity.Name,
                Email = session.Identity.Email,
                RoleName = membership.RoleName,
                MembershipId = membership.Id
            },
            Workspace = new DesktopShellWorkspaceDto
            {
                TenantId = StubState.TenantId,
                TenantSlug = StubState.WorkspaceSlug,
                TenantName = state.Company.Name,
                TenantStatus = "active",
                CompanyId = state.Company.Id,
                CompanyName = state.Company.Name,
                BranchId = session.BranchId,
                BranchName = state.BranchName(session.BranchId),
                AllowedBranchIds = [.. membership.AllowedBranchIds],
                TenancyMode = "single_workspace"
            },
            Branding = new DesktopShellBrandingDto
            {
                AppName = "Telretor",
                WorkspaceName = state.Company.Name,
                WorkspaceShortName = "Demo",
                BranchName = state.BranchName(session.BranchId),
                FooterText = Branding(state).FooterText ?? string.Empty,
                ReceiptPoweredByText = "Powered by Telretor"
            },
            Theme = Theme(),
            Capabilities = new DesktopShellCapabilitiesEnvelopeDto
            {
                ModuleFlags = ShellModules.ToDictionary(module => module.Key, _ => true),
                ClientEntitlements = state.Plan,
                Offline = new DesktopShellOfflineDto
                {
                    Enabled = OfflineAllowed(state, session),
                    SessionHours = StubState.OfflineSessionHours,
                    SyncPollSeconds = StubState.SyncPollSeconds
                }
            },
            AdminSummary = new DesktopShellAdminSummaryDto
            {
                Users = state.Identities.Count,
                Branches = state.Branches.Count,
                Roles = state.Memberships.Select(item => item.RoleName).Distinct().Count(),
                Products = state.Products.Count,
                ActivePairingCodes = state.PairingCodes.Count,
                Subscription = new DesktopShellSubscriptionSummaryDto
                {
                    PlanName = "Business",
                    PlanSlug = "business",
                    Status = "active",
                    BillingInterval = "monthly",
                    NextBillingAt = new DateTimeOffset(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, TimeSpan.Zero).AddMonths(1).ToString("o"),
                    DesktopClient = state.Plan.DesktopClient,
                    MobileApp = state.Plan.MobileApp,
                    OfflineSync = state.Plan.OfflineSyncStatus
                }
            },
            Memberships = state.Memberships
                .Where(item => item.IdentityId == session.Identity.Id)
                .Select(item => state.ToChoice(item, membership.Id))
                .ToList(),
            Navigation = ShellSections
                .Select(section => new DesktopShellSectionDto
                {
                    Key = section.Key,
                    Label = section.Label,
                    Items = ShellModules
                        .Where(module => module.Section == section.Key && CanSee(membership, module))
                        .Select(module => new DesktopShellItemDto
                        {
                            Key = module.Key,
                            Label = module.Label,
                            Icon = module.Icon,
                            Description = module.Description,
                            HostType = "desktop",
                            OnlineRequired = module.OnlineRequired
                        })
                        .ToList()
                })
                .Where(section => section.Items.Count > 0)
                .ToList(),
            DefaultModuleKey = "dashboard",
            Endpoints = new DesktopShellEndpointsDto { Shell = "api/v1/desktop/shell", WebSession = "api/v1/desktop/web-session" }
        };
    }

    private static DeviceBootstrapPayloadDto Bootstrap(StubState state, StubSession session, StubDevice device) => new()
    {
        OfflinePolicy = new OfflinePolicyDto
        {
            Enabled = OfflineAllowed(state, session),
            SessionHours = StubState.OfflineSessionHours,
            SyncPollSeconds = StubState.SyncPollSeconds,
            QueueRetentionDays = 14,
            Session = device.OfflineExpiresAt is null ? null : new OfflineSessionDto { ExpiresAt = device.OfflineExpiresAt }
        },
        WorkspaceBrand = Branding(state),
        Theme = Theme(),
        DocumentBranding = new DocumentBrandingDto { ReceiptPoweredByText = "Powered by Telretor" }
    };

    private static PublicBrandingDto Branding(StubState state) => new()
    {
        CompanyName = state.Company.Name,
        CompanyShortName = "Demo",
        LoginHeadline = $"Welcome to {state.Company.Name}",
        LoginSubheadline = "Sign in with your workspace account.",
        FooterText = $"{state.Company.Name} - Telretor desktop workstation",
        SupportPhone = state.CompanySettings.GetValueOrDefault("company_phone"),
        SupportEmail = state.CompanySettings.GetValueOrDefault("company_email")
    };

    private static PublicThemeDto Theme() => new()
    {
        PresetSlug = "demo-ocean",
        PresetName = "Demo Ocean",
        ThemeMode = "dark",
        PrimaryColor = "#3b82f6",
        AccentColor = "#2563eb",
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
        BorderRadius = "14",
        Density = "comfortable"
    };

    private static DeviceRegistrationDto DeviceDto(StubDevice device) =>
        new() { Id = device.Id, Uuid = device.Uuid, DeviceName = device.DeviceName };

    private static bool OfflineAllowed(StubState state, StubSession session) =>
        state.Plan.OfflineSyncEnabled && session.Membership.OfflineLoginAllowed;

    private static bool CanSee(StubMembership membership, ShellModule module) =>
        module.Permissions.Length == 0 ||
        membership.Permissions.Contains("all") ||
        module.Permissions.Any(membership.Permissions.Contains);

    private static bool IsDemoWorkspace(string workspace) =>
        string.Equals(workspace.Trim(), StubState.WorkspaceSlug, StringComparison.OrdinalIgnoreCase);

    private static string BaseUrlOf(HttpContext http) => $"{http.Request.Scheme}://{http.Request.Host}";

    /// <summary>
    /// Answers 401 without a signed-in session; otherwise runs body under the state lock.
    /// </summary>
    private static IResult WithSession(HttpContext http, StubState state, Func<StubSession, IResult> body)
    {
        var session = state.FindSession(http);
        if (session is null)
        {
            return Fail("Sign in again: the session has expired.", 401);
        }

        lock (state.Lock)
        {
            return body(session);
        }
    }

    private static IResult SessionOk(object data) =>
        Results.Json(new { success = true, message = (string?)null, data });
}
