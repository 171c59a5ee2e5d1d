using System.IO;
using Microsoft.Win32;

namespace LormeZo.Core.Engine;

/// <summary>
/// Registry hygiene scan + fix. Categories:
///   - Application Paths   : HKCU/HKLM App Paths entries pointing at missing exes
///   - Missing Shared DLLs : SharedDLLs values for files that no longer exist
///   - MUI Cache           : MuiCache strings referencing missing programs
///   - Obsolete Software   : Uninstall entries whose uninstaller is gone
///   - Run At Startup      : Run values pointing at missing exes
///   - Sound Events        : .Current sounds that no longer exist
///   - Help Files          : Help path entries whose target is gone
///   - Fonts               : font file values whose actual file is gone
///   - Installers          : Installer\Folders entries pointing at missing folders
///   - Open with Application: Classes\Applications entries whose open command
///                           points at a missing executable
/// Every fix backs up first via reg.exe export.
/// </summary>
public static class RegistryCleaner
{
    /// <summary>
    /// These names must match exactly the strings passed to Scan and the category tags given to
    /// RegistryIssue.
    /// </summary>
    public static readonly string[] Categories =
    {
        "Application Paths", "Missing Shared DLLs", "MUI Cache",
        "Obsolete Software", "Run At Startup", "Sound Events",
        "Help Files", "Fonts", "Installers", "Open with Application"
    };

