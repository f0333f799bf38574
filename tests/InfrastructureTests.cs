/*
 * Exercises the SQLite-backed local store and the workstation sync service directly. Each test
 * first signs in through the shared harness to get a live session, then opens its own database
 * file in the temp folder. The snapshot test checks that dashboard snapshots are kept per branch.
 * The offline-login test checks that a login cached while online can be replayed offline, but only
 * with the same password. The sync test checks that a queued customer creation is pushed to the
 * server and then no longer counts as pending.
 */
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Infrastructure.Http;
using Telretor.Desktop.Infrastructure.Services;
using Xunit;

namespace Telretor.Desktop.Tests;

/// <summary>
/// The local store and the sync service as the composition root creates them, on a signed-in session.
/// </summary>
public sealed class InfrastructureTests : IDisposable
{
    /// <summary>
    /// A new file name for each class instance, and xUnit creates one instance per test, so tests
    /// never share a database; Dispose removes the file.
    /// </summary>
    private readonly string _databasePath = Path.Combine(Path.GetTempPath(), "telretor-infra-" + Guid.NewGuid().ToString("N") + ".db");

    [AvaloniaFact]
    public async Task A_snapshot_is_read_back_per_branch()
    {
        await using var harness = await TestHarness.StartAsync();
        var session = (await harness.SignInAsync()).Session;
        var database = await OpenDatabaseAsync();

        // The session's branch changes between the two saves, so the two snapshots must be kept
        // apart. Otherwise the read that asks for branch 1 explicitly and the one-argument read,
        // which uses the session's current branch (now 2), would not both succeed.
        await database.SaveDashboardSnapshotAsync(session, new DashboardSummaryEnvelope { Branch = new BranchDto { Id = 1, Name = "Main Branch" } });
        session.Branch = new BranchDto { Id = 2, Name = "Second Branch" };
        await database.SaveDashboardSnapshotAsync(session, new DashboardSummaryEnvelope { Branch = new BranchDto { Id = 2, Name = "Second Branch" } });

        Assert.Equal("Main Branch", (await database.GetDashboardSnapshotAsync(session, 1))?.Branch.Name);
        Assert.Equal("Second Branch", (await database.GetDashboardSnapshotAsync(session))?.Branch.Name);
    }

    [AvaloniaFact]
    public async Task A_login_cached_online_is_accepted_offline_with_the_same_password_only()
    {
        await using var harness = await TestHarness.StartAsync();
        var session = (await harness.SignInAsync()).Session;
        var database = await OpenDatabaseAsync();

        // The credentials are cached together with the branch configuration received online; the
        // offline checks below compare against the password given here.
        await database.CacheOfflineLoginAsync(session, session.BranchConfiguration!, Users.OwnerPassword);

        // Offline authentication takes the server URL and workspace slug rather than a session, so
        // a match also depends on both being the same as when the login was cached.
        var offline = await database.AuthenticateOfflineAsync(session.BaseUrl, session.WorkspaceSlug, Users.Owner, Users.OwnerPassword);
        Assert.True(offline?.Session.IsOfflineSession);
        Assert.Equal(session.Branch.Id, offline?.Session.Branch.Id);
        // A wrong password must give null, not a session.
        Assert.Null(await database.AuthenticateOfflineAsync(session.BaseUrl, session.WorkspaceSlug, Users.Owner, "wrong"));
    }

    [AvaloniaFact]
    public async Task A_queued_mutation_is_pushed_and_marked_synced()
    {
        await using var harness = await TestHarness.StartAsync();
        var workspace = await harness.SignInAsync();
        var session = workspace.Session;
        var database = await OpenDatabaseAsync();
        var payload = new QueuedCustomerCreateMutation
        {
            LocalCustomerId = -1,
            Request = new PosCustomerCreateRequest { BranchId = session.Branch.Id, Name = "Queued Customer", Phone = "+1 555 0199" }
        };
        // The entity type, a fresh GUID as the mutation's key and the operation name are stored
        // next to the payload, which is serialized with the Web defaults (camelCase property
        // names).
        await database.SaveQueuedSyncMutationAsync(session, "customer", Guid.NewGuid().ToString("D"), "customer.create", JsonSerializer.Serialize(payload, new JsonSerializerOptions(JsonSerializerDefaults.Web)));

        // The sync runs against the running server with the configuration taken from the signed-in
        // workspace.
        var result = await CreateSyncService(database).SyncApprovedOfflineWorkAsync(session, workspace.Configuration!);

        Assert.Empty(result.Errors);
        Assert.Equal(1, result.SyncedQueuedMutationsCount);
        // Once pushed, the mutation is marked synced, so it no longer appears in the pending list.
        Assert.Empty(await database.GetPendingSyncMutationsAsync(session));
    }

    public void Dispose()
    {
        // Pooled SQLite connections can keep the file open; clearing all pools first lets
        // File.Delete remove it.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_databasePath);
    }

    private async Task<SqliteLocalDatabaseService> OpenDatabaseAsync()
    {
        var database = new SqliteLocalDatabaseService(_databasePath);
        // Initialization is awaited before the instance is returned, so every caller gets a store
        // that is ready to use.
        await database.InitializeAsync();
        return database;
    }

    /// <summary>
    /// The sync service wired as App.CreateMainWindowViewModel wires it.
    /// </summary>
    private static WorkstationSyncService CreateSyncService(SqliteLocalDatabaseService database)
    {
        // A real HTTP client with a 30-second timeout, so the sync calls reach the running server.
        var apiClient = new ApiClient(new HttpClient { Timeout = TimeSpan.FromSeconds(30) });
        // The catalog and POS services share the same database instance as the sync service, so
        // the work they read is the mutation saved by the test.
        var catalog = new DesktopCatalogService(apiClient, database);
        var pos = new DesktopPosService(apiClient, database);
        return new WorkstationSyncService(
            pos,
            catalog,
            new DesktopSalesHistoryService(apiClient),
            new DesktopPurchaseService(apiClient),
            new DesktopSupplierService(apiClient),
            new DesktopExpenseService(apiClient),
            new DesktopPaymentService(apiClient),
            new DesktopTransferService(apiClient),
            database);
    }
}
