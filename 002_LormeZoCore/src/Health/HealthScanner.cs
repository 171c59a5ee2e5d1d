/*
 * Finds traces that removed programs left behind and returns them as LeftoverItem entries, each
 * tagged with one of the Group labels. Scan runs its sections in a fixed order: uninstall entries,
 * shortcuts, App Paths, SharedDLLs and usage history, startup items, firewall rules, then empty
 * folders. Each section adds to one shared list through the local Add helper. Most path tests go
 * through IsCheckable first, so a target is judged missing only on a ready fixed drive. History
 * findings are held apart and appended last, and then every item SafetyGuard protects is filtered
 * out before the list is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using LormeZo.Core.Localization;
using LormeZo.Core.Programs;
using LormeZo.Core.Removal;
using LormeZo.Core.Startup;
using LormeZo.Core.Util;
using Microsoft.Win32;

namespace LormeZo.Core.Health
{
    /// <summary>
    /// ค้นหาสิ่งที่โปรแกรมที่ถูกลบไปแล้วทิ้งไว้ — เช่น ทางลัดในเมนูเริ่มและบนเดสก์ท็อป
    /// รายการถอนการติดตั้งในรีจิสทรี กฎไฟร์วอลล์ โฟลเดอร์ว่าง ฯลฯ — ไม่แตะตัวโปรแกรมที่ยังอยู่
    /// </summary>
    public static class HealthScanner
    {
        /// <summary>
        /// These labels are copied into LeftoverItem.Group so that the findings of a section share
        /// one label; App Paths and SharedDLLs findings both use GroupRegistry.
        /// </summary>
        public const string GroupUninstall  = "รายการถอนการติดตั้งที่เสีย";
        public const string GroupShortcuts  = "ทางลัดที่เสีย";
        public const string GroupRegistry   = "รีจิสทรีที่ชี้ไปยังไฟล์ที่ไม่มีแล้ว";
        public const string GroupStartup    = "รายการเริ่มอัตโนมัติที่เสีย";
        public const string GroupFirewall   = "กฎไฟร์วอลล์ของโปรแกรมที่ไม่มีแล้ว";
        public const string GroupEmpty      = "โฟลเดอร์ว่างที่โปรแกรมทิ้งไว้";
        public const string GroupHistory    = "ประวัติการเปิดโปรแกรมที่ไม่มีแล้ว (MuiCache / Compatibility Assistant)";

        /// <summary>
        /// Runs each check in turn and returns every finding. Cancellation is checked between
        /// sections, and within the shortcut walk. Protected items are removed
        /// only at the end.
        /// </summary>
        public static List<LeftoverItem> Scan(IProgress<string> progress = null, CancellationToken ct = default)
        {
            // This is the single result list; the local Add writes into it, so every section
            // except history fills it directly.
            var items = new List<LeftoverItem>();

            // ----- รายการในหน้า Uninstall ที่หลงเหลือ -----
            if (progress != null) progress.Report(L.T("ตรวจรายการในหน้าถอนการติดตั้ง…"));
            foreach (var p in ProgramInventory.GetPrograms(true))
            {
                // Skips entries whose uninstaller still exists, entries marked NoRemove, and
                // entries with no display name to show.
                if (p.UninstallerExists || p.NoRemove || string.IsNullOrWhiteSpace(p.DisplayName)) continue;

                // ไม่ใช่ MSI และไม่มีคำสั่งถอนให้เช็คเลย → ข้าม
                if (!p.IsMsi && string.IsNullOrWhiteSpace(p.UninstallString)) continue;

                // A null UninstallString becomes empty so the IndexOf below cannot throw, since
                // MSI entries can reach this point without one.
                string u = p.UninstallString ?? "";

                // ตัวถอนอยู่ใน Package Cache (Burn bundle) → ไม่แตะ
                if (u.IndexOf("\\Package Cache\\", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                // มีข้อมูล bundle ในรีจิสทรี → ไม่แตะ
                if (RegUtil.GetString(p.KeyPath, "BundleProviderKey") != null || RegUtil.GetString(p.KeyPath, "BundleCachePath") != null) continue;

                // Non-MSI entries must have a rooted uninstaller command on a checkable drive that
                // the DefinitelyMissing check confirms is gone; MSI entries skip this and rely
                // only on the folder and icon checks below.
                if (!p.IsMsi)
                {
                    string cmd, args;
                    // Only cmd, the executable part of the uninstall string, is tested; args is
                    // ignored.
                    PathUtil.SplitCommand(u, out cmd, out args);
                    // ถ้าหายไป = ยืนยันแล้วว่า "ถอน" ไม่ได้ แต่ยังไม่ยืนยันว่าโปรแกรมหายจริง
                    if (string.IsNullOrEmpty(cmd) || !Path.IsPathRooted(cmd) || !IsCheckable(cmd) || !PathUtil.DefinitelyMissing(cmd)) continue;
                }

                // ถ้าโฟลเดอร์ติดตั้งยังอยู่ = โปรแกรมยังมี อย่าแนะนำลบ
                string loc = PathUtil.Normalize(p.InstallLocation);
                // An existing install folder keeps the entry, unless it is a well-known shared
                // folder whose existence says nothing about this one program.
                if (loc != null && Directory.Exists(loc) && !SafetyGuard.IsWellKnownFolder(loc)) continue;

                // ถ้าไอคอนยืนยันว่าไฟล์ยังอยู่ = ยังคงมีโปรแกรม — อย่าแนะนำลบ
                // (ไอคอนใน Uninstall มักเป็น exe หลักของโปรแกรมโดยตรง)
                string icon = PathUtil.ExtractExecutable(p.DisplayIcon);
                // An existing icon file also keeps the entry, but not one under the Windows
                // folder, since such a file exists whether or not the program does.
                if (icon != null && File.Exists(icon) && !PathUtil.IsUnder(icon, AppEnv.WindowsDir, true)) continue;

                // The whole uninstall key becomes one item, selected by default and therefore
                // given High confidence by Add.
                Add(LeftoverKind.RegistryKey, p.KeyPath, GroupUninstall,
                    L.F("'{0}' — ตัวถอนการติดตั้งและไฟล์โปรแกรมไม่มีแล้ว", p.DisplayName ?? p.KeyName),
                    null, true);
            }
            // Throws OperationCanceledException here, so findings gathered so far are lost because
            // the list is never returned.
            ct.ThrowIfCancellationRequested();

            // ----- ทางลัดชี้ไปยังไฟล์ที่ไม่มี -----
            if (progress != null) progress.Report(L.T("ตรวจทางลัดในเมนู Start และเดสก์ท็อป…"));

            // Each root is paired with a flag: true walks subfolders through FastDir.Walk, which
            // also watches ct, and false lists only the top level, as with both desktops.
            var shortcutRoots = new[]
            {
                (AppEnv.StartMenuPrograms(AppEnv.UserProfile), true),        // true = เดินลงลึก
                (AppEnv.CommonStartMenuPrograms, true),
                (Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), false),
                (AppEnv.PublicDesktop, false),
                (Path.Combine(AppEnv.RoamingAppData, "Microsoft\\Internet Explorer\\Quick Launch"), true),
            };

            foreach (var (root, deep) in shortcutRoots)
            {
                if (!PathUtil.SafeDirExists(root)) continue;
                foreach (var e in deep ? FastDir.Walk(root, null, ct) : FastDir.List(root))
                {
                    if (e.IsDirectory) continue;
                    // Only .lnk files are examined, matched case-insensitively.
                    if (!e.Path.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)) continue;
                    var target = ShellLink.GetTarget(e.Path);
                    // A shortcut is reported only when a target was obtained, lies on a checkable
                    // drive, and is confirmed missing; shortcuts whose target can't be read are
                    // left alone.
                    if (target == null || !IsCheckable(target) || !PathUtil.DefinitelyMissing(target)) continue;
                    // The .lnk file itself is the item to delete, not its target.
                    Add(LeftoverKind.File, e.Path, GroupShortcuts,
                        L.F("ชี้ไปยัง {0} ซึ่งไม่มีแล้ว", target));
                }
            }
            ct.ThrowIfCancellationRequested();

            // ----- App Paths ชี้ไปไฟล์ที่ไม่มี -----
            if (progress != null) progress.Report(L.T("ตรวจรีจิสทรี…"));

            // These are the 64-bit, the WOW6432Node and the per-user App Paths keys; each subkey
            // is one registered program name.
            foreach (var keyPath in new[] {
                "HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths",
                "HKLM\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\App Paths",
                "HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\App Paths" })
            {
                using var k = RegUtil.Open(keyPath, false);
                foreach (var sub in RegUtil.SubKeyNames(k))
                {
                    using var sk = k.OpenSubKey(sub);
                    // GetString with an empty name reads the subkey's default value, which holds
                    // the program path tested here.
                    var exe = PathUtil.ExtractExecutable(RegUtil.GetString(sk, ""));
                    if (exe == null || !IsCheckable(exe) || !PathUtil.DefinitelyMissing(exe)) continue;
                    // The item is the whole subkey, addressed as the parent path plus a backslash
                    // plus the subkey name.
                    Add(LeftoverKind.RegistryKey, keyPath + "\\" + sub, GroupRegistry,
                        L.F("App Paths ชี้ไปยัง {0}", exe));
                }
            }

            // SharedDLLs และร่องรอยการใช้งาน (MuiCache / Compatibility Assistant) ที่ชี้ไฟล์ที่ถูกลบไปแล้ว
            var historyItems = new List<LeftoverItem>();
            // Each tuple gives the key, the word used in the reason text, and whether findings
            // count as history; history findings go to historyItems so they end up after every
            // other group.
            foreach (var (keyPath, group, isHistory) in new[] {
                ("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\SharedDLLs", "SharedDLLs", false),
                ("HKLM\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\SharedDLLs", "SharedDLLs", false),
                ("HKCU\\Software\\Classes\\Local Settings\\Software\\Microsoft\\Windows\\Shell\\MuiCache", "MuiCache", true),
                ("HKCU\\Software\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Compatibility Assistant\\Store", "Compatibility Assistant", true)})
            {
                using var k = RegUtil.Open(keyPath, false);
                foreach (var name in RegUtil.ValueNames(k))
                {
                    // Value names here are paths; MuiCache names carry a suffix, for example
                    // C:\App\a.exe.FriendlyAppName, which becomes C:\App\a.exe before it is
                    // tested.
                    var path = PathUtil.Normalize(StripMuiSuffix(name));
                    if (path == null || !IsCheckable(path) || !PathUtil.DefinitelyMissing(path)) continue;
                    // History items are built directly instead of through Add, always selected and
                    // with High confidence.
                    if (isHistory) historyItems.Add(new LeftoverItem { Kind = LeftoverKind.RegistryValue, Path = keyPath, ValueName = name, Group = GroupHistory, IsSelected = true, Confidence = Confidence.High, Reason = L.F("{0} — ประวัติของไฟล์ที่ถูกลบไปแล้ว", group) });
                    else Add(LeftoverKind.RegistryValue, keyPath, GroupRegistry, L.F("{0} อ้างถึงไฟล์ที่ไม่มีแล้ว", group), value: name);
                }
            }
            ct.ThrowIfCancellationRequested();

            // ----- รายการเริ่มอัตโนมัติที่เสีย -----
            if (progress != null) progress.Report(L.T("ตรวจรายการเริ่มอัตโนมัติ…"));
            foreach (var s in StartupManager.List(false))
            {
                // Only entries flagged broken that have a target path are considered.
                if (!s.IsBroken || s.TargetPath == null) continue;
                if (!IsCheckable(s.TargetPath)) continue;
                var li = s.ToLeftover();
                // ToLeftover supplies the kind, path and value name; only the group and reason are
                // set here.
                Add(li.Kind, li.Path, GroupStartup,
                    L.F("'{0}' ชี้ไปยัง {1} ซึ่งไม่มีแล้ว", s.Name, s.TargetPath), li.ValueName);
            }
            ct.ThrowIfCancellationRequested();

            // ----- กฎไฟร์วอลล์ของโปรแกรมที่หายไป -----
            if (progress != null) progress.Report(L.T("ตรวจกฎไฟร์วอลล์…"));
            using (var fw = RegUtil.Open(LeftoverScanner.FirewallRulesKey, false))
                foreach (var name in RegUtil.ValueNames(fw))
                {
                    // FirewallRuleApp takes the program path from the rule's string value; rules
                    // without one are skipped.
                    var app = LeftoverScanner.FirewallRuleApp(RegUtil.GetString(fw, name));
                    if (app == null || !IsCheckable(app)) continue;
                    // Rules for programs under the Windows folder are never reported, even when
                    // the file is missing.
                    if (PathUtil.IsUnder(app, AppEnv.WindowsDir, true)) continue;
                    if (!PathUtil.DefinitelyMissing(app)) continue;
                    Add(LeftoverKind.RegistryValue, LeftoverScanner.FirewallRulesKey, GroupFirewall,
                        L.F("กฎสำหรับ {0}", app), name);
                }
            ct.ThrowIfCancellationRequested();

            // ----- โฟลเดอร์ว่าง -----
            if (progress != null) progress.Report(L.T("ค้นหาโฟลเดอร์ว่าง…"));
            // Only direct subfolders of these roots are candidates; IsEmptyTree decides whether
            // anything deeper holds content.
            var emptyDirRoots = new[] { AppEnv.ProgramFiles, AppEnv.ProgramFilesX86, AppEnv.ProgramData, AppEnv.RoamingAppData, AppEnv.LocalAppData,
                                  Path.Combine(AppEnv.LocalAppData, "Programs"), AppEnv.StartMenuPrograms(AppEnv.UserProfile), AppEnv.CommonStartMenuPrograms };
            foreach (var root in emptyDirRoots)
            {
                if (!PathUtil.SafeDirExists(root)) continue;
                foreach (var sub in FastDir.SubDirs(root))
                {
                    // Protected and well-known folders are never proposed.
                    if (SafetyGuard.IsProtectedPath(sub, false) || SafetyGuard.IsWellKnownFolder(sub)) continue;
                    if (!IsEmptyTree(sub, 0)) continue;
                    // Folders under either Program Files root or a Start Menu path are selected
                    // with High confidence; those elsewhere, such as under AppData or ProgramData,
                    // are unselected and get Low.
                    Add(LeftoverKind.Folder, sub, GroupEmpty, L.T("โฟลเดอร์ว่าง (ไม่มีไฟล์อยู่ข้างใน)"),
                        selected: PathUtil.IsUnder(sub, AppEnv.ProgramFiles, true) || PathUtil.IsUnder(sub, AppEnv.ProgramFilesX86, true) || sub.IndexOf("\\Start Menu\\", StringComparison.OrdinalIgnoreCase) >= 0);
                }
            }

            // ต่อท้ายด้วยประวัติการเปิดโปรแกรม แล้วตัดทุกรายการที่ SafetyGuard คุ้มครองออก
            items.AddRange(historyItems);
            // Files and folders are tested with IsProtectedPath, keys with IsProtectedKey and
            // values with IsProtectedValue; because && binds tighter than ||, each pair groups as
            // intended, and items of any other kind pass through.
            items.RemoveAll(i =>
                (i.Kind == LeftoverKind.Folder || i.Kind == LeftoverKind.File) && SafetyGuard.IsProtectedPath(i.Path, false) ||
                (i.Kind == LeftoverKind.RegistryKey && SafetyGuard.IsProtectedKey(i.Path)) ||
                (i.Kind == LeftoverKind.RegistryValue && SafetyGuard.IsProtectedValue(i.Path, i.ValueName)));

            return items;

            // Confidence follows selected: true gives High and false gives Low, so Medium is never
            // produced here.
            void Add(LeftoverKind kind, string path, string group, string reason,
                     string value = null, bool selected = true)
            {
                items.Add(new LeftoverItem
                {
                    Kind = kind, Path = path, ValueName = value, Group = group, Reason = reason,
                    IsSelected = selected,
                    Confidence = selected ? Confidence.High : Confidence.Low
                });
            }
        }

        /// <summary>
        /// Removes the first matching suffix, case-insensitively, and otherwise returns the name
        /// unchanged, as with SharedDLLs names.
        /// </summary>
        private static string StripMuiSuffix(string name)
        {
            foreach (var sfx in new[] { ".FriendlyAppName", ".ApplicationCompany" })
                if (name.EndsWith(sfx, StringComparison.OrdinalIgnoreCase)) return name.Substring(0, name.Length - sfx.Length);
            return name;
        }

        /// <summary>
        /// ตรวจได้เฉพาะไดรฟ์ภายในเครื่องที่พร้อมใช้งาน — บนไดรฟ์เครือข่ายหรือไดรฟ์ถอดได้
        /// การไม่เจอไฟล์ไม่ได้แปลว่าไฟล์หายจริง จึงไม่ตัดสินว่าเสีย
        /// </summary>
        private static bool IsCheckable(string path)
        {
            // Any exception thrown while resolving the root or drive counts as not checkable.
            try
            {
                string root = Path.GetPathRoot(path);
                // Relative paths with no root, and UNC paths such as \\server\share\a.exe, are
                // rejected.
                if (string.IsNullOrEmpty(root) || root.StartsWith("\\\\", StringComparison.Ordinal)) return false;
                var di = new DriveInfo(root);
                // Removable, network, optical and unready drives all return false, so a file
                // absent from them is never reported as missing.
                return di.IsReady && di.DriveType == DriveType.Fixed;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns true only when the tree holds nothing but empty subfolders; depth is 0 for the
        /// candidate folder itself.
        /// </summary>
        private static bool IsEmptyTree(string dir, int depth)
        {
            // A call at depth 9 returns false, so a candidate with nine levels of nested folders
            // below it is not treated as empty.
            if (depth > 8) return false; // โฟลเดอร์ลึกขนาดนี้ ไม่น่าจะเป็นเศษเหลือ
            foreach (var e in FastDir.List(dir))
            {
                // Any file at all makes the tree non-empty.
                if (!e.IsDirectory) return false;
                // A reparse point counts as content and is not followed, so the recursion never
                // leaves the tree through a link.
                if (e.IsReparsePoint) return false;
                if (!IsEmptyTree(e.Path, depth + 1)) return false;
            }
            // A folder with no entries, or with only empty subfolders, counts as empty.
            return true;
        }
    }
}
