/*
 * Opens or creates a SQLite file, switches it to WAL journaling with foreign keys enforced, and
 * creates the tables if they are missing. Every method then runs short parameterized commands on
 * the one connection held for the object's lifetime. Settings are upserts where the last write
 * wins, and stats are upserts that add to the stored value. A history row must be inserted first,
 * because its returned id is the parent key that InsertOperations attaches audit rows to. Dispose
 * closes the shared connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace LormeZo.Core.Data;

/// <summary>
/// The persistence layer: a SQLite file in per-user app data. Holds settings as a key/value map,
/// the counters behind the lifetime stats, the cleaning history and a per-item audit log.
/// </summary>
public sealed class LormeZoDatabase : IDisposable
{
    public const int SchemaVersion = 1;

    public static string DefaultDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "CalviRa", "PCOptimizer");

    public static string DefaultPath => Path.Combine(DefaultDirectory, "lormezo.db");

    private readonly SqliteConnection _connection;

    public LormeZoDatabase(string? path = null)
    {
        // A null path falls back to the per-user default. The folder is created first because
        // ReadWriteCreate makes the file but not missing parent folders.
        path ??= DefaultPath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Shared,
        };
        _connection = new SqliteConnection(builder.ToString());
        _connection.Open();
        // WAL mode is stored in the file itself, so commits go to the -wal side file until they
        // are checkpointed.
        Execute("PRAGMA journal_mode=WAL;");
        // Foreign-key enforcement is per connection in SQLite, so it is set on each open; without
        // it the history_id reference and ON DELETE CASCADE are not enforced.
        Execute("PRAGMA foreign_keys=ON;");
        CreateSchema();
    }

    private void CreateSchema()
    {
        // IF NOT EXISTS lets this run on every open without error. Deleting a history row also
        // removes its operation_log rows through the cascade, and the index supports lookups by
        // history_id.
        Execute(@"
CREATE TABLE IF NOT EXISTS settings (
    key   TEXT PRIMARY KEY,
    value TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS stats (
    key   TEXT PRIMARY KEY,
    value INTEGER NOT NULL
);
CREATE TABLE IF NOT EXISTS history (
    id          INTEGER PRIMARY KEY AUTOINCREMENT,
    started_utc TEXT    NOT NULL,
    operation   TEXT    NOT NULL,
    bytes_freed INTEGER NOT NULL,
    items       INTEGER NOT NULL,
    skipped     INTEGER NOT NULL DEFAULT 0,
    recycled    INTEGER NOT NULL DEFAULT 1
);
CREATE TABLE IF NOT EXISTS operation_log (
    id         INTEGER PRIMARY KEY AUTOINCREMENT,
    history_id INTEGER NOT NULL REFERENCES history(id) ON DELETE CASCADE,
    rule_id    TEXT    NOT NULL,
    path       TEXT    NOT NULL,
    bytes      INTEGER NOT NULL,
    outcome    TEXT    NOT NULL
);
CREATE INDEX IF NOT EXISTS ix_operation_log_history ON operation_log(history_id);");
        Execute($"PRAGMA user_version = {SchemaVersion};");
    }

    /// <summary>
    /// Takes no parameters, so the SQL text runs exactly as given.
    /// </summary>
    public void Execute(string sql)
    {
        using var command = _connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    // --- settings ----------------------------------------------------------

    public string? GetSetting(string key)
    {
        using var command = _connection.CreateCommand();
        command.CommandText = "SELECT value FROM settings WHERE key = $k;";
        command.Parameters.AddWithValue("$k", key);
        // A missing key gives no row, so the cast yields null rather than throwing.
        return command.ExecuteScalar() as string;
    }

    public void SetSetting(string key, string value)
    {
        using var command = _connection.CreateCommand();
        command.CommandText =
            "INSERT INTO settings(key,value) VALUES($k,$v) ON CONFLICT(key) DO UPDATE SET value = excluded.value;";
        command.Parameters.AddWithValue("$k", key);
        command.Parameters.AddWithValue("$v", value);
        command.ExecuteNonQuery();
    }

    // --- stats -------------------------------------------------------------

    public long GetStat(string key)
    {
        using var command = _connection.CreateCommand();
        command.CommandText = "SELECT value FROM stats WHERE key = $k;";
        command.Parameters.AddWithValue("$k", key);
        // SQLite returns integers as long; a missing key gives null, which falls through to 0.
        return command.ExecuteScalar() is long v ? v : 0;
    }

    /// <summary>Adds (or, with a negative delta, subtracts) from a counter; creates it at zero.</summary>
    public void AddStat(string key, long delta)
    {
        using var command = _connection.CreateCommand();
        // On first insert the row holds the delta itself, and later calls add to it. For example,
        // AddStat("x", 5) then AddStat("x", -2) leaves 3.
        command.CommandText =
            "INSERT INTO stats(key,value) VALUES($k,$v) ON CONFLICT(key) DO UPDATE SET value = value + excluded.value;";
        command.Parameters.AddWithValue("$k", key);
        command.Parameters.AddWithValue("$v", delta);
        command.ExecuteNonQuery();
    }

    // --- history + audit ---------------------------------------------------

    /// <summary>Records one operation and returns its id so per-item audit rows can be attached.</summary>
    public long InsertHistory(string operation, long bytesFreed, long items, long skipped, bool recycled)
    {
        using var command = _connection.CreateCommand();
        // Two statements run in one command; only the SELECT returns rows, so ExecuteScalar yields
        // the new row's id from this connection.
        command.CommandText = """
            INSERT INTO history(started_utc, operation, bytes_freed, items, skipped, recycled)
            VALUES($t,$o,$b,$i,$s,$r);
            SELECT last_insert_rowid();
            """;
        // The round-trip "O" format is what GetHistory parses back into a DateTimeOffset.
        command.Parameters.AddWithValue("$t", DateTimeOffset.UtcNow.ToString("O"));
        command.Parameters.AddWithValue("$o", operation);
        command.Parameters.AddWithValue("$b", bytesFreed);
        command.Parameters.AddWithValue("$i", items);
        command.Parameters.AddWithValue("$s", skipped);
        // SQLite has no boolean type, so the flag is stored as 1 or 0.
        command.Parameters.AddWithValue("$r", recycled ? 1 : 0);
        return (long)(command.ExecuteScalar() ?? 0L);
    }

    /// <summary>Bulk-inserts the per-path audit rows for one execution inside a single transaction.</summary>
    public void InsertOperations(long historyId,
        IReadOnlyList<(string RuleId, string Path, long Bytes, string Outcome)> entries)
    {
        // All rows commit together. If an insert throws, Commit is never reached and disposing the
        // transaction rolls back every row. An empty list commits nothing.
        using var transaction = _connection.BeginTransaction();
        using var command = _connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText =
            "INSERT INTO operation_log(history_id, rule_id, path, bytes, outcome) VALUES($h,$r,$p,$b,$o);";
        command.Parameters.AddWithValue("$h", historyId);
        // Parameters are created once with placeholder values, then reassigned for each entry so
        // the same command is reused.
        var rule = command.Parameters.AddWithValue("$r", "");
        var path = command.Parameters.AddWithValue("$p", "");
        var bytes = command.Parameters.AddWithValue("$b", 0L);
        var outcome = command.Parameters.AddWithValue("$o", "");
        foreach (var entry in entries)
        {
            rule.Value = entry.RuleId;
            path.Value = entry.Path;
            bytes.Value = entry.Bytes;
            outcome.Value = entry.Outcome;
            command.ExecuteNonQuery();
        }
        transaction.Commit();
    }

    /// <summary>Copies the WAL content into the main database file.</summary>
    public void Checkpoint()
    {
        // Moves committed WAL pages into the main file.
        Execute("PRAGMA wal_checkpoint(FULL);");
    }

    /// <summary>Most recent operations, newest first.</summary>
    public IReadOnlyList<HistoryEntry> GetHistory(int limit = 60)
    {
        var list = new List<HistoryEntry>();
        using var command = _connection.CreateCommand();
        command.CommandText =
            "SELECT started_utc, operation, bytes_freed, items, skipped FROM history ORDER BY id DESC LIMIT $l;";
        command.Parameters.AddWithValue("$l", limit);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            list.Add(new HistoryEntry(
                DateTimeOffset.Parse(reader.GetString(0)),
                reader.GetString(1),
                reader.GetInt64(2),
                reader.GetInt64(3),
                reader.GetInt64(4)));
        }
        return list;
    }

    /// <summary>
    /// Closes the shared connection; no method works after this.
    /// </summary>
    public void Dispose() => _connection.Dispose();
}

/// <summary>One row of the cleaning-history timeline.</summary>
public sealed record HistoryEntry(
    DateTimeOffset StartedUtc, string Operation, long BytesFreed, long Items, long Skipped);
