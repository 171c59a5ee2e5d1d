/*
 * Windows maintenance helpers used around cleaning. They find the largest files under a folder
 * with bounded memory, create a restore point through PowerShell, run DISM with streamed output,
 * add or remove a weekly scheduled task that relaunches the program with --auto-clean, and read
 * the size and free space of the Windows drive. LargeFile and RestorePointResult are the result
 * shapes, and LargeFile derives its display text from Path, Size and Modified. Each operation is a
 * standalone static call; the only shared value is the AutoCleanTask name used by the enable,
 * disable and existence calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LormeZo.Core.Util;
using LormeZo.Core.Programs;
using LormeZo.Core.Localization;

namespace LormeZo.Core.Tools
{
    public sealed class LargeFile
    {
        public string Path { get; set; }
        public long Size { get; set; }
        public DateTime Modified { get; set; }
        public string SizeText => Format.Bytes(Size);
        public string ModifiedText => Format.Date(Modified);
        public string Name => System.IO.Path.GetFileName(Path);
        public string Folder => System.IO.Path.GetDirectoryName(Path);
    }

    public sealed class RestorePointResult
    {
        public bool Created { get; set; }
        public string Message { get; set; }
    }

    public static class SystemTools
    {
        /// <summary>
        /// Full scheduler path with a leading backslash. EnableAutoClean trims that backslash for
        /// schtasks /TN, while the ScheduledTasks calls take the path as is.
        /// </summary>
        public const string AutoCleanTask = "\\LormeZo\\AutoClean";

        /// <summary>ไฟล์ใหญ่สุด N อันดับ ใต้ root — ไม่เก็บทั้งต้น. ข้าม $Recycle.Bin และ System Volume Information</summary>
        public static List<LargeFile> FindLargeFiles(string root, int top, long minSize, IProgress<string> progress, CancellationToken ct)
        {
            // min-heap ขนาด top — ใช้ SortedSet ของ (size,path) แทน heap เขียนเอง
            var set = new SortedSet<(long size, string path, DateTime mod)>(Comparer<(long, string, DateTime)>.Create(
                (a, b) => { int c = a.Item1.CompareTo(b.Item1); return c != 0 ? c : string.CompareOrdinal(a.Item2, b.Item2); }));

            // Counts files only, because directories are skipped before the increment, so progress
            // is reported once every 5000 files.
            long seen = 0;
            foreach (var e in FastDir.Walk(root, d => !d.Name.Equals("$Recycle.Bin", StringComparison.OrdinalIgnoreCase)
                && !d.Name.Equals("System Volume Information", StringComparison.OrdinalIgnoreCase), ct))
            {
                if (e.IsDirectory) continue;
                if (++seen % 5000 == 0) progress?.Report(L.F("ตรวจแล้ว {0:N0} ไฟล์… ({1})", seen, PathUtil.Parent(e.Path)));
                if (e.Size < minSize) continue;
                // Keeps only the top largest. The set fills to top entries, then a file replaces
                // the current smallest only if it is strictly larger. For example, with top=3 and
                // {10,20,30}, a 25 evicts 10 to give {20,25,30}, while another 20 is ignored.
                // Equal sizes are ordered by path, so different files of the same size can
                // coexist.
                if (set.Count < top)
                {
                    set.Add((e.Size, e.Path, e.LastWriteUtc));
                }
                else if (e.Size > set.Min.size)
                {
                    set.Remove(set.Min); // O(log n)
                    set.Add((e.Size, e.Path, e.LastWriteUtc));
                }
            }

            progress?.Report(L.F("ตรวจทั้งหมด {0:N0} ไฟล์", seen));
            // The set is ascending, so Reverse yields the largest first. Times are kept in UTC
            // during the walk and converted to local time only here.
            return set.Reverse().Select(x => new LargeFile { Path = x.path, Size = x.size, Modified = x.mod.ToLocalTime() }).ToList();
        }

        /// <summary>สร้างจุดคืนค่าระบบก่อนทำความสะอาด — (เปิด System Protection อยู่เท่านั้น)</summary>
        public static RestorePointResult CreateRestorePoint(string description)
        {
            if (!AppEnv.IsElevated) return new RestorePointResult { Message = L.T("ต้องเปิดโปรแกรมแบบผู้ดูแลระบบจึงจะสร้างจุดคืนค่าได้") };
            // Checkpoint-Computer มี throttle 24 ชม. — ถ้าเพิ่งสร้างไปจะได้ warning แทน error:
            // OK = สร้างแล้ว, WARN = เพิ่งสร้างไปแล้ว ใช้จุดเดิมได้
            var r = PowerShell.Run("try { $w = $null; Checkpoint-Computer -Description " + PowerShell.Q(description) + " -RestorePointType APPLICATION_UNINSTALL -ErrorAction Stop -WarningVariable w -WarningAction SilentlyContinue; if ($w) { 'WARN ' + ($w -join ' ') } else { 'OK' } } catch { 'ERR ' + $_.Exception.Message }", 600_000);
            // The script prints one tagged line. Any output without an OK or WARN prefix,
            // including empty output, falls through to the failure result.
            var outp = r.StdOut.Trim();
            if (outp.StartsWith("OK", StringComparison.Ordinal)) return new RestorePointResult { Created = true, Message = L.T("สร้างจุดคืนค่าระบบแล้ว") };
            if (outp.StartsWith("WARN", StringComparison.Ordinal)) return new RestorePointResult { Message = L.T("Windows ไม่สร้างจุดคืนค่าใหม่ เพราะเพิ่งสร้างไปภายใน 24 ชั่วโมง (ใช้จุดเดิมได้)") };
            // For "ERR <msg>" the four-character tag is cut off so only the message shows. Output
            // of four characters or fewer falls back to stderr.
            return new RestorePointResult { Message = L.F("สร้างจุดคืนค่าไม่ได้ — อาจปิด System Protection ไว้ ({0})", outp.Length > 4 ? outp.Substring(4) : r.StdErr.Trim()) };
        }

        /// <summary>รัน DISM แบบ online + ส่งบรรทัดออกไป</summary>
        public static int RunDism(string args, Action<string> onLine)
        {
            // Returns DISM's exit code, and output lines reach onLine as they arrive. /English
            // keeps that output in English whatever the system language.
            var r = ProcessUtil.Run(ProcessUtil.System32("Dism.exe"), "/Online /English " + args, 7_200_000, null, onLine);
            return r.ExitCode;
        }

        public static bool IsAutoCleanEnabled() => ScheduledTasks.Exists(AutoCleanTask);

        /// <summary>ทำความสะอาดอัตโนมัติทุกวันอาทิตย์ 12:00 ผ่าน Task Scheduler</summary>
        public static bool EnableAutoClean(out string error)
        {
            var exe = AppEnv.ExePath;
            // /F replaces an existing task of the same name, so a repeat call just rewrites the
            // schedule. The /TR value wraps the executable path in escaped quotes so a path with
            // spaces stays one token, followed by --auto-clean.
            var r = ProcessUtil.Run(ProcessUtil.System32("schtasks.exe"),
                "/Create /TN \"" + AutoCleanTask.TrimStart('\\') + "\" /TR \"\\\"" + exe + "\\\" --auto-clean\" /SC WEEKLY /D SUN /ST 12:00 /RL HIGHEST /F", 60_000, null, null);
            error = r.Ok ? null : (r.StdErr + r.StdOut).Trim();
            return r.Ok;
        }

        public static bool DisableAutoClean(out string error)
        {
            // Also counts as success when Delete fails but the task no longer exists. error keeps
            // Delete's message in both cases.
            var ok = ScheduledTasks.Delete(AutoCleanTask, out error) || !ScheduledTasks.Exists(AutoCleanTask);
            // Tries to remove the now-empty LormeZo task folder; any error is ignored.
            PowerShell.Run("try { $s = New-Object -ComObject Schedule.Service; $s.Connect(); $s.GetFolder('\\').DeleteFolder('LormeZo', 0) } catch { }", 60_000);
            return ok;
        }

        /// <summary>เนื้อที่ทั้งหมด/ว่างของ drive ของ system</summary>
        public static (long total, long free) SystemDrive()
        {
            // Returns (0, 0) when the drive cannot be read, so a zero total means unknown.
            try { var d = new DriveInfo(Path.GetPathRoot(AppEnv.WindowsDir)); return (d.TotalSize, d.AvailableFreeSpace); }
            catch { return (0, 0); }
        }
    }
}
