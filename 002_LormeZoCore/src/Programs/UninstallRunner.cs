/*
 * Launches a program's uninstaller, waits for it and for the processes it spawns, then reports the
 * result. RunAsync uses msiexec for MSI entries that have a product code, and otherwise splits the
 * registry command into file and arguments. It starts the process through the shell. It polls
 * process snapshots every 700 ms to follow descendants until they all exit or stopWaiting is
 * signalled. Finally it reads the exit code and rechecks the registry entry to fill an
 * UninstallOutcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LormeZo.Core.Localization;
using LormeZo.Core.Util;

namespace LormeZo.Core.Programs
{
    /// <summary>ผลการรันตัวถอนการติดตั้ง</summary>
    public sealed class UninstallOutcome
    {
        public bool Started { get; set; }
        /// <summary>
        /// Null when the process had not exited by the time waiting stopped, or when its exit code
        /// could not be read.
        /// </summary>
        public int? ExitCode { get; set; }
        /// <summary>ผู้ใช้กดยกเลิก/ปิดหน้าต่าง — หยุดรอก่อนตัวถอนการติดตั้งทำงานเสร็จ</summary>
        public bool StoppedWaiting { get; set; }
        /// <summary>รายการในทะเบียนยังอยู่ (บางตัวถูกยกเลิกหรือถอนเพียงบางส่วน)</summary>
        public bool StillInstalled { get; set; }
        /// <summary>ต้องรีสตาร์ท (MSI ExitCode 3010 / 1641)</summary>
        public bool RebootRequired { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// รันตัวถอนการติดตั้งของโปรแกรม "อย่างปลอดภัย" — ไม่ ShellExecute สตริงดิบจากทะเบียนตรง ๆ
    /// แต่ตัดเป็น (file, args) แบบเดียวกับ Shell (<see cref="PathUtil.SplitCommand"/>) แล้วสตาร์ท process
    /// พร้อม UseShellExecute=true เหมือนเดิม จึงยังรองรับ <c>"C:\Program Files\...\Uninstall.exe" --uninst</c> ได้
    /// </summary>
    public static class UninstallRunner
    {
        /// <param name="stopWaiting">สัญญาณให้หยุดรอ (เช่น ผู้ใช้กดยกเลิกในหน้าต่าง)</param>
        public static async Task<UninstallOutcome> RunAsync(InstalledProgram p, bool quiet,
            IProgress<string> progress, CancellationToken stopWaiting)
        {
            var outcome = new UninstallOutcome();

            string fileName, arguments;
            if (p.IsMsi && p.ProductCode != null)
            {
                fileName = ProcessUtil.System32("msiexec.exe");
                // Quiet MSI removal adds /qb- and /norestart; otherwise msiexec shows its normal
                // UI.
                arguments = "/x " + p.ProductCode + (quiet ? " /qb- /norestart" : "");
            }
            else
            {
                // Falls back to UninstallString when quiet is off or no quiet command is
                // registered.
                string raw = quiet && !string.IsNullOrWhiteSpace(p.QuietUninstallString)
                    ? p.QuietUninstallString : p.UninstallString;
                if (string.IsNullOrWhiteSpace(raw))
                {
                    outcome.Message = L.T("โปรแกรมนี้ไม่มีตัวถอนการติดตั้ง");
                    // Returns with Started still false, so callers can tell nothing ran.
                    return outcome;
                }
                PathUtil.SplitCommand(raw, out fileName, out arguments);
                if (string.IsNullOrEmpty(fileName))
                {
                    outcome.Message = L.F("อ่านคำสั่งถอนการติดตั้งไม่ได้: {0}", raw);
                    return outcome;
                }
            }

            var psi = new ProcessStartInfo(fileName, arguments) { UseShellExecute = true };
            try
            {
                string dir = Path.GetDirectoryName(fileName);
                // Errors while reading the directory are swallowed, and the process then starts
                // with the default working directory.
                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir)) psi.WorkingDirectory = dir;
            }
            catch { }

            Process proc;
            try
            {
                progress?.Report(L.T("กำลังเปิดตัวถอนการติดตั้งของโปรแกรม…"));
                proc = Process.Start(psi);
            }
            catch (Exception ex)
            {
                outcome.Message = L.F("เปิดตัวถอนการติดตั้งไม่สำเร็จ: {0}", ex.Message);
                AppEnv.Log("uninstaller start failed for " + p.DisplayName + ": " + ex.Message);
                return outcome;
            }
            // With UseShellExecute, Process.Start can return null without throwing, so this is
            // treated as a failed start too.
            if (proc == null) { outcome.Message = L.T("เปิดตัวถอนการติดตั้งไม่สำเร็จ"); return outcome; }

            outcome.Started = true;
            AppEnv.Log("uninstall started: " + p.DisplayName + " → \"" + fileName + "\" " + arguments);

            // ติดตามลูกหลานด้วย เพราะบางตัวถอนเป็นแค่หน้าต่าง UI เปลือก แล้วงานจริงไป spawn msiexec ฯลฯ
            // ต่อ — process ของตัวถอนเองจึงอาจจบก่อนงานจริง
            var startUtc = DateTime.UtcNow.AddSeconds(-2); // ก้าวข้าม skew นาฬิกาเล็กน้อย
            var tracked = new HashSet<int> { proc.Id };
            progress?.Report(L.T("กำลังรอให้ตัวถอนการติดตั้งทำงานเสร็จ…"));
            await Task.Run(async () =>
            {
                while (!stopWaiting.IsCancellationRequested)
                {
                    var snap = ProcessUtil.Snapshot();
                    // ตัวไหนเกิดใหม่หลัง start และ PPID ตรงกับตัวที่ติดตามอยู่ → ใกล้เคียงว่าเป็นลูกหลาน
                    // (ไม่กรองด้วยชื่อ เพราะในเครื่องอื่นอาจเป็น helper ที่เราไม่รู้จัก)
                    bool added;
                    // Repeats until a pass adds nothing, because a grandchild can be enumerated
                    // before its parent has been added. A process whose start time cannot be read
                    // is still accepted.
                    do
                    {
                        added = false;
                        foreach (var kv in snap)
                        {
                            if (tracked.Contains(kv.Key)) continue;
                            if (!tracked.Contains(kv.Value.parent)) continue;
                            var st = ProcessUtil.GetStartTimeUtc(kv.Key);
                            if (st.HasValue && st.Value < startUtc) continue; // PID ถูกนำกลับใช้ของเก่า
                            tracked.Add(kv.Key);
                            added = true;
                        }
                    } while (added);

                    bool any = false;
                    // Tracked PIDs are never removed, and the loop ends once none of them appears
                    // in the latest snapshot.
                    foreach (int pid in tracked)
                    {
                        if (!snap.ContainsKey(pid)) continue;
                        any = true;
                        break;
                    }
                    if (!any) break; // ทุก process ที่รู้จักจบหมดแล้ว
                    // Cancellation during the delay ends the loop at once rather than after the
                    // full 700 ms.
                    try { await Task.Delay(700, stopWaiting); } catch (TaskCanceledException) { break; }
                }
            });

            outcome.StoppedWaiting = stopWaiting.IsCancellationRequested;
            // ExitCode comes from the first process only, not from descendants. A failure in
            // HasExited or ExitCode leaves it null.
            try { if (proc.HasExited) outcome.ExitCode = proc.ExitCode; } catch { }
            proc.Dispose();

            outcome.RebootRequired = outcome.ExitCode == 3010 || outcome.ExitCode == 1641;
            // The property pattern fails when ReadKey returns null, so the program counts as still
            // installed only if its key exists and the entry reports an uninstaller.
            outcome.StillInstalled =
                RegUtil.KeyExists(p.KeyPath) && ProgramInventory.ReadKey(p.KeyPath) is { UninstallerExists: true };

            // A null ExitCode, e.g. after the user stopped waiting, falls to the default arm,
            // where the message depends on StillInstalled.
            outcome.Message = outcome.ExitCode switch
            {
                1602 => L.T("ผู้ใช้ยกเลิกการถอนการติดตั้ง"),
                1605 => L.T("Windows Installer แจ้งว่าโปรแกรมนี้ไม่ได้ติดตั้งอยู่แล้ว"),
                1641 or 3010 => L.T("ถอนการติดตั้งแล้ว ต้องรีสตาร์ทเครื่องเพื่อให้เสร็จสมบูรณ์"),
                _ => outcome.StillInstalled
                    ? L.T("ดูเหมือนโปรแกรมยังไม่ถูกถอนออก (อาจถูกยกเลิก) — สแกนร่องรอยต่อได้ แต่ควรตรวจรายการให้ดี")
                    : L.T("ตัวถอนการติดตั้งของโปรแกรมทำงานเสร็จแล้ว"),
            };
            AppEnv.Log($"uninstall finished: {p.DisplayName} exit={outcome.ExitCode} stillInstalled={outcome.StillInstalled}");
            return outcome;
        }
    }
}
