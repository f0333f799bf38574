/*
 * Sets up the workstation's local SQLite file and provides the shared helpers for reaching it.
 * InitializeAsync resolves the file's folder and creates it. It then runs the fixed SchemaSql
 * script, adds one table for each name in SnapshotTables and records the schema version in
 * app_meta. The scalar and non-query helpers run against a connection the caller has already
 * opened, while HasTable opens its own. Base URLs, workspace slugs and emails are trimmed and
 * lower-cased before they become keys, so different spellings land on one row. Timestamps are
 * written as round-trip "O" text in UTC.
 */
using System.Globalization;
using System.Text.Json;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Services;
using Microsoft.Data.Sqlite;

namespace Telretor.Desktop.Infrastructure.Services;

/// <summary>
/// Local SQLite store of the workstation: hosted configuration, per-branch JSON snapshots, sync
/// cursors, the offline login cache and the offline work waiting to upload. The file lives in the
/// user's application data folder beside the settings unless a path is given.
/// </summary>
public sealed partial class SqliteLocalDatabaseService : ILocalDatabaseService
{
    /// <summary>
    /// Written to app_meta under "schema_version" as invariant text ("1") each time InitializeAsync
    /// runs.
    /// </summary>
    private const int CurrentSchemaVersion = 1;

    /// <summary>
    /// The Web defaults use camelCase property names and read property names without regard to
    /// case.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);

    private readonly string _databasePath;

