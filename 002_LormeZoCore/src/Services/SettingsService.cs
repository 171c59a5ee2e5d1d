/*
 * Maps named application settings onto string values in the database's key/value store. Each value
 * is parsed on read with a fallback default and formatted back on write. Nothing is cached: every
 * getter queries the database and every setter writes at once. Booleans are stored as "1"/"0"
 * through GetBool and SetBool, and the schedule is spread across six keys that are read and
 * written together.
 */
using LormeZo.Core.Scheduling;
using LormeZo.Core.Data;

namespace LormeZo.Core.Services;

/// <summary>Typed accessor over the key/value settings table.</summary>
public sealed class SettingsService
{
    private readonly LormeZoDatabase _db;

    public SettingsService(LormeZoDatabase db)
    {
        _db = db;
    }

    public AppTheme Theme
    {
        // A missing value or one that is not an AppTheme name falls back to AppTheme.System.
        get => Enum.TryParse<AppTheme>(_db.GetSetting("theme"), out var theme) ? theme : AppTheme.System;
        set => _db.SetSetting("theme", value.ToString());
    }
    public string Language
    {
        get => _db.GetSetting("language") ?? "en-US";
        set => _db.SetSetting("language", value);
    }

    public bool UseRecycleBin
    {
        get => GetBool("useRecycleBin", true);
        set => SetBool("useRecycleBin", value);
    }
    public bool SafeDeletion
    {
        get => GetBool("safeDeletion", false);
        set => SetBool("safeDeletion", value);
    }
    public bool ConfirmConsequentialItems
    {
        get => GetBool("confirmConsequential", true);
        set => SetBool("confirmConsequential", value);
    }
    public bool CloseToTray
    {
        get => GetBool("closeToTray", true);
        set => SetBool("closeToTray", value);
    }
    public bool StartWithWindows
    {
        get => GetBool("startWithWindows", false);
        set => SetBool("startWithWindows", value);
    }
    public bool ShowToasts
    {
        get => GetBool("showToasts", true);
        set => SetBool("showToasts", value);
    }
    public bool AnonymousStatistics
    {
        get => GetBool("anonymousStatistics", false);
        set => SetBool("anonymousStatistics", value);
    }

    public string DeepCleanPatterns
    {
        // The default is a newline-separated list of wildcard patterns, and it applies only when
        // the key is absent; a stored empty string is returned as is.
        get => _db.GetSetting("deepCleanPatterns") ?? "*.tmp\n*.log\n*.bak\n*.old\n*.dmp\n*.chk\n~*.*\n*.gid\n*.err";
        set => _db.SetSetting("deepCleanPatterns", value);
    }

    /// <summary>Auto-clean schedule; disabled by default.</summary>
    public ScheduleSettings Schedule
    {
        // Each field falls back on its own, so if scheduleTime holds "abc" it reads as 18:27 while
        // the other fields keep their stored values.
        get => new(
            Enabled: GetBool("autoClean", false),
            Trigger: Enum.TryParse<ScheduleTrigger>(_db.GetSetting("scheduleTrigger"), out var trigger)
                ? trigger : ScheduleTrigger.Weekly,
            DayOfWeek: Enum.TryParse<DayOfWeek>(_db.GetSetting("scheduleDay"), out var day)
                ? day : DayOfWeek.Sunday,
            DayOfMonth: int.TryParse(_db.GetSetting("scheduleDayOfMonth"), out var dom) ? dom : 1,
            TimeOfDay: TimeOnly.TryParse(_db.GetSetting("scheduleTime"), out var tod)
                ? tod : new TimeOnly(18, 27),
            IncludeDeepClean: GetBool("includeDeepClean", false));
        set
        {
            SetBool("autoClean", value.Enabled);
            _db.SetSetting("scheduleTrigger", value.Trigger.ToString());
            _db.SetSetting("scheduleDay", value.DayOfWeek.ToString());
            _db.SetSetting("scheduleDayOfMonth", value.DayOfMonth.ToString());
            // Only hours and minutes are kept, so 07:05:30 is stored as "07:05" and reads back as
            // 07:05:00.
            _db.SetSetting("scheduleTime", value.TimeOfDay.ToString("HH:mm"));
            SetBool("includeDeepClean", value.IncludeDeepClean);
        }
    }

    /// <summary>Rule ids the user has unticked (persisted across sessions).</summary>
    public HashSet<string> UncheckedRuleIds
    {
        // Ids are joined by '|' and empty segments are dropped, so "a||b" gives {a, b} and a
        // missing key gives an empty set. Each read returns a new set, so a change to it is saved
        // only by assigning the set back.
        get => (_db.GetSetting("uncheckedRules") ?? "")
            .Split('|', StringSplitOptions.RemoveEmptyEntries).ToHashSet(StringComparer.OrdinalIgnoreCase);
        set => _db.SetSetting("uncheckedRules", string.Join('|', value));
    }

    public bool GetBool(string key, bool fallback)
    {
        var raw = _db.GetSetting(key);
        // Only the exact text "1" is true, so any other stored text, including "true", reads as
        // false. The fallback applies only when the key is absent.
        return raw is null ? fallback : raw == "1";
    }

    public void SetBool(string key, bool value) => _db.SetSetting(key, value ? "1" : "0");
}
