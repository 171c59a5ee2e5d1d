/*
 * Defines a fixed catalog of Windows registry tweaks and the code that reads and writes them. Each
 * SystemTweak names a hive, a subkey, a value name and the two values that mean on and off, and
 * All is built once when the class is first used. Read opens the key read-only and compares the
 * stored value with EnabledValue. Apply creates the key if needed and writes EnabledValue or
 * DisabledValue, with the registry kind chosen from the value's type. Failures come back as data
 * (a null state, or a false flag with a message) rather than as exceptions.
 */
using Microsoft.Win32;

namespace LormeZo.Core.Tweaks;

/// <summary>A safe registry-based system tweak users can toggle.</summary>
public sealed class SystemTweak
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string Description { get; init; }
    public TweakCategory Category { get; init; }
    public bool RequiresAdmin { get; init; }

    /// <summary>Full registry subkey path under the chosen hive.</summary>
    public required string RegistryPath { get; init; }

    /// <summary>Value name holding the tweak.</summary>
    public required string ValueName { get; init; }
    /// <summary>
    /// Written when the tweak is switched on. A string is stored as REG_SZ and any other value as a
    /// DWORD, and this same value decides whether Read reports the tweak as on.
    /// </summary>
    public required object EnabledValue { get; init; }
    /// <summary>
    /// Written when the tweak is switched off. Read never compares against it, so any stored value
    /// other than EnabledValue counts as off.
    /// </summary>
    public required object DisabledValue { get; init; }
    public RegistryHive Hive { get; init; } = RegistryHive.LocalMachine;
}

/// <summary>The current state of a tweak as read from the registry.</summary>
public sealed class TweakState
{
    public required SystemTweak Tweak { get; init; }
    /// <summary>
    /// True when the stored value equals EnabledValue; false when the key or value is missing or
    /// does not match; null when reading threw.
    /// </summary>
    public bool? IsEnabled { get; init; }
}

/// <summary>Reads, applies, and verifies system tweaks through the registry.</summary>
public static class SystemTweaksService
{
    /// <summary>
    /// Built once on first access to the class and shared by all callers; entries use init-only
    /// properties, so their contents stay fixed after construction.
    /// </summary>
    public static IReadOnlyList<SystemTweak> All { get; } = Build();

    public static TweakState Read(SystemTweak tweak)
    {
        try
        {
            // RegistryView.Default follows the process bitness, so a 32-bit process on 64-bit
            // Windows sees the redirected view of LocalMachine\SOFTWARE.
            using var baseKey = RegistryKey.OpenBaseKey(tweak.Hive, RegistryView.Default);
            using var key = baseKey.OpenSubKey(tweak.RegistryPath, writable: false);
            // A missing key is reported as off rather than unknown, the same as a missing value
            // below.
            if (key is null) return new TweakState { Tweak = tweak, IsEnabled = false };

            var value = key.GetValue(tweak.ValueName);
            return new TweakState
            {
                Tweak = tweak,
                IsEnabled = value is null ? false : ValuesEqual(value, tweak.EnabledValue),
            };
        }
        catch
        {
            // Any exception, including a FormatException or OverflowException from ValuesEqual,
            // becomes an unknown state instead of propagating.
            return new TweakState { Tweak = tweak, IsEnabled = null };
        }
    }

    public static (bool Success, string Message) Apply(SystemTweak tweak, bool enable)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(tweak.Hive, RegistryView.Default);
            // CreateSubKey opens the key or creates the whole path, so enabling a tweak whose
            // policy path does not exist yet still works when rights allow.
            using var key = baseKey.CreateSubKey(tweak.RegistryPath, writable: true);
            if (key is null) return (false, "Could not open registry key (admin may be required).");

