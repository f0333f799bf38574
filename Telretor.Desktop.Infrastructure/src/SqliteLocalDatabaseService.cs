/*
 * Reports the state of the local SQLite database and stores a hosted configuration snapshot
 * together with its module list. GetStatusAsync returns an uninitialized status when the database
 * file is absent. Otherwise it opens one connection and gathers counts, the sync cursor and
 * timestamps through the scalar helpers. SaveHostedConfigurationAsync upserts a snapshot row for a
 * scope key, replaces that scope's module rows and records the save time in app_meta. Both methods
 * build their connections from _databasePath through CreateConnection.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;
using Microsoft.Data.Sqlite;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed partial class SqliteLocalDatabaseService : ILocalDatabaseService
{
    public async Task<LocalDatabaseStatus> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        // A missing file is reported with only the path and IsInitialized false, and no connection
        // is created.
        if (!File.Exists(_databasePath))
        {
            return new LocalDatabaseStatus
            {
                DatabasePath = _databasePath,
                IsInitialized = false
            };
        }

        await using var connection = CreateConnection();
        await connection.OpenAsync(cancellationToken);

        var schemaVersion = await ExecuteScalarIntAsync(
            connection,
            "SELECT COALESCE(value, '0') FROM app_meta WHERE key = 'schema_version';",
            cancellationToken);

        // The pending total adds queued sync items to pending offline sales. For example, 3
        // pending queue rows and 2 pending sales give a PendingQueueCount of 5.
        var syncPending = await ExecuteScalarIntAsync(
            connection,
            "SELECT COUNT(*) FROM sync_queue WHERE status = 'pending';",
            cancellationToken);

        // The offline_sale table is queried only when dbHasPendingOfflineSaleTable reports it.
        // Otherwise the sales part contributes 0 to the total.
        var salesPending = dbHasPendingOfflineSaleTable()
            ? await ExecuteScalarIntAsync(connection, "SELECT COUNT(*) FROM offline_sale WHERE status = 'pending';", cancellationToken)
            : 0;

        var status = new LocalDatabaseStatus
        {
            DatabasePath = _databasePath,
            IsInitialized = true,
            SchemaVersion = schemaVersion,
            PendingQueueCount = syncPending + salesPending,
            LastSequence = await ExecuteScalarLongAsync(
                connection,
                "SELECT COALESCE(last_sequence, 0) FROM sync_cursor WHERE id = 1;",
                cancellationToken),
            LastSnapshotAt = ParseDate(await ExecuteScalarStringAsync(
                connection,
                "SELECT value FROM app_meta WHERE key = 'last_branch_snapshot_at';",
                cancellationToken)),
            CachedOfflineUsers = await ExecuteScalarIntAsync(
                connection,
                "SELECT COUNT(*) FROM offline_user_auth_cache WHERE expires_at >= $now;",
                cancellationToken,
                new Dictionary<string, object?>
                {
                    ["$now"] = DateTimeOffset.UtcNow.ToString("O")
                }),
            LastOfflineAuthAt = ParseDate(await ExecuteScalarStringAsync(
                connection,
                "SELECT value FROM app_meta WHERE key = 'last_offline_auth_at';",
                cancellationToken)),
            LastBootstrapAt = ParseDate(await ExecuteScalarStringAsync(
                connection,
                "SELECT value FROM app_meta WHERE key = 'last_device_bootstrap_at';",
                cancellationToken)),
            ReceiptArchiveCount = dbHasReceiptArchiveTable()
                ? await ExecuteScalarIntAsync(
                    connection,
                    "SELECT COUNT(*) FROM receipt_archive;",
                    cancellationToken)
                : 0,
        };

        return status;
    }

    public async Task SaveHostedConfigurationAsync(
        string baseUrl,
        PublicConfigEnvelope configuration,
        string? workspaceSlug = null,
        CancellationToken cancellationToken = default)
    {
        await using var connection = CreateConnection();
        await connection.OpenAsync(cancellationToken);

        // The combined key from the base URL and workspace slug is stored in the base_url column.
        // That column is the conflict target, so each scope key keeps a single snapshot row.
        var scopeKey = NormalizeScopeKey(baseUrl, workspaceSlug);
        // One timestamp is shared by the snapshot row, every module row and the meta entry, so all
        // three carry the same save time.
        var savedAt = DateTimeOffset.UtcNow.ToString("O");
        var payload = JsonSerializer.Serialize(configuration, SerializerOptions);

        await using (var snapshotCommand = connection.CreateCommand())
        {
            snapshotCommand.CommandText = """
                INSERT INTO hosted_configuration_snapshot (base_url, app_name, company_name, payload_json, saved_at)
                VALUES ($base_url, $app_name, $company_name, $payload_json, $saved_at)
                ON CONFLICT(base_url) DO UPDATE SET
                    app_name = excluded.app_name,
                    company_name = excluded.company_name,
                    payload_json = excluded.payload_json,
                    saved_at = excluded.saved_at;
                """;

            snapshotCommand.Parameters.AddWithValue("$base_url", scopeKey);
            // A null app or company name is written as SQL NULL. The full configuration is always
            // kept in payload_json.
            snapshotCommand.Parameters.AddWithValue("$app_name", (object?)configuration.Instance.AppName ?? DBNull.Value);
            snapshotCommand.Parameters.AddWithValue("$company_name", (object?)configuration.Branding.CompanyName ?? DBNull.Value);
            snapshotCommand.Parameters.AddWithValue("$payload_json", payload);
            snapshotCommand.Parameters.AddWithValue("$saved_at", savedAt);
            await snapshotCommand.ExecuteNonQueryAsync(cancellationToken);
        }

        // The scope's existing module rows are deleted first, so modules absent from the new
        // configuration do not remain from an earlier save.
        await using (var deleteModulesCommand = connection.CreateCommand())
        {
            deleteModulesCommand.CommandText = """
                DELETE FROM module_manifest_snapshot WHERE base_url = $base_url;
                """;
            deleteModulesCommand.Parameters.AddWithValue("$base_url", scopeKey);
            await deleteModulesCommand.ExecuteNonQueryAsync(cancellationToken);
        }

        for (var index = 0; index < configuration.Modules.Count; index++)
        {
            var module = configuration.Modules[index];
            // A new command is created for each module and disposed at the end of its iteration.
            await using var moduleCommand = connection.CreateCommand();
            moduleCommand.CommandText = """
                INSERT INTO module_manifest_snapshot (base_url, module_key, title, group_name, description, sort_order, saved_at)
                VALUES ($base_url, $module_key, $title, $group_name, $description, $sort_order, $saved_at);
                """;

            moduleCommand.Parameters.AddWithValue("$base_url", scopeKey);
            moduleCommand.Parameters.AddWithValue("$module_key", module.Key);
            moduleCommand.Parameters.AddWithValue("$title", module.Title);
            moduleCommand.Parameters.AddWithValue("$group_name", module.Group);
            moduleCommand.Parameters.AddWithValue("$description", module.Description);
            // The list position becomes sort_order, which keeps the configuration's order. For
            // example, the third module is stored with sort_order 2.
            moduleCommand.Parameters.AddWithValue("$sort_order", index);
            moduleCommand.Parameters.AddWithValue("$saved_at", savedAt);
            await moduleCommand.ExecuteNonQueryAsync(cancellationToken);
        }

        // The same savedAt value is recorded as the time of the last hosted configuration save.
        await UpsertMetaAsync(connection, "last_hosted_configuration_at", savedAt, cancellationToken);
    }
}
