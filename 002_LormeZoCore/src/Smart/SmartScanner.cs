/*
 * Runs one full cleanup scan and turns it into a score from 5 to 100, a grade and a list of
 * findings. Run works through five stages in a fixed order: junk files, startup entries, installed
 * programs, leftovers of removed programs and system drive space. Each stage adds findings to the
 * shared SmartReport and produces its own penalty. The startup, program and leftover stages log
 * their own failures and leave their penalty at zero. Cancellation is checked between stages.
 * After the last stage, findings that need Pro are locked for other users, and the penalties are
 * subtracted from 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LormeZo.Core.Health;
using LormeZo.Core.Junk;
using LormeZo.Core.Licensing;
using LormeZo.Core.Localization;
using LormeZo.Core.Programs;
using LormeZo.Core.Startup;
using LormeZo.Core.Tools;
using LormeZo.Core.Util;

namespace LormeZo.Core.Smart
{
    /// <summary>
    /// Findings starts empty and is filled in stage order, so the list order is the order in which
    /// issues were detected.
    /// </summary>
    public sealed class SmartReport
    {
        public int Score { get; set; }
        public string Grade { get; set; }
        public string Summary { get; set; }
        public List<SmartFinding> Findings { get; } = new List<SmartFinding>();
        public List<JunkCategory> Junk { get; set; } = new List<JunkCategory>();
        /// <summary>
        /// Run replaces this list only when usage lookup succeeds, so it stays an empty, non-null
        /// list if the program stage fails.
        /// </summary>
        public List<UnusedProgram> Unused { get; set; } = new List<UnusedProgram>();
        /// <summary>
        /// This total and ProJunkBytes below only sum categories that are available and selected by
        /// default. They differ only in whether a category requires Pro.
        /// </summary>
        public long FreeJunkBytes { get; set; }
        public long ProJunkBytes { get; set; }
        /// <summary>
        /// This is local time taken when the report object is created, which happens at the start
        /// of Run, not when the scan ends.
        /// </summary>
        public DateTime ScannedAt { get; set; } = DateTime.Now;

        /// <summary>
        /// Maps a score to one of four labels using lower bounds of 90, 75 and 55. For example, 80
        /// gets the second label and 54 the last. Scores from Run never drop below 5, so the last
        /// label covers 5 to 54.
        /// </summary>
        public static string GradeOf(int score)
        {
            if (score >= 90) return L.T("ยอดเยี่ยม");
            if (score >= 75) return L.T("ดี");
            if (score >= 55) return L.T("ควรดูแล");
            return L.T("ต้องจัดการ");
        }
    }

    /// <summary>
    /// ผู้ช่วยอัจฉริยะ — สแกนรวบแล้วสรุปเป็นคะแนนและรายการสิ่งที่ควรจัดการ
    /// </summary>
    public static class SmartScanner
    {
        public static SmartReport Run(JunkContext ctx, IProgress<string> progress = null, CancellationToken ct = default)
        {
            var report = new SmartReport();
            // The license is read once, so every stage and the final locking step use the same
            // value even if it changes mid-scan.
            bool pro = License.IsPro;

            // ── 1) ไฟล์ขยะ (ของแถม: ระบบ / Pro: เบราว์เซอร์และแอป) ──
            progress?.Report(L.T("กำลังตรวจไฟล์ขยะ…"));
            var cats = JunkCatalog.Create();
            // Each category is scanned in place, up to four at a time. Parallel.ForEach returns
            // only after every scan ends, so the sizes read below are complete. A cancelled token
            // makes it throw OperationCanceledException, which ends Run here.
            Parallel.ForEach(cats, new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = ct },
                c => JunkCleaner.Scan(c, ctx, ct));

            report.Junk = cats;
            // Categories that are not selected by default add nothing to either total or to the
            // penalty.
            report.FreeJunkBytes = cats.Where(c => c.IsAvailable && !c.RequiresPro && c.DefaultSelected).Sum(c => c.SizeBytes);
            report.ProJunkBytes = cats.Where(c => c.IsAvailable && c.RequiresPro && c.DefaultSelected).Sum(c => c.SizeBytes);

            // The penalty uses both totals even when neither clears the 50 MiB finding threshold,
            // so a small amount of junk can still cost a point or two.
            double junkGiB = (report.FreeJunkBytes + report.ProJunkBytes) / (1024.0 * 1024 * 1024);
            // Each finding needs more than 50 MiB in its own total. The two totals are tested
            // separately.
            if (report.FreeJunkBytes > 50L * 1024 * 1024)
                report.Findings.Add(new SmartFinding
                {
                    Id = "junk", Icon = "\uEA99", Tint = "Green",
                    Title = L.F("ไฟล์ขยะของระบบ {0}", Format.Bytes(report.FreeJunkBytes)),
                    Detail = L.T("ไฟล์ชั่วคราว แคชอัปเดต รายงานข้อผิดพลาด และ log — ลบได้อย่างปลอดภัย"),
                    Level = FindingLevel.Warning, Page = "junk", ActionText = L.T("ล้างเลย"),
                });
            if (report.ProJunkBytes > 50L * 1024 * 1024)
                report.Findings.Add(new SmartFinding
                {
                    Id = "junk-deep", Icon = "\uE774", Tint = "Teal",
                    Title = L.F("แคชเบราว์เซอร์และแอป {0}", Format.Bytes(report.ProJunkBytes)),
                    Detail = L.T("Chrome, Edge, Discord, Spotify, Steam และอื่น ๆ — ไม่แตะรหัสผ่าน คุกกี้ หรือประวัติ"),
                    Level = FindingLevel.Warning, Page = "junk", ActionText = L.T("ล้างลึก"), RequiresPro = true,
                });
            // The penalty is six points per GiB, capped at 25. For example, 2.5 GiB gives 15, and
            // 5 GiB gives 30, which is capped at 25. Math.Round rounds halves to even, so 0.25 GiB
            // (1.5) gives 2.
            int waste = (int)Math.Min(25, Math.Round(junkGiB * 6));

            // Cancellation is checked only between stages. A cancel during a stage is noticed here
            // unless that stage throws first.
            ct.ThrowIfCancellationRequested();

            // ── 2) โปรแกรมเปิดพร้อม Windows มากไป ──
            progress?.Report(L.T("กำลังวิเคราะห์โปรแกรมที่เปิดพร้อม Windows…"));
            int boot = 0;
            try
            {
                var startup = StartupManager.List(true);
                // Only enabled, unbroken entries count as active and are judged by Advisor.
                var active = startup.Where(i => i.Enabled && !i.IsBroken).ToList();
                var junkBoot = active.Where(i => Advisor.ForStartup(i).Kind == AdviceKind.CanDisable).ToList();
                // Broken entries are counted from the whole list, disabled ones included.
                int broken = startup.Count(i => i.IsBroken);

                // This gives three points per removable entry up to 15, plus one point per active
                // entry beyond ten, up to 5. With 3 removable entries among 14 active: min(15,9) +
                // min(5,4) = 13. Two broken entries then add min(5,4) = 4, for 17.
                boot = Math.Min(15, junkBoot.Count * 3) + Math.Min(5, Math.Max(0, active.Count - 10));
                // Pro users see up to four names, with a trailing ellipsis when there are more.
                // Others get a generic line. The finding is still marked RequiresPro, so it ends
                // up locked for them.
                if (junkBoot.Count > 0)
                    report.Findings.Add(new SmartFinding
                    {
                        Id = "startup", Icon = "\uE7E8", Tint = "Orange",
                        Title = L.F("{0} โปรแกรมเปิดพร้อม Windows โดยไม่จำเป็น", junkBoot.Count),
                        Detail = pro
                            ? L.F("{0} — ปิดแล้วบูตเร็วขึ้น",
                                  string.Join(", ", junkBoot.Take(4).Select(i => i.Name)) + (junkBoot.Count > 4 ? " …" : ""))
                            : L.T("ผู้ช่วยอัจฉริยะบอกได้ว่าอันไหนปิดได้อย่างปลอดภัย และเพราะอะไร"),
                        Level = FindingLevel.Warning, Page = "startup", ActionText = L.T("ดูคำแนะนำ"), RequiresPro = true,
                    });
                if (broken > 0)
                {
                    boot += Math.Min(5, broken * 2);
                    report.Findings.Add(new SmartFinding
                    {
                        Id = "startup-broken", Icon = "\uE783", Tint = "Red",
                        Title = L.F("รายการเริ่มอัตโนมัติเสีย {0} รายการ", broken),
                        Detail = L.T("ชี้ไปยังไฟล์ที่ไม่มีแล้ว — ลบออกได้"),
                        Level = FindingLevel.Info, Page = "startup", ActionText = L.T("จัดการ"),
                    });
                }
            }
            catch (Exception ex) { AppEnv.Log("smart: startup failed: " + ex.Message); }

            // The startup stage's catch logs every exception type, so a pending cancel is acted on
            // here.
            ct.ThrowIfCancellationRequested();

            // ── 3) โปรแกรมที่ไม่ได้ใช้ ──
            progress?.Report(L.T("กำลังดูว่าโปรแกรมไหนไม่ได้ใช้แล้ว…"));
            int clutter = 0;
            try
            {
                var progs = ProgramInventory.GetPrograms(false);
                // The 60 passed here matches the day count written in the non-Pro detail text.
                report.Unused = UsageTracker.FindUnused(progs, UsageTracker.Collect(), 60);
                if (report.Unused.Count > 0)
                {
                    // Two points per unused program, capped at 15. For example, 5 programs cost
                    // 10, and 8 or more cost 15.
                    clutter += Math.Min(15, report.Unused.Count * 2);
                    report.Findings.Add(new SmartFinding
                    {
                        Id = "unused", Icon = "\uE81C", Tint = "Purple",
                        Title = L.F("{0} โปรแกรมไม่ได้ใช้มานาน", report.Unused.Count),
                        Detail = pro
                            ? string.Join(", ", report.Unused.Take(4).Select(u => u.Program.DisplayName)) + (report.Unused.Count > 4 ? " …" : "")
                            : L.T("ไม่ได้เปิดมากกว่า 60 วัน — ถอนออกเพื่อคืนพื้นที่"),
                        Level = FindingLevel.Info, Page = "programs:unused", ActionText = L.T("ดูรายการ"), RequiresPro = true,
                    });
                }

                // แอดแวร์/ของแถม
                var bundle = progs.Where(p => Advisor.BundlewareNote(p) != null).ToList();
                // This check reuses the program list inside the same try block, so it is skipped
                // if listing or usage lookup throws. The penalty is eight points per program,
                // capped at 15: one program costs 8, and two or more cost 15. This finding has no
                // RequiresPro, so it is never locked.
                if (bundle.Count > 0)
                {
                    clutter += Math.Min(15, bundle.Count * 8);
                    report.Findings.Add(new SmartFinding
                    {
                        Id = "bundleware", Icon = "\uE7BA", Tint = "Red",
                        Title = L.F("พบโปรแกรมที่มักติดมาโดยไม่ตั้งใจ {0} รายการ", bundle.Count),
                        Detail = string.Join(", ", bundle.Take(3).Select(p => p.DisplayName)),
                        Level = FindingLevel.Warning, Page = "programs", ActionText = L.T("ตรวจสอบ"),
                    });
                }
            }
            catch (Exception ex) { AppEnv.Log("smart: programs failed: " + ex.Message); }

            ct.ThrowIfCancellationRequested();

            // ── 4) ของตกค้างหลงมาจากโปรแกรมที่ถอนไปแล้ว ──
            progress?.Report(L.T("กำลังหาสิ่งตกค้างของโปรแกรมที่ถอนไปแล้ว…"));
            int residue = 0;
            // Unlike the two stages above, this stage rethrows OperationCanceledException. A
            // cancel during the leftover scan therefore ends Run at once instead of being logged.
            try
            {
                var items = HealthScanner.Scan(null, ct);
                if (items.Count > 0)
                {
                    // One point per four leftover items, rounded up and capped at 15. For example,
                    // 10 items cost 3, and 57 or more reach the cap.
                    residue = Math.Min(15, (int)Math.Ceiling(items.Count / 4.0));
                    report.Findings.Add(new SmartFinding
                    {
                        Id = "residue", Icon = "\uE90F", Tint = "Blue",
                        Title = L.F("สิ่งตกค้างในระบบ {0:N0} รายการ", items.Count),
                        Detail = L.T("ทางลัดเสีย รายการถอนที่ค้าง และรีจิสทรีที่ชี้ไปยังไฟล์ที่ไม่มีแล้ว"),
                        Level = FindingLevel.Info, Page = "health", ActionText = L.T("ซ่อมแซม"), RequiresPro = true,
                    });
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex) { AppEnv.Log("smart: residue failed: " + ex.Message); }

            // ── 5) พื้นที่ดิสก์เต็ม ──
            int disk = 0;
            // The disk stage has no try block and no cancellation check before it, so an exception
            // from SystemDrive leaves Run.
            var (driveTotal, driveFree) = SystemTools.SystemDrive();
            // A zero total skips the stage, which avoids dividing by zero.
            if (driveTotal > 0)
            {
                double usedPct = (driveTotal - driveFree) * 100.0 / driveTotal;
                if (usedPct > 85)
                {
                    // One point per percentage point above 85, capped at 10. For example, 92.4%
                    // used costs 7, and 95% or more costs 10.
                    disk = (int)Math.Min(10, Math.Round(usedPct - 85));
                    report.Findings.Add(new SmartFinding
                    {
                        Id = "disk", Icon = "\uEDA2", Tint = "Gray",
                        Title = L.F("ไดรฟ์ระบบใช้ไปแล้ว {0:0}%", usedPct),
                        Detail = L.F("เหลือ {0} — พื้นที่น้อยทำให้ Windows ช้าและอัปเดตไม่ได้", Format.Bytes(driveFree)),
                        Level = FindingLevel.Warning, Page = "health", ActionText = L.T("หาไฟล์ใหญ่"),
                    });
                }
            }

            // Locking happens after every stage has added its findings and uses the license value
            // read at the start. Locked findings stay in the list.
            foreach (var f in report.Findings)
                f.IsLocked = f.RequiresPro && !pro;

            // The score is clamped to 5–100, so even the worst machine shows at least 5. Total
            // deductions can reach 25+25+30+15+10 = 105.
            report.Score = Math.Max(5, Math.Min(100, 100 - waste - boot - clutter - residue - disk));
            report.Grade = SmartReport.GradeOf(report.Score);
            // The count includes locked findings.
            report.Summary = report.Findings.Count == 0
                ? L.T("เครื่องสะอาดดีมาก ไม่พบสิ่งที่ต้องจัดการ")
                : L.F("พบ {0} เรื่องที่ทำให้เครื่องสะอาดขึ้นได้", report.Findings.Count);

            return report;
        }
    }
}
