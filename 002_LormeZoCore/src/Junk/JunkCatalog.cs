/*
 * Builds the list of junk categories that the scanner and cleaner work from. Create puts the
 * system categories first, then browser caches for browsers it finds installed, the app caches,
 * and finally the privacy and developer categories. It then sets each category's starting
 * selection. Folder-based categories supply a Targets lambda that yields JunkTarget folder and
 * pattern rules; only the two Temp categories read the context they are passed. The other
 * categories pair a CustomScan, which returns bytes and a count, with a CustomClean, which runs a
 * tool or native call and returns the bytes freed. Folder roots come from AppEnv through the small
 * properties below.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LormeZo.Core.Localization;
using LormeZo.Core.Util;
using Microsoft.Win32;

namespace LormeZo.Core.Junk
{
    /// <summary>
    /// รายการหมวดไฟล์ขยะที่สแกนและล้างได้ (ระบบ Windows, เบราว์เซอร์, แอป, ความเป็นส่วนตัว, นักพัฒนา)
    /// </summary>
    public static class JunkCatalog
    {
        /// <summary>
        /// Thai group labels that every category's Group is set from; they are constants and do not
        /// pass through L.T, so any code comparing Group values should use these fields rather than
        /// literal text.
        /// </summary>
        public const string GroupSystem = "ระบบ Windows";
        public const string GroupBrowsers = "เบราว์เซอร์";
        public const string GroupApps = "แอปพลิเคชัน";
        public const string GroupPrivacy = "ความเป็นส่วนตัว";
        public const string GroupDev = "นักพัฒนา";

        /// <summary>
        /// These are properties rather than cached fields, so each Targets lambda reads AppEnv
        /// again at the moment it runs instead of when the class loads.
        /// </summary>
        static string Local { get { return AppEnv.LocalAppData; } }
        static string Roaming { get { return AppEnv.RoamingAppData; } }
        static string Win { get { return AppEnv.WindowsDir; } }
        /// <summary>
        /// Root of the drive holding Windows; for example, a Windows directory of C:\Windows gives
        /// C:\, which the upgrade-leftover and Windows.old categories combine with their folder
        /// names.
        /// </summary>
        static string SysDrive { get { return Path.GetPathRoot(AppEnv.WindowsDir); } }

        /// <summary>
        /// Builds a new list on every call, so the selection state set at the end belongs to that
        /// list alone; list order follows construction order.
        /// </summary>
        public static List<JunkCategory> Create()
        {
            var list = new List<JunkCategory>
            {
                new JunkCategory
                {
                    // The user Temp folder is filtered by ctx.TempMinAge, so recently written
                    // files are kept. Emptied subfolders are removed; the Temp folder itself stays.
                    Id = "user-temp", Group = GroupSystem, DefaultSelected = true,
                    Title = L.T("ไฟล์ชั่วคราวของผู้ใช้ (Temp)"),
                    Description = L.T("ไฟล์ที่โปรแกรมและตัวติดตั้งทิ้งไว้ใน %TEMP% (ข้ามไฟล์ที่ใหม่กว่าที่ตั้งไว้และไฟล์ที่กำลังใช้งาน)"),
                    Targets = ctx => new[] { new JunkTarget(AppEnv.TempDir, "*", recursive: true, minAge: ctx.TempMinAge, removeEmptyDirs: true) },
                },
                new JunkCategory
                {
                    Id = "windows-temp", Group = GroupSystem, DefaultSelected = true, NeedsAdmin = true,
                    Title = L.T("ไฟล์ชั่วคราวของ Windows"),
                    Description = @"C:\Windows\Temp",
                    Targets = ctx => new[] { new JunkTarget(Path.Combine(Win, "Temp"), "*", recursive: true, minAge: ctx.TempMinAge, removeEmptyDirs: true) },
                },
                new JunkCategory
                {
                    Id = "wu-cache", Group = GroupSystem, DefaultSelected = true, NeedsAdmin = true,
                    Title = L.T("ไฟล์ดาวน์โหลดของ Windows Update"),
                    Description = L.T("อัปเดตที่ติดตั้งเสร็จแล้ว (SoftwareDistribution\\Download) — Windows จะดาวน์โหลดใหม่เองถ้าจำเป็น"),
                    Targets = _ => new[] { new JunkTarget(Path.Combine(Win, @"SoftwareDistribution\Download"), "*", recursive: true, removeEmptyDirs: true) },
                },
                DeliveryOptimization(),
                new JunkCategory
                {
                    Id = "wer", Group = GroupSystem, DefaultSelected = true,
                    Title = L.T("รายงานข้อผิดพลาดของ Windows"),
                    Description = L.T("Windows Error Reporting ที่ส่งแล้วหรือค้างอยู่"),
                    Targets = _ => new[]
                    {
                        new JunkTarget(Path.Combine(Local, @"Microsoft\Windows\WER"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(AppEnv.ProgramData, @"Microsoft\Windows\WER\ReportArchive"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(AppEnv.ProgramData, @"Microsoft\Windows\WER\ReportQueue"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(AppEnv.ProgramData, @"Microsoft\Windows\WER\Temp"), "*", recursive: true, removeEmptyDirs: true),
                    },
                },
                new JunkCategory
                {
                    Id = "crash-dumps", Group = GroupSystem, DefaultSelected = true,
                    Title = L.T("ไฟล์ Crash Dump"),
                    Description = L.T("ไฟล์ .dmp ที่เกิดตอนโปรแกรมหรือ Windows แครช (ใช้วิเคราะห์ปัญหาเท่านั้น)"),
                    Targets = _ => new[]
                    {
                        new JunkTarget(Path.Combine(Local, "CrashDumps"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Win, "Minidump"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Win, "MEMORY.DMP", recursive: false, removeEmptyDirs: false),
                        new JunkTarget(Path.Combine(Win, "LiveKernelReports"), "*.dmp", recursive: true, removeEmptyDirs: true),
                    },
                },
                new JunkCategory
                {
                    Id = "win-logs", Group = GroupSystem, DefaultSelected = true, NeedsAdmin = true,
                    Title = L.T("ไฟล์ Log เก่าของ Windows"),
                    Description = L.T("ไฟล์ .log / .etl / .cab ใน C:\\Windows\\Logs ที่เก่ากว่า 7 วัน"),
                    Targets = _ => new[]
                    {
                        new JunkTarget(Path.Combine(Win, "Logs"), "*.log", minAge: TimeSpan.FromDays(7), recursive: true, removeEmptyDirs: false),
                        new JunkTarget(Path.Combine(Win, "Logs"), "*.etl", minAge: TimeSpan.FromDays(7), recursive: true, removeEmptyDirs: false),
                        new JunkTarget(Path.Combine(Win, @"Logs\CBS"), "*.cab", minAge: TimeSpan.FromDays(7), recursive: true, removeEmptyDirs: false),
                    },
                },
                new JunkCategory
                {
                    Id = "thumb-cache", Group = GroupSystem,
                    Title = L.T("แคชภาพย่อและไอคอน"),
                    Description = L.T("thumbcache / iconcache ของ Explorer — Windows สร้างใหม่ได้ (ไฟล์ที่ Explorer ใช้อยู่จะถูกข้าม)"),
                    Targets = _ => new[]
                    {
                        new JunkTarget(Path.Combine(Local, @"Microsoft\Windows\Explorer"), "thumbcache_*.db", recursive: false, removeEmptyDirs: false),
                        new JunkTarget(Path.Combine(Local, @"Microsoft\Windows\Explorer"), "iconcache_*.db", recursive: false, removeEmptyDirs: false),
                    },
                },
                new JunkCategory
                {
                    Id = "shader-cache", Group = GroupSystem,
                    Title = L.T("แคช Shader ของการ์ดจอ"),
                    Description = L.T("DirectX / NVIDIA / AMD / Intel shader cache — เกมอาจกระตุกช่วงแรกหลังล้างขณะสร้างใหม่"),
                    Targets = _ => new[]
                    {
                        new JunkTarget(Path.Combine(Local, "D3DSCache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Local, @"NVIDIA\DXCache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Local, @"NVIDIA\GLCache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Local, @"AMD\DxCache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Local, @"AMD\DxcCache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Local, @"AMD\VkCache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Local, @"AMD\GLCache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Local, @"Intel\ShaderCache"), "*", recursive: true, removeEmptyDirs: true),
                    },
                },
                new JunkCategory
                {
                    Id = "windows-upgrade", Group = GroupSystem, NeedsAdmin = true,
                    Title = L.T("ไฟล์ค้างจากการอัปเกรด Windows"),
                    Description = L.T("$Windows.~BT / $Windows.~WS / $GetCurrent — ลบเมื่ออัปเกรดเสร็จแล้วเท่านั้น"),
                    Targets = _ => new[]
                    {
                        new JunkTarget(Path.Combine(SysDrive, "$Windows.~BT"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(SysDrive, "$Windows.~WS"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(SysDrive, "$GetCurrent"), "*", recursive: true, removeEmptyDirs: true),
                    },
                },
                WindowsOld(),
                RecycleBin(),
            };

            // BrowserCategories is a lazy iterator, but AddRange enumerates it here, so its
            // Directory.Exists checks happen during Create; a browser installed afterwards appears
            // only after Create runs again.
            list.AddRange(BrowserCategories());
            // AppCaches always returns exactly one category, even when none of its app folders
            // exist.
            list.Add(AppCaches());
            // The DNS and clipboard categories below report (0, 0) from CustomScan because there
            // is nothing on disk to measure; their CustomClean runs ipconfig /flushdns or clears
            // the clipboard and returns 0 freed bytes.
            list.AddRange(new[]
            {
                new JunkCategory
                {
                    // Not default-selected. Only top-level .lnk files are taken from Recent, and
                    // the two jump-list folders keep removeEmptyDirs false so the folders
                    // themselves survive.
                    Id = "recent-files", Group = GroupPrivacy,
                    Title = L.T("รายการไฟล์ที่เปิดล่าสุด"),
                    Description = L.T("Recent items และ Jump List ของแถบงาน (ไม่ลบไฟล์จริง ลบแค่ประวัติ)"),
                    Targets = _ => new[]
                    {
                        new JunkTarget(Path.Combine(Roaming, @"Microsoft\Windows\Recent"), "*.lnk", recursive: false, removeEmptyDirs: false),
                        new JunkTarget(Path.Combine(Roaming, @"Microsoft\Windows\Recent\AutomaticDestinations"), "*", recursive: true, removeEmptyDirs: false),
                        new JunkTarget(Path.Combine(Roaming, @"Microsoft\Windows\Recent\CustomDestinations"), "*", recursive: true, removeEmptyDirs: false),
                    },
                },
                RunHistory(),
                new JunkCategory
                {
                    Id = "dns-cache", Group = GroupPrivacy, CountsItems = true,
                    Title = L.T("แคช DNS"),
                    Description = L.T("ล้างรายชื่อเว็บไซต์ที่เครื่องจำไว้ (ipconfig /flushdns)"),
                    CustomScan = () => (0L, 0),
                    CustomClean = () => { ProcessUtil.Run(ProcessUtil.System32("ipconfig.exe"), "/flushdns", 30000); return 0L; },
                },
                new JunkCategory
                {
                    Id = "clipboard", Group = GroupPrivacy,
                    Title = L.T("คลิปบอร์ด"),
                    Description = L.T("ล้างข้อมูลที่คัดลอกค้างไว้"),
                    CustomScan = () => (0L, 0),
                    CustomClean = () => { NativeMethods.ClearClipboard(); return 0L; },
                },
                new JunkCategory
                {
                    Id = "dev-caches", Group = GroupDev,
                    Title = L.T("แคชของเครื่องมือนักพัฒนา"),
                    Description = L.T("npm, pip, Yarn, NuGet (HTTP cache), Go build cache — ดาวน์โหลดใหม่ได้เมื่อจำเป็น"),
                    Targets = _ => new[]
                    {
                        new JunkTarget(Path.Combine(Local, "npm-cache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Local, @"pip\Cache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Local, @"Yarn\Cache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Local, @"NuGet\v3-cache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Local, @"NuGet\plugins-cache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(Local, "go-build"), "*", recursive: true, removeEmptyDirs: true),
                    },
                },
            });

            // A category flagged DefaultSelected still starts unselected when CanSelect is false;
            // categories without the flag always start unselected.
            foreach (var c in list) c.IsSelected = c.DefaultSelected && c.CanSelect;
            return list;
        }

        /// <summary>แคช Delivery Optimization ล้างด้วยคำสั่ง PowerShell</summary>
        static JunkCategory DeliveryOptimization()
        {
            // The path is fixed once when Create runs. It is used only to measure size, because
            // the PowerShell cmdlet, not a JunkTarget, performs the deletion.
            var dir = Path.Combine(Win, @"ServiceProfiles\NetworkService\AppData\Local\Microsoft\Windows\DeliveryOptimization\Cache");
            return new JunkCategory
            {
                Id = "delivery-opt", Group = GroupSystem, DefaultSelected = true, NeedsAdmin = true,
                Title = L.T("แคช Delivery Optimization"),
                Description = L.T("ไฟล์อัปเดตที่ Windows เก็บไว้แชร์ให้เครื่องอื่น"),
                CustomScan = () =>
                {
                    // Walks the cache tree, counting and summing only file entries; directory
                    // entries add nothing to either total.
                    long b = 0; int n = 0;
                    foreach (var e in FastDir.Walk(dir))
                        if (!e.IsDirectory) { b += e.Size; n++; }
                    return (b, n);
                },
                CustomClean = () =>
                {
                    // The freed amount is the size before minus the size after, floored at zero;
                    // for example, 500 MB before and 120 MB after reports 380 MB, while a cache
                    // that grew during the run reports 0 rather than a negative number.
                    long b = FastDir.Size(dir);
                    // -ErrorAction SilentlyContinue keeps cmdlet errors from stopping the command;
                    // the result is judged only by the size difference on the next line.
                    PowerShell.Run("Delete-DeliveryOptimizationCache -Force -ErrorAction SilentlyContinue", 300000);
                    return Math.Max(0L, b - FastDir.Size(dir));
                },
            };
        }

        /// <summary>Windows.old — ลบผ่าน cleanmgr /AUTOCLEAN</summary>
        static JunkCategory WindowsOld()
        {
            // Windows.old sits at the root of the system drive, next to the Windows directory.
            var dir = Path.Combine(SysDrive, "Windows.old");
            return new JunkCategory
            {
                Id = "windows-old", Group = GroupSystem, NeedsAdmin = true,
                Title = L.T("Windows เวอร์ชันเก่า (Windows.old)"),
                Description = L.T("ลบแล้วจะย้อนกลับไป Windows เวอร์ชันก่อนหน้าไม่ได้ (ใช้ Disk Cleanup ของ Windows ลบให้)"),
                CustomScan = () => Directory.Exists(dir) ? (FastDir.Size(dir), 0) : (0L, 0),
                CustomClean = () =>
                {
                    // When the folder is absent, this returns 0 at once without launching
                    // cleanmgr.
                    if (!Directory.Exists(dir)) return 0L;
                    // As with Delivery Optimization, the freed bytes are measured as the folder
                    // size before the cleanmgr run minus the size after, clamped at zero; the scan
                    // above likewise reports a size and a count of 0.
                    long b = FastDir.Size(dir);
                    ProcessUtil.Run(ProcessUtil.System32("cleanmgr.exe"), "/AUTOCLEAN", 3600000);
                    return Math.Max(0L, b - FastDir.Size(dir));
                },
            };
        }

        /// <summary>ถังรีไซเคิล — ผู้ใช้เลือกเองเพื่อความปลอดภัย</summary>
        static JunkCategory RecycleBin()
        {
            // Not default-selected, so the user must opt in. CountsItems is set because the scan
            // reports the recycle bin's item count.
            return new JunkCategory
            {
                Id = "recycle-bin", Group = GroupSystem, CountsItems = true,
                Title = L.T("ถังรีไซเคิล"),
                Description = L.T("ลบไฟล์ในถังรีไซเคิลทุกไดรฟ์อย่างถาวร (รวมถึงสิ่งที่ LormeZo ย้ายไปไว้เพื่อสำรอง)"),
                CustomScan = () => { var (b, n) = NativeMethods.QueryRecycleBin(); return (b, (int)Math.Min(int.MaxValue, n)); },
                CustomClean = () => { var (b, _) = NativeMethods.QueryRecycleBin(); NativeMethods.SHEmptyRecycleBin(IntPtr.Zero, null, NativeMethods.SHERB_NOCONFIRMATION | NativeMethods.SHERB_NOPROGRESSUI | NativeMethods.SHERB_NOSOUND); return b; },
            };
        }

        /// <summary>
        /// Full registry paths with an HKCU prefix, passed to RegUtil.Open; scan and clean walk the
        /// same two keys so their counts line up.
        /// </summary>
        static readonly string[] RunHistoryKeys =
        {
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\RunMRU",
            @"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\TypedPaths",
        };

        /// <summary>
        /// Counts and deletes registry values rather than files, so both delegates report 0 bytes.
        /// </summary>
        static JunkCategory RunHistory()
        {
            return new JunkCategory
            {
                Id = "run-history", Group = GroupPrivacy, CountsItems = true,
                Title = L.T("ประวัติคำสั่ง Run และแถบที่อยู่ของ Explorer"),
                Description = L.T("สิ่งที่เคยพิมพ์ในหน้าต่าง Win+R และช่องที่อยู่ของ File Explorer"),
                CustomScan = () =>
                {
                    // Only values with a non-empty name are counted; the unnamed default value is
                    // excluded here and left alone by the clean step.
                    int n = 0;
                    foreach (var key in RunHistoryKeys)
                        using (var k = RegUtil.Open(key, false))
                            n += RegUtil.ValueNames(k).Count(v => v.Length > 0);
                    return (0L, n);
                },
                CustomClean = () =>
                {
                    // Keys are opened writable. Each DeleteValue sits in its own try/catch, so one
                    // failing value does not stop the rest, and passing false means a value
                    // already gone raises no error.
                    foreach (var key in RunHistoryKeys)
                    using (var k = RegUtil.Open(key, true))
                        foreach (var v in RegUtil.ValueNames(k))
                            if (v.Length > 0)
                                try { k.DeleteValue(v, false); } catch { }
                    // The registry holds no meaningful byte size here, so 0 is returned whatever
                    // was deleted.
                    return 0L;
                },
            };
        }

        // ------------------------------------------------------------------ เบราว์เซอร์

        /// <summary>แคชเว็บของแต่ละเบราว์เซอร์ — ลบเฉพาะโฟลเดอร์แคชเท่านั้น ไม่แตะประวัติ/รหัสผ่าน/คุกกี้</summary>
        static IEnumerable<JunkCategory> BrowserCategories()
        {
            // Each tuple holds the category id suffix, the display name, the User Data folder, and
            // the process names used for the running-browser warning.
            var chromiums = new[]
            {
                ("chrome", "Google Chrome", Path.Combine(Local, @"Google\Chrome\User Data"), new[] { "chrome" }),
                ("edge", "Microsoft Edge", Path.Combine(Local, @"Microsoft\Edge\User Data"), new[] { "msedge" }),
                ("brave", "Brave", Path.Combine(Local, @"BraveSoftware\Brave-Browser\User Data"), new[] { "brave" }),
                ("vivaldi", "Vivaldi", Path.Combine(Local, @"Vivaldi\User Data"), new[] { "vivaldi" }),
            };
            foreach (var (id, name, userData, procs) in chromiums)
            {
                // Browsers whose User Data folder is missing get no category at all.
                if (!Directory.Exists(userData)) continue;
                // Warning is evaluated each time it is invoked, so the running check reflects the
                // moment of the call; it returns null when the browser is not running.
                yield return new JunkCategory
                {
                    Id = "browser-" + id, Group = GroupBrowsers, DefaultSelected = true,
                    Title = L.F("แคชของ {0}", name),
                    Description = L.T("ไฟล์แคชหน้าเว็บ โค้ด และกราฟิก (ไม่ลบประวัติ รหัสผ่าน หรือคุกกี้)"),
                    Warning = () => ProcessUtil.IsRunning(procs) ? L.F("{0} เปิดอยู่ — บางไฟล์อาจลบไม่ได้ ปิดเบราว์เซอร์ก่อนจะล้างได้หมดกว่า", name) : null,
                    Targets = _ => ChromiumTargets(userData),
                };
            }

            // Opera เป็น Chromium เต็มรูปแบบ: ครอบ Stable และ GX ไว้ทาง Local กับ Roaming
            var operaDirs = new[]
            {
                Path.Combine(Local, @"Opera Software\Opera Stable"),
                Path.Combine(Roaming, @"Opera Software\Opera Stable"),
                Path.Combine(Local, @"Opera Software\Opera GX Stable"),
                Path.Combine(Roaming, @"Opera Software\Opera GX Stable"),
            }.Where(Directory.Exists).ToList();
            // All Opera folders found share one category; with none found, no Opera category is
            // produced. operaDirs was filtered once here, so Targets only revisits those folders.
            if (operaDirs.Count > 0)
            {
                // Unlike the other Chromium browsers, Opera's folders are themselves the profile,
                // so the per-profile cache names are applied to each folder directly, with no root
                // caches and no Preferences check.
                yield return new JunkCategory
                {
                    Id = "browser-opera", Group = GroupBrowsers, DefaultSelected = true,
                    Title = L.T("แคชของ Opera"),
                    Description = L.T("ไฟล์แคชหน้าเว็บ โค้ด และกราฟิก (ไม่ลบประวัติ รหัสผ่าน หรือคุกกี้)"),
                    Warning = () => ProcessUtil.IsRunning(new[] { "opera" }) ? L.T("Opera เปิดอยู่ — บางไฟล์อาจลบไม่ได้") : null,
                    Targets = _ => operaDirs.SelectMany(d => ChromiumCacheDirs.Select(c => new JunkTarget(Path.Combine(d, c), "*", recursive: true, removeEmptyDirs: true))),
                };
            }

            // Only profiles under Local are used. Every subfolder is treated as a profile with no
            // marker-file check, and five cache folder names are targeted in each.
            var ffProfiles = Path.Combine(Local, @"Mozilla\Firefox\Profiles");
            if (Directory.Exists(ffProfiles))
            {
                // The profile subfolders are listed when Targets runs rather than now, so profiles
                // created after Create are still covered.
                yield return new JunkCategory
                {
                    Id = "browser-firefox", Group = GroupBrowsers, DefaultSelected = true,
                    Title = L.T("แคชของ Firefox"),
                    Description = L.T("ไฟล์แคชหน้าเว็บและภาพย่อ (ไม่ลบประวัติ รหัสผ่าน หรือคุกกี้)"),
                    Warning = () => ProcessUtil.IsRunning(new[] { "firefox" }) ? L.T("Firefox เปิดอยู่ — บางไฟล์อาจลบไม่ได้") : null,
                    Targets = _ => FastDir.SubDirs(ffProfiles).SelectMany(p => new[]
                    {
                        new JunkTarget(Path.Combine(p, "cache2"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(p, "startupCache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(p, "thumbnails"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(p, "jumpListCache"), "*", recursive: true, removeEmptyDirs: true),
                        new JunkTarget(Path.Combine(p, "shader-cache"), "*", recursive: true, removeEmptyDirs: true),
                    }),
                };
            }
        }

        /// <summary>
        /// Cache folder names relative to one Chromium profile folder, or to one Opera folder;
        /// Service Worker\ScriptCache targets only the script cache, not the rest of Service
        /// Worker.
        /// </summary>
        static readonly string[] ChromiumCacheDirs =
        {
            "Cache", "Code Cache", "GPUCache", "DawnCache", "DawnGraphiteCache", "DawnWebGPUCache",
            @"Service Worker\ScriptCache",
        };

        /// <summary>แคชระดับ user-data-dir (รวมรายงานแครชของ Crashpad)</summary>
        static readonly string[] ChromiumRootCacheDirs =
        {
            "ShaderCache", "GrShaderCache", "GraphiteDawnCache", @"Crashpad\reports",
        };

        /// <summary>
        /// Yields the root-level caches first, then the cache folders for each subfolder that holds
        /// a Preferences file; for example, User Data\Default\Preferences makes Default\Cache and
        /// Default\GPUCache targets, while a subfolder without Preferences yields nothing.
        /// </summary>
        static IEnumerable<JunkTarget> ChromiumTargets(string userData)
        {
            // Root entries are yielded whether or not each folder exists.
            foreach (var d in ChromiumRootCacheDirs)
                yield return new JunkTarget(Path.Combine(userData, d), "*", recursive: true, removeEmptyDirs: true);
            foreach (var profile in FastDir.SubDirs(userData))
            {
                if (!File.Exists(Path.Combine(profile, "Preferences"))) continue; // ไม่ใช่โฟลเดอร์โปรไฟล์
                foreach (var d in ChromiumCacheDirs)
                    yield return new JunkTarget(Path.Combine(profile, d), "*", recursive: true, removeEmptyDirs: true);
            }
        }

        // ------------------------------------------------------------------ แอป

        /// <summary>แคชของแอปทั่วไป — Electron/กราฟิก ใน Roaming และ Local</summary>
        static JunkCategory AppCaches()
        {
            // Pairs each app's Roaming folder with the process name the Warning checks; the
            // process name is not used by Targets.
            var electronApps = new[]
            {
                (Path.Combine(Roaming, "discord"), "Discord"),
                (Path.Combine(Roaming, "Slack"), "slack"),
                (Path.Combine(Roaming, "Code"), "Code"),
                (Path.Combine(Roaming, "Cursor"), "Cursor"),
                (Path.Combine(Roaming, @"Microsoft\Teams"), "Teams"),
                (Path.Combine(Roaming, "Notion"), "Notion"),
                (Path.Combine(Roaming, "Postman"), "Postman"),
                (Path.Combine(Roaming, "obsidian"), "Obsidian"),
                (Path.Combine(Roaming, "Figma"), "Figma"),
                (Path.Combine(Roaming, "GitHub Desktop"), "GitHubDesktop"),
            };
            return new JunkCategory
            {
                Id = "app-caches", Group = GroupApps, DefaultSelected = true,
                Title = L.T("แคชของแอป (Discord, VS Code, Slack, Teams, Spotify, Steam …)"),
                Description = L.T("แคชเว็บ/กราฟิกที่แอปสร้างขึ้นใหม่ได้เอง ไม่กระทบการตั้งค่าหรือการล็อกอิน"),
                Warning = () =>
                {
                    // Lists an app only when its folder exists and its process is running; for
                    // example, with Discord and Code running, the warning names "Discord, Code".
                    // An empty result gives null, meaning no warning.
                    var running = electronApps.Where(a => Directory.Exists(a.Item1) && ProcessUtil.IsRunning(new[] { a.Item2 }))
                                              .Select(a => a.Item2).ToList();
                    return running.Count > 0
                        ? L.F("แอปที่เปิดอยู่ ({0}) บางไฟล์อาจลบไม่ได้", string.Join(", ", running))
                        : null;
                },
                Targets = _ =>
                {
                    // A fresh list is built on every call. Each existing app folder contributes
                    // eight subfolder names, including the VS Code-style CachedData and
                    // CachedExtensionVSIXs, whether or not that app uses them.
                    var list = new List<JunkTarget>();
                    // โฟลเดอร์แคชของแอป Electron (แคช Chromium และแคชของ VS Code)
                    foreach (var (dir, _) in electronApps)
                        if (Directory.Exists(dir))
                            foreach (var c in new[] { "Cache", "Code Cache", "GPUCache", "DawnCache", "DawnGraphiteCache", "DawnWebGPUCache", "CachedData", "CachedExtensionVSIXs" })
                                list.Add(new JunkTarget(Path.Combine(dir, c), "*", recursive: true, removeEmptyDirs: true));
                    // The Spotify and Steam targets are added with no existence check of their
                    // own, unlike the Electron entries above.
                    list.Add(new JunkTarget(Path.Combine(Local, @"Spotify\Data"), "*", recursive: true, removeEmptyDirs: true));
                    list.Add(new JunkTarget(Path.Combine(Local, @"Steam\htmlcache"), "*", recursive: true, removeEmptyDirs: true));
                    return list;
                },
            };
        }
    }
}
