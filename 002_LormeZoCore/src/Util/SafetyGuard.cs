/*
 * Decides whether a file path, a registry key or a registry value may be deleted. Before any path
 * check, Init builds four lists once under a lock, drawing on Windows special folders, AppEnv
 * locations, every user profile and each fixed drive. The lists hold folders protected only as
 * themselves, whole protected branches, branches whose contents may be deleted, and desktops.
 * IsProtectedPath applies these lists to the normalized path and then to the target of any
 * junction or symlink. IsSystemFile uses its own fixed set of system roots, and the registry
 * methods judge hive and key segments alone without the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace LormeZo.Core.Util
{
    /// <summary>
    /// ด่านสุดท้ายก่อนลบของทุกอย่าง
    /// </summary>
    public static class SafetyGuard
    {
        /// <summary>
        /// Serializes Init. _exactDirs stays null until all lists are built, and it is the value
        /// Init tests.
        /// </summary>
        private static readonly object Gate = new object();
        private static HashSet<string> _exactDirs;     // โฟลเดอร์ที่ห้ามแตะตัวมันเอง
        private static List<string> _protectedTrees;    // ทั้งสาขา
        private static List<string> _allowedInTrees;    // ลบได้เป็นรายไฟล์ แต่โฟลเดอร์ห้าม
        /// <summary>
        /// Desktop folders from every profile, the public desktop and the current user. Paths
        /// inside them get the shortcut-only rule in IsProtectedString.
        /// </summary>
        private static List<string> _desktops;
        /// <summary>
        /// Compared case-insensitively with the single segment after SOFTWARE or
        /// SOFTWARE\WOW6432Node, and only when the key is that child itself. Deeper keys fall
        /// through to the later rules.
        /// </summary>
        private static readonly string[] ProtectedSoftwareChildren =
        {
            "Microsoft",        // Run / ClickToRun / Office ฯลฯ
            "Classes",          // ดู IsProtectedClassesKey ก่อนเสมอ
            "Policies",
            "WOW6432Node",
            "Clients",
            "RegisteredApplications",
            "ODBC",
            "Windows",
            "AppDataLow",
            "Wow6432Node",
            "Intel\\Display",
            "DefaultUserEnvironment",
            "Khronos",
            "Partner",
            "Setup",
            "Description"
        };

        /// <summary>
        /// ชื่อคลาสไฟล์ที่ Windows ใช้ภายใน — ถ้าลบจะทำให้ระบบเปิดเอกสาร/รูป/วิดีโอไม่ได้.
        /// </summary>
        private static readonly HashSet<string> ProtectedClassNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "*", "AllFilesystemObjects", "AppID", "Applications", "CLSID", "Directory", "Drive", "Folder",
            "Interface", "TypeLib", "SystemFileAssociations", "MIME", "Installer", "Local Settings", "WOW6432Node",
            "Unknown",
            // คลาสไฟล์และโปรโตคอลที่ระบบใช้
            "exefile","lnkfile","batfile","cmdfile","comfile","dllfile","sysfile","regfile",
            "txtfile","htmlfile","http","https","ftp","mailto","DesktopBackground",
            "LibraryFolder","Network","Printers","InternetShortcut","Msi.Package","Msi.Patch",
            "PackagedCom","ActivatableClasses","Extensions","FileType","Protocols","PROTOCOLS",
            "Media Type","DirectShow","Filter","Component Categories","ShellEx","AudioCD","DVD",
            "Briefcase","CompressedFolder","SearchFolder","inffile","piffile","scrfile",
            "Paint.Picture","giffile","jpegfile","pngfile","ms-settings"
        };

        /// <summary>
        /// Runs at the start of every path check. The lists are built into locals and assigned to
        /// the fields only at the end.
        /// </summary>
        private static void Init()
        {
            lock (Gate)
            {
                // Checked under the lock: a second caller that waited on the lock sees the lists already
                // built and returns.
                if (_exactDirs != null) return;
                var exact = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var trees = new List<string>();
                var allowed = new List<string>();    // ลบได้เป็นรายไฟล์ แต่โฟลเดอร์ห้าม

                // Each helper normalizes first and drops any path that normalizes to null, so a
                // missing location adds nothing.
                void E(string p) { var n = PathUtil.Normalize(p); if (n != null) exact.Add(n); }
                void T(string p) { var n = PathUtil.Normalize(p); if (n != null) trees.Add(n); }
                void A(string p) { var n = PathUtil.Normalize(p); if (n != null) allowed.Add(n); }

                // ทุก special folder ของ Windows (อ้างอิงถึง = ห้าม)
                var desks = new List<string>();   // เดสก์ท็อปของทุกผู้ใช้ — ตรวจแยกต่างหาก (IsProtectedString)
                // Every enum value is tried, so each folder the OS reports becomes an exact entry.
                // Values that throw are skipped.
                foreach (Environment.SpecialFolder sf in Enum.GetValues(typeof(Environment.SpecialFolder)))
                {
                    try { E(Environment.GetFolderPath(sf)); } catch { /* บางอันบน Win7 ไม่มี */ }
                }

                var pf = AppEnv.ProgramFiles; var pf86 = AppEnv.ProgramFilesX86; var pd = AppEnv.ProgramData; var win = AppEnv.WindowsDir;

                // ── Program Files: ห้ามตัวรากเอง และห้ามทั้งสาขาของโฟลเดอร์ระบบข้างใน ──
                foreach (var pfRoot in new[] { pf, pf86 })
                {
                    if (string.IsNullOrEmpty(pfRoot)) continue;
                    // The Program Files roots are exact entries only, so program folders beneath
                    // them remain deletable unless listed as a branch below.
                    E(pfRoot);
                    E(Path.Combine(pfRoot, "Common Files"));
                    foreach (var wp in new[] { "WindowsApps", "ModifiableWindowsApps", "Windows Defender",
                        "Windows Defender Advanced Threat Protection", "Windows NT", "Windows Mail",
                        "Windows Media Player", "Windows Photo Viewer", "Windows Portable Devices",
                        "Windows Security", "Windows Sidebar", "WindowsPowerShell", "Internet Explorer",
                        "Microsoft Update Health Tools", "Reference Assemblies", "MSBuild", "dotnet",
                        @"Common Files\microsoft shared", @"Common Files\System", @"Common Files\Services",
                        @"Common Files\SpeechEngines", "Uninstall Information" })
                    {
                        T(Path.Combine(pfRoot, wp));
                    }
                }
                E(pd);
                E(Path.Combine(pd, "Microsoft"));
                E(Path.Combine(pd, "Package Cache")); T(Path.Combine(pd, @"Microsoft\Windows"));
                T(Path.Combine(pd, @"Microsoft\Windows Defender"));
                T(Path.Combine(pd, @"Microsoft\Crypto"));
                T(Path.Combine(pd, "Packages"));

                // ── เมนูเริ่ม All Users: ลบได้ แต่โฟลเดอร์ห้าม ──
                A(AppEnv.CommonStartMenuPrograms);

                // The whole Windows folder is a protected branch. The allowSystem exception in
                // IsProtectedString lifts this only for deeper paths.
                T(win); // ทั้งหมดภายใต้ %SystemRoot%
                var drv = Path.GetPathRoot(win);
                // These system folders are protected at the root of the Windows drive, and the
                // recycle bin and volume information folders on every fixed drive.
                foreach (var x in new[] { "System Volume Information", "$Recycle.Bin", "Recovery", "Boot", "EFI", "$WinREAgent", "Config.Msi" })
                    T(Path.Combine(drv, x));
                // ทุกไดรฟ์แบบ fixed
                foreach (var d in SafeDrives()) { T(Path.Combine(d, "System Volume Information")); T(Path.Combine(d, "$Recycle.Bin")); }

                // ── รากดิเรกทอรี %Users% เอง ห้าม ลบ/ย้าย (เก็บ NTUSER.DAT; ลบแล้วระบบบูตไม่ขึ้น) ──
                var usersRoot = PathUtil.Parent(AppEnv.UserProfile);
                if (usersRoot != null)
                {
                    E(usersRoot);                       // <drive>\Users เอง
                    E(Path.Combine(usersRoot, "Public"));
                    E(Path.Combine(usersRoot, "Default"));
                    // Default is both an exact entry and a branch. Branch checks exclude the
                    // branch root itself, so the folder also needs the exact entry.
                    T(Path.Combine(usersRoot, "Default"));
                    T(Path.Combine(usersRoot, "All Users"));
                    foreach (var x in new[] { "Documents", "Downloads", "Music", "Pictures", "Videos", "Libraries" })
                        T(Path.Combine(usersRoot, "Public", x));
                    E(Path.Combine(usersRoot, "Public", "Desktop"));
                    desks.Add(PathUtil.Normalize(Path.Combine(usersRoot, "Public", "Desktop")));
                }

                // ── ทุกโปรไฟล์ผู้ใช้ ──
                foreach (var u in AppEnv.UserProfiles())
                {
                    // The profile and its standard subfolders are exact entries, so they cannot be
                    // removed. Other items inside them stay deletable unless a branch below covers
                    // them, and the data folders get both kinds of entry.
                    E(u);
                    foreach (var f in new[] { "Desktop", "Documents", "Downloads", "Music", "Pictures", "Videos",
                                              "Favorites", "Links", "Contacts", "Searches", "Saved Games", "3D Objects", "OneDrive",
                                              "AppData", @"AppData\Roaming", @"AppData\Local", @"AppData\LocalLow",
                                              @"AppData\Local\Temp", @"AppData\Local\Programs", @"AppData\Local\Programs\Common",
                                              @"AppData\Local\Microsoft", @"AppData\Roaming\Microsoft",
                                              @"AppData\Local\Packages", @"AppData\Local\VirtualStore",
                                              @"AppData\Roaming\Microsoft\Windows\Start Menu",
                                              @"AppData\Roaming\Microsoft\Windows\Start Menu\Programs",
                                              @"AppData\Roaming\Microsoft\Windows\Start Menu\Programs\Startup",
                                              @"AppData\Roaming\Microsoft\Internet Explorer\Quick Launch" })
                    {
                        E(Path.Combine(u, f));
                    }
                    T(Path.Combine(u, @"AppData\Local\Microsoft\Windows"));
                    T(Path.Combine(u, @"AppData\Roaming\Microsoft\Windows"));
                    T(Path.Combine(u, @"AppData\Local\Packages"));                // Store apps
                    T(Path.Combine(u, @"AppData\Roaming\Microsoft\Crypto"));
                    T(Path.Combine(u, @"AppData\Roaming\Microsoft\Protect"));     // DPAPI master keys
                    T(Path.Combine(u, @"AppData\Roaming\Microsoft\SystemCertificates"));
                    T(Path.Combine(u, @"AppData\Local\Microsoft\Credentials"));
                    T(Path.Combine(u, @"AppData\Roaming\Microsoft\Credentials"));
                    // เนื้อหาในโฟลเดอร์ข้อมูลผู้ใช้ ห้ามแตะ
                    foreach (var f in new[] { "Documents", "Downloads", "Music", "Pictures", "Videos", "Favorites",
                                              "Contacts", "Searches", "Saved Games", "3D Objects", "OneDrive", "Links" })
                        T(Path.Combine(u, f));
                    desks.Add(PathUtil.Normalize(AppEnv.Desktop(u)));
                    // Allowed roots are checked before branches, so items under the Start Menu
                    // programs and Quick Launch folders are deletable. The folders added above as
                    // exact entries stay protected, because exact entries are checked first.
                    A(AppEnv.StartMenuPrograms(u));
                    A(Path.Combine(u, @"AppData\Roaming\Microsoft\Internet Explorer\Quick Launch"));
                }

                // OneDrive จากตัวแปรสภาพแวดล้อม
                var od = Environment.GetEnvironmentVariable("OneDrive");
                if (!string.IsNullOrEmpty(od)) T(od);
                foreach (var sf in new[] { Environment.SpecialFolder.Personal, Environment.SpecialFolder.MyPictures, Environment.SpecialFolder.MyMusic, Environment.SpecialFolder.MyVideos })
                    T(Environment.GetFolderPath(sf));

                desks.Add(PathUtil.Normalize(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)));
                desks.Add(PathUtil.Normalize(AppEnv.PublicDesktop));

                // โฟลเดอร์โปรแกรมเรา: ห้ามทับของตัวเอง
                try { T(AppEnv.AppDir); } catch { }
                // The program's data folder is a branch, so path checks report its contents as
                // protected. The program folder above is added only if reading AppDir succeeds.
                T(AppEnv.DataDir);     // ข้อมูลแอป

                _exactDirs = exact; _protectedTrees = trees; _allowedInTrees = allowed;
                // The same desktop can arrive from several sources, for example a profile and the
                // current user. Nulls are dropped and duplicates removed case-insensitively.
                _desktops = desks.Where(d => d != null).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        /// <summary>
        /// Yields the root of each fixed drive. If listing drives fails nothing is yielded, and a
        /// drive that throws while being read is skipped.
        /// </summary>
        private static IEnumerable<string> SafeDrives()
        {
            System.IO.DriveInfo[] all;
            try { all = System.IO.DriveInfo.GetDrives(); } catch { yield break; }
            foreach (var d in all)
            {
                string root = null;
                try { if (d.DriveType == System.IO.DriveType.Fixed) root = d.RootDirectory.FullName; } catch { }
                if (root != null) yield return root;
            }
        }

        /// <summary>
        /// true = ห้ามแตะเด็ดขาด. ตรวจ "ที่อยู่จริง" (FinalPath) ด้วย เพราะ junction/symlink
        /// อาจใช้เลี่ยง SafetyGuard ได้ (เช่น %TEMP% ชี้ไป System32).
        /// </summary>
        public static bool IsProtectedPath(string path, bool allowSystem = false)
        {
            // The literal path is judged first and the link target second. A link inside a
            // deletable folder that points into a protected one is therefore refused.
            Init();
            var p = PathUtil.Normalize(path);
            // A path that cannot be normalized is refused rather than guessed.
            if (p == null) return true;
            if (IsProtectedString(p, allowSystem)) return true;

            var real = PathUtil.FinalPath(p);
            // When FinalPath returns null, the string check above is the whole answer.
            if (real == null) return false;
            if (real.StartsWith(@"\\", StringComparison.Ordinal)) return true; // เป้าหมายเป็น network
            if (PathUtil.Same(real, p)) return false;
            return IsProtectedString(real, allowSystem);
        }

        private static bool IsProtectedString(string p, bool allowSystem)
        {
            // Anything of three characters or fewer, such as C:\ or C:, is treated as a drive root
            // and protected.
            if (p.Length <= 3) return true;       // รากไดรฟ์
            // Rules run in a fixed order and the first match decides: exact entries, then
            // desktops, then allowed roots, then protected branches.
            if (_exactDirs.Contains(p)) return true;

            // ภายในเดสก์ท็อป
            foreach (var d in _desktops)
            {
                if (PathUtil.IsUnder(p, d, allowEqual: true))
                {
                    // อนุญาตเฉพาะทางลัด .lnk/.url ที่อยู่บนเดสก์ท็อปโดยตรง
                    var isLnk = string.Equals(Path.GetExtension(p), ".lnk", StringComparison.OrdinalIgnoreCase)
                             || string.Equals(Path.GetExtension(p), ".url", StringComparison.OrdinalIgnoreCase);
                    // The first desktop containing the path decides. C:\Users\a\Desktop\App.lnk is
                    // allowed, but a .lnk in a desktop subfolder, any other file and the desktop
                    // folder itself are protected.
                    return !(isLnk && PathUtil.Same(PathUtil.Parent(p), d));
                }
            }
            // ภายในสาขาที่อนุญาต
            foreach (var a in _allowedInTrees)
            {
                // allowEqual is true, so the allowed root itself counts as deletable here unless
                // an exact entry has already caught it.
                if (PathUtil.IsUnder(p, a, allowEqual: true)) return false;
            }
            foreach (var t in _protectedTrees)
            {
                // allowEqual is false here, so the branch root folder itself is not caught by this
                // rule; it is protected only if it is also an exact entry.
                if (PathUtil.IsUnder(p, t, allowEqual: false))
                {
                    // allowSystem: ยอมให้ลบไฟล์ลึกใน Windows ยกเว้น WinSxS/servicing/System32\config
                    if (allowSystem && PathUtil.IsUnder(p, AppEnv.WindowsDir, allowEqual: true) &&
                        PathUtil.Depth(p) >= 3 &&
                        !PathUtil.IsUnder(p, Path.Combine(AppEnv.WindowsDir, "WinSxS"), allowEqual: false) &&
                        !PathUtil.IsUnder(p, Path.Combine(AppEnv.WindowsDir, "servicing"), allowEqual: false) &&
                        !PathUtil.IsUnder(p, Path.Combine(AppEnv.WindowsDir, @"System32\config"), allowEqual: false))
                    {
                        // The exception requires p to lie under the Windows folder itself, not
                        // just under the matched branch. Branches outside Windows, such as user
                        // Credentials or Program Files\WindowsApps, therefore stay protected even
                        // with allowSystem.
                        return false;
                    }
                    return true;
                }
            }
            // No rule matched, so the path is deletable.
            return false;
        }

        /// <summary>ไฟล์ที่ลบแล้ว Windows พัง เช่น pagefile.sys/hiberfil.sys หรือไฟล์ในโฟลเดอร์ระบบ</summary>
        public static bool IsSystemFile(string path)
        {
            Init();
            var p = PathUtil.Normalize(path);
            if (p == null || p.Length <= 3) return true;
            if (PathUtil.Depth(p) == 1 && p.EndsWith(".sys", StringComparison.OrdinalIgnoreCase)) // pagefile/hiberfil/swapfile = รากเท่านั้น
                return true;
            // These names are matched as a substring anywhere in the path, so they apply on any
            // drive and at any depth.
            foreach (var seg in new[] { @"\System Volume Information", @"\$Recycle.Bin", @"\$WinREAgent" })
                if (p.IndexOf(seg, StringComparison.OrdinalIgnoreCase) >= 0) return true;

            foreach (var root in new[] { AppEnv.WindowsDir, Path.Combine(AppEnv.ProgramFiles, "WindowsApps"),
                                         Path.Combine(AppEnv.ProgramData, @"Microsoft\Windows"),
                                         Path.Combine(Path.GetPathRoot(AppEnv.WindowsDir), "Recovery"),
                                         AppEnv.DataDir })
            {
                // allowEqual is false, so the roots themselves are not reported here, only items
                // inside them.
                if (PathUtil.IsUnder(p, PathUtil.Normalize(root), allowEqual: false)) return true;
            }
            try { if (PathUtil.IsUnder(p, AppEnv.AppDir, allowEqual: false)) return true; } catch { /* keep */ }
            var real = PathUtil.FinalPath(p);  // inside System32 by link = system too
            // When the path resolves elsewhere, every rule is repeated on the resolved path,
            // including the root .sys rule and the named folders.
            if (real != null && !PathUtil.Same(real, p)) return IsSystemFile(real);
            return false;
        }

        /// <summary>A well-known system or user folder itself.</summary>
        public static bool IsWellKnownFolder(string path)
        {
            Init();
            var p = PathUtil.Normalize(path);
            // Only exact entries and drive roots count here. Unlike IsProtectedPath, a path inside
            // a protected branch returns false.
            return p == null || p.Length <= 3 || _exactDirs.Contains(p);
        }

        /// <summary>
        /// true = คีย์รีจิสทรีนี้ห้ามลบ
        /// </summary>
        public static bool IsProtectedKey(string keyPath)
        {
            if (!RegUtil.Split(keyPath, out var hive, out var sub)) return true;
            // HKCR is refused because it is a merged view of machine and user classes.
            if (hive == "HKCR") return true;                  // ambiguous
            var parts = sub.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // At least two segments are required, so SOFTWARE or SYSTEM alone is never deletable.
            if (parts.Length < 2) return true;
            if (hive == "HKU")
            {
                // ข้าม SID; ห้ามตัดรากของผู้ใช้
                if (parts.Length < 3) return true;
                // The first HKU segment is the user SID. Dropping it lets the rules below see
                // SOFTWARE or SYSTEM first, so HKU\<SID>\Software\Vendor is judged as
                // SOFTWARE\Vendor.
                parts = parts.Skip(1).ToArray();
            }
            if (parts[0].Equals("SYSTEM", StringComparison.OrdinalIgnoreCase))
            {
                // SYSTEM: ลบได้เฉพาะคีย์ย่อยของ Services และ source ใต้ EventLog
                var fullSys = string.Join("\\", parts);
                // An EventLog source key such as
                // SYSTEM\CurrentControlSet\Services\EventLog\Application\Src has six segments and
                // is deletable. The Application log key itself has five and is protected.
                if (fullSys.StartsWith(@"SYSTEM\CurrentControlSet\Services\EventLog\", StringComparison.OrdinalIgnoreCase))
                    return parts.Length < 6;
                // Otherwise only a service key or deeper under CurrentControlSet\Services is
                // deletable, such as ...\Services\MySvc with four segments. The EventLog key
                // itself, ControlSet001 paths and the rest of SYSTEM are protected.
                return !fullSys.StartsWith(@"SYSTEM\CurrentControlSet\Services\", StringComparison.OrdinalIgnoreCase) || parts.Length < 4
                    || parts[3].Equals("EventLog", StringComparison.OrdinalIgnoreCase);
            }
            // Only SOFTWARE and SYSTEM roots can produce a deletable key.
            if (!parts[0].Equals("SOFTWARE", StringComparison.OrdinalIgnoreCase)) return true;
            int i = 1;
            // The 32-bit view shifts every index by one, so SOFTWARE\WOW6432Node\Vendor is judged
            // like SOFTWARE\Vendor.
            if (parts.Length > 1 && parts[1].Equals("WOW6432Node", StringComparison.OrdinalIgnoreCase)) i = 2;

            if (parts.Length <= i) return true;
            var first = parts[i];
            if (first.Equals("Classes", StringComparison.OrdinalIgnoreCase))
                return IsProtectedClassesKey(parts.Skip(i + 1).ToArray());
            if (first.Equals("Microsoft", StringComparison.OrdinalIgnoreCase))
                return IsProtectedMicrosoftKey(parts.Skip(i + 1).ToArray());
            // Clients needs a client key below a category. With i=1,
            // SOFTWARE\Clients\StartMenuInternet\App has four segments and is deletable, but
            // SOFTWARE\Clients\Mail is not.
            if (first.Equals("Clients", StringComparison.OrdinalIgnoreCase))
                return parts.Length < i + 3;
            // AppDataLow needs three segments below it, that is i+4 in total.
            if (first.Equals("AppDataLow", StringComparison.OrdinalIgnoreCase))
                return parts.Length < i + 4;
            foreach (var c in ProtectedSoftwareChildren)
                if (first.Equals(c, StringComparison.OrdinalIgnoreCase) && parts.Length == i + 1) return true;
            // Policies is protected at any depth; the list above covers only the key itself. Past
            // this point parts.Length is greater than i, so the final return is false and any
            // other vendor key, even SOFTWARE\Vendor itself, is deletable.
            if (first.Equals("Policies", StringComparison.OrdinalIgnoreCase)) return true;
            // SOFTWARE\<vendor>\...: ลบได้
            return parts.Length == i;
        }

        /// <summary>
        /// rest holds the segments after Classes.
        /// </summary>
        private static bool IsProtectedClassesKey(string[] rest)
        {
            if (rest.Length == 0) return true;                    // Classes ตัวมันเอง
            var f = rest[0];
            // Extension keys such as .txt are protected at any depth.
            if (f.StartsWith(".", StringComparison.Ordinal)) return true;   // .txt/.mp4/...
            // Keys like CLSID\{guid} and TypeLib\{guid} are deletable, but the container key and
            // non-GUID children are not. PathUtil.IsGuid decides what counts as a GUID.
            if (f.Equals("CLSID", StringComparison.OrdinalIgnoreCase) ||
                f.Equals("TypeLib", StringComparison.OrdinalIgnoreCase) ||
                f.Equals("AppID", StringComparison.OrdinalIgnoreCase) ||
                f.Equals("Interface", StringComparison.OrdinalIgnoreCase))
                return rest.Length < 2 || !PathUtil.IsGuid(rest[1]);       // ลบได้เฉพาะคีย์ GUID
            if (f.Equals("Applications", StringComparison.OrdinalIgnoreCase))
                return rest.Length < 2;                                   // ห้ามตัว Applications เอง
            // This runs after the CLSID-family and Applications rules, so those names are already
            // decided. Every other listed name is protected at any depth.
            if (ProtectedClassNames.Contains(f)) return true;
            // คลาสของ Windows และ Store apps
            if (f.StartsWith("Microsoft.", StringComparison.OrdinalIgnoreCase) ||
                f.StartsWith("Windows.", StringComparison.OrdinalIgnoreCase) ||
                f.StartsWith("ms-", StringComparison.OrdinalIgnoreCase) ||
                f.StartsWith("AppX", StringComparison.OrdinalIgnoreCase))
                return true;
            // Any other ProgID, such as VendorApp.Document, is deletable.
            return false;
        }

        private static bool IsProtectedMicrosoftKey(string[] rest)
        {
            var belowMicrosoft = string.Join("\\", rest);
            // Each allowed prefix ends in a backslash and needs more text after it. So
            // Windows\CurrentVersion\Uninstall\MyApp is deletable but the Uninstall key itself is
            // not, and everything else under Microsoft is protected.
            foreach (var allowed in new[] {
                @"Windows\CurrentVersion\Uninstall\",
                @"Windows\CurrentVersion\App Paths\",
                @"Tracing\",
                @"Windows\CurrentVersion\Explorer\Browser Helper Objects\",
                @"Internet Explorer\Extensions\" })
                if (belowMicrosoft.StartsWith(allowed, StringComparison.OrdinalIgnoreCase) && belowMicrosoft.Length > allowed.Length)
                    return false;
            return true;
        }

        public static bool IsProtectedValue(string keyPath, string valueName)
        {
            if (!RegUtil.Split(keyPath, out var hive, out var sub)) return true;
            // The unnamed default value is always protected, as is anything in HKCR.
            if (hive == "HKCR" || string.IsNullOrEmpty(valueName)) return true;
            // Under SYSTEM, only values of a key whose path ends in FirewallPolicy\FirewallRules
            // can be deleted, whatever control set precedes it.
            if (sub.StartsWith(@"SYSTEM\", StringComparison.OrdinalIgnoreCase))
                // SYSTEM: ลบได้เฉพาะค่าใน FirewallRules
                return !sub.EndsWith(@"FirewallPolicy\FirewallRules", StringComparison.OrdinalIgnoreCase);
            // Values directly on a top-level key such as SOFTWARE are protected, while a value on
            // SOFTWARE\Vendor is deletable.
            return sub.Split('\\').Length < 2;          // ค่าบนคีย์ระดับบนสุด
        }
    }
}