            var value = enable ? tweak.EnabledValue : tweak.DisabledValue;
            key.SetValue(tweak.ValueName, value, GetValueKind(value));
            return (true, enable ? $"{tweak.Name} enabled." : $"{tweak.Name} disabled.");
        }
        catch (UnauthorizedAccessException)
        {
            // Only a denied write gets this message; other failures, such as a security exception,
            // pass their own message through the next handler.
            return (false, "Administrator rights are required for this tweak.");
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// Two strings compare ordinally and case-sensitively. Otherwise both sides go through
    /// Convert.ToInt32. So a DWORD of 0xFFFFFFFF, which GetValue returns as int -1, matches an
    /// EnabledValue of -1, and a REG_SZ "0" matches an int 0. Non-numeric text, or a QWORD above
    /// the int range, throws instead.
    /// </summary>
    private static bool ValuesEqual(object a, object b)
    {
        if (a is string sa && b is string sb) return sa == sb;
        return Convert.ToInt32(a) == Convert.ToInt32(b);
    }

    private static RegistryValueKind GetValueKind(object value) =>
        value is string ? RegistryValueKind.String : RegistryValueKind.DWord;

    /// <summary>
    /// EnabledValue holds the value that produces the effect named by the tweak, not a generic
    /// registry on flag. For most "Disable" entries that value is 0, while the Copilot entry writes
    /// 1. String pairs, such as the menu delay's "0" and "400", are written as REG_SZ and compared
    /// as text.
    /// </summary>
    private static List<SystemTweak> Build() =>
    [
        // Privacy
        new() {
            // Entries without a Hive setting, like this one, target HKEY_LOCAL_MACHINE; the ones
            // that set CurrentUser change only the current user's hive.
            Id = "privacy.activity", Name = "Disable activity history",
            Description = "Stops Windows from collecting and syncing activity timeline data.",
            Category = TweakCategory.Privacy,
            RegistryPath = @"SOFTWARE\Policies\Microsoft\Windows\System", ValueName = "PublishUserActivities",
            EnabledValue = 0, DisabledValue = 1,
        },
        new() {
            Id = "privacy.ad_id", Name = "Disable advertising ID",
            Description = "Prevents apps from using a unique advertising identifier for tracking.",
            Category = TweakCategory.Privacy,
            Hive = RegistryHive.CurrentUser,
            RegistryPath = @"Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo", ValueName = "Enabled",
            EnabledValue = 0, DisabledValue = 1,
        },
        new() {
            Id = "privacy.location", Name = "Disable location tracking",
            Description = "Turns off the system location service for apps.",
            Category = TweakCategory.Privacy, RequiresAdmin = true,
            RegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location",
            ValueName = "Value", EnabledValue = "Deny", DisabledValue = "Allow",
        },
        new() {
            Id = "privacy.feedback", Name = "Disable feedback notifications",
            Description = "Stops Windows from asking you to rate features and send feedback.",
            Category = TweakCategory.Privacy, Hive = RegistryHive.CurrentUser,
            RegistryPath = @"Software\Microsoft\Siuf\Rules", ValueName = "NumberOfSIUFInPeriod",
            EnabledValue = 0, DisabledValue = 1,
        },
        new() {
            Id = "privacy.telemetry", Name = "Disable Windows telemetry",
            Description = "Sets AllowTelemetry to security-only (0). Reduces diagnostic data sent to Microsoft.",
            Category = TweakCategory.Privacy, RequiresAdmin = true,
            RegistryPath = @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", ValueName = "AllowTelemetry",
            EnabledValue = 0, DisabledValue = 3,
        },
        new() {
            Id = "privacy.ads", Name = "Disable Start menu suggestions",
            Description = "Turns off promoted apps and suggestions in the Start menu.",
            Category = TweakCategory.Privacy, Hive = RegistryHive.CurrentUser,
            RegistryPath = @"Software\Microsoft\Windows\CurrentVersion\ContentDeliveryManager",
            ValueName = "SystemPaneSuggestionsEnabled", EnabledValue = 0, DisabledValue = 1,
        },
        new() {
            Id = "privacy.tips", Name = "Disable Windows tips and suggestions",
            Description = "Stops tips, tricks, and suggestions notifications.",
            Category = TweakCategory.Privacy, Hive = RegistryHive.CurrentUser,
            RegistryPath = @"Software\Microsoft\Windows\CurrentVersion\ContentDeliveryManager",
            ValueName = "SubscribedContent-338389Enabled", EnabledValue = 0, DisabledValue = 1,
        },
        new() {
            Id = "privacy.copilot", Name = "Disable Copilot button (Windows 11)",
            Description = "Hides the Copilot taskbar button on supported builds.",
            Category = TweakCategory.Privacy, RequiresAdmin = true,
            RegistryPath = @"SOFTWARE\Policies\Microsoft\Windows\WindowsCopilot", ValueName = "TurnOffWindowsCopilot",
            EnabledValue = 1, DisabledValue = 0,
        },

        // Performance
        new() {
            Id = "perf.menu_delay", Name = "Remove menu open delay",
            Description = "Menus open instantly instead of waiting ~400 ms.",
            Category = TweakCategory.Performance, Hive = RegistryHive.CurrentUser,
            RegistryPath = @"Control Panel\Desktop", ValueName = "MenuShowDelay",
            EnabledValue = "0", DisabledValue = "400",
        },
        new() {
            Id = "perf.network_throttle", Name = "Disable network throttling", Description = "Removes multimedia network bandwidth limits (common gaming tweak).",
            Category = TweakCategory.Performance, RequiresAdmin = true,
            RegistryPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Multimedia\SystemProfile",
            ValueName = "NetworkThrottlingIndex", EnabledValue = -1, DisabledValue = 10,
        },

        // Gaming
        new() {
            Id = "gaming.game_mode", Name = "Enable Game Mode", Description = "Prioritizes CPU/GPU resources for the active game.",
            Category = TweakCategory.Gaming, Hive = RegistryHive.CurrentUser,
            RegistryPath = @"Software\Microsoft\GameBar", ValueName = "AutoGameModeEnabled",
            EnabledValue = 1, DisabledValue = 0,
        },
        new() {
            Id = "gaming.game_bar", Name = "Disable Xbox Game Bar", Description = "Turns off the Xbox Game Bar overlay and background capture hooks.",
            Category = TweakCategory.Gaming, Hive = RegistryHive.CurrentUser,
            RegistryPath = @"Software\Microsoft\Windows\CurrentVersion\GameDVR", ValueName = "AppCaptureEnabled",
            EnabledValue = 0, DisabledValue = 1,
        },

        // Network
        new() {
            Id = "network.flush_on_boot", Name = "Flush DNS on adapter reset", Description = "Helps avoid stale DNS after VPN or network changes (EnableActiveProbing).",
            Category = TweakCategory.Network, RequiresAdmin = true,
            RegistryPath = @"SYSTEM\CurrentControlSet\Services\NlaSvc\Parameters\Internet",
            ValueName = "EnableActiveProbing", EnabledValue = 1, DisabledValue = 0,
        },
    ];
}
