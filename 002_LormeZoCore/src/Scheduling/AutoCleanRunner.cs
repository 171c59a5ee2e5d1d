/*
 * Runs one unattended clean: picks catalog rules that are on by default and not unticked in
 * settings, scans each one, keeps only the rules that matched files, and cleans those in a single
 * call. Lifetime statistics are recorded only when something was deleted.
 */
using LormeZo.Core.Engine;
using LormeZo.Core.Models;
using LormeZo.Core.Services;

namespace LormeZo.Core.Scheduling;

/// <summary>Outcome of one auto-clean pass.</summary>
public sealed record AutoCleanResult(long BytesFreed, int Deleted, int Skipped, string Message);

/// <summary>
/// Runs a full (non-UI) cleaning pass using the user's saved settings and the
/// catalog — scan then clean the default-checked rules.
/// </summary>
public static class AutoCleanRunner
{
    public static AutoCleanResult Run(
        RuleCatalog catalog,
        SettingsService settings,
        StatsService stats,
        CancellationToken ct = default)
    {
        // The getter parses the stored list into a fresh case-insensitive set on every access, so
        // it is read once here rather than once per rule in the filter below.
        var uncheckedIds = settings.UncheckedRuleIds;
        var selected = new List<(CleanRule Rule, RuleFinding Finding)>();

        foreach (var rule in catalog.Rules.Where(r => r.CheckedByDefault && !uncheckedIds.Contains(r.Id)))
        {
            var finding = ScanEngine.Scan(rule, ct);
            if (finding.Files.Count > 0) selected.Add((rule, finding));
        }

        if (selected.Count == 0)
            return new AutoCleanResult(0, 0, 0, "Nothing to clean — your PC is already tidy.");

        var result = CleanEngine.Clean(selected, settings.UseRecycleBin, ct, null);
        // Statistics are skipped when nothing was deleted, but the result below still reports the
        // counts, so a pass whose files all failed says 0 files were removed.
        if (result.Deleted > 0)
            stats.RecordClean("AutoClean", result.BytesFreed, result.Deleted, result.Skipped, settings.UseRecycleBin);

        return new AutoCleanResult(result.BytesFreed, result.Deleted, result.Skipped,
            $"AutoClean removed {result.Deleted:N0} junk files.");
    }
}

/// <summary>Persisted schedule configuration.</summary>
public sealed record ScheduleSettings(
    bool Enabled,
    ScheduleTrigger Trigger,
    DayOfWeek DayOfWeek,
    int DayOfMonth,
    TimeOnly TimeOfDay,
    bool IncludeDeepClean);
