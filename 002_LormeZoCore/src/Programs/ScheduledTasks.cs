/*
 * Reads and manages Windows Task Scheduler entries by running short PowerShell scripts built on
 * the ScheduledTasks cmdlets. Query turns one script's output into TaskInfo records. Export,
 * Delete, Register, SetEnabled and Exists each take a full task path, split it with SplitFull into
 * folder and name, and quote both with PowerShell.Q. The changing calls wrap the cmdlet in
 * try/catch so success or failure comes back as text on standard output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeZo.Core.Util;

namespace LormeZo.Core.Programs
{
    /// <summary>
    /// รายการใน Task Scheduler — อ่าน/จัดการผ่าน ScheduledTasks (PowerShell module ที่ Windows มีมาในตัว!)
    /// </summary>
    public static class ScheduledTasks
    {
        /// <summary>
        /// Prepended to scripts that emit records: C turns null into an empty string and replaces
        /// CR, LF and the 0x1F character with spaces, keeping each field on one line.
        /// </summary>
        internal const string Clean = @"function C($v){ if($null -eq $v){''} else {([string]$v) -replace '[\r\n\x1F]',' '} }
";

        /// <summary>สกัดรายการ task ทั้งหมด — ได้ path / ชื่อ / สถานะ / ไฟล์ที่เรียก / trigger</summary>
        public static List<TaskInfo> Query()
        {
            // ใช้ Get-ScheduledTask ดึง Action/Trigger เป็น object ตรง ๆ ใน process เดียว
            var ps = Clean + @"
Get-ScheduledTask | ForEach-Object {
  $t = $_
  $acts = @($t.Actions | Where-Object { $_.Execute })
  $exe = ($acts | ForEach-Object { C $_.Execute }) -join '|'
  $arg = ($acts | ForEach-Object { C $_.Arguments }) -join '|'
  $trg = (@($t.Triggers) | ForEach-Object { if ($_) { $_.CimClass.CimClassName } }) -join ','
  @((C $t.TaskPath), (C $t.TaskName), $exe, $arg, (C $t.State), $trg, (C $t.Author)) -join $S
}";
            var list = new List<TaskInfo>();
            // Each task yields seven fields: path, name, executables joined by '|', arguments
            // joined by '|', state, trigger class names joined by ',', and author. Shorter rows
            // are skipped.
            foreach (var rec in PowerShell.Records(ps, timeoutMs: 120000))
            {
                if (rec.Length < 7) continue;
                list.Add(new TaskInfo
                {
                    TaskPath = rec[0],
                    Name = rec[1],
                    Executables = rec[2].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                                        .Select(s => s.Trim().Trim('"')).ToList(),
                    Arguments = rec[3],
                    State = rec[4],
                    Triggers = rec[5],
                    Author = rec[6],
                });
            }
            return list;
        }

        private static void SplitFull(string fullPath, out string taskPath, out string name)
        {
            // Example: "\Vendor\Updater" gives folder "\Vendor\" and name "Updater", keeping the
            // trailing backslash. A path with no backslash goes to root "\" with the whole string
            // as name.
            int i = fullPath.LastIndexOf('\\');
            taskPath = i >= 0 ? fullPath.Substring(0, i + 1) : "\\";
            name = i >= 0 ? fullPath.Substring(i + 1) : fullPath;
        }

        /// <summary>ส่งออก task เป็น XML — ใช้ทำสำเนาเก็บไว้ก่อนปิด/ลบ (กู้คืนได้)</summary>
        public static string Export(string fullPath)
        {
            SplitFull(fullPath, out var tp, out var name);
            var r = PowerShell.Run($"Export-ScheduledTask -TaskName {PowerShell.Q(name)} -TaskPath {PowerShell.Q(tp)} -ErrorAction Stop", timeoutMs: 60000);
            var xml = r.StdOut.Trim();
            // Output not starting with '<', such as an error or nothing, is returned as null
            // rather than XML.
            return xml.StartsWith("<", StringComparison.Ordinal) ? xml : null;
        }

        /// <summary>ลบ task จากเครื่อง</summary>
        public static bool Delete(string fullPath, out string error)
        {
            SplitFull(fullPath, out var tp, out var name);
            var r = PowerShell.Run(
                "try { Unregister-ScheduledTask -TaskName " + PowerShell.Q(name) + " -TaskPath " + PowerShell.Q(tp) +
                " -Confirm:$false -ErrorAction Stop; 'OK' } catch { 'ERR ' + $_.Exception.Message }", timeoutMs: 60000);
            // On success error holds "OK"; on failure it holds "ERR " plus the exception message,
            // so callers get a readable reason either way.
            error = r.StdOut.Trim();
            return error.StartsWith("OK", StringComparison.Ordinal);
        }

        /// <summary>ลงทะเบียน task กลับจาก XML (กู้คืน)</summary>
        public static bool Register(string fullPath, string xmlFile, out string error)
        {
            SplitFull(fullPath, out var tp, out var name);
            var r = PowerShell.Run(
                "try { Register-ScheduledTask -Xml (Get-Content -Raw -LiteralPath " + PowerShell.Q(xmlFile) + ") -TaskName " + PowerShell.Q(name) +
                " -TaskPath " + PowerShell.Q(tp) + " -Force -ErrorAction Stop | Out-Null; 'OK' } catch { 'ERR ' + $_.Exception.Message }", timeoutMs: 60000);
            error = r.StdOut.Trim();
            return error.StartsWith("OK", StringComparison.Ordinal);
        }

        /// <summary>เปิด/ปิดการทำงาน (ไม่แก้ XML — ปิดก่อน ลองดูว่าไม่เป็นผล ค่อยลบ)</summary>
        public static bool SetEnabled(string fullPath, bool enabled, out string error)
        {
            SplitFull(fullPath, out var tp, out var name);
            string verb = enabled ? "Enable-ScheduledTask" : "Disable-ScheduledTask";
            var r = PowerShell.Run(
                "try { " + verb + " -TaskName " + PowerShell.Q(name) + " -TaskPath " + PowerShell.Q(tp) + " -ErrorAction Stop | Out-Null; 'OK' } catch { 'ERR ' + $_.Exception.Message }", timeoutMs: 60000);
            error = r.StdOut.Trim();
            return error.StartsWith("OK", StringComparison.Ordinal);
        }

        /// <summary>มี task นี้อยู่ใน Scheduler ไหม (หลังลบ ใช้ยืนยัน)</summary>
        public static bool Exists(string fullPath)
        {
            SplitFull(fullPath, out var tp, out var name);
            var r = PowerShell.Run(
                "if (Get-ScheduledTask -TaskName " + PowerShell.Q(name) + " -TaskPath " + PowerShell.Q(tp) + " -ErrorAction SilentlyContinue) { 'YES' } else { 'NO' }", timeoutMs: 60000);
            // SilentlyContinue stops a missing task from raising an error, and only an exact "YES"
            // counts as present.
            return r.StdOut.Trim() == "YES";
        }
    }
}
