/*
 * Removes a chosen set of leftovers while keeping a backup session that can restore them. Remove
 * sorts the items by kind and path depth, opens one backup session, optionally kills processes
 * running from the target folders, then passes each item to RemoveOne and tallies the outcome in a
 * RemovalResult. RemoveOne checks protection and existence, saves a backup, deletes, and for
 * registry items checks again afterwards; PATH segments and services have their own helpers. The
 * session manifest is saved at the end even when items fail or the run is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;
using LormeZo.Core.Localization;
using LormeZo.Core.Programs;
using LormeZo.Core.Util;

namespace LormeZo.Core.Removal
{
    /// <summary>
    /// ลบของที่เลือกอย่างปลอดภัย — สำรองทุกอย่างก่อน, เลิก service/งาน ก่อนลบ, ลบ path values เอง
    /// </summary>
    public sealed class Remover
    {
        /// <summary>ย้ายไฟล์ที่ลบไปถังรีไซเคิล (กู้คืนได้ง่าย) — ถ้าย้ายไม่ได้ จะถูกเก็บไว้ใน RecycleFailures</summary>
        public bool UseRecycleBin { get; set; } = true;

        /// <summary>ก่อนลบ ถ้ามีโปรเซสยังใช้โฟลเดอร์ของโปรแกรม ให้ปิดโปรเซสนั้นก่อน (ไม่งั้นไฟล์ถูกล็อก ลบไม่ได้)</summary>
        public bool KillProcessesInFolders { get; set; }

        /// <summary>
        /// Sort key for Remove: lower values are handled first, so services and tasks are gone
        /// before the files they may hold open, and folders come last after the single files inside
        /// them.
        /// </summary>
        static int Order(LeftoverItem i)
        {
            switch (i.Kind)
            {
                case LeftoverKind.Service: return 0;      // ลบ service ก่อน จะได้ปลดไฟล์
                case LeftoverKind.ScheduledTask: return 1;
                case LeftoverKind.RegistryValue: return 2;
                case LeftoverKind.PathEntry: return 3;
                case LeftoverKind.RegistryKey: return 4;
                case LeftoverKind.File: return 5;
                default: return 6;                        // โฟลเดอร์ทั้งก้อนหลังสุด
            }
        }

        /// <param name="items">ของที่จะลบ</param>
        /// <param name="description">ชื่อบน manifest เช่น ชื่อโปรแกรม</param>
        public RemovalResult Remove(IEnumerable<LeftoverItem> items, string description,
            IProgress<string> progress = null, System.Threading.CancellationToken ct = default(System.Threading.CancellationToken))
        {
            // Within one kind, longer paths go first, so a deeper item is removed before its
            // parent; for example C:\A\B (6 characters) is handled before C:\A (4 characters).
            var list = items.OrderBy(Order).ThenByDescending(i => i.Path != null ? i.Path.Length : 0).ToList();
            var r = new RemovalResult();
            // An empty selection returns an empty result without creating a backup session.
            if (list.Count == 0) return r;

            var session = BackupManager.CreateSession(description);
            r.BackupDir = session.Dir;
            AppEnv.Log("remove '" + description + "': " + list.Count + " items, backup " + session.Dir);

            if (KillProcessesInFolders)
            {
                // Protected folders are left out here, so no process is killed for a folder that
                // RemoveOne would refuse to delete anyway.
                var folders = list.Where(i => i.Kind == LeftoverKind.Folder && !SafetyGuard.IsProtectedPath(i.Path, i.AllowSystemLocation))
                                  .Select(i => i.Path).ToList();
                foreach (var proc in ProcessUtil.ProcessesUnder(folders))
                {
                    // Each kill waits at most 5 seconds; errors are ignored because the process
                    // may already have exited or be beyond reach, and deletion is then attempted
                    // anyway.
                    try { using (var pr = Process.GetProcessById(proc.pid)) { pr.Kill(); pr.WaitForExit(5000); AppEnv.Log("killed " + proc.pid + " " + proc.path); } }
                    catch { }
                }
            }

            foreach (var item in list)
            {
                // Cancelling stops between items. Items already removed stay removed, and the
                // manifest is still saved below so their backups can be restored.
                if (ct.IsCancellationRequested) break;
                progress?.Report(L.F("กำลังลบ: {0}", item.DisplayPath));
                try
                {
                    // Any exception from RemoveOne is caught below, so one bad item never stops
                    // the rest of the list.
                    var (done, deferred, err) = RemoveOne(item, session);
                    if (done)
                    {
                        r.Removed++;
                        // Only files and folders add to FreedBytes, and only when removed or
                        // scheduled for removal at reboot; registry items contribute nothing.
                        if (item.Kind == LeftoverKind.Folder || item.Kind == LeftoverKind.File) r.FreedBytes += item.SizeBytes;
                        item.Status = deferred ? L.T("จะถูกลบหลังรีสตาร์ท") : L.T("ลบแล้ว");
                        if (deferred) r.PendingReboot++;
                    }
                    else
                    {
                        r.Failed++;
                        item.Status = L.F("ไม่สำเร็จ: {0}", err);
                        r.Errors.Add(item.DisplayPath + " — " + err);
                        // ลบถังรีไซเคิลไม่สำเร็จ (ไฟล์ใหญ่เกิน/ถูกใช้/path ยาว) → เก็บไว้ลองลบถาวรตอนท้าย
                        if (UseRecycleBin && (item.Kind == LeftoverKind.Folder || item.Kind == LeftoverKind.File) && PathUtil.Exists(item.Path))
                            r.RecycleFailures.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    r.Failed++;
                    item.Status = L.F("ไม่สำเร็จ: {0}", ex.Message);
                    r.Errors.Add(item.DisplayPath + " — " + ex.Message);
                }
            }

            // A manifest save failure is only logged, so the removal result is still returned to
            // the caller.
            try { session.Save(); } catch (Exception ex) { AppEnv.Log("backup manifest save failed: " + ex.Message); }
            // Thrown after the save, so a cancelled run leaves a usable manifest, and the caller
            // gets OperationCanceledException instead of the partial result.
            ct.ThrowIfCancellationRequested();
            AppEnv.Log("remove '" + description + "' done: removed=" + r.Removed + " failed=" + r.Failed + " pending=" + r.PendingReboot);
            return r;
        }

        (bool done, bool deferred, string err) RemoveOne(LeftoverItem item, BackupSession session)
        {
            switch (item.Kind)
            {
                case LeftoverKind.Folder:
                case LeftoverKind.File:
                    // Checked here as well as in the process-kill step, so a protected path is
                    // refused even when KillProcessesInFolders is off.
                    if (SafetyGuard.IsProtectedPath(item.Path, item.AllowSystemLocation))
                        return (false, false, L.T("ตำแหน่งนี้ถูกป้องกันไว้"));
                    if (!PathUtil.Exists(item.Path)) return (true, false, null);      // หายไปแล้ว = ถือว่าสำเร็จ
                    {
                        // The outcome decides both the backup record and the returned tuple; only
                        // a Failed outcome is left out of the session.
                        var oc = FileDeleter.Delete(item.Path, UseRecycleBin, true);
                        // The second argument tells the session whether the item went to the
                        // recycle bin, which is what restore needs to know.
                        if (oc != DeleteOutcome.Failed) session.AddFile(item.Path, oc == DeleteOutcome.Recycled);
                        switch (oc)
                        {
                            case DeleteOutcome.Deleted:
                            case DeleteOutcome.Recycled:
                            case DeleteOutcome.Missing:
                                return (true, false, null);
                            case DeleteOutcome.PendingReboot:
                                return (true, true, null);
                            default:
                                // The message depends on UseRecycleBin, so with the bin enabled
                                // the user learns the item is still on disk rather than
                                // half-deleted.
                                return (false, false, UseRecycleBin
                                    ? L.T("ย้ายไปถังรีไซเคิลไม่ได้ (ไฟล์ใหญ่เกินถัง ถูกใช้งานอยู่ หรือ path ยาวเกิน) — ยังไม่ได้ลบ")
                                    : L.T("ไฟล์ถูกใช้งานหรือไม่มีสิทธิ์"));
                        }
                    }

                case LeftoverKind.RegistryKey:
                    // Registry deletions follow the same order as files: protection check, treat
                    // an absent key as already removed, back up, delete.
                    if (SafetyGuard.IsProtectedKey(item.Path)) return (false, false, L.T("คีย์นี้ถูกป้องกันไว้"));
                    if (!RegUtil.KeyExists(item.Path)) return (true, false, null);
                    // Deleting is refused outright when the export fails, so a key is never
                    // removed without a copy to restore.
                    if (!session.ExportKey(item.Path)) return (false, false, L.T("สำรองคีย์ไม่ได้ (ไม่มีสิทธิ์?)"));
                    RegUtil.DeleteTree(item.Path);
                    // The outcome is judged by checking the key again after DeleteTree, so a
                    // partial or silently failed delete reports failure.
                    return RegUtil.KeyExists(item.Path) ? (false, false, L.T("ลบคีย์ไม่ได้")) : (true, false, null);

                case LeftoverKind.RegistryValue:
                    if (SafetyGuard.IsProtectedValue(item.Path, item.ValueName)) return (false, false, L.T("ค่านี้ถูกป้องกันไว้"));
                    if (!RegUtil.ValueExists(item.Path, item.ValueName)) return (true, false, null);
                    // As with keys, no backup means no delete; the value is checked again
                    // afterwards to confirm it is gone.
                    if (!session.BackupValue(item.Path, item.ValueName)) return (false, false, L.T("สำรองค่าไม่ได้"));
                    RegUtil.DeleteValue(item.Path, item.ValueName);
                    return RegUtil.ValueExists(item.Path, item.ValueName) ? (false, false, L.T("ลบค่าไม่ได้")) : (true, false, null);

                case LeftoverKind.PathEntry:
                    return RemovePathSegment(item, session);

                case LeftoverKind.Service:
                    return RemoveService(item.Path, session);

                case LeftoverKind.ScheduledTask:
                    // Tasks under the \Microsoft\ folder are refused before any export, whatever
                    // the scan flagged.
                    if (item.Path.StartsWith(@"\Microsoft\", StringComparison.OrdinalIgnoreCase))
                        return (false, false, L.T("งานของ Windows ถูกป้องกันไว้"));
                    // สำคัญ: ถ้าสำรอง XML ไม่ได้ ห้ามลบเด็ดขาด (งานลบแล้วย้อนคืนไม่ได้เลย)
                    if (!session.ExportTask(item.Path)) return (false, false, L.T("สำรองงานตามกำหนดเวลาไม่ได้ จึงไม่ลบ"));
                    string err;
                    // The error text from ScheduledTasks.Delete is passed through unchanged as the
                    // item's failure message.
                    return ScheduledTasks.Delete(item.Path, out err) ? (true, false, null) : (false, false, err);
            }
            // Reached only for a kind with no case above; it is reported as a failure, never
            // silently skipped.
            return (false, false, L.T("ไม่รู้จักชนิดรายการ"));
        }

        // ---------------- PATH ----------------

        static (bool, bool, string) RemovePathSegment(LeftoverItem item, BackupSession session)
        {
            // key = one of LeftoverScanner.EnvironmentKeys, detail = path ของ segment
            using (var k = RegUtil.Open(item.Path, true))
            {
                // A key that cannot be opened for writing is a failure; a key that opens but has
                // no Path value counts as done.
                if (k == null) return (false, false, L.T("เปิดคีย์ Environment ไม่ได้"));
                // Reading without expansion keeps %VAR% references as written, so writing back
                // does not replace them with the current machine's values.
                var cur = k.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
                if (cur == null) return (true, false, null);
                var kind = k.GetValueKind("Path");
                string target = PathUtil.Normalize(item.Detail);
                // Blank segments are kept so the only change is dropping the matching directory;
                // every segment that normalizes to the same path is dropped, not just the first.
                var kept = cur.Split(';').Where(s => s.Trim().Length == 0
                                                     || !PathUtil.Same(PathUtil.Normalize(s), target)).ToList();
                string updated = string.Join(";", kept);
                // When nothing matched, the value is left untouched and no backup entry is
                // recorded.
                if (updated == cur) return (true, false, null);

                // The full old value and its kind are backed up before writing, so a restore can
                // put back the exact original string.
                session.AddPath(item.Path, kind, cur, item.Detail);
                // An ExpandString value stays ExpandString; any other kind is written back as a
                // plain String.
                k.SetValue("Path", updated, kind == RegistryValueKind.ExpandString
                    ? RegistryValueKind.ExpandString : RegistryValueKind.String);
                // Running programs keep their old environment until told of the change, so this
                // tells them the PATH value was updated.
                NativeMethods.BroadcastEnvironmentChange();
                return (true, false, null);
            }
        }

        // ---------------- SERVICES ----------------

        /// <summary>แปลง ImagePath ของ service เป็นไฟล์ที่แท้จริง เช่น "\SystemRoot\..." หรือ "System32\..."</summary>
        internal static string ResolveImagePath(string imagePath)
        {
            // Null means the file cannot be identified, and RemoveService treats that as a reason
            // to refuse.
            if (string.IsNullOrWhiteSpace(imagePath)) return null;   // ระบุไม่ได้
            string p = imagePath.Trim();
            // \SystemRoot\ is 12 characters, so "\SystemRoot\System32\x.sys" becomes the Windows
            // directory joined with "System32\x.sys".
            if (p.StartsWith(@"\SystemRoot\", StringComparison.OrdinalIgnoreCase))
                p = Path.Combine(AppEnv.WindowsDir, p.Substring(12));
            else if (p.StartsWith("System32\\", StringComparison.OrdinalIgnoreCase) || p.StartsWith("SysWOW64\\", StringComparison.OrdinalIgnoreCase))
                p = Path.Combine(AppEnv.WindowsDir, p);
            // ExtractExecutable then strips any quotes or arguments, leaving only the file path.
            return PathUtil.ExtractExecutable(p);
        }

        static (bool, bool, string) RemoveService(string name, BackupSession session)
        {
            // The service is looked up by its registry key under the current control set, and a
            // missing key counts as already removed.
            string key = "HKLM\\SYSTEM\\CurrentControlSet\\Services\\" + name;
            if (!RegUtil.KeyExists(key)) return (true, false, null);   // หายไปแล้ว
            int svcType; using (var k = RegUtil.Open(key, false)) svcType = RegUtil.GetInt(k, "Type") ?? 0;
            // Type bit 1 marks a kernel driver and bit 2 a file system driver; either one blocks
            // removal, and a missing Type reads as 0 and does not block.
            if ((svcType & (1 | 2)) != 0) return (false, false, L.T("ไดรเวอร์ระบบถูกป้องกันไว้"));
            string img = ResolveImagePath(RegUtil.GetString(key, "ImagePath"));
            // สำคัญ: img null = ระบุไฟล์ไม่ได้ → ห้ามตัดสินว่า "ไม่ใช่ของ Windows" ต้องปฏิเสธ
            if (img == null) return (false, false, L.T("ระบุไฟล์ของบริการไม่ได้ จึงไม่ลบ"));
            // Any service whose image lies under the Windows directory is refused, whatever its
            // name.
            if (PathUtil.IsUnder(img, AppEnv.WindowsDir, true)) return (false, false, L.T("บริการของ Windows ถูกป้องกันไว้"));

            // Exported before stopping, so a service is neither stopped nor deleted without a
            // backup.
            if (!session.ExportService(name)) return (false, false, L.T("สำรองบริการไม่ได้ จึงไม่ลบ"));

            try
            {
                // Stop errors are swallowed and the wait is capped at 20 seconds, because sc
                // delete can still mark a running service for deletion.
                using (var sc = new ServiceController(name))
                {
                    if (sc.Status != ServiceControllerStatus.Stopped && sc.Status != ServiceControllerStatus.StopPending)
                    { sc.Stop(); sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(20)); }
                }
            }
            catch { }

            // The name is wrapped in quotes on the sc.exe command line, so a quote inside it would
            // change how the arguments are split.
            if (name.IndexOf('"') >= 0) return (false, false, L.T("ชื่อบริการไม่ถูกต้อง จึงไม่ลบ"));
            // sc.exe is run from System32 with a 30-second limit, and its exit code decides the
            // outcome below.
            var r = ProcessUtil.Run(ProcessUtil.System32("sc.exe"), "delete \"" + name + "\"", 30000, null, null);
            if (r.Ok) return (true, false, null);
            if (r.ExitCode == 1072) return (true, true, null);   // marked for deletion
            if (r.ExitCode == 1060) return (true, false, null);  // does not exist (หายไประหว่างทาง) = สำเร็จ
            // Any other exit code fails the item with sc.exe's own output as the message.
            return (false, false, (r.StdOut + r.StdErr).Trim());
        }
    }
}
