/*
 * Builds a list of installed programs from the registry's Uninstall keys. ListApps reads two
 * machine-wide paths and then the per-user native path, in that order. It drops rows with no name,
 * names starting with "KB", and system components that have no command. It keeps the first entry
 * seen for each name, ignoring case, and returns them sorted by name. Each InstalledApp is
 * immutable once built.
 */
namespace LormeZo.Core.Management
{
    public sealed class InstalledApp
    {
        public required string Id { get; init; }
        public required string Name { get; init; }
        public string Publisher { get; init; } = "";
        public string Version { get; init; } = "";
        public long EstimatedBytes { get; init; }
        public string UninstallCommand { get; init; } = "";
        public string QuietUninstallCommand { get; init; } = "";
        public string IconPath { get; init; } = "";
        public string InstallLocation { get; init; } = "";
        public DateTime? InstallDate { get; init; }
        public bool PerUser { get; init; }

        /// <summary>
        /// UninstallCommand comes from UninstallString, or from QuietUninstallString when
        /// UninstallString is absent, so an entry with either value counts as uninstallable.
        /// </summary>
        public bool CanUninstall => !string.IsNullOrWhiteSpace(UninstallCommand);
    }

    /// <summary>
    /// Reads the Windows uninstall registry (machine-wide, 32-bit and per-user) and returns one entry
    /// per display name, with the entry's own UninstallString/QuietUninstallString.
    /// </summary>
    public static class InstalledAppsService
    {
        /// <summary>
        /// Roots[0] is also the path read under HKEY_CURRENT_USER.
        /// </summary>
        static readonly string[] Roots =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
        };

        public static IReadOnlyList<InstalledApp> ListApps()
        {
            var byName = new Dictionary<string, InstalledApp>(StringComparer.OrdinalIgnoreCase);

            // The loop yields three pairs in order: LocalMachine with Roots[0], LocalMachine with
            // Roots[1], then CurrentUser with Roots[0]. Because the first name seen wins,
            // machine-wide entries take precedence over per-user ones with the same name.
            foreach (var (hive, sub) in Roots.Select(r => (Microsoft.Win32.RegistryHive.LocalMachine, r))
                                    .Append((Microsoft.Win32.RegistryHive.CurrentUser, Roots[0])))
            {
                using var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(hive,
                    Microsoft.Win32.RegistryView.Default);
                using var root = baseKey.OpenSubKey(sub);
                // A path that does not exist on this machine is skipped rather than treated as an
                // error.
                if (root is null) continue;

                foreach (var keyName in root.GetSubKeyNames())
                {
                    using var key = root.OpenSubKey(keyName);
                    if (key is null) continue;

                    var name = key.GetValue("DisplayName")?.ToString();
                    if (string.IsNullOrWhiteSpace(name)) continue;
                    // Skip Windows update/patch rows that flood the Uninstall key.
                    if (name.StartsWith("KB", StringComparison.OrdinalIgnoreCase)) continue;

                    // System components without an uninstall command are hidden.
                    var uninstall = key.GetValue("UninstallString")?.ToString()
                                 ?? key.GetValue("QuietUninstallString")?.ToString() ?? "";
                    // A SystemComponent flag alone does not hide an entry. The row is dropped only
                    // when the flag is 1 and no command was found.
                    if (key.GetValue("SystemComponent") is int c && c == 1 && string.IsNullOrWhiteSpace(uninstall))
                        continue;

                    long estimatedBytes = 0;
                    // EstimatedSize is stored in kilobytes. For example, 2048 becomes 2097152
                    // bytes.
                    if (key.GetValue("EstimatedSize") is int e) estimatedBytes = e * 1024L;

                    // The Id records where the entry came from, for example
                    // HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ followed by the
                    // subkey name.
                    var id = $"{(hive == Microsoft.Win32.RegistryHive.CurrentUser ? "HKCU" : "HKLM")}\\{sub}\\{keyName}";

                    // Same program can show up in both hives/views — keep one, prefer the first seen.
                    if (byName.ContainsKey(name)) continue;

                    byName[name] = new InstalledApp
                    {
                        Id = id,
                        Name = name,
                        Publisher = key.GetValue("Publisher")?.ToString() ?? "",
                        Version = key.GetValue("DisplayVersion")?.ToString() ?? "",
                        EstimatedBytes = estimatedBytes,
                        UninstallCommand = uninstall,
                        QuietUninstallCommand = key.GetValue("QuietUninstallString")?.ToString() ?? "",
                        IconPath = CleanIcon(key.GetValue("DisplayIcon")?.ToString()),
                        InstallLocation = key.GetValue("InstallLocation")?.ToString()?.Trim('"') ?? "",
                        InstallDate = ParseDate(key.GetValue("InstallDate")?.ToString()),
                        PerUser = hive == Microsoft.Win32.RegistryHive.CurrentUser,
                    };
                }
            }

            // Dictionary order is not relied on; the result is sorted by name, ignoring case.
            return byName.Values.OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// DisplayIcon is either "path\app.exe" or "path\app.exe,0". Strips the optional resource index
        /// suffix and returns an empty string for anything that isn't an existing file.
        /// </summary>
        static string CleanIcon(string? raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return "";
            // A quoted value with an index, such as "C:\x.exe",0 including its opening quote,
            // loses only the leading quote here, because the trailing character is the digit.
            var path = raw.Trim().Trim('"');
            int comma = path.LastIndexOf(',');
            // The suffix is cut only when it parses as an integer and the comma comes after
            // position 2. Otherwise the comma stays as part of the path.
            if (comma > 2 && int.TryParse(path[(comma + 1)..].Trim(), out _))
                path = path[..comma];
            // The second trim removes the quote left before the comma. In the example, C:\x.exe"
            // becomes C:\x.exe.
            path = Environment.ExpandEnvironmentVariables(path.Trim().Trim('"'));
            // A value whose path does not exist after expansion gives an empty string.
            return File.Exists(path) ? path : "";
        }

        /// <summary>
        /// Only an exact eight-digit yyyyMMdd string parses. Null, empty or any other format gives
        /// null.
        /// </summary>
        static DateTime? ParseDate(string? yyyymmdd) =>
            DateTime.TryParseExact(yyyymmdd, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out var d) ? d : null;
    }

    /// <summary>One installed device driver.</summary>
    public sealed record InstalledDriver(string Device, string Class, string Version, string Provider, DateTime? Date);
}
