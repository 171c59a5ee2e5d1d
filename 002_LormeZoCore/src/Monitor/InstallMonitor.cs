using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using LormeZo.Core.Localization;
using LormeZo.Core.Programs;
using LormeZo.Core.Removal;
using LormeZo.Core.Util;
using Microsoft.Win32;

namespace LormeZo.Core.Monitor
{
    /// <summary>
    /// Install-first tracking. The user snapshots the machine BEFORE installing a program and
    /// scans AFTER. Everything that is new afterwards was left behind by that install and is, by
    /// construction, attributable to it.
    ///
    /// Scope is deliberately narrow: only locations where an installer leaves durable residue.
    /// The enormous streams of scratch/cache/history data that ordinary programs write forever
    /// are excluded from the walk, so they never look like leftovers.
    /// </summary>
    public static class InstallMonitor
    {
        public static string SnapshotFile => System.IO.Path.Combine(AppEnv.MonitorDir, "before.snap");

        public static bool HasPendingSnapshot => System.IO.File.Exists(SnapshotFile);

        public static DateTime? PendingSnapshotTime
        {
            get
            {
                try { return HasPendingSnapshot ? System.IO.File.GetLastWriteTime(SnapshotFile) : (DateTime?)null; }
                catch { return null; }
            }
        }

        // Directory names that are never descended into, wherever they appear: caches, logs,
        // sessions and browser/WebView stores are written constantly by every app and are never
        // install residue. The directory itself is still recorded; only its contents are skipped.
        private static readonly HashSet<string> LeafExcludes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Cache", "Caches", "Code Cache", "GPUCache", "Cache_Data", "CachedData",
            "logs", "log", "Crashpad", "Crash Reports", "Temp", "tmp", "IndexedDB",
            "Local Storage", "Session Storage", "Service Worker", "blob_storage", "Network",
            "DawnCache", "DawnGraphiteCache", "DawnWebGPUCache", "GrShaderCache", "ShaderCache",
            "shared_proto_db", "WebStorage", "workspaceStorage", "globalStorage", "History",
            "Sessions", "databases"
        };

