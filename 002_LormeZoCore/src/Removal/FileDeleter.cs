/*
 * Removes one file or folder, either by sending it to the recycle bin or by deleting it
 * permanently, and reports the result as a DeleteOutcome. Permanent folder deletion walks the tree
 * depth first: linked subfolders are unlinked without following them, each file has its blocking
 * attributes cleared, and items that cannot be removed may be scheduled for removal at reboot. A
 * folder's result combines its children's results, where Failed outranks PendingReboot and
 * PendingReboot outranks Deleted.
 */
using System.Collections.Generic;
using System.IO;
using LormeZo.Core.Util;

namespace LormeZo.Core.Removal
{
    public static class FileDeleter
    {
        /// <summary>Delete one file or folder, or send it to the recycle bin when asked.</summary>
        public static DeleteOutcome Delete(string path, bool recycle, bool scheduleLocked = true)
        {
            bool isDir = PathUtil.SafeDirExists(path);
            bool isFile = !isDir && PathUtil.SafeFileExists(path);
            if (!isDir && !isFile) return DeleteOutcome.Missing;
            if (recycle)
            {
                // Success is judged by the path being gone, not by the call's return value, so a
                // recycle that threw or returned false still counts as Recycled if the item
                // disappeared.
                try { if (NativeMethods.SendToRecycleBin(path) && !PathUtil.Exists(path)) return DeleteOutcome.Recycled; } catch { }
                if (!PathUtil.Exists(path)) return DeleteOutcome.Recycled;
                return DeleteOutcome.Failed;
            }
            return isDir ? DeleteDirectory(path, scheduleLocked) : DeleteFile(path, scheduleLocked);
        }

        // Never schedule deletion of a path whose ancestry runs through a reparse point: reboot-time MoveFileEx
        // would resolve it against a target chosen later and could erase or redirect content we never meant to touch.
        private static bool ScheduleOnReboot(string path) =>
            !PathUtil.HasReparseAncestor(path, null) && NativeMethods.MoveFileEx(path, null, 4);

        public static DeleteOutcome DeleteFile(string path, bool scheduleLocked)
        {
            try
            {
                FileAttributes a = File.GetAttributes(path);
                // The read-only attribute makes File.Delete throw, so it is cleared first, together
                // with hidden and system.
                if ((a & (FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System)) != 0) File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
                return DeleteOutcome.Deleted;
            }
            catch (FileNotFoundException) { return DeleteOutcome.Missing; }
            catch (DirectoryNotFoundException) { return DeleteOutcome.Missing; }
            catch
            {
                if (scheduleLocked && ScheduleOnReboot(path)) return DeleteOutcome.PendingReboot;
                return DeleteOutcome.Failed;
            }
        }

        public static DeleteOutcome DeleteDirectory(string dir, bool scheduleLocked)
        {
            bool pending = false, failed = false;
            // If the folder itself is a reparse point, only the link is removed, with a
            // non-recursive delete, so the target's contents are left alone. If its attributes
            // cannot be read, the whole call returns Failed.
            try { FileAttributes top = File.GetAttributes(dir); if ((top & FileAttributes.ReparsePoint) != 0) { Directory.Delete(dir, false); return DeleteOutcome.Deleted; } }
            catch { return DeleteOutcome.Failed; }
            foreach (FsEntry e in FastDir.List(dir))
            {
                DeleteOutcome o;
                if (e.IsDirectory)
                {
                    // Linked subfolders are also only unlinked, and a failure here is never
                    // scheduled for reboot.
                    if (e.IsReparsePoint) { try { Directory.Delete(e.Path, false); o = DeleteOutcome.Deleted; } catch { o = DeleteOutcome.Failed; } }
                    else o = DeleteDirectory(e.Path, scheduleLocked);
                }
                else o = DeleteFile(e.Path, scheduleLocked);
                if (o == DeleteOutcome.PendingReboot) pending = true;
                if (o == DeleteOutcome.Failed) failed = true;
            }
            // If any child is still pending, the folder is not empty, this delete throws, and the
            // folder itself is scheduled as well. For example, one locked file gives PendingReboot
            // overall, not Failed, as long as scheduling succeeds.
            try { File.SetAttributes(dir, FileAttributes.Normal); Directory.Delete(dir, false); }
            catch
            {
                if (scheduleLocked && ScheduleOnReboot(dir)) pending = true; else failed = true;
            }
            if (failed) return DeleteOutcome.Failed;
            if (pending) return DeleteOutcome.PendingReboot;
            return DeleteOutcome.Deleted;
        }
    }
}
