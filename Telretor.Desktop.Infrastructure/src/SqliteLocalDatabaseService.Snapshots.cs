/*
 * Stores server data as JSON snapshots in the local SQLite database and reads it back: the
 * signed-in session, device bootstrap payloads, per-branch lists and contexts, and per-channel
 * sync cursors. Every write is an INSERT ... ON CONFLICT DO UPDATE upsert, so each key holds one
 * row and a new save overwrites the old one. Keys start with a scope string from SessionScopeKey
 * (from a session) or NormalizeScopeKey (from a base URL and workspace slug), then add email,
 * device uuid, branch id, or branch id and channel. The eight branch-scoped Save/Get pairs differ
 * only by table name and payload type, and all go through SaveBranchSnapshotAsync and
 * GetBranchSnapshotAsync. Reads deserialize payload_json with the same SerializerOptions used when
 * writing.
 */
using System.Text.Json;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed partial class SqliteLocalDatabaseService : ILocalDatabaseService
{
    /// <summary>
    /// Keeps the latest session of each user per workspace scope, replacing the earlier one.
    /// </summary>
    public async Task SaveSessionSnapshotAsync(DesktopSession session, CancellationToken cancellationToken = default)
    {
        // Each method creates and opens its own connection. await using disposes it when the
        // method ends, whether it returns, throws or is cancelled.
        await using var connection = CreateConnection();
        await connection.OpenAsync(cancellationToken);
        // The conflict target is (base_url, email), so branch_id is only a stored column. If the
        // same user saves again on another branch in the same scope, the one row is overwritten
        // rather than a second row being added. The "O" format on a UTC time always ends in +00:00
        // with seven fractional digits.
        await ExecuteNonQueryAsync(
            connection,
            """
            INSERT INTO session_snapshot (base_url, email, branch_id, payload_json, saved_at)
            VALUES ($base_url, $email, $branch_id, $payload_json, $saved_at)
            ON CONFLICT(base_url, email) DO UPDATE SET
                branch_id = excluded.branch_id,
                payload_json = excluded.payload_json,
                saved_at = excluded.saved_at;
            """,
            cancellationToken,
            new Dictionary<string, object?>
            {
                ["$base_url"] = SessionScopeKey(session),
                ["$email"] = NormalizeEmail(session.User.Email),
                ["$branch_id"] = session.Branch.Id,
                ["$payload_json"] = JsonSerializer.Serialize(session, SerializerOptions),
                ["$saved_at"] = DateTimeOffset.UtcNow.ToString("O")
            });
    }

    /// <summary>
    /// Also records the time in app_meta as last_branch_snapshot_at, which the status reports as
    /// LastSnapshotAt.
    /// </summary>
    public async Task SaveBranchConfigurationAsync(
        DesktopSession session,
        BranchConfigEnvelope configuration,
        CancellationToken cancellationToken = default)
    {
        // SaveBranchSnapshotAsync returns the exact saved_at text it stored, so the meta entry and
        // the snapshot row carry the same timestamp.
        var savedAt = await SaveBranchSnapshotAsync("branch_configuration_snapshot", session, configuration, cancellationToken);
        // The meta write uses a second connection after the first has been disposed. If it fails,
        // the snapshot is already saved but last_branch_snapshot_at keeps its old value.
        await using var connection = CreateConnection();
        await connection.OpenAsync(cancellationToken);
        await UpsertMetaAsync(connection, "last_branch_snapshot_at", savedAt, cancellationToken);
    }

    /// <summary>
    /// Takes no session, so the scope comes from the explicit baseUrl and workspaceSlug through
    /// NormalizeScopeKey, the same path GetDeviceBootstrapAsync uses. One row is kept per scope and
    /// device.
    /// </summary>
    public async Task SaveDeviceBootstrapAsync(
        string baseUrl,
        string deviceUuid,
        DeviceBootstrapPayloadDto payload,
        string? workspaceSlug = null,
        CancellationToken cancellationToken = default)
    {
        await using var connection = CreateConnection();
        await connection.OpenAsync(cancellationToken);
        // Computed once so the snapshot row and last_device_bootstrap_at get identical text.
        var savedAt = DateTimeOffset.UtcNow.ToString("O");
        // device_uuid is trimmed here and in GetDeviceBootstrapAsync, so " abc " and "abc" address
        // the same row. A null deviceUuid throws at Trim before any SQL runs.
        await ExecuteNonQueryAsync(
            connection,
            """
            INSERT INTO device_bootstrap_snapshot (base_url, device_uuid, payload_json, saved_at)
            VALUES ($base_url, $device_uuid, $payload_json, $saved_at)
            ON CONFLICT(base_url, device_uuid) DO UPDATE SET
                payload_json = excluded.payload_json,
                saved_at = excluded.saved_at;
            """,
            cancellationToken,
            new Dictionary<string, object?>
            {
                ["$base_url"] = NormalizeScopeKey(baseUrl, workspaceSlug),
                ["$device_uuid"] = deviceUuid.Trim(),
                ["$payload_json"] = JsonSerializer.Serialize(payload, SerializerOptions),
                ["$saved_at"] = savedAt
            });
        // Runs on the same open connection, after the snapshot write. If that write throws, this
        // line is never reached and the meta time stays unchanged.
        await UpsertMetaAsync(connection, "last_device_bootstrap_at", savedAt, cancellationToken);
    }

    /// <summary>
    /// Finds the row only when baseUrl, workspaceSlug and deviceUuid normalize to the same keys
    /// they had when saved.
    /// </summary>
    public async Task<DeviceBootstrapPayloadDto?> GetDeviceBootstrapAsync(
        string baseUrl,
        string deviceUuid,
        string? workspaceSlug = null,
        CancellationToken cancellationToken = default)
    {
        await using var connection = CreateConnection();
        await connection.OpenAsync(cancellationToken);
        var payload = await ExecuteScalarStringAsync(
            connection,
            "SELECT payload_json FROM device_bootstrap_snapshot WHERE base_url = $base_url AND device_uuid = $device_uuid;",
            cancellationToken,
            new Dictionary<string, object?>
            {
                ["$base_url"] = NormalizeScopeKey(baseUrl, workspaceSlug),
                ["$device_uuid"] = deviceUuid.Trim()
            });
        // With no stored row the result is null. Otherwise the JSON is turned back into the DTO
        // with the options used to write it.
        return payload is null ? null : JsonSerializer.Deserialize<DeviceBootstrapPayloadDto>(payload, SerializerOptions);
    }

    /// <summary>
    /// In each wrapper pair, Save and Get name the same table and type. If they drifted apart,
    /// reads would miss the rows or fail to deserialize them.
    /// </summary>
    public Task SaveDashboardSnapshotAsync(DesktopSession session, DashboardSummaryEnvelope summary, CancellationToken cancellationToken = default)
        => SaveBranchSnapshotAsync("dashboard_snapshot", session, summary, cancellationToken);

    public Task<DashboardSummaryEnvelope?> GetDashboardSnapshotAsync(DesktopSession session, int? branchId = null, CancellationToken cancellationToken = default)
        => GetBranchSnapshotAsync<DashboardSummaryEnvelope>("dashboard_snapshot", session, branchId, cancellationToken);

    /// <summary>
    /// Stored in its own table, so saving a POS context leaves the dashboard or catalog snapshot of
    /// the same branch untouched.
    /// </summary>
    public Task SavePosContextSnapshotAsync(DesktopSession session, PosContextEnvelope context, CancellationToken cancellationToken = default)
        => SaveBranchSnapshotAsync("pos_context_snapshot", session, context, cancellationToken);

    public Task<PosContextEnvelope?> GetPosContextSnapshotAsync(DesktopSession session, int? branchId = null, CancellationToken cancellationToken = default)
        => GetBranchSnapshotAsync<PosContextEnvelope>("pos_context_snapshot", session, branchId, cancellationToken);

    public Task SaveCatalogContextSnapshotAsync(DesktopSession session, CatalogContextEnvelope context, CancellationToken cancellationToken = default)
        => SaveBranchSnapshotAsync("catalog_context_snapshot", session, context, cancellationToken);

    public Task<CatalogContextEnvelope?> GetCatalogContextSnapshotAsync(DesktopSession session, int? branchId = null, CancellationToken cancellationToken = default)
        => GetBranchSnapshotAsync<CatalogContextEnvelope>("catalog_context_snapshot", session, branchId, cancellationToken);

    public Task SaveSupplierSnapshotAsync(DesktopSession session, SupplierListEnvelope suppliers, CancellationToken cancellationToken = default)
        => SaveBranchSnapshotAsync("supplier_snapshot", session, suppliers, cancellationToken);

    public Task<SupplierListEnvelope?> GetSupplierSnapshotAsync(DesktopSession session, int? branchId = null, CancellationToken cancellationToken = default)
        => GetBranchSnapshotAsync<SupplierListEnvelope>("supplier_snapshot", session, branchId, cancellationToken);

    public Task SavePurchaseSnapshotAsync(DesktopSession session, PurchaseListEnvelope purchases, CancellationToken cancellationToken = default)
        => SaveBranchSnapshotAsync("purchase_snapshot", session, purchases, cancellationToken);

    public Task<PurchaseListEnvelope?> GetPurchaseSnapshotAsync(DesktopSession session, int? branchId = null, CancellationToken cancellationToken = default)
        => GetBranchSnapshotAsync<PurchaseListEnvelope>("purchase_snapshot", session, branchId, cancellationToken);

    public Task SaveExpenseSnapshotAsync(DesktopSession session, ExpenseListEnvelope expenses, CancellationToken cancellationToken = default)
        => SaveBranchSnapshotAsync("expense_snapshot", session, expenses, cancellationToken);

    public Task<ExpenseListEnvelope?> GetExpenseSnapshotAsync(DesktopSession session, int? branchId = null, CancellationToken cancellationToken = default)
        => GetBranchSnapshotAsync<ExpenseListEnvelope>("expense_snapshot", session, branchId, cancellationToken);

    public Task SavePaymentSnapshotAsync(DesktopSession session, PaymentListEnvelope payments, CancellationToken cancellationToken = default)
        => SaveBranchSnapshotAsync("payment_snapshot", session, payments, cancellationToken);

    public Task<PaymentListEnvelope?> GetPaymentSnapshotAsync(DesktopSession session, int? branchId = null, CancellationToken cancellationToken = default)
        => GetBranchSnapshotAsync<PaymentListEnvelope>("payment_snapshot", session, branchId, cancellationToken);

    /// <summary>
    /// Transfers follow the same one-row-per-scope-and-branch rule as the other lists.
    /// </summary>
    public Task SaveTransferSnapshotAsync(DesktopSession session, TransferListEnvelope transfers, CancellationToken cancellationToken = default)
        => SaveBranchSnapshotAsync("transfer_snapshot", session, transfers, cancellationToken);

    public Task<TransferListEnvelope?> GetTransferSnapshotAsync(DesktopSession session, int? branchId = null, CancellationToken cancellationToken = default)
        => GetBranchSnapshotAsync<TransferListEnvelope>("transfer_snapshot", session, branchId, cancellationToken);

    /// <summary>
    /// Cursors belong to the session's workspace scope and branch, like the snapshots they page.
    /// </summary>
    public async Task<string?> GetSyncCursorAsync(DesktopSession session, string channel, CancellationToken cancellationToken = default)
    {
        // Returns cursor_at exactly as SaveSyncCursorAsync wrote it, as text, so the caller parses
        // it if it needs a DateTimeOffset.
        await using var connection = CreateConnection();
        await connection.OpenAsync(cancellationToken);
        return await ExecuteScalarStringAsync(
            connection,
            "SELECT cursor_at FROM sync_channel_cursor WHERE base_url = $base_url AND branch_id = $branch_id AND channel = $channel;",
            cancellationToken,
            CursorParameters(session, channel));
    }

    /// <summary>
    /// Upserts the cursor for the session's scope, branch and channel. It is cleared only through
    /// ClearSyncCursorAsync.
    /// </summary>
    public async Task SaveSyncCursorAsync(DesktopSession session, string channel, DateTimeOffset cursorAt, CancellationToken cancellationToken = default)
    {
        // CursorParameters builds a new dictionary on each call, so the two extra keys added here
        // do not leak into other calls.
        var parameters = CursorParameters(session, channel);
        // Converting to UTC first keeps every row in one offset. For example, 10:00+02:00 is
        // stored as 08:00:00.0000000+00:00, so comparing the text gives the same order as
        // comparing the times.
        parameters["$cursor_at"] = cursorAt.ToUniversalTime().ToString("O");
        // updated_at records when the row was written, separately from the cursor position itself.
        parameters["$updated_at"] = DateTimeOffset.UtcNow.ToString("O");

        await using var connection = CreateConnection();
        await connection.OpenAsync(cancellationToken);
        // The conflict target (base_url, branch_id, channel) allows one cursor per channel per
        // branch. Saving an older cursorAt still overwrites a newer one.
        await ExecuteNonQueryAsync(
            connection,
            """
            INSERT INTO sync_channel_cursor (base_url, branch_id, channel, cursor_at, updated_at)
            VALUES ($base_url, $branch_id, $channel, $cursor_at, $updated_at)
            ON CONFLICT(base_url, branch_id, channel) DO UPDATE SET
                cursor_at = excluded.cursor_at,
                updated_at = excluded.updated_at;
            """,
            cancellationToken,
            parameters);
    }

    /// <summary>
    /// Deletes the row rather than blanking it, so a later GetSyncCursorAsync finds no cursor for
    /// this channel.
    /// </summary>
    public async Task ClearSyncCursorAsync(DesktopSession session, string channel, CancellationToken cancellationToken = default)
    {
        await using var connection = CreateConnection();
        await connection.OpenAsync(cancellationToken);
        await ExecuteNonQueryAsync(
            connection,
            "DELETE FROM sync_channel_cursor WHERE base_url = $base_url AND branch_id = $branch_id AND channel = $channel;",
            cancellationToken,
            CursorParameters(session, channel));
    }

    /// <summary>
    /// Shared by get, save and clear so all three match on the same three keys. The channel is
    /// trimmed, so "sales " and "sales" are one cursor.
    /// </summary>
    private static Dictionary<string, object?> CursorParameters(DesktopSession session, string channel)
        => new()
        {
            ["$base_url"] = SessionScopeKey(session),
            ["$branch_id"] = session.Branch.Id,
            ["$channel"] = channel.Trim()
        };

    /// <summary>
    /// Stores the payload as the one snapshot of its table for the session's scope and branch and
    /// returns the save time. The table name is always one of SnapshotTables, never user input.
    /// </summary>
    private async Task<string> SaveBranchSnapshotAsync<T>(string table, DesktopSession session, T payload, CancellationToken cancellationToken)
    {
        // Taken before the connection opens and returned to the caller, so the caller can reuse
        // the same timestamp elsewhere.
        var savedAt = DateTimeOffset.UtcNow.ToString("O");
        await using var connection = CreateConnection();
        await connection.OpenAsync(cancellationToken);
        // The table name is spliced into the SQL text because SQL parameters can only carry
        // values; all values still go in as parameters. The conflict target (base_url, branch_id)
        // keeps one row per scope and branch in each table.
        await ExecuteNonQueryAsync(
            connection,
            $"""
            INSERT INTO {table} (base_url, branch_id, payload_json, saved_at)
            VALUES ($base_url, $branch_id, $payload_json, $saved_at)
            ON CONFLICT(base_url, branch_id) DO UPDATE SET
                payload_json = excluded.payload_json,
                saved_at = excluded.saved_at;
            """,
            cancellationToken,
            new Dictionary<string, object?>
            {
                ["$base_url"] = SessionScopeKey(session),
                ["$branch_id"] = session.Branch.Id,
                ["$payload_json"] = JsonSerializer.Serialize(payload, SerializerOptions),
                ["$saved_at"] = savedAt
            });
        // Returns the ISO text as stored, not a DateTimeOffset.
        return savedAt;
    }

    /// <summary>
    /// A null branchId reads the session's own branch. Null when nothing was saved.
    /// </summary>
    private async Task<T?> GetBranchSnapshotAsync<T>(string table, DesktopSession session, int? branchId, CancellationToken cancellationToken)
        where T : class
    {
        // The scope always comes from the session, so an explicit branchId can only reach branches
        // under the same scope key.
        await using var connection = CreateConnection();
        await connection.OpenAsync(cancellationToken);
        // With branchId 7 and the session on branch 3, this reads branch 7's row; with branchId
        // null it reads branch 3's row.
        var payload = await ExecuteScalarStringAsync(
            connection,
            $"SELECT payload_json FROM {table} WHERE base_url = $base_url AND branch_id = $branch_id;",
            cancellationToken,
            new Dictionary<string, object?>
            {
                ["$base_url"] = SessionScopeKey(session),
                ["$branch_id"] = branchId ?? session.Branch.Id
            });
        // A stored JSON literal null also deserializes to null, so a null result does not prove
        // the row is missing.
        return payload is null ? null : JsonSerializer.Deserialize<T>(payload, SerializerOptions);
    }
}