        private sealed class FileRoot
        {
            public string Path;
            public int MaxDepth;
        }
        private static readonly HashSet<string> NoiseExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".log", ".tmp", ".etl", ".lock", ".pf", ".ldb", ".db-journal", ".db-wal", ".db-shm", ".old", ".bak"
        };

        // ---- walking -------------------------------------------------------------------

        private static List<FileRoot> FileRoots()
        {
            var roots = new List<FileRoot>();
            Add(AppEnv.ProgramFiles);
            Add(AppEnv.ProgramFilesX86);
            Add(AppEnv.ProgramData);
            Add(AppEnv.RoamingAppData);
            Add(AppEnv.LocalAppData);
            Add(AppEnv.LocalLow);
            // Shortcuts. Profile root and Desktop one level deep: an installer sometimes drops
            // a program folder or a multi-icon package straight onto the Desktop.
            Add(AppEnv.UserProfile, 1);
            Add(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), 1);
            Add(Environment.GetFolderPath(Environment.SpecialFolder.Personal), 1); // Documents
            Add(AppEnv.PublicDesktop, 1);
            // Windows area: only exact well-known paths, never the whole tree.
            Add(AppEnv.WindowsDir, 1);
            Add(Environment.SystemDirectory, 1);
            Add(System.IO.Path.Combine(AppEnv.WindowsDir, "SysWOW64"), 1);
            Add(System.IO.Path.Combine(Environment.SystemDirectory, "drivers"), 1);
            return roots;

            void Add(string p, int depth = int.MaxValue)
            {
                var n = PathUtil.Normalize(p);
                if (n != null && System.IO.Directory.Exists(n)) roots.Add(new FileRoot { Path = n, MaxDepth = depth });
            }
        }

        private static List<string> _excludes, _includes;
        private static HashSet<string> _excludeSet;

        private static void InitFilters()
        {
            if (_excludes != null) return;
            string l(string s) => System.IO.Path.Combine(AppEnv.LocalAppData, s);
            string ro(string s) => System.IO.Path.Combine(AppEnv.RoamingAppData, s);
            string pd(string s) => System.IO.Path.Combine(AppEnv.ProgramData, s);
            var ex = new List<string>
            {
                AppEnv.TempDir, l("Temp"), l("Packages"), l("Microsoft"),
                l(@"Google\Chrome\User Data"), l("BraveSoftware"), l("Mozilla"), l(@"Vivaldi\User Data"),
                // GPU shader / compile caches grow on every game launch and are never install
                // residue.
                l("D3DSCache"), l("NVIDIA"), l("AMD"), l("CrashDumps"), l("ConnectedDevicesPlatform"),
                l("Comms"),
                // Package-manager downloads, never install residue.
                l("npm-cache"), l("pip"), l("NuGet"), l("Yarn"), l("go-build"), l("Docker"),
                // Windows rewrites icon/shell caches constantly during an install; their few
                // genuine install changes are covered by uninstall / app-path / store entries.
                l("IconCache.db"),
                // Constant per-user writes that are never install residue: shortcut/MRU
                // recency lists and app profiles.
                ro(@"Microsoft\Windows\Recent"), ro(@"Mozilla\Firefox\Profiles"),
                ro(@"Microsoft\Teams"),
                // Desktop-theme wallpapers, rewritten on every theme sync.
                ro(@"Microsoft\Windows\Themes"),
                // ProgramData container folders an installer shares with Windows itself.
                pd("Microsoft"), pd("Packages"), pd("USOShared"), pd("USOPrivate"),
                // Vendor data stores that churn on their own without being install residue.
                pd(@"regid.1991-06.com.microsoft"), pd("NVIDIA"), pd("NVIDIA Corporation"), pd("Docker"),
                pd(@"Package Cache\.unverified"),
                // \Program Files\WindowsApps: huge, TrustedInstaller-locked, and regenerated on
                // every Store update — a store install holds only the tiny alias/manifest,
                // which the WindowsApps include below records.
                System.IO.Path.Combine(AppEnv.ProgramFiles, "WindowsApps"),
                // Windows Defender's own program folders, updated by the platform itself.
                System.IO.Path.Combine(AppEnv.ProgramFiles, "Windows Defender"),
                System.IO.Path.Combine(AppEnv.ProgramFiles, "Windows Defender Advanced Threat Protection"),
                System.IO.Path.Combine(AppEnv.WindowsDir, "Temp"),
                System.IO.Path.Combine(AppEnv.WindowsDir, "Prefetch"),
                System.IO.Path.Combine(AppEnv.WindowsDir, "Logs"),
                System.IO.Path.Combine(AppEnv.WindowsDir, "SoftwareDistribution"),
                System.IO.Path.Combine(Environment.SystemDirectory, "LogFiles"),
                System.IO.Path.Combine(Environment.SystemDirectory, @"Tasks"),
                // Per-user registry hive file — written incessantly by every program and by
                // Windows itself.
                System.IO.Path.Combine(AppEnv.UserProfile, "NTUSER.DAT"),
                // The app's own data folder: its own writes must never be reported as install
                // residue.
                AppEnv.DataDir
            };
            var inc = new List<string>
            {
                // Always-scanned children of folders the exclusions above cut away wholesale:
                // the common Start Menu and the per-user app-execution aliases.
                pd(@"Microsoft\Windows\Start Menu"),
                l(@"Microsoft\WindowsApps")
            };
            _includes = inc.Select(PathUtil.Normalize).Where(p => p != null).ToList();
            // OrdinalIgnoreCase: this set is probed at every directory visit.
            _excludeSet = new HashSet<string>(ex.Select(PathUtil.Normalize).Where(p => p != null), StringComparer.OrdinalIgnoreCase);
            _excludes = _excludeSet.ToList();
        }

        private static bool Recordable(string path)
        {
            foreach (var ex in _excludes)
            {
                if (PathUtil.IsUnder(path, ex))
                {
                    // A holey exclusion still records its declared includes: the Start Menu is
                    // the one install artifact that routinely lands inside ProgramData\Microsoft.
                    foreach (var inc in _includes)
                        if (PathUtil.IsUnder(path, inc)) return true;
                    return false;
                }
            }
            return true;
        }

        private static bool LeadsToInclude(string path)
        {
            foreach (var inc in _includes)
                if (PathUtil.IsUnder(inc, path, false)) return true;
            return false;
        }

        /// <summary>Walks the roots depth-first. Reparse points are visited but never
        /// descended into, so a junction or symlink is reported without re-reading its
        /// target.</summary>
        private static void WalkFiles(Func<FsEntry, bool> visit, IProgress<string> progress, CancellationToken ct)
        {
            InitFilters();
            // Visitors lock their own output, so the roots are walked in parallel to overlap
            // I/O waits.
            var po = new ParallelOptions { CancellationToken = ct, MaxDegreeOfParallelism = Math.Max(2, Environment.ProcessorCount) };
            Parallel.ForEach(FileRoots(), po, root =>
            {
            progress?.Report(L.F("กำลังอ่านไฟล์: {0}", root.Path));
            var stack = new Stack<(string dir, int depth, bool record)>();
            // The whole-tree Recordable() probe is needed only DOWN to an exclusion — every
            // directory above one is recordable by definition, so descending through such a
            // parent needs only an exact exclude-set probe per visited entry.
            stack.Push((root.Path, 0, Recordable(root.Path)));
            while (stack.Count > 0)
            {
                ct.ThrowIfCancellationRequested();
                var (dir, depth, record) = stack.Pop();
                foreach (var e in FastDir.List(dir))
                {
                    bool recurse = e.IsDirectory && !e.IsReparsePoint && depth + 1 < root.MaxDepth;
                    if (!(record ? !_excludeSet.Contains(e.Path) || UnderInclude(e.Path) : Recordable(e.Path)))
                    {
                        // Excluded subtree — but not if it leads to a declared include.
                        if (recurse && LeadsToInclude(e.Path)) stack.Push((e.Path, depth + 1, false));
                        continue;
                    }
                    if (visit(e) && recurse && !LeafExcludes.Contains(e.Name))
                        stack.Push((e.Path, depth + 1, true));
                }
            }
            }); // Parallel.ForEach(FileRoots())
        }

        private static bool UnderInclude(string path)
        {
            foreach (var inc in _includes)
                if (PathUtil.IsUnder(path, inc)) return true;
            return false;
        }

        private sealed class RegVisitor
        {
            public Func<string, ulong, bool> Key;       // key path + key ident; descend into the key?
            public Action<string, string, ulong, ulong> Value; // key path + name + value ident + data hash
        }

        /// <summary>Durable registry churn that is never an install: Windows / Store / update
        /// / Internet cache bookkeeping. Exclusion is exact and never holey — install records
        /// live elsewhere.</summary>
        private static readonly string[] RegExcludes =
        {
            @"HKLM\SOFTWARE\Microsoft\Windows Defender", @"HKLM\SOFTWARE\Microsoft\Windows Search",
            @"HKLM\SOFTWARE\Microsoft\SQMClient", @"HKLM\SOFTWARE\Microsoft\WindowsUpdate",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Appx",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\AppModel",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Diagnostics",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Group Policy",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Reliability",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\CloudStore",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\FolderDescriptions",
            @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Schedule",
            @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList",
            @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Perflib",
            @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkList",
            @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Notifications",
            @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Superfetch",
            @"HKLM\SOFTWARE\Microsoft\Tracing", @"HKLM\SOFTWARE\Microsoft\Cryptography",
            @"HKLM\SOFTWARE\Microsoft\SystemCertificates", @"HKLM\SOFTWARE\Microsoft\PolicyManager",
            @"HKLM\SOFTWARE\Microsoft\EdgeUpdate", @"HKLM\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components",
            @"HKLM\SOFTWARE\Microsoft\Windows Defender Security Center",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Holographic",
            @"HKLM\SOFTWARE\Microsoft\DRM", @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Store",
            @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\UFH",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\CloudStore",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Notifications",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Search",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\SearchSettings",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\UFH",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Store",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Internet Settings",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Holographic",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\DeliveryOptimization",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Privacy",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\BackgroundAccessApplications",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\ContentDeliveryManager",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\PushNotifications",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Shell Extensions\Cached",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\AppHost",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\GameDVR",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\TaskManager",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\ImmersiveShell",
            @"HKCU\Software\Microsoft\Windows\Shell",
            @"HKCU\Software\Microsoft\Windows NT\CurrentVersion\TaskManager",
            @"HKCU\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags",
            @"HKCU\Software\Microsoft\Windows NT\CurrentVersion\HostActivityManager",
            @"HKCU\Software\Classes\Local Settings", @"HKCU\Software\Microsoft\Edge",
            @"HKCU\Software\Microsoft\OneDrive", @"HKCU\Software\Microsoft\Office",
            @"HKCU\Software\Microsoft\Input", @"HKCU\Software\Microsoft\InputPersonalization",
            @"HKCU\Software\Microsoft\Speech_OneCore", @"HKCU\Software\Microsoft\IdentityCRL",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Diagnostics",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\WinTrust",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Lock Screen",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Themes",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Policies",
            @"HKCU\Software\Microsoft\Terminal Server Client", @"HKCU\Software\Microsoft\Clipboard",
            @"HKCU\Software\Microsoft\Multimedia"
        };
        private static readonly HashSet<string> RegExcludeSet =
            new HashSet<string>(RegExcludes.Concat(new[] { @"HKLM\SOFTWARE\Microsoft\Wbem" }), StringComparer.OrdinalIgnoreCase);

        private static bool RegExcluded(string path) => RegExcludeSet.Contains(path);

        private static readonly (IntPtr Hive, string Name, string Path)[] RegRoots =
        {
            (NativeMethods.HKEY_LOCAL_MACHINE, "HKLM", @"SOFTWARE"),
            (NativeMethods.HKEY_CURRENT_USER, "HKCU", @"Software"),
            (NativeMethods.HKEY_CURRENT_USER, "HKCU", "Environment"),
            (NativeMethods.HKEY_LOCAL_MACHINE, "HKLM", @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment")
        };
        private const int KeyRead = 131353; // KEY_READ

        private static void WalkRegistry(RegVisitor v, IProgress<string> progress, CancellationToken ct)
        {
            var heavy = new List<(IntPtr h, string sub, string path, ulong keyHash)>();
            foreach (var (hive, hn, sub) in RegRoots)
            {
                string rootPath = hn + "\\" + sub;
                if (NativeMethods.RegOpenKeyExW(hive, sub, 0, KeyRead, out var h) != 0) continue;
                try
                {
                    // Ident hashing starts from a root constant instead of re-hashing the full
                    // key path per registry key — Hash.Path(path) == Hash.Path(rootPath) chained
                    // with the same two steps, so a key's id equals Hash.Path of its full path.
                    ulong rootHash = Hash.Path(rootPath);
                    v.Key(rootPath, rootHash);
                    // The hives' top level is a handful of enormous trees — depth-first that is
                    // one serial core grinding the whole machine. Collect them all first, then
                    // walk them in parallel.
                    foreach (var child in WalkKey(h, rootPath, rootHash, v, ct, recurse: false))
                    {
                        var p = rootPath + "\\" + child;
                        if (RegExcluded(p)) continue;
                        ulong ch = Hash.Continue(Hash.Continue(rootHash, "\\"), child);
                        if (!v.Key(p, ch)) continue;
                        heavy.Add((hive, sub + "\\" + child, p, ch));
                    }
                }
                finally { NativeMethods.RegCloseKey(h); }
            }
            var po = new ParallelOptions { CancellationToken = ct, MaxDegreeOfParallelism = Math.Max(2, Environment.ProcessorCount) };
            // Short subpaths (Software / Microsoft / Classes — the big trees) first so the
            // long-pole workers start immediately.
            Parallel.ForEach(heavy.OrderByDescending(j => j.sub.Length < 20), po, job =>
            {
                progress?.Report(L.F("กำลังอ่านรีจิสทรี: {0}", job.path));
                if (NativeMethods.RegOpenKeyExW(job.h, job.sub, 0, KeyRead, out var kh) != 0) return;
                try { WalkKey(kh, job.path, job.keyHash, v, ct); } finally { NativeMethods.RegCloseKey(kh); }
            });
        }

        /// <summary>
        /// Reports every value of the key and returns its subkey names; with recurse set it
        /// also descends into each subkey the visitor accepts. Identities are chained path
        /// hashes, and the name and data buffers are reused across the enumeration.
        /// </summary>
        private static List<string> WalkKey(IntPtr h, string path, ulong keyHash, RegVisitor v, CancellationToken ct, bool recurse = true)
        {
            ct.ThrowIfCancellationRequested();
            var subs = new List<string>();
            if (NativeMethods.RegQueryInfoKeyW(h, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                    out int subCount, out int maxSubKeyLen, IntPtr.Zero, out int valCount, out int maxValName, out int maxValData, IntPtr.Zero, IntPtr.Zero) != 0)
                return subs;

            if (valCount > 0)
            {
                // Sized from the key's maximum name and data lengths and reused across the
                // whole enumeration.
                var nameBuf = new char[maxValName + 2];
                var dataBuf = new byte[Math.Max(maxValData, 16)];
                ulong sep = Hash.Separator(keyHash);
                for (int i = 0; ; i++)
                {
                    int nameLen = nameBuf.Length, dataLen = dataBuf.Length;
                    int ret = NativeMethods.RegEnumValueW(h, i, nameBuf, ref nameLen, IntPtr.Zero, out int vType, dataBuf, ref dataLen);
                    if (ret == 259) break; // NO_MORE_ITEMS
                    if (ret == 234) // MORE_DATA — a value grew between query and enum; buffers are stale now
                    {
                        nameBuf = new char[Math.Max(nameBuf.Length * 2, 512)];
                        dataBuf = new byte[Math.Max(dataBuf.Length * 2, dataLen + 16)];
                        i--;
                        continue;
                    }
                    if (ret != 0) break;
                    var name = new string(nameBuf, 0, nameLen);
                    v.Value(path, name, Hash.Continue(sep, name), Hash.Bytes(Hash.Int(Hash.Offset, vType), dataBuf, dataLen));
                }
            }
            if (subCount == 0) return subs;
            var nbuf = new char[maxSubKeyLen + 2];
            var list = new List<string>(subCount);
            for (int i = 0; ; i++)
            {
                int len = nbuf.Length;
                int ret = NativeMethods.RegEnumKeyExW(h, i, nbuf, ref len, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                if (ret == 259) break;
                if (ret == 234) { nbuf = new char[nbuf.Length * 2]; i--; continue; }
                if (ret != 0) break;
                list.Add(new string(nbuf, 0, len));
            }
            if (!recurse) return list;

            foreach (var child in list)
            {
                var p = path + "\\" + child;
                if (RegExcluded(p)) continue;
                ulong ch = Hash.Continue(Hash.Continue(keyHash, "\\"), child);
                if (!v.Key(p, ch)) continue;
                if (NativeMethods.RegOpenKeyExW(h, child, 0, KeyRead, out var kh) != 0) continue;
                try { WalkKey(kh, p, ch, v, ct); } finally { NativeMethods.RegCloseKey(kh); }
            }
            return list;
        }

        // ---- service diff --------------------------------------------------------------

        private static HashSet<string> ServiceNames()
        {
            using var k = RegUtil.Open(@"HKLM\SYSTEM\CurrentControlSet\Services", false);
            return new HashSet<string>(RegUtil.SubKeyNames(k), StringComparer.OrdinalIgnoreCase);
        }

        // ---- snapshot diff -------------------------------------------------------------

        /// <summary>Records the current machine state: files, folders, registry keys and
        /// values, services and scheduled tasks, collected in parallel.</summary>
        public static Snapshot Take(IProgress<string> progress = null, CancellationToken ct = default)
        {
            var s = new Snapshot { TakenUtc = DateTime.UtcNow };
            var files = Task.Run(() => WalkFiles(e =>
            {
                var id = Hash.Path(e.Path);
                if (e.IsDirectory) { lock (s.Dirs) { s.Dirs.Add(id); } }
                else { lock (s.Files) { s.Files.Add(id); } }
                return true;
            }, progress, ct));
            var reg = Task.Run(() => WalkRegistry(new RegVisitor
            {
                Key = (_, h) => { lock (s.Keys) { s.Keys.Add(h); } return true; },
                Value = (_, _, id, data) => { lock (s.Values) { s.Values[id] = data; } }
            }, progress, ct));
            var svc = Task.Run(() =>
            {
                foreach (var n in ServiceNames()) s.Services.Add(n);
                try { foreach (var t in ScheduledTasks.Query()) s.Tasks.Add(t.FullPath); } catch { }
            });
            WaitAll(files, reg, svc);
            return s;
        }

        // Task.WaitAll wraps every failure in an AggregateException, which would demote a clean
        // user cancellation into a generic scan-failure dialog. Surface the cancellation as-is.
        private static void WaitAll(params Task[] tasks)
        {
            try { Task.WaitAll(tasks); }
            catch (AggregateException ex)
            {
                var oce = ex.Flatten().InnerExceptions.OfType<OperationCanceledException>().FirstOrDefault();
                if (oce != null) throw oce;
                throw ex.Flatten().InnerExceptions[0];
            }
        }

        public static void SavePending(Snapshot s) => s.Save(SnapshotFile);
        public static Snapshot LoadPending() => HasPendingSnapshot ? Snapshot.Load(SnapshotFile) : null;
        public static void DiscardPending() { try { System.IO.File.Delete(SnapshotFile); } catch { } }

        /// <summary>
        /// Produces the leftover list: everything present now that the snapshot predates.
        /// The registry is walked under HKLM\SOFTWARE and HKCU\Software, and the two Environment
        /// keys — HKCU is where installs live for per-user software. HKEY_CLASSES_ROOT is a merged
        /// view of the Classes keys under both, so it is never walked separately and never
        /// reported as a separate change.
        /// </summary>
        public static MonitorResult Diff(Snapshot before, IProgress<string> progress = null, CancellationToken ct = default)
        {
            var result = new MonitorResult();
            var gate = new object();

            var files = Task.Run(() => WalkFiles(e =>
            {
                var id = Hash.Path(e.Path);
                if (e.IsDirectory)
                {
                    if (before.Dirs.Contains(id)) return true;
                    Add(new MonitorItem { Kind = LeftoverKind.Folder, Path = e.Path });
                    return false; // everything inside a wholly-new folder is new by definition
                }
                if (!before.Files.Contains(id) && !NoiseExtensions.Contains(System.IO.Path.GetExtension(e.Path)))
                    Add(new MonitorItem { Kind = LeftoverKind.File, Path = e.Path });
                return false;
            }, progress, ct));

            void Add(MonitorItem i) { lock (gate) result.Items.Add(i); }

            var uninstallRoots = Programs.ProgramInventory.UninstallRoots;
            var reg = Task.Run(() => WalkRegistry(new RegVisitor
            {
                Key = (path, h) =>
                {
                    if (before.Keys.Contains(h)) return true;
                    Add(new MonitorItem { Kind = LeftoverKind.RegistryKey, Path = path });
                    // A new key directly under an uninstall root is the installed program's
                    // uninstall entry: record it and its display name for the trace.
                    string parent = RegUtil.Parent(path);
                    if (uninstallRoots.Any(r => string.Equals(r, parent, StringComparison.OrdinalIgnoreCase)))
                    {
                        string dn = RegUtil.GetString(path, "DisplayName");
                        lock (gate)
                        {
                            result.UninstallKeys.Add(path);
                            if (!string.IsNullOrWhiteSpace(dn)) result.DisplayNames.Add(dn.Trim());
                        }
                    }
                    return false;
                },
                Value = (path, name, id, data) =>
                {
                    if (!before.Values.TryGetValue(id, out var old))
                    { Add(new MonitorItem { Kind = LeftoverKind.RegistryValue, Path = path, ValueName = name }); return; }
                    if (old != data) lock (gate) result.ModifiedValues++;
                }
            }, progress, ct));
            WaitAll(files, reg);

            // Services and scheduled tasks are compared once both walks are done.
            progress?.Report(L.T("กำลังเทียบบริการและงานตามกำหนดเวลา…"));
            foreach (var n in ServiceNames())
                if (!before.Services.Contains(n))
                    result.Items.Add(new MonitorItem { Kind = LeftoverKind.Service, Path = n });
            try
            {
                foreach (var t in ScheduledTasks.Query())
                    if (!before.Tasks.Contains(t.FullPath) && !t.IsMicrosoft)
                        result.Items.Add(new MonitorItem { Kind = LeftoverKind.ScheduledTask, Path = t.FullPath });
            }
            catch { }

            result.Items.RemoveAll(i => i.Kind == LeftoverKind.RegistryValue && string.IsNullOrEmpty(i.ValueName));
            return result;
        }

        public static InstallTrace BuildTrace(string name, MonitorResult result) => new InstallTrace
        {
            Name = name,
            Created = DateTime.Now,
            UninstallKeys = result.UninstallKeys.ToList(),
            DisplayNames = result.DisplayNames.Count > 0 ? result.DisplayNames.ToList() : new List<string> { name },
            Entries = result.Items.Where(i => i.IsSelected).Select(i => i.ToEntry()).ToList()
        };
    }
}
