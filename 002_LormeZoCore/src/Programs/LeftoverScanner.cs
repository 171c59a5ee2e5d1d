/*
 * Finds what an installed program leaves behind on Windows: folders, shortcuts, registry keys and
 * values, services, scheduled tasks, firewall rules and startup entries. It matches each location
 * against a ProgramFingerprint's install folders, executable names, product and publisher names,
 * and optional installer trace. Scan stores the fingerprint, token and progress sink in fields,
 * clears the result map, then runs a fixed sequence of source scanners. Each scanner feeds
 * candidates through Add, which keeps one item per identity at its strongest confidence. Later
 * steps read what earlier ones recorded: the registered-application check needs registry keys
 * already found, and the installer-log check reuses the task list from the task scan. Finish drops
 * protected entries, downgrades folders that hold other programs or look like user data, prunes
 * entries covered by a parent, measures sizes, preselects everything not Low and sorts the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LormeZo.Core.Localization;
using LormeZo.Core.Monitor;
using LormeZo.Core.Removal;
using LormeZo.Core.Util;
using Microsoft.Win32;

namespace LormeZo.Core.Programs
{
    /// <summary>
    /// Extends the known-entry scan with broad, risk-weighted discovery. Every location is
    /// examined for one of the installation's identifying names. Every candidate carries a
    /// confidence level, and uncertain candidates stay review-only.
    /// </summary>
    public sealed class LeftoverScanner
    {
        /// <summary>
        /// Group labels are the text shown for each group and also the sort key through GroupOrder.
        /// IsDeep compares an item's group to these constants, so every Add passes one of them.
        /// </summary>
        public const string GroupFiles = "ไฟล์และโฟลเดอร์";
        public const string GroupShortcuts = "ทางลัด";
        public const string GroupRegistry = "รีจิสทรี";
        public const string GroupServices = "บริการและงานตามกำหนดเวลา";
        public const string GroupSystem = "การตั้งค่าระบบ (เริ่มอัตโนมัติ · PATH · ไฟร์วอลล์)";

        /// <summary>
        /// Order in which Finish lists the groups. A label missing here would get index -1 from
        /// Array.IndexOf and sort ahead of all of them.
        /// </summary>
        private static readonly string[] GroupOrder =
        {
            GroupFiles,
            GroupShortcuts,
            GroupRegistry,
            GroupServices,
            GroupSystem
        };

        /// <summary>Startup entries and the keys holding their enabled/disabled state.</summary>
        private static readonly (string Root, string ApprovedKey)[] RunKeys =
        {
            ("HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\Run",
             "HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\Run"),
            ("HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce", null),
            ("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run",
             "HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\Run"),
            ("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce", null),
            ("HKLM\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Run",
             "HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\Run32"),
            ("HKLM\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\RunOnce", null)
        };

        /// <summary>
        /// Per-user and machine-wide environment keys whose Path values ScanPathVariable splits on
        /// ';'. The array is public, so code outside this class can read the same pair.
        /// </summary>
        public static readonly string[] EnvironmentKeys =
        {
            "HKCU\\Environment",
            "HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment"
        };

        /// <summary>
        /// Path fragments of shared COM registrations: classes, interfaces, type libraries and
        /// AppIDs. ScanTrace keeps a traced key containing any of them at Low, because the same key
        /// can serve other software.
        /// </summary>
        private static readonly string[] SharedClassKeys =
        {
            "\\Classes\\CLSID\\", "\\Classes\\Interface\\", "\\Classes\\TypeLib\\", "\\Classes\\AppID\\"
        };

        /// <summary>
        /// Extensions of database, mail-store and wallet files. LooksLikeUserData treats one of
        /// these files larger than 64 KiB as user data. The set ignores case, so ".DB" counts like
        /// ".db".
        /// </summary>
        private static readonly HashSet<string> DataExtensions = new HashSet<string>(
            new[]
            {
                ".ibd", ".frm", ".myd", ".myi", ".mdf", ".ldf", ".ndf", ".sqlite", ".sqlite3",
                ".db", ".accdb", ".mdb", ".kdbx", ".pst", ".ost", ".dbf", ".fdb", ".gdb",
                ".realm", ".wallet"
            }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Options are fixed at construction. They decide profile breadth, extra folder and
        /// registry roots, and whether the deep registry and task scans run.
        /// </summary>
        private readonly ScanOptions _opt;
        /// <summary>
        /// Candidates of the current scan, keyed by LeftoverItem.Identity, so a location found by
        /// two sources yields a single item. Scan clears it at the start of each run.
        /// </summary>
        private readonly Dictionary<string, LeftoverItem> _items = new Dictionary<string, LeftoverItem>();

        /// <summary>
        /// Per-scan state that every scanner reads instead of taking parameters. Scan must set it
        /// before any scanner runs.
        /// </summary>
        private ProgramFingerprint _fp;
        private CancellationToken _ct;
        private IProgress<string> _progress;
        /// <summary>
        /// _tasks is not cleared between scans. A list loaded once, or supplied through TaskCache,
        /// is reused by later scans on the same instance.
        /// </summary>
        private List<TaskInfo> _tasks;
        /// <summary>
        /// List of all user profiles, loaded lazily by InOtherProfile and kept for the life of the
        /// instance.
        /// </summary>
        private List<string> _profiles;

        // Cache of the scheduled task list, which a caller may share across scans; the
        // installer-log cross check asks about tasks per entry.
        public List<TaskInfo> TaskCache { get => _tasks; set => _tasks = value; }

        /// <summary>
        /// The constructor does no scanning.
        /// </summary>
        public LeftoverScanner(ScanOptions options = null)
        {
            // A null options argument falls back to a default ScanOptions.
            _opt = options ?? new ScanOptions();
        }

        /// <summary>
        /// Deep means the Services group, which holds services and scheduled tasks, or the System
        /// group. The test looks only at the group label, not at the item kind.
        /// </summary>
        public static bool IsDeep(LeftoverItem item)
        {
            return item.Group == GroupServices || item.Group == GroupSystem;
        }

        // --------------------------------------------------------------------------------- run

        public List<LeftoverItem> Scan(ProgramFingerprint fp, IProgress<string> progress = null,
                                       CancellationToken ct = default(CancellationToken))
        {
            // These fields are set first because Add reads _fp.Program.DisplayName and every
            // scanner reads _fp and _ct.
            _fp = fp;
            _ct = ct;
            _progress = progress;
            // Items from a previous scan on this instance are discarded here; the cached task list
            // is kept.
            _items.Clear();

            // --- known entries first, then broad discovery building on top.
            Step(L.T("ตรวจรายการถอนการติดตั้ง…"));
            // Known entries go first at High. When Add meets an identity again at equal confidence
            // it keeps the first reason, so these entries keep their own reason if a later scanner
            // reaches the same place at High.
            ScanUninstallEntry();

            Step(L.T("ตรวจโฟลเดอร์ที่ติดตั้ง…"));
            // Install and cache folders are added only if they still exist.
            ScanInstallDirs();

            Step(L.T("ค้นหาโฟลเดอร์ข้อมูลของโปรแกรม…"));
            ScanFolderRoots();

            Step(L.T("ค้นหาทางลัด…"));
            ScanShortcuts();

            Step(L.T("ค้นหาคีย์รีจิสทรี…"));
            // The registry scanners run back to back under a single progress message. Cancellation
            // is checked inside the software-key loop but not between these calls.
            ScanSoftwareKeys();
            ScanAppPaths();
            ScanRunKeys();
            ScanPathVariable();
            ScanPathNamedValues();
            ScanOrphanUninstallEntries();

            Step(L.T("ค้นหาบริการ (Services)…"));
            ScanServices();

            Step(L.T("ค้นหากฎไฟร์วอลล์…"));
            ScanFirewall();

            // COM classes, type libraries and file types are walked only when DeepRegistry is set,
            // since this pass enumerates whole class hives.
            if (_opt.DeepRegistry)
            {
                Step(L.T("ตรวจคลาส COM และชนิดไฟล์ (สแกนละเอียด)…"));
                ScanClasses();
            }

            // This must run after the software-key and class scans. It accepts a registration only
            // when its capability key lies under a registry key already in _items, so running it
            // earlier would miss them.
            ScanRegisteredApplications();

            // Scheduled tasks are queried only when ScanScheduledTasks is set. The loaded list is
            // then kept in _tasks.
            if (_opt.ScanScheduledTasks)
            {
                Step(L.T("ตรวจงานตามกำหนดเวลา…"));
                ScanTasks();
            }

            // The installer-log cross check runs last among the sources. It can raise items found
            // earlier to High, and it reuses _tasks when ScanTasks already filled it.
            if (fp.Trace != null)
            {
                Step(L.T("เทียบกับบันทึกการติดตั้ง…"));
                ScanTrace();
            }

            Step(L.T("สรุปผล…"));
            // Finish turns _items into the filtered, pruned and sorted list the caller receives.
            return Finish();
        }

        private void Step(string msg)
        {
            // Cancellation is checked before reporting, so a cancelled scan throws
            // OperationCanceledException at the next step boundary without showing that step's
            // message.
            _ct.ThrowIfCancellationRequested();
            if (_progress != null) _progress.Report(msg);
        }

        // --------------------------------------------------------------------------- plumbing

        private void Add(LeftoverKind kind, string path, Confidence conf, string reason,
                         string group, string valueName = null, string detail = null,
                         bool allowSystem = false)
        {
            // Null or empty paths are dropped silently, so scanners can pass lookups that may fail
            // without checking them first.
            if (string.IsNullOrEmpty(path)) return;
            // Owner is the fingerprinted program's display name and is set on every candidate.
            var candidate = new LeftoverItem
            {
                Kind = kind,
                Path = path,
                ValueName = valueName,
                Detail = detail,
                Confidence = conf,
                Reason = reason,
                Group = group,
                AllowSystemLocation = allowSystem,
                Owner = _fp.Program.DisplayName
            };

            LeftoverItem existing;
            // On a duplicate identity only confidence and reason can change, and only toward a
            // stronger level. For example, an item added at Low and later at High ends up High
            // with the second reason. An item added at High and later at Medium stays High with
            // its first reason.
            if (_items.TryGetValue(candidate.Identity, out existing))
            {
                if (conf < existing.Confidence)           // Confidence: lower is stronger
                {
                    existing.Confidence = conf;
                    existing.Reason = reason;
                }
                return;
            }
            _items[candidate.Identity] = candidate;
        }

        /// <summary>
        /// Null-tolerant wrapper, so scanners can pass paths straight from registry reads that may
        /// have returned nothing.
        /// </summary>
        private bool UnderInstall(string path)
        {
            return path != null && _fp.IsUnderInstallDir(path);
        }

        // ------------------------------------------------------------------------ small sources

        private void ScanUninstallEntry()
        {
            // The program's own uninstall key is flagged at High as long as it still exists.
            if (RegUtil.KeyExists(_fp.Program.KeyPath))
                Add(LeftoverKind.RegistryKey, _fp.Program.KeyPath, Confidence.High,
                    L.T("รายการของโปรแกรมในหน้า 'ถอนการติดตั้ง' ยังค้างอยู่"), GroupRegistry);
        }

        private void ScanInstallDirs()
        {
            // Install folders and cache folders from the fingerprint are both taken at High when
            // the directory is still there.
            foreach (var dir in _fp.InstallDirs.Concat(_fp.CacheDirs))
            {
                if (PathUtil.SafeDirExists(dir))
                    Add(LeftoverKind.Folder, dir, Confidence.High,
                        L.T("โฟลเดอร์ที่โปรแกรมติดตั้งไว้"), GroupFiles);
            }
        }

        /// <summary>
        /// Returns every user profile when AllUserProfiles is set, otherwise only the current
        /// user's profile.
        /// </summary>
        private IEnumerable<string> Profiles()
        {
            return _opt.AllUserProfiles ? AppEnv.UserProfiles() : new List<string> { AppEnv.UserProfile };
        }

        // --------------------------------------------------------------------- folder discovery

        /// <summary>
        /// Every top-level directory in an application-data root whose name identifies the
        /// program or its publisher. Single walk per root.
        /// </summary>
        private void ScanFolderRoots()
        {
            // Each root carries the confidence and reason used when a subfolder's name matches the
            // product. Start Menu roots start at High, most data roots at Medium, and the bare
            // profile and temp folder at Low.
            var roots = new List<(string Path, Confidence TopConf, string TopReason)>
            {
                (AppEnv.ProgramFiles, Confidence.Medium, L.T("โฟลเดอร์ใน Program Files ที่ชื่อตรงกับโปรแกรม")),
                (AppEnv.ProgramFilesX86, Confidence.Medium, L.T("โฟลเดอร์ใน Program Files (x86) ที่ชื่อตรงกับโปรแกรม")),
                (AppEnv.ProgramData, Confidence.Medium, L.T("ข้อมูลของโปรแกรมใน ProgramData")),
                (AppEnv.CommonStartMenuPrograms, Confidence.High, L.T("โฟลเดอร์ของโปรแกรมในเมนู Start"))
            };
            // Each profile contributes six roots, including the profile folder itself. Only its
            // direct subfolders are examined, not the whole tree.
            foreach (var profile in Profiles())
            {
                roots.Add((System.IO.Path.Combine(profile, @"AppData\Roaming"),
                           Confidence.Medium, L.T("การตั้งค่า/ข้อมูลผู้ใช้ของโปรแกรม (AppData\\Roaming)")));
                roots.Add((System.IO.Path.Combine(profile, @"AppData\Local"),
                           Confidence.Medium, L.T("ข้อมูล/แคชของโปรแกรม (AppData\\Local)")));
                roots.Add((System.IO.Path.Combine(profile, @"AppData\LocalLow"),
                           Confidence.Medium, L.T("ข้อมูลของโปรแกรม (AppData\\LocalLow)")));
                roots.Add((System.IO.Path.Combine(profile, @"AppData\Local\Programs"),
                           Confidence.Medium, L.T("โปรแกรมที่ติดตั้งแบบรายผู้ใช้")));
                roots.Add((AppEnv.StartMenuPrograms(profile),
                           Confidence.High, L.T("โฟลเดอร์ของโปรแกรมในเมนู Start")));
                roots.Add((profile, Confidence.Low, L.T("โฟลเดอร์ในโปรไฟล์ผู้ใช้ที่ชื่อตรงกับโปรแกรม")));
            }
            if (AppEnv.TempDir != null)
                roots.Add((AppEnv.TempDir, Confidence.Low, L.T("ไฟล์ชั่วคราวของโปรแกรม")));
            // Roots from the options are matched like the data roots, at Medium.
            foreach (var extra in _opt.ExtraFolderRoots)
                roots.Add((extra, Confidence.Medium, L.T("โฟลเดอร์ที่ชื่อตรงกับโปรแกรม")));

            foreach (var root in roots)
            {
                _ct.ThrowIfCancellationRequested();
                // Roots that fail to normalize or do not exist are skipped, for example a profile
                // without AppData\LocalLow.
                var dir = PathUtil.Normalize(root.Path);
                if (dir == null || !PathUtil.SafeDirExists(dir)) continue;

                // Only direct subfolders of each root are listed; the match is made on the
                // folder's leaf name.
                foreach (var sub in FastDir.SubDirs(dir))
                {
                    bool product;
                    string name = PathUtil.Leaf(sub);
                    // Leading dots are trimmed, so a hidden folder ".name" matches like "name".
                    // The product flag separates a product-name match from weaker matches, which
                    // are offered at Low with a note to check first.
                    if (_fp.MatchesName(name.TrimStart('.'), out product))
                    {
                        // Folders found under a Start Menu path are grouped as shortcuts;
                        // everything else is grouped as files.
                        string grp = dir.IndexOf("\\Start Menu\\", StringComparison.OrdinalIgnoreCase) >= 0
                            ? GroupShortcuts : GroupFiles;
                        // A product match keeps the root's confidence unless the folder lies in
                        // another user's profile; any other case drops to Low.
                        var conf = product && !InOtherProfile(sub) ? root.TopConf : Confidence.Low;
                        Add(LeftoverKind.Folder, sub, conf,
                            product ? root.TopReason : L.F("{0} (ชื่อใกล้เคียง — ตรวจก่อนลบ)", root.TopReason),
                            grp);
                    }
                    else if (_fp.MatchesPublisher(name))
                    {
                        // Publisher folder: only child folders named after the product are
                        // taken; the whole folder only when nothing else is inside it.
                        var children = FastDir.List(sub);
                        // Only directories named after the product count toward mine. Files are
                        // counted in children but never in mine, so a single file in the publisher
                        // folder blocks taking the whole folder.
                        var mine = children.Where(c =>
                        {
                            bool p;
                            return c.IsDirectory && _fp.MatchesName(c.Name, out p) && p;
                        }).ToList();
                        var folderConf = InOtherProfile(sub) ? Confidence.Low : root.TopConf;
                        // For example, children ProductA\ and Other\ where only ProductA matches
                        // give one of two, so only ProductA is added. With ProductA as the only
                        // child, the publisher folder itself is added.
                        if (mine.Count > 0 && mine.Count == children.Count)
                        {
                            Add(LeftoverKind.Folder, sub, folderConf,
                                L.T("โฟลเดอร์ผู้ผลิต (มีแค่ข้อมูลของโปรแกรมนี้)"), GroupFiles);
                        }
                        else
                        {
                            foreach (var child in mine)
                                Add(LeftoverKind.Folder, child.Path, folderConf, reason: root.TopReason,
                                    group: GroupFiles);
                        }
                        // An empty publisher folder is offered at Low. Its mine list is empty, so
                        // the branch above added nothing for it.
                        if (children.Count == 0)
                            Add(LeftoverKind.Folder, sub, Confidence.Low,
                                L.T("โฟลเดอร์ผู้ผลิตที่ว่างเปล่า"), GroupFiles);
                    }
                }
            }
        }

        private bool InOtherProfile(string path)
        {
            // Profile ownership only matters when all profiles are scanned. A path under the
            // current user's profile is never counted as another user's.
            if (!_opt.AllUserProfiles || PathUtil.IsUnder(path, AppEnv.UserProfile, true)) return false;
            // The profile list is loaded on first need and then cached.
            if (_profiles == null) _profiles = AppEnv.UserProfiles();
            // The current user's profile was excluded above, so a hit here means the path sits
            // inside another user's profile.
            return _profiles.Any(p => PathUtil.IsUnder(path, p, true));
        }

        // ----------------------------------------------------------------------- shortcuts

        private void ScanShortcuts()
        {
            // Each menu root is paired with the StartupApproved key of its hive. Every profile's
            // Start Menu uses the current-user key, and Quick Launch has no key.
            var menus = new List<(string Path, string StartupApproved)>();
            var desktops = new List<string>();
            foreach (var profile in Profiles())
            {
                menus.Add((AppEnv.StartMenuPrograms(profile),
                           @"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\StartupFolder"));
                menus.Add((System.IO.Path.Combine(profile, @"AppData\Roaming\Microsoft\Internet Explorer\Quick Launch"),
                           null));
                desktops.Add(AppEnv.Desktop(profile));
            }
            menus.Add((AppEnv.CommonStartMenuPrograms,
                       @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\StartupFolder"));
            desktops.Add(AppEnv.PublicDesktop);

            // A shortcut is taken when it points into the install folder, or when its target
            // is gone and either the target or the shortcut is named after the product.
            var flagged = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // check decides a single file and only handles .lnk and .url; other extensions are
            // ignored. Every file it takes is recorded in flagged for the menu-folder pass below.
            Action<string, string> check = (file, approvedKey) =>
            {
                string ext = System.IO.Path.GetExtension(file);
                string stem = System.IO.Path.GetFileNameWithoutExtension(file);
                string target;

                if (ext.Equals(".lnk", StringComparison.OrdinalIgnoreCase))
                {
                    // The target can be null when the link cannot be read. Such a link only
                    // qualifies through the name test further down.
                    target = ShellLink.GetTarget(file);
                    Confidence? conf = null;
                    string reason = null;

                    // Tests run strongest first. A target inside the install folder gives High. A
                    // missing target whose file name is one of the product's executables also
                    // gives High. A product-named link with a missing or unread target gives
                    // Medium, or Low in another profile. A link to an existing file outside the
                    // install folder is never taken.
                    if (target != null && UnderInstall(target))
                    {
                        conf = Confidence.High;
                        reason = L.T("ทางลัดที่ชี้ไปยังโปรแกรมนี้");
                    }
                    else if (target != null && PathUtil.DefinitelyMissing(target) &&
                             _fp.ExeNames.Contains(PathUtil.Leaf(target)))
                    {
                        conf = Confidence.High;
                        reason = L.T("ทางลัดเสีย ชี้ไปยังไฟล์ของโปรแกรมที่ถูกลบแล้ว");
                    }
                    else if (_fp.MatchesName(stem, out var byProduct) && byProduct &&
                             (target == null || PathUtil.DefinitelyMissing(target)))
                    {
                        conf = InOtherProfile(file) ? Confidence.Low : Confidence.Medium;
                        reason = L.T("ทางลัดชื่อเดียวกับโปรแกรม (ปลายทางไม่มีแล้ว)");
                    }
                    // None of the three tests matched, so the shortcut is left out and is not
                    // recorded in flagged.
                    if (conf == null) return;

                    Add(LeftoverKind.File, file, conf.Value, reason, GroupShortcuts);
                    flagged.Add(file);
                    // A shortcut inside a Startup folder also has an enabled/disabled value named
                    // after the shortcut file in the StartupApproved key. That value is taken
                    // together with the shortcut.
                    if (approvedKey != null && file.IndexOf(@"\Startup\", StringComparison.OrdinalIgnoreCase) >= 0 &&
                        RegUtil.ValueExists(approvedKey, PathUtil.Leaf(file)))
                    {
                        Add(LeftoverKind.RegistryValue, approvedKey, Confidence.High,
                            L.T("สถานะเปิด/ปิดของรายการเริ่มอัตโนมัติ"), GroupSystem,
                            PathUtil.Leaf(file));
                    }
                }
                else if (ext.Equals(".url", StringComparison.OrdinalIgnoreCase) &&
                         _fp.MatchesName(stem, out var urlByProduct) && urlByProduct)
                {
                    // Internet links need the product name in the link's name and stay
                    // review-only.
                    Add(LeftoverKind.File, file, Confidence.Low, L.T("ลิงก์เว็บที่ชื่อตรงกับโปรแกรม"), GroupShortcuts);
                    // Taken .url files count as flagged, so a menu folder holding only product
                    // links can be taken as a whole.
                    flagged.Add(file);
                }
            };

            foreach (var menu in menus)
            {
                var root = PathUtil.Normalize(menu.Path);
                if (root == null || !PathUtil.SafeDirExists(root)) continue;
                // Start menus are walked recursively, honouring cancellation; directories
                // themselves are not checked here.
                foreach (var fe in FastDir.Walk(root, null, _ct))
                {
                    if (fe.IsDirectory) continue;
                    check(fe.Path, menu.StartupApproved);
                }
                // A menu folder whose every file was taken belongs to this app.
                foreach (var dir in FastDir.SubDirs(root))
                {
                    // Every file under the subfolder, at any depth, must already be flagged. An
                    // empty subfolder is not taken, because files.Count must be positive.
                    var files = FastDir.Walk(dir, null, CancellationToken.None)
                                       .Where(e => !e.IsDirectory).Select(e => e.Path).ToList();
                    if (files.Count > 0 && files.All(flagged.Contains))
                        Add(LeftoverKind.Folder, dir, Confidence.High,
                            L.T("โฟลเดอร์ของโปรแกรมในเมนู Start"), GroupShortcuts);
                }
            }
            // Desktops are checked one level deep; the public desktop holds all-users
            // shortcuts.
            foreach (var desktop in desktops)
            {
                var d = PathUtil.Normalize(desktop);
                // Missing desktops, such as a profile without a Desktop folder, are skipped.
                if (d == null || !PathUtil.SafeDirExists(d)) continue;
                // Only files directly on the desktop are checked; subfolders on it are not
                // entered.
                foreach (var fe in FastDir.List(d))
                {
                    if (!fe.IsDirectory) check(fe.Path, null);
                }
            }
        }

        // ------------------------------------------------------------------------ registry

        private void ScanSoftwareKeys()
        {
            // Software roots of both hives, their 32-bit views and the low-integrity per-user
            // branch. Only their direct subkeys are matched by name.
            var roots = new List<string>
            {
                "HKCU\\Software",
                "HKLM\\SOFTWARE",
                "HKLM\\SOFTWARE\\WOW6432Node",
                "HKCU\\Software\\WOW6432Node",
                "HKCU\\Software\\AppDataLow\\Software"
            };
            // Extra roots from the options are appended and treated more loosely below.
            roots.AddRange(_opt.ExtraSoftwareRoots);

            foreach (var root in roots)
            {
                _ct.ThrowIfCancellationRequested();
                using (var basekey = RegUtil.Open(root, false))
                {
                    if (basekey == null) continue;
                    // Subkeys of extra roots skip the protected-key check here. Finish still drops
                    // any key SafetyGuard reports as protected.
                    bool extra = _opt.ExtraSoftwareRoots.Contains(root);
                    foreach (var name in RegUtil.SubKeyNames(basekey))
                    {
                        var full = root + "\\" + name;
                        if (!extra && SafetyGuard.IsProtectedKey(full)) continue;

                        bool product;
                        // A product-name match gives Medium; a weaker name match gives Low.
                        if (_fp.MatchesName(name, out product))
                        {
                            Add(LeftoverKind.RegistryKey, full,
                                product ? Confidence.Medium : Confidence.Low,
                                L.T("คีย์การตั้งค่าของโปรแกรม"), GroupRegistry);
                        }
                        else if (_fp.MatchesPublisher(name))
                        {
                            // Only the publisher's child keys named after the product may be
                            // flagged; loose values of the publisher key can serve its other software.
                            using (var pub = basekey.OpenSubKey(name))
                            {
                                if (pub == null) continue;
                                var childKeys = RegUtil.SubKeyNames(pub);
                                // The unnamed default value is ignored. Any named value means the
                                // publisher key stores settings of its own, which blocks taking
                                // the whole key.
                                var childValues = RegUtil.ValueNames(pub).Where(v => v.Length > 0).ToArray();
                                var mine = childKeys.Where(s =>
                                {
                                    bool p;
                                    return _fp.MatchesName(s, out p) && p;
                                }).ToList();
                                // The whole publisher key is taken only when it has child keys,
                                // all of them are product-named, and it has no named values.
                                // Otherwise only the product-named children are added.
                                if (mine.Count > 0 && mine.Count == childKeys.Length && childValues.Length == 0)
                                {
                                    // The publisher key holds nothing of its own: it is wholly ours.
                                    Add(LeftoverKind.RegistryKey, full, Confidence.Medium,
                                        L.T("คีย์ผู้ผลิต (มีแค่ของโปรแกรมนี้)"), GroupRegistry);
                                }
                                else
                                {
                                    foreach (var sub in mine)
                                        Add(LeftoverKind.RegistryKey, full + "\\" + sub, Confidence.Medium,
                                            L.T("คีย์การตั้งค่าของโปรแกรม"), GroupRegistry);
                                }
                                // A publisher key with no subkeys and no named values is offered
                                // at Low.
                                if (childKeys.Length == 0 && childValues.Length == 0)
                                    Add(LeftoverKind.RegistryKey, full, Confidence.Low,
                                        L.T("คีย์ผู้ผลิตที่ว่างเปล่า"), GroupRegistry);
                            }
                        }
                    }
                }
            }
        }

        private void ScanAppPaths()
        {
            // App Paths registrations in the machine hive, its 32-bit view and the user hive, one
            // subkey per executable name.
            var roots = new[]
            {
                @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths",
                @"HKLM\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths",
                @"HKCU\Software\Microsoft\Windows\CurrentVersion\App Paths"
            };

            foreach (var root in roots)
            {
                using (var key = RegUtil.Open(root, false))
                {
                    if (key == null) continue;
                    foreach (var name in RegUtil.SubKeyNames(key))
                    {
                        using (var sub = key.OpenSubKey(name))
                        {
                            // The default value holds the executable path, and the Path value
                            // holds a folder. Either one lying inside the install folder is
                            // enough.
                            string exe = PathUtil.ExtractExecutable(RegUtil.GetString(sub, ""));
                            string path = PathUtil.Normalize(RegUtil.GetString(sub, "Path"));
                            // A registration also counts when its subkey name is one of the
                            // product's executables and its executable is unknown or gone. An
                            // entry pointing at an existing file elsewhere is kept.
                            if (UnderInstall(exe) || UnderInstall(path) ||
                                (_fp.ExeNames.Contains(name) && (exe == null ||
                                                                 PathUtil.DefinitelyMissing(exe))))
                            {
                                Add(LeftoverKind.RegistryKey, root + "\\" + name, Confidence.High,
                                    L.T("ทางลัดคำสั่ง (App Paths) ของโปรแกรม"), GroupRegistry);
                            }
                        }
                    }
                }
            }
        }

        private void ScanRunKeys()
        {
            foreach (var rule in RunKeys)
            {
                using (var key = RegUtil.Open(rule.Root, false))
                {
                    if (key == null) continue;
                    // Each value name is a startup entry; its data is the command line.
                    foreach (var name in RegUtil.ValueNames(key))
                    {
                        // The default value has an empty name and is skipped.
                        if (name.Length == 0) continue;
                        string exe = PathUtil.ExtractExecutable(RegUtil.GetString(key, name));
                        // An entry is the product's when its executable lies in the install
                        // folder, or when that executable is gone and its file name is one of the
                        // product's executables. The same file name still present elsewhere does
                        // not count.
                        bool mine = UnderInstall(exe) ||
                                    (exe != null && PathUtil.DefinitelyMissing(exe) &&
                                     _fp.ExeNames.Contains(PathUtil.Leaf(exe)));
                        if (!mine) continue;

                        // The Run value is added by key and value name, so several entries in one
                        // key stay separate items.
                        Add(LeftoverKind.RegistryValue, rule.Root, Confidence.High,
                            L.T("โปรแกรมที่ตั้งให้เริ่มพร้อม Windows"), GroupSystem, name);
                        // RunOnce rules have no approved key. For Run keys, the matching
                        // StartupApproved value of the same name goes with the entry.
                        if (rule.ApprovedKey != null && RegUtil.ValueExists(rule.ApprovedKey, name))
                        {
                            Add(LeftoverKind.RegistryValue, rule.ApprovedKey, Confidence.High,
                                L.T("สถานะเปิด/ปิดของรายการเริ่มอัตโนมัติ"), GroupSystem, name);
                        }
                    }
                }
            }
        }

        private void ScanPathVariable()
        {
            foreach (var env in EnvironmentKeys)
            {
                // The raw, unexpanded Path value of each environment key is read; a key without
                // one is skipped.
                string raw = RegUtil.GetString(env, "Path");
                if (string.IsNullOrEmpty(raw)) continue;
                // Every ';' segment is tested on its own, and empty segments fail to normalize. A
                // segment under the install folder becomes a PathEntry whose detail is the raw
                // segment text.
                foreach (var part in raw.Split(';'))
                {
                    var dir = PathUtil.Normalize(part);
                    if (dir != null && UnderInstall(dir))
                        Add(LeftoverKind.PathEntry, env, Confidence.High,
                            L.T("ตัวแปร PATH ที่ชี้ไปยังโฟลเดอร์ของโปรแกรม"), GroupSystem,
                            valueName: "Path", detail: part);
                }
            }
        }

        /// <summary>
        /// Registry values whose names are file paths inside the install folder: the
        /// MuiCache, compatibility records, SharedDLLs counters and the folders Windows
        /// Installer remembers.
        /// </summary>
        private void ScanPathNamedValues()
        {
            // Each source pairs a key with the reason shown for its values. In all of them the
            // value name, not the data, is the file or folder path.
            var sources = new[]
            {
                (@"HKCU\Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\MuiCache",
                 L.T("ประวัติชื่อโปรแกรมของ Windows (MuiCache)")),
                (@"HKCU\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Compatibility Assistant\Store",
                 L.T("ประวัติการเปิดโปรแกรม (Compatibility Assistant)")),
                (@"HKCU\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers",
                 L.T("การตั้งค่าโหมดความเข้ากันได้")),
                (@"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers",
                 L.T("การตั้งค่าโหมดความเข้ากันได้")),
                (@"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs", L.T("ตัวนับไฟล์ที่ใช้ร่วมกัน (SharedDLLs)")),
                (@"HKLM\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\SharedDLLs", L.T("ตัวนับไฟล์ที่ใช้ร่วมกัน (SharedDLLs)")),
                (@"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\Folders", L.T("โฟลเดอร์ที่ Windows Installer จดจำไว้"))
            };
            foreach (var (keyPath, reason) in sources)
            {
                using (var key = RegUtil.Open(keyPath, false))
                {
                    if (key == null) continue;
                    foreach (var name in RegUtil.ValueNames(key))
                    {
                        // Value names that do not normalize to a path are ignored; the rest are
                        // taken only when they lie under the install folder.
                        var p = PathUtil.Normalize(name);
                        if (p != null && UnderInstall(p))
                            Add(LeftoverKind.RegistryValue, keyPath, Confidence.High, reason,
                                GroupRegistry, valueName: name);
                    }
                }
            }
        }

        /// <summary>
        /// Uninstall entries whose uninstaller is gone while their folders point into the
        /// install folder or their display name is this product's.
        /// </summary>
        private void ScanOrphanUninstallEntries()
        {
            // Walks the installed programs list. This program's own key is skipped, since
            // ScanUninstallEntry covers it, and so is any entry whose uninstaller still exists.
            foreach (var p in ProgramInventory.GetPrograms(true))
            {
                if (PathUtil.Same(p.KeyPath, _fp.Program.KeyPath) || p.UninstallerExists) continue;
                // The orphan is the product's when its install location, icon or uninstaller lies
                // under the install folder, or when its display name equals this program's,
                // ignoring case. An empty display name never matches.
                bool mine = UnderInstall(PathUtil.Normalize(p.InstallLocation)) ||
                            UnderInstall(PathUtil.ExtractExecutable(p.DisplayIcon)) ||
                            UnderInstall(PathUtil.ExtractExecutable(p.UninstallString)) ||
                            (!string.IsNullOrEmpty(p.DisplayName) &&
                             string.Equals(p.DisplayName, _fp.Program.DisplayName,
                                           StringComparison.OrdinalIgnoreCase));
                if (mine)
                    Add(LeftoverKind.RegistryKey, p.KeyPath, Confidence.High,
                        L.T("รายการถอนการติดตั้งที่ค้าง (ตัวถอนหายไปแล้ว)"), GroupRegistry);
            }
        }

        /// <summary>
        /// Service records whose image or service DLL lies in the install folder, and
        /// services named after the product whose image is gone. Event-log sources count
        /// too.
        /// </summary>
        private void ScanServices()
        {
            using (var services = RegUtil.Open(@"HKLM\SYSTEM\CurrentControlSet\Services", false))
            {
                if (services == null) return;
                foreach (var name in RegUtil.SubKeyNames(services))
                {
                    using (var svc = services.OpenSubKey(name))
                    {
                        if (svc == null) continue;
                        // ImagePath gives the service executable. A ServiceDll under Parameters
                        // covers services hosted in a shared process.
                        string image = PathUtil.ExtractExecutable(RegUtil.GetString(svc, "ImagePath"));
                        string dll = null;
                        // SafeOpen yields null when Parameters is absent or cannot be opened.
                        using (var p = SafeOpen(svc, "Parameters"))
                            dll = PathUtil.Normalize(RegUtil.GetString(p, "ServiceDll"));

                        // A service whose image or DLL lies in the install folder is High. The
                        // continue keeps it from also being tested by name.
                        if (UnderInstall(image) || UnderInstall(dll))
                        {
                            Add(LeftoverKind.Service, name, Confidence.High,
                                L.T("บริการ (Service) ของโปรแกรม"), GroupServices);
                            continue;
                        }
                        bool product;
                        // A product-named service counts only when its image path is known and
                        // gone, and not under the Windows folder. It is added at Medium.
                        if (_fp.MatchesName(name, out product) && product &&
                            image != null && PathUtil.DefinitelyMissing(image) &&
                            // Images under the Windows folder are left alone.
                            !PathUtil.IsUnder(image, AppEnv.WindowsDir, true))
                        {
                            Add(LeftoverKind.Service, name, Confidence.Medium,
                                L.T("บริการชื่อเดียวกับโปรแกรม (ไฟล์หายไปแล้ว)"), GroupServices);
                        }
                    }
                }

                // Event-log sources: a source whose message file lives in the product
                // folder, or carries the product's own name once that file is gone.
                foreach (var channel in new[] { "Application", "System" })
                {
                    // Event-log sources of the Application and System channels, one subkey per
                    // source.
                    var ekey = @"HKLM\SYSTEM\CurrentControlSet\Services\EventLog\" + channel;
                    using (var el = RegUtil.Open(ekey, false))
                    {
                        if (el == null) continue;
                        foreach (var src in RegUtil.SubKeyNames(el))
                        {
                            using (var s = el.OpenSubKey(src))
                            {
                                // EventMessageFile can list several files separated by ';'. Each
                                // is normalized and unresolved ones are dropped.
                                var files = (RegUtil.GetString(s, "EventMessageFile") ?? "")
                                    .Split(';').Select(PathUtil.Normalize).Where(f => f != null).ToList();
                                // Any message file in the install folder makes the source the
                                // product's at High.
                                if (files.Any(UnderInstall))
                                {
                                    Add(LeftoverKind.RegistryKey, ekey + "\\" + src, Confidence.High,
                                        L.T("แหล่งบันทึกเหตุการณ์ (Event Log) ของโปรแกรม"), GroupRegistry);
                                    continue;
                                }
                                bool product;
                                // A product-named source with no message files is not taken. Count
                                // > 0 is needed because All on an empty list is true.
                                if (_fp.MatchesName(src, out product) && product && files.Count > 0 &&
                                    files.All(PathUtil.DefinitelyMissing))
                                {
                                    Add(LeftoverKind.RegistryKey, ekey + "\\" + src, Confidence.Medium,
                                        L.T("แหล่งบันทึกเหตุการณ์ชื่อเดียวกับโปรแกรม"), GroupRegistry);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static RegistryKey SafeOpen(RegistryKey k, string sub)
        {
            // Returns null for a null parent key or when opening throws. Chains of optional
            // subkeys can therefore be opened without checks at each level.
            try { return k?.OpenSubKey(sub); } catch { return null; }
        }

        /// <summary>
        /// Machine-wide store of firewall rules: one value per rule, with the rule as
        /// pipe-separated text.
        /// </summary>
        public const string FirewallRulesKey =
            @"HKLM\SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules";

        /// <summary>
        /// Application of a stored firewall rule, read from the App= field of its pipe
        /// string ("...|App=C:\...|...").
        /// </summary>
        public static string FirewallRuleApp(string data)
        {
            // For example, "v2.30|Action=Allow|App=C:\Tools\x.exe|Dir=In" gives the normalized
            // "C:\Tools\x.exe". The first App= field wins, matched without regard to case. No App
            // field, or empty data, gives null.
            if (string.IsNullOrEmpty(data)) return null;
            foreach (var part in data.Split('|'))
            {
                if (part.StartsWith("App=", StringComparison.OrdinalIgnoreCase))
                    return PathUtil.Normalize(part.Substring(4));
            }
            return null;
        }

        private void ScanFirewall()
        {
            using (var key = RegUtil.Open(FirewallRulesKey, false))
            {
                if (key == null) return;
                foreach (var name in RegUtil.ValueNames(key))
                {
                    // A rule is taken by value name when its application lies in the install
                    // folder. Rules without an App field yield null and are skipped.
                    if (UnderInstall(FirewallRuleApp(RegUtil.GetString(key, name))))
                        Add(LeftoverKind.RegistryValue, FirewallRulesKey, Confidence.High,
                            L.T("กฎไฟร์วอลล์ของโปรแกรม"), GroupSystem, valueName: name);
                }
            }
        }

        /// <summary>
        /// COM classes, type libraries, "Open with" registrations, and file types or
        /// protocols pointing into the product folder, plus the per-extension
        /// OpenWithProgids entries naming those types.
        /// </summary>
        private void ScanClasses()
        {
            // ProgIds found in any of the three class hives. The file-type pass fills the set, and
            // the OpenWithProgids pass reads it.
            var ourProgIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var hiveRoot in new[] { @"HKLM\SOFTWARE\Classes", @"HKCU\Software\Classes",
                                             @"HKLM\SOFTWARE\WOW6432Node\Classes" })
            {
                _ct.ThrowIfCancellationRequested();
                using (var basekey = RegUtil.Open(hiveRoot, false))
                {
                    if (basekey == null) continue;

                    // Under CLSID, a class is the product's when any of its server registrations
                    // points into the install folder.
                    using (var clsid = SafeOpen(basekey, "CLSID"))
                    {
                        foreach (var guid in RegUtil.SubKeyNames(clsid))
                        {
                            using (var cls = SafeOpen(clsid, guid))
                            {
                                foreach (var server in new[] { "InprocServer32", "LocalServer32", "InprocHandler32" })
                                {
                                    using (var s = SafeOpen(cls, server))
                                    {
                                        if (s == null) continue;
                                        if (UnderInstall(PathUtil.ExtractExecutable(RegUtil.GetString(s, ""))))
                                        {
                                            Add(LeftoverKind.RegistryKey,
                                                hiveRoot + @"\CLSID\" + guid, Confidence.High,
                                                L.T("คลาส COM ของโปรแกรม"), GroupRegistry);
                                            // One matching server is enough to add the class, so
                                            // the other server kinds are not read.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Type libraries: a CLSID can be gone while its TypeLib survives.
                    using (var lib = SafeOpen(basekey, "TypeLib"))
                    {
                        // Each TypeLib GUID is checked across every version and locale, for both
                        // architectures. Any single hit marks the whole GUID.
                        foreach (var guid in RegUtil.SubKeyNames(lib))
                        {
                            using (var tl = SafeOpen(lib, guid))
                            {
                                bool ours = false;
                                foreach (var ver in RegUtil.SubKeyNames(tl))
                                {
                                    using (var v = SafeOpen(tl, ver))
                                    {
                                        foreach (var locale in RegUtil.SubKeyNames(v))
                                        {
                                            using (var lk = SafeOpen(v, locale))
                                            {
                                                foreach (var arch in new[] { "win32", "win64" })
                                                {
                                                    using (var a = SafeOpen(lk, arch))
                                                    {
                                                        if (a != null && UnderInstall(
                                                                PathUtil.ExtractExecutable(RegUtil.GetString(a, ""))))
                                                            ours = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                if (ours)
                                    Add(LeftoverKind.RegistryKey, hiveRoot + @"\TypeLib\" + guid,
                                        Confidence.High, L.T("Type Library ของโปรแกรม"), GroupRegistry);
                            }
                        }
                    }

                    // "Open with" launcher registrations.
                    using (var apps = SafeOpen(basekey, "Applications"))
                    {
                        // "Open with" entries are keyed by executable name, so only names in
                        // ExeNames are considered.
                        foreach (var exe in RegUtil.SubKeyNames(apps))
                        {
                            if (!_fp.ExeNames.Contains(exe)) continue;
                            using (var app = SafeOpen(apps, exe))
                            {
                                string cmd = CommandOf(app);
                                // The entry is taken when its command is unknown, lies in the
                                // install folder, or names a file that is gone. A command pointing
                                // at an existing file elsewhere keeps the entry.
                                if (cmd == null || UnderInstall(cmd) || PathUtil.DefinitelyMissing(cmd))
                                    Add(LeftoverKind.RegistryKey, hiveRoot + @"\Applications\" + exe, Confidence.High,
                                        L.T("การลงทะเบียน 'เปิดด้วย' ของโปรแกรม"), GroupRegistry);
                            }
                        }
                    }

                    // File types and protocols.
                    foreach (var subName in RegUtil.SubKeyNames(basekey))
                    {
                        // Extension keys are not taken here; only their OpenWithProgids values are
                        // touched in the second pass.
                        if (subName.StartsWith(".", StringComparison.Ordinal))
                            continue;        // handled through this key's OpenWithProgids below

                        var full = hiveRoot + "\\" + subName;
                        // Protected class keys are skipped before being opened.
                        if (SafetyGuard.IsProtectedKey(full)) continue;
                        using (var sub = SafeOpen(basekey, subName))
                        {
                            if (sub == null) continue;
                            var command = CommandOf(sub);
                            string icon;
                            using (var d = SafeOpen(sub, "DefaultIcon"))
                                icon = PathUtil.ExtractExecutable(RegUtil.GetString(d, ""));
                            // A ProgId or protocol whose open command or default icon lies in the
                            // install folder is taken at Medium, and its name is remembered for
                            // the extension pass.
                            if (UnderInstall(command) || UnderInstall(icon))
                            {
                                Add(LeftoverKind.RegistryKey, full, Confidence.Medium,
                                    L.T("ชนิดไฟล์/โปรโตคอลที่โปรแกรมลงทะเบียนไว้"), GroupRegistry);
                                ourProgIds.Add(subName);
                            }
                        }
                    }
                }
            }

            // When no ProgId was claimed there is nothing to look for in the extension lists.
            if (ourProgIds.Count == 0) return;
            // Per-extension preference lists that point at our launcher.
            foreach (var hiveRoot in new[] { @"HKLM\SOFTWARE\Classes", @"HKCU\Software\Classes" })
            {
                using (var basekey = RegUtil.Open(hiveRoot, false))
                {
                    if (basekey == null) continue;
                    foreach (var ext in RegUtil.SubKeyNames(basekey))
                    {
                        if (!ext.StartsWith(".", StringComparison.Ordinal)) continue;
                        using (var owp = SafeOpen(basekey, ext + @"\OpenWithProgids"))
                        {
                            foreach (var prog in RegUtil.ValueNames(owp))
                            {
                                // Only the matching value is removed from each list, so other
                                // programs registered for the same extension keep their entries.
                                if (ourProgIds.Contains(prog))
                                    Add(LeftoverKind.RegistryValue, hiveRoot + "\\" + ext + @"\OpenWithProgids",
                                        Confidence.High, L.T("การเชื่อมโยงนามสกุลไฟล์กับโปรแกรม"),
                                        GroupRegistry, valueName: prog);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Executable of the shell\open\command default value. It gives null when the key is
        /// missing, since SafeOpen returns null for it.
        /// </summary>
        private static string CommandOf(RegistryKey k)
        {
            using (var cmd = SafeOpen(k, @"shell\open\command"))
                return PathUtil.ExtractExecutable(RegUtil.GetString(cmd, ""));
        }

        private void ScanRegisteredApplications()
        {
            foreach (var root in new[] { @"HKLM\SOFTWARE\RegisteredApplications",
                                         @"HKCU\Software\RegisteredApplications" })
            {
                // Capability paths are stored relative to the hive, so the hive of the
                // RegisteredApplications key is prefixed. For example, "\Software\X\Capabilities"
                // under HKCU gives "HKCU\Software\X\Capabilities".
                string baseHive = root.StartsWith(@"HKCU") ? @"HKCU" : @"HKLM";
                using (var key = RegUtil.Open(root, false))
                {
                    if (key == null) continue;
                    foreach (var name in RegUtil.ValueNames(key))
                    {
                        var cap = RegUtil.GetString(key, name);
                        if (string.IsNullOrEmpty(cap)) continue;
                        var full = baseHive + "\\" + cap.TrimStart('\\');
                        // The registration is ours once its capability key sits at or under a
                        // registry key the scan already identified as belonging to this product.
                        if (_items.Values.Any(i => i.Kind == LeftoverKind.RegistryKey &&
                                                   RegUtil.IsUnder(full, i.Path, true)))
                            Add(LeftoverKind.RegistryValue, root, Confidence.High,
                                L.T("การลงทะเบียนโปรแกรมกับ Windows (Default apps)"),
                                GroupRegistry, valueName: name);
                    }
                }
            }

            // Default-client registrations that point back into the tree.
            using (var clients = RegUtil.Open(@"HKLM\SOFTWARE\Clients", false))
            {
                // Clients are grouped by kind, such as mail or browser. Each client under a kind
                // is tested by its open command.
                foreach (var kind in RegUtil.SubKeyNames(clients))
                {
                    using (var kk = SafeOpen(clients, kind))
                    {
                        foreach (var name in RegUtil.SubKeyNames(kk))
                        {
                            using (var n = SafeOpen(kk, name))
                            {
                                if (UnderInstall(CommandOf(n)))
                                    Add(LeftoverKind.RegistryKey,
                                        @"HKLM\SOFTWARE\Clients\" + kind + "\\" + name, Confidence.High,
                                        L.T("การลงทะเบียนเป็นโปรแกรมเริ่มต้น (Clients)"),
                                        GroupRegistry);
                            }
                        }
                    }
                }
            }
        }

        private void ScanTasks()
        {
            // The task list is cached so the installer-log cross check does not query it
            // again.
            if (_tasks == null) _tasks = ScheduledTasks.Query();
            foreach (var task in _tasks)
            {
                // Tasks flagged as Microsoft's are skipped before any matching.
                if (task.IsMicrosoft) continue;

                var exes = task.Executables.Select(PathUtil.Normalize).Where(e => e != null).ToList();
                // A task with any action executable in the install folder is High. The continue
                // skips the name test for it.
                if (exes.Any(UnderInstall))
                {
                    Add(LeftoverKind.ScheduledTask, task.FullPath, Confidence.High,
                        L.T("งานตามกำหนดเวลาของโปรแกรม"), GroupServices);
                    continue;
                }
                var key = PathUtil.NameKey(task.Name);
                // For the name test, only strong name keys of five or more characters count. For
                // example, a four-character key never matches. The task also needs at least one
                // executable, and all of them gone.
                if (_fp.StrongNameKeys.Any(n => n.Length >= 5 && key.StartsWith(n, StringComparison.Ordinal))
                    && exes.Count > 0 && exes.All(PathUtil.DefinitelyMissing))
                {
                    Add(LeftoverKind.ScheduledTask, task.FullPath, Confidence.Medium,
                        L.T("งานตามกำหนดเวลาชื่อตรงกับโปรแกรม (ไฟล์หายไปแล้ว)"), GroupServices);
                }
            }
        }

        // ------------------------------------------------------------------- installer log

        private static string TraceSure => L.T("บันทึกการติดตั้ง: สร้างโดยตัวติดตั้งของโปรแกรมนี้");

        private static string TraceUnsure
        {
            get { return L.T("บันทึกการติดตั้ง: เกิดขึ้นระหว่างติดตั้ง แต่อาจเป็นของโปรแกรมอื่น (ตรวจก่อนลบ)"); }
        }

        private void ScanTrace()
        {
            // Each traced entry is re-checked against the live system. Entries that no longer
            // exist are skipped.
            foreach (var entry in _fp.Trace.Entries)
            {
                _ct.ThrowIfCancellationRequested();
                switch (entry.Kind)
                {
                    case LeftoverKind.Folder:
                    case LeftoverKind.File:
                        // Files and folders each use their own existence check, chosen by kind.
                        if (entry.Kind == LeftoverKind.File ? PathUtil.SafeFileExists(entry.Path)
                                                            : PathUtil.SafeDirExists(entry.Path))
                        {
                            bool inWindows = PathUtil.IsUnder(entry.Path, AppEnv.WindowsDir, true);
                            // Anything under the Windows folder is Low and may pass the
                            // system-location guard in Finish. Elsewhere, a path in the install
                            // folder or mentioning the product is High, and the rest are Low.
                            bool ours = !inWindows && (UnderInstall(entry.Path) || _fp.PathMentionsProduct(entry.Path));
                            Add(entry.Kind, entry.Path, ours ? Confidence.High : Confidence.Low,
                                inWindows ? L.T("บันทึกการติดตั้ง: ไฟล์ในโฟลเดอร์ Windows (ตรวจก่อนลบ)") : ours ? TraceSure : TraceUnsure,
                                entry.Path.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)
                                    ? GroupShortcuts : GroupFiles,
                                detail: null, allowSystem: inWindows);
                        }
                        break;

                    case LeftoverKind.RegistryKey:
                        if (RegUtil.KeyExists(entry.Path))
                        {
                            bool sharedPath = SharedClassKeys.Any(s =>
                                entry.Path.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0);
                            // A traced key is the product's only when it is not a shared COM
                            // location and it mentions the product. A key under an uninstall root
                            // but outside this program's own uninstall key is also excluded.
                            bool ours = !(sharedPath || ProgramInventory.UninstallRoots.Any(r => RegUtil.IsUnder(entry.Path, r, false))
                                                     && !RegUtil.IsUnder(entry.Path, _fp.Program.KeyPath, true))
                                        && _fp.PathMentionsProduct(entry.Path);
                            Add(LeftoverKind.RegistryKey, entry.Path,
                                ours ? Confidence.High : Confidence.Low,
                                ours ? TraceSure : TraceUnsure, GroupRegistry);
                        }
                        break;

                    case LeftoverKind.RegistryValue:
                        if (RegUtil.ValueExists(entry.Path, entry.ValueName))
                        {
                            var exe = PathUtil.ExtractExecutable(RegUtil.GetString(entry.Path, entry.ValueName));
                            // A traced value is the product's when its key path or value name
                            // mentions the product, or when its data names an executable in the
                            // install folder.
                            bool ours = _fp.PathMentionsProduct(entry.Path) ||
                                        _fp.PathMentionsProduct(entry.ValueName) || UnderInstall(exe);
                            Add(LeftoverKind.RegistryValue, entry.Path, ours ? Confidence.High : Confidence.Low,
                                ours ? TraceSure : TraceUnsure, GroupRegistry, valueName: entry.ValueName);
                        }
                        break;

                    case LeftoverKind.Service:
                        var svcKey = @"HKLM\SYSTEM\CurrentControlSet\Services\" + entry.Path;
                        if (RegUtil.KeyExists(svcKey))
                        {
                            // The service's ImagePath is resolved by Remover before the
                            // install-folder test. A service the trace recorded but whose image
                            // lies elsewhere stays Low.
                            bool ours = UnderInstall(Remover.ResolveImagePath(RegUtil.GetString(svcKey, "ImagePath")));
                            Add(LeftoverKind.Service, entry.Path, ours ? Confidence.High : Confidence.Low,
                                ours ? TraceSure : TraceUnsure, GroupServices);
                        }
                        break;

                    case LeftoverKind.ScheduledTask:
                        // Loads the task list here when ScanTasks did not run, and keeps it for
                        // later scans.
                        if (_tasks == null) _tasks = ScheduledTasks.Query();
                        // The traced task is looked up by full path, ignoring case. A task that no
                        // longer exists is skipped.
                        var t = _tasks.FirstOrDefault(x => string.Equals(x.FullPath, entry.Path, StringComparison.OrdinalIgnoreCase));
                        if (t != null)
                        {
                            // A task is the product's when its name mentions the product or any of
                            // its executables lies in the install folder.
                            bool ours = _fp.PathMentionsProduct(t.Name) ||
                                        t.Executables.Select(PathUtil.Normalize).Any(UnderInstall);
                            Add(LeftoverKind.ScheduledTask, entry.Path, ours ? Confidence.High : Confidence.Low,
                                ours ? TraceSure : TraceUnsure, GroupServices);
                        }
                        break;
                }
            }
        }

        // ------------------------------------------------------------------------- final

        /// <summary>
        /// A folder holding a lot of data, many files, database-like files, or a large
        /// data/saves/databases directory could be the user's own data, so it leaves the
        /// default remove set.
        /// </summary>
        private bool LooksLikeUserData(string dir)
        {
            long size = 0;
            int count = 0;
            // The walk stops at the first sign of user data, so large trees are not fully
            // traversed when an early file decides.
            foreach (var fe in FastDir.Walk(dir, null, _ct))
            {
                if (fe.IsDirectory)
                {
                    // A data, saves or databases directory counts when it holds more than 10 MiB
                    // (10L << 20 = 10,485,760 bytes).
                    if ((fe.Name.Equals("data", StringComparison.OrdinalIgnoreCase) ||
                         fe.Name.Equals("saves", StringComparison.OrdinalIgnoreCase) ||
                         fe.Name.Equals("databases", StringComparison.OrdinalIgnoreCase))
                        && FastDir.Size(fe.Path, _ct) > 10L << 20)
                        return true;
                    continue;
                }
                size += fe.Size;
                // A database-like file over 64 KiB (65,536 bytes) counts unless its name starts
                // with "cache". For example, a 100 KB cache.db does not count, but a 100 KB
                // store.db does.
                if (DataExtensions.Contains(System.IO.Path.GetExtension(fe.Name))
                    && fe.Size > 64 << 10
                    && !fe.Name.StartsWith("cache", StringComparison.OrdinalIgnoreCase))
                    return true;
                // The folder is also treated as user data once its files total over 500 MiB or
                // more than 20,000 files have been seen.
                if (size > 500L << 20 || ++count > 20000) return true;
            }
            return false;
        }

        private List<LeftoverItem> Finish()
        {
            // Install folders of other programs still installed, gathered once for the containment
            // test below.
            var others = OtherProgramDirs();

            var kept = new List<LeftoverItem>();
            foreach (var item in _items.Values)
            {
                switch (item.Kind)
                {
                    case LeftoverKind.Folder:
                    case LeftoverKind.File:
                        // Protected system and well-known locations are never offered.
                        if (SafetyGuard.IsProtectedPath(item.Path, item.AllowSystemLocation))
                            continue;
                        // Another program's install folder sits at or under this folder. The
                        // folder is kept but only offered at Low, with a note added to its reason.
                        if (item.Kind == LeftoverKind.Folder && others.Any(o => PathUtil.IsUnder(o, item.Path, true)))
                        {
                            item.Confidence = Confidence.Low;
                            item.Reason = L.F("{0} — มีโปรแกรมอื่นติดตั้งอยู่ภายใน ตรวจสอบก่อนลบ", item.Reason);
                        }
                        else if (item.Kind == LeftoverKind.Folder && item.Confidence != Confidence.Low &&
                                 !UnderInstall(item.Path) && LooksLikeUserData(item.Path))
                        {
                            item.Confidence = Confidence.Low;
                            item.Reason = L.F("{0} — มีข้อมูลจำนวนมากหรือฐานข้อมูล อาจเป็นข้อมูลของคุณ ตรวจก่อนลบ", item.Reason);
                        }
                        break;
                    case LeftoverKind.RegistryKey:
                        // Registry keys and values reported as protected are dropped entirely,
                        // whatever their confidence.
                        if (SafetyGuard.IsProtectedKey(item.Path)) continue;
                        break;
                    case LeftoverKind.RegistryValue:
                        if (SafetyGuard.IsProtectedValue(item.Path, item.ValueName)) continue;
                        break;
                    case LeftoverKind.ScheduledTask:
                        // Tasks under the \Microsoft\ folder are dropped, including those added
                        // from the installer trace.
                        if (item.Path.StartsWith(@"\Microsoft\", StringComparison.OrdinalIgnoreCase)) continue;
                        break;
                }
                kept.Add(item);
            }

            // Remove sub-entries already covered by a parent folder or key of equal or
            // stronger confidence.
            var folders = kept.Where(i => i.Kind == LeftoverKind.Folder).ToList();
            var keys = kept.Where(i => i.Kind == LeftoverKind.RegistryKey).ToList();
            // The folder and key lists were taken before removal, so a covered parent still counts
            // as cover for its own children. For example, Root\ at High drops Root\Cache\ at
            // Medium. Root\ at Low does not drop Root\Cache\ at High.
            kept.RemoveAll(i =>
            {
                if ((i.Kind == LeftoverKind.Folder || i.Kind == LeftoverKind.File) &&
                    folders.Any(f => !PathUtil.Same(f.Path, i.Path) && PathUtil.IsUnder(i.Path, f.Path, true) &&
                                     f.Confidence <= i.Confidence)) return true;
                if (i.Kind == LeftoverKind.RegistryKey &&
                    keys.Any(k => !k.Path.Equals(i.Path, StringComparison.OrdinalIgnoreCase)
                                  && RegUtil.IsUnder(i.Path, k.Path, true) && k.Confidence <= i.Confidence)) return true;
                // A registry value goes when its key lies under any kept key of equal or stronger
                // confidence, including the key itself.
                if (i.Kind == LeftoverKind.RegistryValue)
                    return keys.Any(k => RegUtil.IsUnder(i.Path, k.Path, true) && k.Confidence <= i.Confidence);
                return false;
            });

            foreach (var item in kept)
            {
                if (item.Kind == LeftoverKind.Folder || item.Kind == LeftoverKind.File)
                    item.SizeBytes = FastDir.Size(item.Path, _ct);
                // Low items stay in the list for review but start unselected; High and Medium
                // items start selected.
                item.IsSelected = item.Confidence != Confidence.Low;
            }

            // Sorted by group in GroupOrder, then strongest confidence first, then path ignoring
            // case.
            return kept.OrderBy(i => Array.IndexOf(GroupOrder, i.Group))
                       .ThenBy(i => i.Confidence)
                       .ThenBy(i => i.Path, StringComparer.OrdinalIgnoreCase)
                       .ToList();
        }

        /// <summary>
        /// Install directories of other programs that are still present — a folder
        /// carrying any of them beneath it holds something that is not ours.
        /// </summary>
        private List<string> OtherProgramDirs()
        {
            var dirs = new List<string>();
            foreach (var p in ProgramInventory.GetPrograms(true))
            {
                // Only other programs whose uninstaller still exists count, and never this
                // program's own entry.
                if (PathUtil.Same(p.KeyPath, _fp.Program.KeyPath) || !p.UninstallerExists) continue;
                // A program with this program's display name is treated as the same product and
                // skipped.
                if (!string.IsNullOrEmpty(p.DisplayName) &&
                    string.Equals(p.DisplayName, _fp.Program.DisplayName, StringComparison.OrdinalIgnoreCase)) continue;
                // The install location and the folders holding the icon and the uninstaller are
                // all treated as that program's folders.
                foreach (var d in new[] { PathUtil.Normalize(p.InstallLocation),
                                          PathUtil.Parent(PathUtil.ExtractExecutable(p.DisplayIcon)),
                                          PathUtil.Parent(PathUtil.ExtractExecutable(p.UninstallString)) })
                {
                    // Well-known and protected folders are left out. Otherwise a shared parent
                    // such as a system folder would mark every candidate beneath it as containing
                    // another program.
                    if (d != null && !SafetyGuard.IsWellKnownFolder(d) && !SafetyGuard.IsProtectedPath(d, false))
                        dirs.Add(d);
                }
            }
            return dirs;
        }
    }
}
