using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LormeZo.Core.Localization;
using LormeZo.Core.Programs;
using LormeZo.Core.Util;
using Microsoft.Win32;

namespace LormeZo.Core.Smart
{
    /// <summary>
    /// Answers "how long has it been since you used this program?" — Windows records that everywhere,
    /// but nobody looks. Prefetch remembers every executable that started, and UserAssist remembers every
    /// program launched from the Start menu.
    ///
    /// NEVER triggers deletion — the user always chooses.
    /// </summary>
    public static class UsageTracker
    {
        /// <summary>Newest-seen last-run time per executable name, plus how far back Prefetch reaches.</summary>
        public sealed class UsageData
        {
            public DateTime? CoverageStartUtc { get; set; }
            public int PrefetchCount { get; set; }
            public Dictionary<string, DateTime> LastRun { get; } =
                new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        }

        // Prefetch file names carry at most this many characters of the executable name.
        private const int PrefetchNameMax = 29;

        /// <summary>The executable's file name in upper case, cut to the length Prefetch keeps, so every
        /// source matches on the same key.</summary>
        private static string KeyOf(string exe)
        {
            exe = Path.GetFileName(exe ?? "").ToUpperInvariant();
            // Prefetch keeps only the first 29 characters of the executable name. Every source is
            // cut to the same length so that long names still match.
            return exe.Length <= PrefetchNameMax ? exe : exe.Substring(0, PrefetchNameMax);
        }

        private static void Max(UsageTracker.UsageData d, string exe, DateTime t)
        {
            var key = KeyOf(exe);
            if (key.Length == 0) return;
            DateTime cur;
            // Keeps the newest time per key no matter which source reports it, so UserAssist and
            // Prefetch can be merged in any order.
            if (!d.LastRun.TryGetValue(key, out cur) || t > cur) d.LastRun[key] = t;
        }

        public static UsageData Collect()
        {
            var d = new UsageData();
            try
            {
                foreach (var f in Directory.EnumerateFiles(Path.Combine(AppEnv.WindowsDir, "Prefetch"), "*.pf"))
                {
                    var name = Path.GetFileNameWithoutExtension(f);
                    // Prefetch names look like NAME-HASH, so only the text before the last dash is
                    // the executable. A name with no dash, or one that starts with a dash, has no
                    // usable executable part.
                    int dash = name.LastIndexOf('-');
                    if (dash <= 0) continue;
                    var t = File.GetLastWriteTimeUtc(f);
                    Max(d, name.Substring(0, dash), t);
                    d.PrefetchCount++;
                    // The oldest Prefetch write time marks how far back this history reaches.
                    // FindUnused relies on it to judge whether the record is reliable.
                    if (d.CoverageStartUtc == null || t < d.CoverageStartUtc) d.CoverageStartUtc = t;
                }
            }
            catch (Exception ex) { AppEnv.Log("prefetch unreadable: " + ex.Message); }

            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\UserAssist"))
                {
                    // One UserAssist entry is a subkey holding a "Count" subkey whose values
                    // are ROT13 program paths.
                    foreach (var guid in RegUtil.SubKeyNames(key))
                    using (RegistryKey sub = key.OpenSubKey(guid + @"\Count"))
                    {
                        if (sub == null) continue;
                        foreach (var enc in sub.GetValueNames())
                        {
                            string path = Rot13(enc);
                            if (!path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) continue;
                            var data = sub.GetValue(enc) as byte[];
                            if (data == null || data.Length < 68) continue;
                            // The last-run FILETIME sits at byte offset 60, so a value shorter
                            // than 68 bytes cannot hold all eight bytes. Zero or negative ticks
                            // mean the program was never recorded as run.
                            long ft = BitConverter.ToInt64(data, 60); // FILETIME at offset 60
                            if (ft <= 0) continue;
                            try
                            {
                                var t = DateTime.FromFileTimeUtc(ft);
                                // Only the file-name part of the path is kept. A path with no
                                // backslash gives LastIndexOf = -1, so Substring(0) keeps the
                                // whole string.
                                Max(d, path.Substring(path.LastIndexOf('\\') + 1), t);
                            }
                            catch (ArgumentOutOfRangeException) { } // corrupt timestamp
                        }
                    }
                }
            }
            catch (Exception ex) { AppEnv.Log("userassist unreadable: " + ex.Message); }
            return d;
        }

