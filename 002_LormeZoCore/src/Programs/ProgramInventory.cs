/*
 * Reads every subkey of each uninstall root into an InstalledProgram through Read, which takes
 * per-user, 32-bit, update and MSI flags from the key's location and values and then checks that
 * the uninstaller is still present. GetPrograms drops system components, updates and nameless
 * entries unless includeHidden is set, then sorts the rest by name. ReadKey runs the same Read on
 * a single key path. MeasureInstallSize totals the bytes under the registered install location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using LormeZo.Core.Util;

namespace LormeZo.Core.Programs
{
    /// <summary>
    /// Enumerates installed programs from the Windows uninstall hives.
    /// Reads the machine (64- and 32-bit) and current-user hives; unreadable entries are skipped.
    /// </summary>
    public static class ProgramInventory
    {
        public static readonly string[] UninstallRoots = new[]
        {
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"HKLM\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall",
        };

        public static List<InstalledProgram> GetPrograms(bool includeHidden = false)
        {
            var list = new List<InstalledProgram>();
            foreach (string root in UninstallRoots)
            {
                using (var k = RegUtil.Open(root))
                {
                    // A root that cannot be opened comes back null and is skipped, so a missing
                    // hive removes only its own entries from the list.
                    if (k == null) continue;
                    foreach (string sub in RegUtil.SubKeyNames(k))
                    {
                        // The try sits around each subkey, so a key that throws while being read
                        // loses only that one entry.
                        try
                        {
                            using (var sk = k.OpenSubKey(sub))
                            {
                                if (sk == null) continue;
                                // The root is passed in as well as the full path, because Read
                                // takes IsPerUser and Is32Bit from the root's text.
                                var p = Read(sk, root + @"\" + sub, sub, root);
                                if (p == null) continue;
                                // The hidden filter runs after Read, so hidden entries still get
                                // their flags and uninstaller check; includeHidden only decides
                                // whether they are kept.
                                if (!includeHidden && (p.IsSystemComponent || p.IsUpdate ||
                                    string.IsNullOrWhiteSpace(p.DisplayName))) continue;
                                list.Add(p);
                            }
                        }
                        catch { }
                    }
                }
            }
            // A null DisplayName sorts under its KeyName instead; that case only arises when
            // includeHidden keeps nameless entries.
            return list.OrderBy(p => p.DisplayName ?? p.KeyName, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>Read a single uninstall key (used by live-monitoring resolution).</summary>
        public static InstalledProgram ReadKey(string keyPath)
        {
            using (var k = RegUtil.Open(keyPath))
            {
                if (k == null) return null;
                // The root is the key's parent path, so a path under HKCU gives IsPerUser, and one
                // under WOW6432Node gives Is32Bit, just as GetPrograms would.
                string root = RegUtil.Parent(keyPath);
                return Read(k, keyPath, RegUtil.Leaf(keyPath), root);
            }
        }

        static InstalledProgram Read(RegistryKey k, string keyPath, string keyName, string root)
        {
            string display = RegUtil.GetString(k, "DisplayName")?.Trim();
            string uninstall = RegUtil.GetString(k, "UninstallString")?.Trim();

            var p = new InstalledProgram
            {
                KeyPath = keyPath,
                KeyName = keyName,
                DisplayName = string.IsNullOrWhiteSpace(display) ? null : display,
                Publisher = RegUtil.GetString(k, "Publisher")?.Trim(),
                Version = RegUtil.GetString(k, "DisplayVersion")?.Trim(),
                InstallLocation = RegUtil.GetString(k, "InstallLocation")?.Trim().Trim('"'),
                UninstallString = uninstall,
                QuietUninstallString = RegUtil.GetString(k, "QuietUninstallString")?.Trim(),
                DisplayIcon = RegUtil.GetString(k, "DisplayIcon")?.Trim(),
                IsSystemComponent = RegUtil.GetInt(k, "SystemComponent") == 1,
                NoRemove = RegUtil.GetInt(k, "NoRemove") == 1,
                IsPerUser = root.StartsWith("HKCU", StringComparison.OrdinalIgnoreCase),
                Is32Bit = root.IndexOf("WOW6432Node", StringComparison.OrdinalIgnoreCase) >= 0,
            };

            string parent = RegUtil.GetString(k, "ParentKeyName");
            string releaseType = RegUtil.GetString(k, "ReleaseType") ?? "";
            // Any ParentKeyName at all, or a ReleaseType containing "Update" or "Hotfix" (such as
            // "Security Update"), marks the entry as an update.
            p.IsUpdate = !string.IsNullOrEmpty(parent) ||
                         releaseType.IndexOf("Update", StringComparison.OrdinalIgnoreCase) >= 0 ||
                         releaseType.IndexOf("Hotfix", StringComparison.OrdinalIgnoreCase) >= 0;

            // MSI product detection
            bool hasMsiFlag = RegUtil.GetInt(k, "WindowsInstaller") == 1;
            bool keyIsGuid = PathUtil.IsGuid(keyName);
            bool uninstallIsMsiexec = (uninstall ?? "").IndexOf("msiexec", StringComparison.OrdinalIgnoreCase) >= 0;
            // A GUID key name is required either way, because ProductCode is built from it; a key
            // named "Foo" with an msiexec uninstall string is not treated as MSI.
            p.IsMsi = (hasMsiFlag || uninstallIsMsiexec) && keyIsGuid;

            if (p.IsMsi)
            {
                // Braces are stripped and added back, so "{ab-cd}" and "ab-cd" both become
                // "{AB-CD}".
                string g = keyName.Trim('{', '}');
                p.ProductCode = "{" + g.ToUpperInvariant() + "}";
            }

            int? estKb = RegUtil.GetInt(k, "EstimatedSize");
            // EstimatedSize is in kilobytes: 2048 gives 2,097,152 bytes, with the long literal
            // keeping the product from overflowing int. A zero or missing value leaves SizeBytes
            // unset.
            if (estKb.HasValue && estKb.Value > 0) p.SizeBytes = estKb.Value * 1024L;

            string instdate = RegUtil.GetString(k, "InstallDate");
            // Only an exact eight-digit yyyyMMdd value parses; any other format leaves InstallDate
            // unset.
            if (!string.IsNullOrEmpty(instdate) &&
                DateTime.TryParseExact(instdate.Trim(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var d))
                p.InstallDate = d;

            p.UninstallerExists = CheckUninstaller(p);
            return p;
        }

        static bool CheckUninstaller(InstalledProgram p)
        {
            if (p.IsMsi)
            {
                try
                {
                    // If the query itself throws, the catch treats the product as still installed.
                    int state = NativeMethods.MsiQueryProductState(p.ProductCode);
                    return state != -1; // INSTALLSTATE_UNKNOWN means not registered
                }
                catch { return true; }
            }
            if (string.IsNullOrWhiteSpace(p.UninstallString)) return false;
            PathUtil.SplitCommand(p.UninstallString, out string exe, out _);
            if (string.IsNullOrEmpty(exe)) return false;
            // A bare file name cannot be checked on disk here, so it counts as existing.
            if (!Path.IsPathRooted(exe)) return true; // rely on PATH resolution at runtime
            return PathUtil.SafeFileExists(exe);
        }

        /// <summary>Estimate installation footprint by walking InstallLocation.</summary>
        public static long MeasureInstallSize(InstalledProgram p)
        {
            string root = PathUtil.Normalize(p.InstallLocation);
            // Returns 0 when there is no location, when it is a well-known folder, or when the
            // folder is gone, so a broad folder is never summed.
            if (root == null || SafetyGuard.IsWellKnownFolder(root) || !Directory.Exists(root)) return 0;
            return FastDir.Size(root);
        }
    }
}
