/*
 * Works out which files each junk category covers and deletes them. Scan resets a category's
 * Files, ScannedRoots, size and count, then fills them; Clean walks those same lists, deletes each
 * file and prunes empty folders under the recorded roots. It then empties them again, so Scan has
 * to run before every Clean of a target-based category. Every target root must pass IsSafeRoot
 * before any file under it is gathered. AutoClean runs Scan then Clean for each chosen category in
 * turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using LormeZo.Core.Removal;
using LormeZo.Core.Util;

namespace LormeZo.Core.Junk;

/// <summary>Scans and cleans <see cref="JunkCategory"/> objects.</summary>
public static class JunkCleaner
{
    /// <summary>
    /// Compiled glob regexes keyed by pattern text; entries are never removed, and the lock
    /// serializes lookup and insert.
    /// </summary>
    private static readonly Dictionary<string, Regex> GlobCache = new();

    private static bool Matches(string name, string pattern)
    {
        if (pattern == "*") return true;
        Regex rx;
        lock (GlobCache)
        {
            if (!GlobCache.TryGetValue(pattern, out rx!))
            {
                // Escape first, then turn the escaped wildcards back into regex: "*.tmp" becomes
                // "^.*\.tmp$", matching "a.TMP" but not "a.tmp.bak".
                rx = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                               RegexOptions.IgnoreCase | RegexOptions.Compiled);
                GlobCache[pattern] = rx;
            }
        }
        return rx.IsMatch(name);
    }

    public static void Scan(JunkCategory c, JunkContext ctx, CancellationToken ct = default)
    {
        // Fresh lists so a rescan never hands stale files to Clean.
        c.Files = new List<JunkFile>();
        c.ScannedRoots = new List<string>();
        c.Status = null;

        if (!c.IsAvailable)
        {
            // Marked scanned with zeros so SizeText shows the admin-rights text instead of staying
            // blank.
            c.SizeBytes = 0; c.FileCount = 0; c.IsScanned = true;
            c.Status = Localization.L.T("เปิดโปรแกรมแบบผู้ดูแลระบบเพื่อล้างรายการนี้");
            return;
        }

        try
        {
            if (c.CustomScan != null)
            {
                // Only totals come back here; Files stays empty.
                var (bytes, count) = c.CustomScan();
                c.SizeBytes = bytes; c.FileCount = count;
            }
            else
            {
                // Overlapping targets can reach the same file; this set counts it once, ignoring
                // case.
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                long total = 0;
                foreach (var t in c.Targets!(ctx))
                {
                    ct.ThrowIfCancellationRequested();
                    var root = PathUtil.Normalize(t.Root);
                    // Missing or unreadable roots are skipped without any status message.
                    if (root == null || !PathUtil.SafeDirExists(root)) continue;

                    // Hard stop: never gather junk under a folder the user might have data in.
                    if (!IsSafeRoot(root, t))
                    {
                        AppEnv.Log($"junk '{c.Id}': refused unsafe root {root}");
                        c.Status = Localization.L.F("ข้ามตำแหน่งที่ไม่ปลอดภัย: {0}", root);
                        continue;
                    }

                    // Only roots that allow pruning are remembered, each once, for RemoveEmptyDirs
                    // after Clean.
                    if (t.RemoveEmptyDirs && !c.ScannedRoots.Contains(root, StringComparer.OrdinalIgnoreCase))
                        c.ScannedRoots.Add(root);

                    // With NowUtc 12:00 and MinAge 24h the cutoff is 12:00 the previous day, so a
                    // file written at 13:00 that day is newer and left alone; MinAge zero takes
                    // everything not written after now.
                    var cutoff = ctx.NowUtc - t.MinAge;
                    var entries = t.Recursive
                        ? FastDir.Walk(root, null, ct)
                        : FastDir.List(root);
                    foreach (var e in entries)
                    {
                        if (e.IsDirectory || !Matches(e.Name, t.Pattern)) continue;
                        if (e.LastWriteUtc > cutoff) continue;
                        if (!seen.Add(e.Path)) continue;
                        c.Files.Add(new JunkFile { Path = e.Path, Size = e.Size, Root = root });
                        total += e.Size;
                    }
                }
                c.SizeBytes = total;
                c.FileCount = c.Files.Count;
            }

            // ??= keeps an unsafe-root message rather than letting the category warning replace
            // it.
            c.Status ??= c.Warning?.Invoke();
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            c.Status = Localization.L.F("สแกนไม่สำเร็จ: {0}", ex.Message);
        }
        // Set even after a failure so the UI shows the failure status.
        c.IsScanned = true;
    }

    // ---------------------------------------------------------------- clean

    public static long Clean(JunkCategory c, JunkContext ctx, CancellationToken ct = default)
    {
        // Returns before the final reset, so an unavailable or locked category keeps its scan
        // results.
        if (!c.IsAvailable || c.IsLocked) return 0;
        long freed = 0;
        int skipped = 0;
        try
        {
            if (c.CustomClean != null)
            {
                freed = c.CustomClean();
            }
            else
            {
                // Done per file so the operation can be cancelled.
                var behindReparseByDir = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                foreach (var f in c.Files)
                {
                    ct.ThrowIfCancellationRequested();
                    var dir = PathUtil.Parent(f.Path);
                    // The reparse check runs once per parent folder; a file whose path passes a
                    // reparse point between its root and itself is skipped and counted as skipped.
                    if (!behindReparseByDir.TryGetValue(dir, out var behindReparse))
                        behindReparseByDir[dir] = behindReparse = f.Root != null && PathUtil.HasReparseAncestor(f.Path, f.Root);
                    if (behindReparse) { skipped++; continue; }

                    // Only Deleted adds the scanned size and only Failed counts as skipped; any
                    // other outcome adds to neither.
                    var r = FileDeleter.DeleteFile(f.Path, false);
                    if (r == DeleteOutcome.Deleted) freed += f.Size;
                    else if (r == DeleteOutcome.Failed) skipped++;
                }
                // Runs after all files are gone so folders they emptied can be removed too.
                foreach (var root in c.ScannedRoots) RemoveEmptyDirs(root, isRoot: true);
            }

            c.Status = skipped > 0
                ? Localization.L.F("ล้างแล้ว {0} · ข้าม {1:N0} ไฟล์ที่กำลังถูกใช้งาน", Format.Bytes(freed), skipped)
                : Localization.L.F("ล้างแล้ว {0}", Format.Bytes(freed));
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            c.Status = Localization.L.F("ล้างไม่สำเร็จ: {0}", ex.Message);
        }
        AppEnv.Log($"junk '{c.Id}': freed {freed} bytes, skipped {skipped}");

        // Runs after success or caught failure, so calling Clean again without a rescan frees
        // nothing.
        c.Files = new List<JunkFile>();
        c.SizeBytes = 0;
        c.FileCount = 0;
        return freed;
    }

    // ----------------------------------------------------------- safeguards

    private static bool IsTempName(string leaf) =>
        leaf.Equals("Temp", StringComparison.OrdinalIgnoreCase) ||
        leaf.Equals("Tmp", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A root we are willing to gather junk from. Nothing under the user's documents, desktop
    /// or media folders is ever accepted; a broad sweep of another well-known folder is only
    /// accepted when it is a genuinely named Temp folder.
    /// </summary>
    internal static bool IsSafeRoot(string root, JunkTarget t)
    {
        // Length three or less catches drive roots such as "C:\".
        if (root.Length <= 3) return false;                              // C:\ , D:\ ...
        // Refuse any profile folder itself and the folder that holds the profiles.
        if (AppEnv.UserProfiles().Any(p => PathUtil.Same(p, root))) return false;
        if (PathUtil.Same(PathUtil.Parent(AppEnv.UserProfile), root)) return false;

        // Broad means every file at every depth; narrower patterns skip the well-known-folder
        // check.
        bool broad = t.Recursive && t.Pattern == "*";
        if (broad)
        {
            // Never sweep a folder that holds the user's data, even if a junk category points there.
            if (SafetyGuard.IsWellKnownFolder(root) && !IsTempName(PathUtil.Leaf(root))) return false;
        }

        // Whatever the pattern, stay out of the user's own document and media folders.
        foreach (var folder in new[]
                 {
                     Environment.SpecialFolder.Personal,
                     Environment.SpecialFolder.DesktopDirectory,
                     Environment.SpecialFolder.MyPictures,
                     Environment.SpecialFolder.MyMusic,
                     Environment.SpecialFolder.MyVideos
                 })
        {
            var userDir = PathUtil.Normalize(Environment.GetFolderPath(folder));
            // Applies to every pattern, so even "*.tmp" under Desktop is refused.
            if (userDir != null && PathUtil.IsUnder(root, userDir, true)) return false;
        }
        return true;
    }

    /// <summary>
    /// Children are handled first, so a folder emptied by deleting its subfolders is removed in the
    /// same pass; reparse points are never entered.
    /// </summary>
    private static void RemoveEmptyDirs(string dir, bool isRoot)
    {
        foreach (var e in FastDir.List(dir))
            if (e.IsDirectory && !e.IsReparsePoint) RemoveEmptyDirs(e.Path, isRoot: false);
        // The root itself is always kept.
        if (isRoot) return;
        try
        {
            // A non-recursive delete fails on a non-empty folder; errors such as a locked folder
            // are swallowed.
            if (FastDir.List(dir).Count == 0) Directory.Delete(dir, recursive: false);
        }
        catch { }
    }

    // ---------------------------------------------------------------- auto

    /// <summary>
    /// Clean the given category ids without UI.
    /// </summary>
    public static long AutoClean(IEnumerable<string> categoryIds, JunkContext ctx)
    {
        if (!Licensing.License.IsPro)
        {
            AppEnv.Log("auto-clean skipped: weekly automatic cleaning is a LormeZo Pro feature");
            return 0;
        }

        var ids = new HashSet<string>(categoryIds ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        var all = JunkCatalog.Create();
        // No ids given means the catalog's default-selected categories.
        if (ids.Count == 0) ids = new HashSet<string>(all.Where(c => c.DefaultSelected).Select(c => c.Id));

        long total = 0;
        // Categories needing admin rights are skipped in an unelevated process rather than
        // scanned.
        foreach (var c in all.Where(c => ids.Contains(c.Id) && c.IsAvailable))
        {
            Scan(c, ctx);
            total += Clean(c, ctx);
        }
        AppEnv.Log($"auto-clean finished: {Format.Bytes(total)} freed");
        return total;
    }
}
