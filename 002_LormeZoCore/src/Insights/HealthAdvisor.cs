/*
 * Builds a short, ordered list of maintenance tips from cleaning statistics, per-folder sizes, the
 * startup program count and how full the system drive is. A single static method runs each check
 * in a fixed order and appends a tip when a threshold is crossed. Only the first five tips are
 * returned, so startup and folder tips come ahead of the drive, AutoClean and lifetime tips. When
 * no check fires, one "healthy" tip is returned, so the list is never empty.
 */
using System.IO;
using LormeZo.Core.Formatting;

namespace LormeZo.Core.Insights;

public static class HealthAdvisor
{
    public static IReadOnlyList<HealthTip> Analyze(
        long lifetimeBytesFreed,
        long lifetimeCleans,
        DateTimeOffset? lastCleanUtc,
        bool autoCleanEnabled,
        IReadOnlyList<FolderUsageSnapshot>? folderUsage = null,
        int startupEnabledCount = 0)
    {
        var tips = new List<HealthTip>();
        var now = DateTimeOffset.UtcNow;

        // Strictly more than ten is required, so exactly ten startup programs produce no tip.
        if (startupEnabledCount > 10)
        {
            tips.Add(new HealthTip
            {
                Title = $"{startupEnabledCount} programs launch at sign-in",
                Detail = "Disabling unnecessary startup apps speeds up boot and frees memory.",
                Action = "StartupApps",
                Severity = TipSeverity.Warning
            });
        }

        if (folderUsage is not null)
        {
            // The threshold is 2 GiB (2,147,483,648 bytes). Each qualifying folder adds its own
            // tip, so several large folders can fill the five-tip cap by themselves.
            foreach (var folder in folderUsage.Where(f => f.Bytes >= 2L * 1024 * 1024 * 1024))
            {
                tips.Add(new HealthTip
                {
                    Title = $"{folder.Label} is using {ByteFormatter.Format(folder.Bytes)}",
                    Detail = "Large personal folders are the fastest way to recover space.",
                    Action = "LargeFiles",
                    Severity = TipSeverity.Warning
                });
            }

            // Only the first label containing "Temp" in any letter case is checked. A temp folder
            // of 2 GiB or more already matched the loop above, so it yields two tips.
            var tempFolder = folderUsage.FirstOrDefault(f => f.Label.Contains("Temp", StringComparison.OrdinalIgnoreCase));
            // The threshold is 512 MiB (536,870,912 bytes).
            if (tempFolder is not null && tempFolder.Bytes >= 512L * 1024 * 1024)
            {
                tips.Add(new HealthTip
                {
                    Title = $"App temp cache is {ByteFormatter.Format(tempFolder.Bytes)}",
                    Detail = "Quick Clean can clear safe temporary files in one pass.",
                    Action = "QuickClean",
                    Severity = TipSeverity.Warning
                });
            }
        }

        try
        {
            // Picks the ready fixed drive whose name matches the root of the system directory, for
            // example "C:\" for "C:\Windows\system32".
            var drive = DriveInfo.GetDrives()
                .FirstOrDefault(d => d.IsReady
                    && d.DriveType == DriveType.Fixed
                    && string.Equals(d.Name, Path.GetPathRoot(Environment.SystemDirectory), StringComparison.OrdinalIgnoreCase));
            if (drive is not null)
            {
                // For example, 50 GB free of 500 GB gives 0.9, which takes the Critical branch,
                // while 100 GB free gives 0.8, which takes the Warning branch.
                var usedFraction = 1d - (double)drive.AvailableFreeSpace / drive.TotalSize;
                if (usedFraction >= 0.9)
                {
                    tips.Add(new HealthTip
                    {
                        Title = $"System drive is {usedFraction * 100:0}% full",
                        Detail = "Run Deep Clean and remove large or duplicate files before Windows slows down.",
                        Action = "DeepClean",
                        Severity = TipSeverity.Critical
                    });
                }
                else if (usedFraction >= 0.8)
                {
                    tips.Add(new HealthTip
                    {
                        Title = $"System drive is {usedFraction * 100:0}% full",
                        Detail = "A weekly AutoClean keeps the system drive from filling up.",
                        Action = "Storage",
                        Severity = TipSeverity.Warning
                    });
                }
            }
        }
        catch
        {
            // Drive reporting can fail briefly; tips remain best-effort.
        }

        // This tip needs AutoClean to be off and either no recorded clean or a last clean more
        // than 14 days ago. With AutoClean on, no tip is added here.
        if (!autoCleanEnabled && (lastCleanUtc is null || now - lastCleanUtc > TimeSpan.FromDays(14)))
        {
            // Days counts whole days only, so a gap of 20.7 days is shown as 20.
            tips.Add(new HealthTip
            {
                Title = "AutoClean is off",
                Detail = lastCleanUtc is null
                    ? "Turn on AutoClean in the side panel to maintain this PC automatically."
                    : $"Last clean was {(now - lastCleanUtc.Value).Days} days ago.",
                Action = "",
                Severity = TipSeverity.Info
            });
        }

        // Needs at least one clean and at least 1 GiB freed in total.
        if (lifetimeCleans > 0 && lifetimeBytesFreed >= 1024L * 1024 * 1024)
        {
            tips.Add(new HealthTip
            {
                Title = $"{ByteFormatter.Format(lifetimeBytesFreed)} recovered so far",
                Detail = $"Across {lifetimeCleans:N0} cleans on this PC.",
                Action = "",
                Severity = TipSeverity.Info
            });
        }

        if (tips.Count == 0)
        {
            tips.Add(new HealthTip
            {
                Title = "This PC looks healthy",
                Detail = "No urgent issues detected. Run Quick Clean weekly to stay ahead.",
                Action = "QuickClean",
                Severity = TipSeverity.Info
            });
        }

        // Keeps the first five tips in the order they were added and drops the rest.
        return tips.Take(5).ToList();
    }
}

/// <summary>
/// Label is matched by the temp-folder check and shown in titles; Bytes is compared against the
/// size thresholds.
/// </summary>
public sealed record FolderUsageSnapshot(string Label, long Bytes);
