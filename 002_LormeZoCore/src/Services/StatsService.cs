/*
 * Keeps lifetime totals and clean history in the database and appends one line per clean to a
 * monthly text log. The first-run time is stamped once, by the first constructor call that finds
 * it missing or empty.
 */
using LormeZo.Core.Data;

namespace LormeZo.Core.Services;

/// <summary>Lifetime statistics and history queries on top of the database.</summary>
public sealed class StatsService
{
    private const string BytesKey = "lifetimeBytesFreed";
    private const string CleansKey = "lifetimeCleans";
    private const string FirstRunKey = "firstRunUtc";

    private readonly LormeZoDatabase _db;

    public StatsService(LormeZoDatabase db)
    {
        _db = db;
        if (string.IsNullOrEmpty(_db.GetSetting(FirstRunKey)))
            _db.SetSetting(FirstRunKey, DateTimeOffset.UtcNow.ToString("O"));
    }

    public long LifetimeBytesFreed => _db.GetStat(BytesKey);
    public long LifetimeCleans => _db.GetStat(CleansKey);
    /// <summary>
    /// A missing or unparseable stamp falls back to the current time, so this value can change from
    /// call to call.
    /// </summary>
    public DateTimeOffset FirstRun => DateTimeOffset.TryParse(_db.GetSetting(FirstRunKey), out var d) ? d : DateTimeOffset.UtcNow;

    public static string LogDirectory => Path.Combine(LormeZoDatabase.DefaultDirectory, "logs");

    /// <summary>Records a completed cleaning operation. Returns history id.</summary>
    public long RecordClean(string operation, long bytesFreed, long items, long skipped, bool recycled)
    {
        // The history row and both counters are written before the text log, so a failed log write
        // cannot block them. Each call adds exactly one clean, even when bytesFreed is 0.
        var historyId = _db.InsertHistory(operation, bytesFreed, items, skipped, recycled);
        _db.AddStat(BytesKey, bytesFreed);
        _db.AddStat(CleansKey, 1);
        WriteTextLog(operation, bytesFreed, items, skipped, recycled);
        return historyId;
    }

    public IReadOnlyList<HistoryEntry> History(int limit = 60) => _db.GetHistory(limit);

    private static void WriteTextLog(string operation, long bytes, long items, long skipped, bool recycled)
    {
        try
        {
            Directory.CreateDirectory(LogDirectory);
            // Files roll over per UTC month as clean-yyyy-MM.log. Each line is tab-separated and
            // starts with an ISO 8601 round-trip timestamp. I/O and permission errors are
            // swallowed, so the log is best-effort.
            var file = Path.Combine(LogDirectory, $"clean-{DateTime.UtcNow:yyyy-MM}.log");
            var line = $"{DateTimeOffset.UtcNow:O}\t{operation}\tbytes={bytes}\titems={items}\tskipped={skipped}\trecycled={recycled}";
            File.AppendAllText(file, line + Environment.NewLine);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
