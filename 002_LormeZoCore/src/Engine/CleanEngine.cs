/*
 * Deletes files chosen by a scan, either permanently or into the Recycle Bin, and adds up bytes
 * freed, deletions, skips and a per-file log into a CleanResult. Clean walks rule and finding
 * pairs: it hands cookie rules to CookieCleaner and checks every other file against
 * ProtectedPaths, using the roots that ScanEngine expands for that rule. DeleteFiles takes a flat
 * list of paths and checks only whether each is system-critical. Both use RecycleFile, whose
 * failure surfaces as an exception that the caller counts as skipped-locked.
 */
using System.IO;
using System.Runtime.InteropServices;
using LormeZo.Core.Models;
using LormeZo.Core.Safety;

namespace LormeZo.Core.Engine;

/// <summary>
/// Log entries hold the rule id ("deep" from DeleteFiles), the path, the bytes recorded and the
/// status; paths refused by a protection check raise Skipped but add no log entry.
/// </summary>
public sealed record CleanResult(long BytesFreed, int Deleted, int Skipped, List<(string Rule, string Path, long Bytes, string Status)> Log);

public static class CleanEngine
{
    // ----- Recycle Bin via SHFileOperation -----
    private const uint FO_DELETE = 0x0003;
    private const ushort FOF_ALLOWUNDO = 0x0040;
    private const ushort FOF_NO_UI = 0x0400 | 0x0200 | 0x0010 | 0x0004;   // no-errors + no-mkdir-confirm + yes-to-all + silent
    /// <summary>
    /// Passed by ref to native code, so the field order must follow the native structure; the
    /// Unicode charset marshals strings as UTF-16 for the W entry point.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHFILEOPSTRUCTW
    {
        public nint hwnd; public uint wFunc; public string pFrom; public string? pTo;
        /// <summary>
        /// RecycleFile reads this after the call and treats true as a failure even when the return
        /// code is zero.
        /// </summary>
        public ushort fFlags; [MarshalAs(UnmanagedType.Bool)] public bool fAnyOperationsAborted;
        public nint hNameMappings; public string lpszProgressTitle;
    }
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHFileOperationW(ref SHFILEOPSTRUCTW op);

    /// Applies selected findings. recycle=true sends files to the Recycle Bin (restorable).
    public static CleanResult Clean(IReadOnlyList<(CleanRule rule, RuleFinding finding)> work, bool recycle,
                                    CancellationToken ct, Action<string>? onProgress = null)
    {
        long freed = 0; int deleted = 0, skipped = 0;
        var log = new List<(string, string, long, string)>();

        foreach (var (rule, finding) in work)
        {
            // A cookie rule edits a database rather than deleting files, so the whole finding goes
            // to CookieCleaner and the per-file loop is skipped.
            if (CookieCleaner.IsCookieRule(rule))
            {
                var (removed, freedCk, lockedCk) = CookieCleaner.Clean(finding);
                freed += freedCk; deleted += removed; skipped += lockedCk;
                // Each database gets a log line carrying the rule's total freed bytes; the status
                // is skipped-locked if any database of the rule failed.
                foreach (var db in finding.Files)
                    log.Add((rule.Id, db, freedCk, lockedCk > 0 ? "skipped-locked" : "cookies-removed"));
                continue;
            }
            // Roots are computed once per rule so that every path in its finding is checked
            // against that rule's own locations.
            var roots = ScanEngine.ExpandRoots(rule).ToList();
            foreach (var raw in finding.Files)
            {
                // Cancelling throws here, so files deleted earlier stay deleted and no CleanResult
                // is returned.
                ct.ThrowIfCancellationRequested();
                onProgress?.Invoke(raw);

                if (!ProtectedPaths.IsDeletable(raw, roots)) { skipped++; continue; }

                // The size is read before deletion, since it cannot be read afterwards; if reading
                // fails it stays 0, the file may still be deleted, and it adds 0 bytes.
                long size = 0;
                try { size = new FileInfo(raw).Length; } catch { }

                try
                {
                    // Attributes are reset before a permanent delete because File.Delete throws on
                    // a read-only file.
                    if (recycle) RecycleFile(raw);
                    else { File.SetAttributes(raw, FileAttributes.Normal); File.Delete(raw); }
                    freed += size; deleted++;
                    log.Add((rule.Id, raw, size, "deleted"));
                }
                catch { skipped++; log.Add((rule.Id, raw, size, "skipped-locked")); }
            }
        }
        return new CleanResult(freed, deleted, skipped, log);
    }

    /// Deletes exactly the given files (browser selection mode); no rule root check.
    public static CleanResult DeleteFiles(IReadOnlyList<string> paths, bool recycle, CancellationToken ct,
                                          Action<string>? onProgress = null)
    {
        long freed = 0; int deleted = 0, skipped = 0;
        var log = new List<(string, string, long, string)>();
        foreach (var raw in paths)
        {
            ct.ThrowIfCancellationRequested();
            onProgress?.Invoke(raw);
            // Only the system-critical check applies here, with no rule roots, because these paths
            // come from an explicit selection.
            if (ProtectedPaths.IsSystemCritical(raw)) { skipped++; continue; }
            long size = 0;
            try { size = new FileInfo(raw).Length; } catch { }
            try
            {
                if (recycle) RecycleFile(raw);
                else { File.SetAttributes(raw, FileAttributes.Normal); File.Delete(raw); }
                freed += size; deleted++;
                log.Add(("deep", raw, size, "deleted"));
            }
            catch { skipped++; log.Add(("deep", raw, size, "skipped-locked")); }
        }
        return new CleanResult(freed, deleted, skipped, log);
    }

    private static void RecycleFile(string path)
    {
        // hwnd and pTo stay at their defaults: there is no owner window, and a delete has no
        // destination.
        var op = new SHFILEOPSTRUCTW
        {
            wFunc = FO_DELETE,
            pFrom = path + '\0',            // double-null terminated, single path
            fFlags = (ushort)(FOF_ALLOWUNDO | FOF_NO_UI)
        };
        int rc = SHFileOperationW(ref op);
        if (rc != 0 || op.fAnyOperationsAborted) throw new IOException($"Recycle failed for {path} (0x{rc:X})");
    }
}