        /// <summary>UserAssist stores each program path ROT13-encoded — so <c>CHROME.EXE</c> is stored
        /// as <c>PUBEBR.RKR</c>.</summary>
        internal static string Rot13(string s)
        {
            var chars = s.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                char c = chars[i];
                // Only ASCII letters are rotated; digits, dots and backslashes pass through
                // unchanged. Applying it twice returns the original text.
                if (c >= 'a' && c <= 'z') chars[i] = (char)('a' + (c - 'a' + 13) % 26);
                else if (c >= 'A' && c <= 'Z') chars[i] = (char)('A' + (c - 'A' + 13) % 26);
            }
            return new string(chars);
        }

        /// <param name="nowUtc">The reference time for "N days ago". <see langword="null"/>
        /// (the default) means the clock right now.</param>
        public static List<UnusedProgram> FindUnused(IEnumerable<InstalledProgram> programs, UsageData usage,
            int days = 60, DateTime? nowUtc = null)
        {
            var now = nowUtc ?? DateTime.UtcNow;
            var cutoff = now.AddDays(-days);
            // Prefetch only counts as evidence of non-use when it holds at least 30 entries and
            // its oldest entry is no newer than the cutoff. Otherwise a missing record could just
            // mean the history is too short.
            bool prefetchReliable = usage.PrefetchCount >= 30 &&
                                    usage.CoverageStartUtc != null && usage.CoverageStartUtc <= cutoff;
            var result = new List<UnusedProgram>();

            // Candidates with a locatable install folder that holds executables.
            var candidates = new List<(InstalledProgram p, string dir, List<string> exes)>();
            foreach (var p in programs)
            {
                if (p.IsSystemComponent || p.IsUpdate || p.NoRemove) continue;
                string nameCheck = (p.DisplayName + " " + p.Publisher).ToLowerInvariant();
                if (NeverSuggest.Any(nameCheck.Contains)) continue;
                // Any program whose name or publisher mentions Microsoft is excluded outright, on
                // top of the NeverSuggest list.
                if (nameCheck.Contains("microsoft")) continue;
                // A program installed after the cutoff has not existed long enough to be called
                // unused.
                if (p.InstallDate != null && p.InstallDate.Value.ToUniversalTime() > cutoff) continue;
                string dir = InstallDir(p);
                if (dir == null) continue;
                var exes = Executables(dir);
                if (exes.Count == 0) continue;
                candidates.Add((p, dir, exes));
            }
            if (candidates.Count == 0) return result;

            var busy = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // A program with a running process under its folder is never suggested. If the
                // process scan fails, nothing is marked busy and the scan goes on.
                foreach (var (_, path) in ProcessUtil.ProcessesUnder(candidates.Select(c => c.dir)))
                    foreach (var c in candidates)
                        if (PathUtil.IsUnder(path, c.dir, true)) busy.Add(c.dir);
            }
            catch { }

            foreach (var c in candidates)
            {
                var (p, dir, exes) = c;
                if (busy.Contains(dir)) continue;
                DateTime? lastRun = null;
                foreach (var e in exes)
                    if (usage.LastRun.TryGetValue(KeyOf(e), out var t) && (lastRun == null || t > lastRun))
                        lastRun = t;
                if (lastRun != null)
                {
                    // When a usage time is found, it decides the outcome on its own. A program run
                    // after the cutoff is skipped even if Prefetch coverage is long.
                    if (lastRun.Value > cutoff) continue;
                    int du = (int)(now - lastRun.Value).TotalDays;
                    result.Add(new UnusedProgram { Program = p, LastUsedUtc = lastRun,
                        DaysUnused = du, Reason = L.F("ไม่ได้เปิดมา {0:N0} วัน", du) });
                }
                else if (prefetchReliable)
                {
                    // The program has no launch record at all, so the whole span Prefetch covers
                    // is reported as unused. For example, coverage starting 90 days before now
                    // gives 90 days, not the 60-day threshold.
                    int du = (int)(now - usage.CoverageStartUtc.Value).TotalDays;
                    result.Add(new UnusedProgram { Program = p, DaysUnused = du,
                        Reason = L.F("ไม่พบการเปิดใช้งานในช่วง {0:N0} วันที่ Windows บันทึกไว้", du) });
                }
            }
            // The longest-unused programs come first.
            return result.OrderByDescending(u => u.DaysUnused).ToList();
        }

        // Driver packages, suites and system software — a folder can look "unused" and still be the thing
        // Windows cannot run without. These are never suggested, however old they look.
        private static readonly string[] NeverSuggest =
        {
            "redistributable", "runtime", "driver", "sdk", "framework", ".net", "visual c++", "directx",
            "webview2", "update", "hotfix", "security", "antivirus", "anti-virus", "defender", "firewall", "vpn",
            "intel", "nvidia", "amd ", "radeon", "realtek", "dolby", "synaptics", "elan ", "bluetooth", "wi-fi",
            "wifi", "chipset", "firmware", "bios", "java", "python", "node.js", "git", "vulkan", "openal",
            "physx", "onedrive", "office", "microsoft 365", "windows", "keyboard", "mouse", "touchpad",
            "printer", "scanner", "language", "font", "codec", "audio", "lormezo"
        };

        private static string InstallDir(InstalledProgram p)
        {
            string dir = PathUtil.Normalize(PathUtil.Expand(p.InstallLocation?.Trim().Trim('"')));
            if ((dir == null || !PathUtil.SafeDirExists(dir)))
            {
                // Some products never fill InstallLocation but pin their folder inside DisplayIcon.
                string exe = PathUtil.ExtractExecutable(p.DisplayIcon);
                dir = exe != null && PathUtil.SafeFileExists(exe) ? PathUtil.Parent(exe) : null;
            }
            // Folders less than two levels deep, such as a bare drive or C:\Windows, are rejected.
            // A whole drive's executables must not stand for one program.
            if (dir == null || PathUtil.Depth(dir) < 2) return null;                 // C:\Windows never qualifies
            if (SafetyGuard.IsProtectedPath(dir, false)) return null;
            return dir;
        }

        private static List<string> Executables(string dir)
        {
            // Only files the user actually opens. Helper binaries (uninstall, update, crash handler, installers)
            // are managed by the product — a program has not been "used" because its updater last ran.
            var list = new List<string>();
            try
            {
                ScanDir(dir, list);
                // The scan covers the top folder plus at most 40 direct subfolders and stops at
                // 300 executables. This bounds the work on very large install trees.
                foreach (var sub in Directory.EnumerateDirectories(dir).Take(40))
                {
                    if (list.Count >= 300) break;
                    // An unreadable subfolder is skipped, and the executables already collected
                    // are kept.
                    try { ScanDir(sub, list); } catch { }
                }
            }
            catch { }
            return list;
        }

        private static readonly string[] HelperExePrefixes = { "unins", "uninst", "setup", "update", "crash", "install", "repair", "helper", "notif" };

        private static void ScanDir(string folder, List<string> list)
        {
            foreach (var exe in Directory.EnumerateFiles(folder, "*.exe"))
            {
                string name = Path.GetFileName(exe).ToLowerInvariant();
                // The match is by prefix on the lower-cased file name, so "setup64.exe" and
                // "uninstall.exe" are both dropped.
                if (HelperExePrefixes.Any(name.StartsWith)) continue;
                list.Add(exe);
                if (list.Count >= 300) return;
            }
        }
    }
}
