using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Enumeration;
using System.Threading;

namespace LormeZo.Core.Util
{
    /// <summary>One entry of a folder listing, read in the same pass as the name.</summary>
    public sealed class FsEntry
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public bool IsDirectory { get; set; }
        public bool IsReparsePoint { get; set; }
        public long Size { get; set; }
        public DateTime LastWriteUtc { get; set; }
    }

    /// <summary>Folder listings over System.IO's enumeration, which reads size and times with the name.</summary>
    public static class FastDir
    {
        private static readonly EnumerationOptions Options = new EnumerationOptions
        {
            IgnoreInaccessible = true,
            RecurseSubdirectories = false,
            AttributesToSkip = 0,
            ReturnSpecialDirectories = false
        };

        /// <summary>One level of a folder; empty when it is missing or can't be read.</summary>
        public static List<FsEntry> List(string dir)
        {
            var list = new List<FsEntry>();
            if (string.IsNullOrEmpty(dir)) return list;
            try
            {
                var e = new FileSystemEnumerable<FsEntry>(dir, (ref FileSystemEntry x) => new FsEntry
                {
                    Path = x.ToFullPath(),
                    Name = x.FileName.ToString(),
                    IsDirectory = x.IsDirectory,
                    IsReparsePoint = (x.Attributes & FileAttributes.ReparsePoint) != 0,
                    Size = x.IsDirectory ? 0 : x.Length,
                    LastWriteUtc = x.LastWriteTimeUtc.UtcDateTime
                }, Options);
                list.AddRange(e);
            }
            catch { }
            return list;
        }

        public static IEnumerable<string> SubDirs(string dir)
        {
            foreach (var e in List(dir))
                if (e.IsDirectory) yield return e.Path;
        }

        /// <summary>
        /// Every file and folder below root. A folder is descended into when descend allows it,
        /// never when it is a reparse point; folders that can't be read are skipped.
        /// </summary>
        public static IEnumerable<FsEntry> Walk(string root, Func<FsEntry, bool> descend = null, CancellationToken ct = default)
        {
            var stack = new Stack<string>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                ct.ThrowIfCancellationRequested();
                foreach (var e in List(stack.Pop()))
                {
                    yield return e;
                    if (e.IsDirectory && !e.IsReparsePoint && (descend == null || descend(e))) stack.Push(e.Path);
                }
            }
        }

        /// <summary>Total bytes of the files under a folder, or the length of a file.</summary>
        public static long Size(string path, CancellationToken ct = default)
        {
            try { if (File.Exists(path)) return new FileInfo(path).Length; } catch { return 0; }
            long total = 0;
            foreach (var e in Walk(path, null, ct))
                if (!e.IsDirectory) total += e.Size;
            return total;
        }
    }
}