    public static string BackupFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                     @"CalviRa\PCOptimizer\RegistryBackups");

    public static List<RegistryIssue> Scan(IReadOnlyCollection<string> categories, CancellationToken ct = default)
    {
        var found = new List<RegistryIssue>();
        void Run(string cat, Action<List<RegistryIssue>> scan)
        {
            if (!categories.Contains(cat)) return;
            // Cancellation is checked only between categories, so a category that has started
            // always runs to the end.
            ct.ThrowIfCancellationRequested();
            // Any exception from a category's scan is swallowed, so one unreadable hive or key
            // drops only that category's results and the rest still run.
            try { scan(found); } catch { }
        }

        Run("Application Paths", f =>
        {
            foreach (var (hive, root) in new[] { (Registry.CurrentUser, "HKCU"), (Registry.LocalMachine, "HKLM") })
            {
                const string path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";
                ForSubKeys(hive, path, (k, name) =>
                {
                    var target = Clean(k.GetValue("")?.ToString());
                    if (target == null || File.Exists(target)) return;
                    f.Add(new RegistryIssue("Application Paths", root, $@"{path}\{name}", null,
                        $"Missing program: {target}", deleteKey: true));
                });
            }
        });

        Run("Missing Shared DLLs", f =>
        {
            const string path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs";
            ForValues(Registry.LocalMachine, path, (name, _) =>
            {
                // Only entries with a resolvable absolute path can be checked
                // safely; relative/GUID names are skipped rather than guessed.
                if (!Path.IsPathRooted(name) || File.Exists(name)) return;
                f.Add(new RegistryIssue("Missing Shared DLLs", "HKLM", path, name,
                    $"Missing file: {name}", deleteKey: false));
            });
        });

        Run("MUI Cache", f =>
        {
            const string path = @"Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\MuiCache";
            ForValues(Registry.CurrentUser, path, (name, _) =>
            {
                // Names look like C:\Path\to\app.exe.FriendlyAppName; take the
                // prefix up through ".exe".
                var idx = name.IndexOf(".", StringComparison.Ordinal);
                var exeIdx = name.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                // A name with a dot but no ".exe" keeps its full length and then fails the
                // EndsWith check, so it is never flagged.
                var target = idx < 0 ? name : name[..(exeIdx > 0 ? exeIdx + 4 : name.Length)];
                if (Path.IsPathRooted(target) && target.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !File.Exists(target))
                    f.Add(new RegistryIssue("MUI Cache", "HKCU", path, name,
                        $"Missing program: {target}", deleteKey: false));
            });
        });

        Run("Obsolete Software", f =>
        {
            foreach (var (hive, root) in new[] { (Registry.CurrentUser, "HKCU"), (Registry.LocalMachine, "HKLM") })
            {
                foreach (var path in new[]
                {
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                    @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
                })
                {
                    ForSubKeys(hive, path, (k, name) =>
                    {
                        var display = k.GetValue("DisplayName")?.ToString();
                        var uninstall = Clean(k.GetValue("UninstallString")?.ToString());
                        if (string.IsNullOrWhiteSpace(display) || uninstall == null) return;
                        // Uninstall strings that run msiexec.exe are skipped because msiexec is
                        // the system installer, so their presence says nothing about the product.
                        if (uninstall.EndsWith("msiexec.exe", StringComparison.OrdinalIgnoreCase)) return;
                        if (!File.Exists(uninstall))
                            f.Add(new RegistryIssue("Obsolete Software", root, $@"{path}\{name}", null,
                                $"{display}: uninstaller is gone ({uninstall})", deleteKey: true));
                    });
                }
            }
        });

        Run("Run At Startup", f =>
        {
            foreach (var (hive, root) in new[] { (Registry.CurrentUser, "HKCU"), (Registry.LocalMachine, "HKLM") })
            {
                const string path = @"Software\Microsoft\Windows\CurrentVersion\Run";
                ForValues(hive, path, (name, value) =>
                {
                    // Run commands can be `"C:\path\exe" -arg` or `C:\path\exe,0`.
                    var target = Clean(value);
                    if (target == null || File.Exists(target)) return;
                    f.Add(new RegistryIssue("Run At Startup", root, path, name,
                        $"Missing program: {target}", deleteKey: false));
                });
            }
        });

        Run("Sound Events", f =>
        {
            ForSubKeys(Registry.CurrentUser, @"AppEvents\Schemes\Apps", (app, appName) =>
            {
                foreach (var evt in app.GetSubKeyNames())
                {
                    using var ek = app.OpenSubKey($@"{evt}\.Current");
                    var sound = Clean(ek?.GetValue("")?.ToString());
                    if (sound == null || File.Exists(sound)) continue;
                    f.Add(new RegistryIssue("Sound Events", "HKCU",
                        $@"AppEvents\Schemes\Apps\{appName}\{evt}\.Current", "", $"Missing sound: {sound}",
                        deleteKey: false));
                }
            });
        });

        Run("Help Files", f =>
        {
            // Help registrations store a directory or file path in the value
            // contents; flag ones whose target is neither a folder nor holds
            // the named file.
            const string path = @"SOFTWARE\Microsoft\Windows\Help";
            ForValues(Registry.LocalMachine, path, (name, value) =>
            {
                var target = Clean(value);
                if (target == null) return;
                // The value is flagged only when it is neither an existing folder nor a folder
                // that holds a file with the value's name.
                if (!Directory.Exists(target) && !File.Exists(Path.Combine(target, name)))
                    f.Add(new RegistryIssue("Help Files", "HKLM", path, name,
                        $"Missing help file folder: {target}", deleteKey: false));
            });
        });

        Run("Fonts", f =>
        {
            const string fontsKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";
            ForValues(Registry.LocalMachine, fontsKey, (name, value) =>
            {
                if (string.IsNullOrWhiteSpace(value)) return;
                // Font registry values are usually bare filenames. Resolve against
                // the Windows Fonts directory (or LocalAppData\Fonts for per-user
                // fonts) and flag when neither location exists.
                var winFonts = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Fonts), value);
                var localFonts = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Microsoft\Windows\Fonts", value);
                // A value counts as present if the file exists in either the Windows Fonts folder
                // or the per-user fonts folder. A rooted value makes Path.Combine return that
                // value itself.
                if (!File.Exists(winFonts) && !File.Exists(localFonts))
                    f.Add(new RegistryIssue("Fonts", "HKLM", fontsKey, name,
                        $"Missing font file: {value}", deleteKey: false));
            });
        });

        Run("Installers", f =>
        {
            // Installer\Folders stores folder paths in value NAMES. Flag
            // names that do not exist as directories.
            const string path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\Folders";
            ForValues(Registry.LocalMachine, path, (name, _) =>
            {
                // Relative names are left alone instead of being resolved against the working
                // directory.
                if (!Path.IsPathRooted(name) || Directory.Exists(name)) return;
                f.Add(new RegistryIssue("Installers", "HKLM", path, name,
                    $"Missing installer folder: {name}", deleteKey: false));
            });
        });

        Run("Open with Application", f =>
        {
            // Under Software\Classes\Applications these store the executable
            // to run when opening files that point to the subkey. Flag keys
            // whose 'shell\\open\\command' exe no longer exists.
            ForSubKeys(Registry.CurrentUser, @"Software\Classes\Applications", (k, name) =>
            {
                using var sub = k.OpenSubKey(@"shell\open\command");
                var exe = Clean(sub?.GetValue("")?.ToString());
                if (exe == null || File.Exists(exe)) return;
                f.Add(new RegistryIssue("Open with Application", "HKCU",
                    $@"Software\Classes\Applications\{name}", null,
                    $"Missing program: {exe}", deleteKey: true));
            });
        });

        return found;
    }

    /// <summary>
    /// Reg-exports a .reg backup of the affected keys to
    /// LocalAppData\CalviRa\PCOptimizer\RegistryBackups\backup-yyyymmdd-hhmmss.reg
    /// (via reg.exe), then deletes/removes each item. Returns (fixed, failed, backup path).
    /// An issue whose key could not be backed up is not removed.
    /// </summary>
    public static (int fixedCount, int failed, string? backupPath) Fix(IEnumerable<RegistryIssue> issues)
    {
        var list = issues.ToList();
        // With an empty list, no backup folder or file is created.
        if (list.Count == 0) return (0, 0, null);

        Directory.CreateDirectory(BackupFolder);
        var backupPath = Path.Combine(BackupFolder,
            $"backup-{DateTime.Now:yyyyMMdd-HHmmss}.reg");

        // Export every key we are about to touch so the change is reversible.
        var exports = new List<string>();
        var exported = new HashSet<string>();
        var part = 0;
        // Value fixes export their whole containing key; Distinct means a key shared by several
        // issues is exported once.
        foreach (var keyPath in list.Select(x => x.Hive + "\\" + x.KeyPath).Distinct())
        {
            var partFile = Path.Combine(BackupFolder, $"part-{part++}.reg");
            // Only parts that reg.exe exported with exit code 0 join the backup, and issues whose
            // key failed to export are left in place below and counted as failed.
            if (RegExe("export", keyPath, partFile, "/y") == 0) { exports.Add(partFile); exported.Add(keyPath); }
        }
        // Merge all parts into the single backup file (drop each part's
        // "Windows Registry Editor Version 5.00" header).
        if (exports.Count > 0)
        {
            // Encoding.Unicode writes UTF-16 with a byte order mark, the encoding the version 5.00
            // .reg format uses.
            using var sw = new StreamWriter(backupPath, false, System.Text.Encoding.Unicode);
            sw.WriteLine("Windows Registry Editor Version 5.00");
            foreach (var p in exports)
            {
                // Skip(1) drops each part's header line, which the merged file has already written
                // once above.
                foreach (var line in File.ReadLines(p).Skip(1))
                    sw.WriteLine(line);
                File.Delete(p);
            }
        }
        else return (0, list.Count, null); // nothing could be backed up — don't touch

        var fixedCount = 0; var failed = 0;
        foreach (var it in list)
        {
            if (!exported.Contains(it.Hive + "\\" + it.KeyPath)) { failed++; continue; }
            try
            {
                // Any hive string other than "HKCU" maps to HKLM.
                var root = it.Hive == "HKCU" ? Registry.CurrentUser : Registry.LocalMachine;
                if (it.DeleteKey)
                {
                    // delete the whole key under its parent
                    var parent = it.KeyPath[..it.KeyPath.LastIndexOf('\\')];
                    using var pk = root.OpenSubKey(parent, true);
                    if (pk == null) { failed++; continue; }
                    // Passing false means a key that is already gone counts as fixed rather than
                    // failed.
                    pk.DeleteSubKeyTree(it.KeyPath[(parent.Length + 1)..], false);
                }
                else
                {
                    using var k = root.OpenSubKey(it.KeyPath, true);
                    if (k == null) { failed++; continue; }
                    // A null ValueName becomes "", the key's default value, which is what Sound
                    // Events records.
                    k.DeleteValue(it.ValueName ?? "", false);
                }
                fixedCount++;
            }
            catch { failed++; }
        }
        return (fixedCount, failed, backupPath);
    }

    /// <summary>Lists .reg backups, newest first.</summary>
    public static IReadOnlyList<FileInfo> Backups() =>
        Directory.Exists(BackupFolder)
            ? new DirectoryInfo(BackupFolder).GetFiles("backup-*.reg").OrderByDescending(f => f.LastWriteTime).ToList()
            : Array.Empty<FileInfo>();

    /// <summary>Restores a .reg backup via reg.exe import.</summary>
    public static bool Restore(string file) => RegExe("import", file) == 0;

    /// <summary>
    /// Reduces a registry VALUE string to the program it points to (dropping
    /// arguments and a trailing ",N" index), or null when the value isn't safe
    /// to validate (network path, relative path, not on a ready fixed drive).
    /// </summary>
    private static string? Clean(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return null;
        var s = Environment.ExpandEnvironmentVariables(raw.Trim());
        // Quoted: take the first quoted run  ("a.exe" -x y)  -> a.exe.
        if (s.StartsWith('"'))
        {
            var close = s.IndexOf('"', 1);
            // For an opening quote with no closing quote, or an empty pair, all quotes are trimmed
            // instead.
            s = close > 1 ? s[1..close] : s.Trim('"');
        }
        else
        {
            var exeAt = s.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            // In an unquoted value, everything after the first ".exe" is cut off, so "C:\a.exe -x"
            // becomes "C:\a.exe". Paths with spaces are kept as long as they end in .exe.
            if (exeAt > 0) s = s[..(exeAt + 4)];
            // Drop a trailing ",<index>" style suffix shell DLL refs use.
            var comma = s.LastIndexOf(',');
            // This applies only when the text after the last comma parses as an integer, for
            // example "C:\x.dll,0" becomes "C:\x.dll". The comma > 2 check stops a comma inside
            // the drive root from matching.
            if (comma > 2 && int.TryParse(s[(comma + 1)..], out _)) s = s[..comma];
        }
        s = s.Trim();
        // Only validate real on-disk file paths. Reject anything that isn't a
        // rooted path, network UNC paths, and paths not on a ready fixed drive.
        if (!Path.IsPathRooted(s) || s.StartsWith(@"\\")) return null;
        try { var d = new DriveInfo(Path.GetPathRoot(s)!); if (!d.IsReady || d.DriveType != DriveType.Fixed) return null; }
        catch { return null; }
        return s;
    }

    private static void ForSubKeys(RegistryKey hive, string path, Action<RegistryKey, string> each)
    {
        using var parent = hive.OpenSubKey(path);
        if (parent == null) return;
        foreach (var name in parent.GetSubKeyNames())
        {
            // A subkey that cannot be opened or that throws in the callback is skipped, and the
            // loop moves on to its siblings.
            try { using var k = parent.OpenSubKey(name); if (k != null) each(k, name); }
            catch { }
        }
    }

    private static void ForValues(RegistryKey hive, string path, Action<string, string?> each)
    {
        using var k = hive.OpenSubKey(path);
        if (k == null) return;
        foreach (var name in k.GetValueNames())
            each(name, k.GetValue(name)?.ToString());
    }

    private static int RegExe(params string[] args)
    {
        try
        {
            var psi = new System.Diagnostics.ProcessStartInfo("reg.exe")
            { CreateNoWindow = true, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in args) psi.ArgumentList.Add(arg);
            using var p = System.Diagnostics.Process.Start(psi)!;
            // After a 30-second timeout the process may still be running, so reading ExitCode
            // throws and the catch returns -1, which counts as failure.
            p.WaitForExit(30000);
            return p.ExitCode;
        }
        catch { return -1; }
    }
}