    public SqliteLocalDatabaseService(string? databasePath = null)
    {
        // A null, empty or blank argument falls back to
        // ApplicationData\Telretor\Desktop\telretor-desktop.db. Any other value is kept as given,
        // so a relative path resolves against the process's current directory.
        _databasePath = string.IsNullOrWhiteSpace(databasePath)
            ? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Telretor",
                "Desktop",
                "telretor-desktop.db")
            : databasePath;
    }

    /// <summary>
    /// Creates the folder, every table that is missing and the single sync_cursor row, records the
    /// schema version, then reports the status of the fresh database.
    /// </summary>
    public async Task<LocalDatabaseStatus> InitializeAsync(CancellationToken cancellationToken = default)
    {
        // GetFullPath makes a bare file name still yield a folder. A null or empty result, as for
        // a root path, means there is nothing to create.
        var directory = Path.GetDirectoryName(Path.GetFullPath(_databasePath));
        if (!string.IsNullOrEmpty(directory))
        {
            // Creates any missing parent folders and does nothing when the folder already exists.
            // SQLite can create the file but not its folder.
            Directory.CreateDirectory(directory);
        }

        // The connection is disposed before GetStatusAsync runs, so the status is read only after
        // every table exists.
        await using (var connection = CreateConnection())
        {
            await connection.OpenAsync(cancellationToken);
            await using (var command = connection.CreateCommand())
            {
                // Microsoft.Data.Sqlite runs every statement in CommandText in order. Because of
                // IF NOT EXISTS and INSERT OR IGNORE, rerunning keeps existing tables, their rows
                // and sync_cursor row 1.
                command.CommandText = SchemaSql;
                await command.ExecuteNonQueryAsync(cancellationToken);
            }

            // Table names cannot be bound as parameters, so they are interpolated; they come only
            // from the constant SnapshotTables array. The key (base_url, branch_id) allows one row
            // per scope and branch in each table.
            foreach (var table in SnapshotTables)
            {
                await using var command = connection.CreateCommand();
                command.CommandText = $"""
                    CREATE TABLE IF NOT EXISTS {table} (
                        base_url TEXT NOT NULL,
                        branch_id INTEGER NOT NULL,
                        payload_json TEXT NOT NULL,
                        saved_at TEXT NOT NULL,
                        PRIMARY KEY (base_url, branch_id)
                    );
                    """;
                await command.ExecuteNonQueryAsync(cancellationToken);
            }

            // Upserts, so a repeated initialization overwrites the value and refreshes updated_at
            // rather than failing on the existing key.
            await UpsertMetaAsync(connection, "schema_version", CurrentSchemaVersion.ToString(CultureInfo.InvariantCulture), cancellationToken);
        }

        return await GetStatusAsync(cancellationToken);
    }

    /// <summary>
    /// Tables of per-branch JSON snapshots, all of one shape: the latest payload for a workspace
    /// scope and branch.
    /// </summary>
    private static readonly string[] SnapshotTables =
    [
        "branch_configuration_snapshot",
        "dashboard_snapshot",
        "pos_context_snapshot",
        "catalog_context_snapshot",
        "supplier_snapshot",
        "purchase_snapshot",
        "expense_snapshot",
        "payment_snapshot",
        "transfer_snapshot"
    ];

    /// <summary>
    /// CREATE TABLE IF NOT EXISTS never alters a table that already exists, so a column added here
    /// will not reach databases created earlier. module_manifest_snapshot has no primary key and
    /// may hold many rows per base_url, found through its index. session_snapshot and
    /// offline_user_auth_cache are keyed by (base_url, email), so each user keeps one row per
    /// server whatever the branch.
    /// </summary>
    private const string SchemaSql = """
        CREATE TABLE IF NOT EXISTS app_meta (
            key TEXT PRIMARY KEY,
            value TEXT,
            updated_at TEXT NOT NULL
        );
        CREATE TABLE IF NOT EXISTS sync_cursor (
            id INTEGER PRIMARY KEY,
            last_sequence INTEGER NOT NULL DEFAULT 0,
            updated_at TEXT
        );
        INSERT OR IGNORE INTO sync_cursor (id, last_sequence) VALUES (1, 0);
        CREATE TABLE IF NOT EXISTS sync_channel_cursor (
            base_url TEXT NOT NULL,
            branch_id INTEGER NOT NULL,
            channel TEXT NOT NULL,
            cursor_at TEXT NOT NULL,
            updated_at TEXT NOT NULL,
            PRIMARY KEY (base_url, branch_id, channel)
        );
        CREATE TABLE IF NOT EXISTS hosted_configuration_snapshot (
            base_url TEXT PRIMARY KEY,
            app_name TEXT,
            company_name TEXT,
            payload_json TEXT NOT NULL,
            saved_at TEXT NOT NULL
        );
        CREATE TABLE IF NOT EXISTS module_manifest_snapshot (
            base_url TEXT NOT NULL,
            module_key TEXT,
            title TEXT,
            group_name TEXT,
            description TEXT,
            sort_order INTEGER NOT NULL,
            saved_at TEXT NOT NULL
        );
        CREATE INDEX IF NOT EXISTS ix_module_manifest_snapshot_base_url ON module_manifest_snapshot (base_url);
        CREATE TABLE IF NOT EXISTS device_bootstrap_snapshot (
            base_url TEXT NOT NULL,
            device_uuid TEXT NOT NULL,
            payload_json TEXT NOT NULL,
            saved_at TEXT NOT NULL,
            PRIMARY KEY (base_url, device_uuid)
        );
        CREATE TABLE IF NOT EXISTS session_snapshot (
            base_url TEXT NOT NULL,
            email TEXT NOT NULL,
            branch_id INTEGER NOT NULL,
            payload_json TEXT NOT NULL,
            saved_at TEXT NOT NULL,
            PRIMARY KEY (base_url, email)
        );
        CREATE TABLE IF NOT EXISTS offline_user_auth_cache (
            base_url TEXT NOT NULL,
            server_url TEXT NOT NULL,
            workspace_slug TEXT NOT NULL,
            email TEXT NOT NULL,
            password_salt TEXT NOT NULL,
            password_hash TEXT NOT NULL,
            hash_iterations INTEGER NOT NULL,
            session_json TEXT NOT NULL,
            configuration_json TEXT NOT NULL,
            cached_at TEXT NOT NULL,
            expires_at TEXT NOT NULL,
            PRIMARY KEY (base_url, email)
        );
        CREATE TABLE IF NOT EXISTS offline_sale (
            sale_uuid TEXT PRIMARY KEY,
            queue_uuid TEXT,
            base_url TEXT NOT NULL,
            email TEXT NOT NULL,
            branch_id INTEGER NOT NULL,
            customer_id INTEGER,
            customer_name TEXT,
            payment_method TEXT,
            payment_status TEXT,
            total_amount NUMERIC NOT NULL DEFAULT 0,
            paid_amount NUMERIC NOT NULL DEFAULT 0,
            change_amount NUMERIC NOT NULL DEFAULT 0,
            item_count INTEGER NOT NULL DEFAULT 0,
            local_reference TEXT,
            request_json TEXT NOT NULL,
            status TEXT NOT NULL,
            server_sale_id INTEGER,
            server_invoice_number TEXT,
            created_at TEXT NOT NULL,
            updated_at TEXT NOT NULL
        );
        CREATE TABLE IF NOT EXISTS offline_sale_line (
            sale_uuid TEXT NOT NULL,
            line_no INTEGER NOT NULL,
            product_id INTEGER,
            product_unit_id INTEGER,
            quantity NUMERIC,
            payload_json TEXT NOT NULL,
            PRIMARY KEY (sale_uuid, line_no)
        );
        CREATE TABLE IF NOT EXISTS held_sale_snapshot (
            held_uuid TEXT PRIMARY KEY,
            base_url TEXT NOT NULL,
            email TEXT NOT NULL,
            branch_id INTEGER NOT NULL,
            payload_json TEXT NOT NULL,
            saved_at TEXT NOT NULL
        );
        CREATE TABLE IF NOT EXISTS sync_queue (
            entity_uuid TEXT PRIMARY KEY,
            base_url TEXT NOT NULL,
            email TEXT NOT NULL,
            branch_id INTEGER NOT NULL,
            entity_type TEXT NOT NULL,
            operation TEXT NOT NULL,
            payload_json TEXT NOT NULL,
            status TEXT NOT NULL,
            created_at TEXT NOT NULL,
            updated_at TEXT NOT NULL
        );
        CREATE TABLE IF NOT EXISTS receipt_archive (
            receipt_key TEXT PRIMARY KEY,
            base_url TEXT NOT NULL,
            branch_id INTEGER NOT NULL,
            payload_json TEXT NOT NULL,
            archived_at TEXT NOT NULL
        );
        CREATE TABLE IF NOT EXISTS printer_profile (
            base_url TEXT NOT NULL,
            email TEXT NOT NULL,
            payload_json TEXT NOT NULL,
            saved_at TEXT NOT NULL,
            PRIMARY KEY (base_url, email)
        );
        """;

    /// <summary>
    /// Every call returns a new, unopened connection that the caller opens and disposes.
    /// ReadWriteCreate creates the file when it is missing instead of failing.
    /// </summary>
    private SqliteConnection CreateConnection()
        => new(new SqliteConnectionStringBuilder
        {
            DataSource = _databasePath,
            Mode = SqliteOpenMode.ReadWriteCreate
        }.ToString());

    /// <summary>
    /// Base URLs are compared without case, surrounding blanks or trailing slashes, so
    /// "https://Shop.example.com/" and "https://shop.example.com" are the same server.
    /// </summary>
    private static string NormalizeBaseUrl(string? baseUrl)
        => (baseUrl ?? string.Empty).Trim().TrimEnd('/').ToLowerInvariant();

    /// <summary>
    /// One key for a server and workspace: the normalized base URL, then "#" and the lower-case
    /// workspace slug when there is one.
    /// </summary>
    private static string NormalizeScopeKey(string? baseUrl, string? workspaceSlug)
    {
        // A null base URL becomes an empty string, so the key is never null.
        var url = NormalizeBaseUrl(baseUrl);
        return string.IsNullOrWhiteSpace(workspaceSlug) ? url : url + "#" + workspaceSlug.Trim().ToLowerInvariant();
    }

    private static string NormalizeEmail(string? email)
        => (email ?? string.Empty).Trim().ToLowerInvariant();

    /// <summary>
    /// Combines the session's BaseUrl and WorkspaceSlug into the same key that NormalizeScopeKey
    /// builds for explicit arguments.
    /// </summary>
    private static string SessionScopeKey(DesktopSession session)
        => NormalizeScopeKey(session.BaseUrl, session.WorkspaceSlug);

    /// <summary>
    /// Reads round-trip ("O") timestamps; blank or unreadable text gives null.
    /// </summary>
    private static DateTimeOffset? ParseDate(string? value)
        => DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed)
            ? parsed
            : null;

    /// <summary>
    /// A null parameters dictionary means no parameters. The command is disposed when the method
    /// returns, so only the scalar value leaves it.
    /// </summary>
    private static async Task<object?> ExecuteScalarAsync(
        SqliteConnection connection,
        string sql,
        CancellationToken cancellationToken,
        IReadOnlyDictionary<string, object?>? parameters)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        // A null value is bound as DBNull.Value, so SQLite receives NULL rather than a missing
        // parameter.
        foreach (var parameter in parameters ?? new Dictionary<string, object?>())
        {
            command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
        }

        var result = await command.ExecuteScalarAsync(cancellationToken);
        // Both a SQL NULL in the first column and a query with no rows come back as C# null. This
        // lets the typed wrappers substitute their defaults with ??.
        return result is DBNull ? null : result;
    }

    /// <summary>
    /// No row and a NULL value both read as 0; text such as '3' is converted.
    /// </summary>
    private static async Task<int> ExecuteScalarIntAsync(
        SqliteConnection connection,
        string sql,
        CancellationToken cancellationToken,
        IReadOnlyDictionary<string, object?>? parameters = null)
        => Convert.ToInt32(await ExecuteScalarAsync(connection, sql, cancellationToken, parameters) ?? 0, CultureInfo.InvariantCulture);

    /// <summary>
    /// SQLite returns integers as Int64, which converts directly. No row or NULL gives 0, and text
    /// that is not numeric makes Convert throw.
    /// </summary>
    private static async Task<long> ExecuteScalarLongAsync(
        SqliteConnection connection,
        string sql,
        CancellationToken cancellationToken,
        IReadOnlyDictionary<string, object?>? parameters = null)
        => Convert.ToInt64(await ExecuteScalarAsync(connection, sql, cancellationToken, parameters) ?? 0L, CultureInfo.InvariantCulture);

    /// <summary>
    /// No row or NULL gives null. Other values go through invariant conversion, so a stored 3.5
    /// reads as "3.5" whatever the user's culture.
    /// </summary>
    private static async Task<string?> ExecuteScalarStringAsync(
        SqliteConnection connection,
        string sql,
        CancellationToken cancellationToken,
        IReadOnlyDictionary<string, object?>? parameters = null)
        => await ExecuteScalarAsync(connection, sql, cancellationToken, parameters) is { } value
            ? Convert.ToString(value, CultureInfo.InvariantCulture)
            : null;

    /// <summary>
    /// Unlike ExecuteScalarAsync, this requires a non-null dictionary; pass an empty one for
    /// statements without parameters. Null values are bound as SQL NULL.
    /// </summary>
    private static async Task ExecuteNonQueryAsync(
        SqliteConnection connection,
        string sql,
        CancellationToken cancellationToken,
        IReadOnlyDictionary<string, object?> parameters)
    {
        // The affected-row count is discarded, so a statement that matches nothing completes
        // silently.
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var parameter in parameters)
        {
            command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
        }

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// ON CONFLICT(key) relies on key being app_meta's primary key. An existing key has its value
    /// replaced and updated_at stamped with the current UTC time, and a new key is inserted.
    /// </summary>
    private static Task UpsertMetaAsync(SqliteConnection connection, string key, string value, CancellationToken cancellationToken)
        => ExecuteNonQueryAsync(
            connection,
            """
            INSERT INTO app_meta (key, value, updated_at) VALUES ($key, $value, $updated_at)
            ON CONFLICT(key) DO UPDATE SET value = excluded.value, updated_at = excluded.updated_at;
            """,
            cancellationToken,
            new Dictionary<string, object?>
            {
                ["$key"] = key,
                ["$value"] = value,
                ["$updated_at"] = DateTimeOffset.UtcNow.ToString("O")
            });

    /// <summary>
    /// Reports whether offline_sale exists in the file, using the same table check as HasTable.
    /// </summary>
    private bool dbHasPendingOfflineSaleTable() => HasTable("offline_sale");

    /// <summary>
    /// Reports whether receipt_archive exists, with the same check on a new connection.
    /// </summary>
    private bool dbHasReceiptArchiveTable() => HasTable("receipt_archive");

    /// <summary>
    /// Synchronous and independent of any connection the caller holds: each call opens and disposes
    /// its own connection. Because the mode is ReadWriteCreate, checking a path with no file yet
    /// creates an empty database and reports false.
    /// </summary>
    private bool HasTable(string tableName)
    {
        using var connection = CreateConnection();
        connection.Open();
        using var command = connection.CreateCommand();
        // The name is bound as a parameter and compared exactly. Only rows of type 'table' count,
        // so an index or view with that name gives 0.
        command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = $name;";
        command.Parameters.AddWithValue("$name", tableName);
        return Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
    }
}
