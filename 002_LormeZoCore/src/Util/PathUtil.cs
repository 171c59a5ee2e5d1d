using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace LormeZo.Core.Util
{
    public static class PathUtil
    {
        // Strips leading/trailing quotes. Returns null when the input isn't a usable absolute drive path.
        public static string Normalize(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            // The order here matters: surrounding whitespace and quotes are trimmed before
            // expansion, so a value like " \"%ProgramFiles%\\x\" " expands cleanly.
            var p = Environment.ExpandEnvironmentVariables(path.Trim().Trim('"').Trim());
            // \??\C:\... and \\?\C:\... are NT-namespace prefixes; left intact the path fails File.Exists and every caller's length and depth checks.
            if (p.StartsWith(@"\\?\", StringComparison.Ordinal) || p.StartsWith(@"\??\", StringComparison.Ordinal))
                p = p.Substring(4);
            // Only drive-letter absolute paths pass; UNC shares, relative paths and bare "C:" are
            // rejected, so every later caller can rely on index 0..2 being "X:\".
            if (p.Length < 3 || !char.IsLetter(p[0]) || p[1] != ':' || (p[2] != '\\' && p[2] != '/'))
                return null;
            if (p.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return null;
            // GetFullPath collapses ".." and "." segments, so "C:\a\..\Windows" becomes
            // "C:\Windows" before any containment check sees it.
            try { p = Path.GetFullPath(p); } catch { return null; }
            // A drive root keeps its trailing backslash ("C:\"); anything longer loses it, so
            // "C:\foo\" and "C:\foo" compare equal.
            if (p.Length > 3)
                p = p.TrimEnd('\\');
            return p;
        }

        public static bool IsUnder(string path, string parent, bool allowEqual = true)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(parent)) return false;
            // Equality is tested first so a path equal to the parent is decided by allowEqual
            // rather than by the prefix test.
            if (path.Equals(parent, StringComparison.OrdinalIgnoreCase)) return allowEqual;
            // The separator is appended so "C:\App" is not taken as a parent of "C:\AppData".
            var prefix = parent.EndsWith("\\", StringComparison.Ordinal) ? parent : parent + "\\";
            return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        public static bool Same(string a, string b)
        {
            return a != null && b != null && a.Equals(b, StringComparison.OrdinalIgnoreCase);
        }

        public static int Depth(string path)
        {
            if (string.IsNullOrEmpty(path)) return 0;
            // Counts separators after trimming: "C:\" is 0, "C:\foo" is 1, "C:\foo\bar" is 2.
            return path.TrimEnd('\\').Split('\\').Length - 1;
        }

        public static string Leaf(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            var p = path.TrimEnd('\\');
            var i = p.LastIndexOf('\\');
            return i < 0 ? p : p.Substring(i + 1);
        }

        public static string Parent(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var p = path.TrimEnd('\\');
            var i = p.LastIndexOf('\\');
            if (i < 0) return null;
            // C:\foo -> C:\ ; C:\foo\bar -> C:\foo
            return i == 2 ? p.Substring(0, 3) : p.Substring(0, i);
        }

        // Pulls the executable path from a UninstallString / display-icon / command value.
        // Handles quoted paths, trailing ", 0" icon indices, embedded args, and unquoted paths with spaces.
        public static string ExtractExecutable(string command)
        {
            if (string.IsNullOrWhiteSpace(command)) return null;
            var s = Environment.ExpandEnvironmentVariables(command.Trim());
            if (s.StartsWith(@"\??\", StringComparison.Ordinal)) s = s.Substring(4);

            // Quoted: "C:\path with space\app.exe" /args   or  C:\path\app.exe,0
            if (s.StartsWith("\"", StringComparison.Ordinal))
            {
                var close = s.IndexOf('"', 1);
                // With no closing quote, the surrounding quotes are trimmed and the rest is used
                // as the path.
                var inner = close > 1 ? s.Substring(1, close - 1) : s.Trim('"');
                return Normalize(inner);
            }

            // Strip trailing icon index
            var noIcon = IconIndex.Replace(s, "");

            // If the whole thing is an existing file, that's the exe.
            if (SafeFileExists(noIcon)) return Normalize(noIcon);

            // Walk the string accumulating whitespace-separated tokens until an existing file is hit.
            // Paths may contain spaces ("Common Files\x.dll /args") so the full prefix may not be the path.
            var tokens = s.Split(' ');
            var sb = new StringBuilder();
            for (int i = 0; i < tokens.Length; i++)
            {
                if (i > 0) sb.Append(' ');
                sb.Append(tokens[i]);
                var candidate = sb.ToString();
                // The shortest existing prefix wins, so "C:\Program Files\x.exe /quiet" stops at
                // the exe and leaves the args out.
                if (SafeFileExists(candidate)) return Normalize(candidate);
                // common pattern: exe followed by args, e.g. "C:\x.exe /quiet"
                if (!candidate.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && SafeFileExists(candidate + ".exe"))
                    return Normalize(candidate + ".exe");
            }

            // Last resort: character-level — take the prefix ending at the first occurrence of a known executable extension.
            // Extensions are tried by where they occur, earliest first; a missing one (-1, as uint) sorts last.
            var exts = new[] { ".exe", ".dll", ".sys", ".ocx", ".cpl", ".msc", ".bat", ".cmd", ".ico" };
            foreach (var ext in exts.OrderBy(x => (uint)s.IndexOf(x, StringComparison.OrdinalIgnoreCase)))
            {
                int k = s.IndexOf(ext, StringComparison.OrdinalIgnoreCase);
                // A match at index 0 has no path before it, so it is skipped.
                if (k <= 0) continue;
                var cand = s.Substring(0, k + ext.Length);
                // must end at a delimiter (space, comma) or end of string
                if (k + ext.Length == s.Length || s[k + ext.Length] == ' ' || s[k + ext.Length] == ',') return Normalize(cand);
            }

            // A single token with no recognised extension is taken as the path itself, minus any icon index.
            return tokens.Length == 1 ? Normalize(noIcon) : null;
        }

        // Splits "exe + args" (e.g. UninstallString or QuietUninstallString) into the executable and argument tail.
        public static void SplitCommand(string command, out string exe, out string args)
        {
            exe = null; args = "";
            if (string.IsNullOrWhiteSpace(command)) return;
            var s = Environment.ExpandEnvironmentVariables(command.Trim());
            if (s.StartsWith("\"", StringComparison.Ordinal))
            {
                var close = s.IndexOf('"', 1);
                // An argument tail is returned unquoted and trimmed; the exe is returned
                // un-normalised, exactly as written.
                if (close > 0) { exe = s.Substring(1, close - 1); args = s.Substring(close + 1).Trim(); return; }
                exe = s.Trim('"');
                return;
            }
            // Take the shortest token prefix that names an existing file (paths may contain spaces).
            var tokens = s.Split(' ');
            var sb = new StringBuilder();
            for (int i = 0; i < tokens.Length; i++)
            {
                if (i > 0) sb.Append(' ');
                sb.Append(tokens[i]);
                var candidate = sb.ToString();
                if (SafeFileExists(candidate) || (!candidate.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && SafeFileExists(candidate + ".exe")))
                {
                    exe = candidate;
                    // Everything after the matched prefix becomes the argument tail, rejoined with
                    // single spaces.
                    args = string.Join(" ", tokens, i + 1, tokens.Length - i - 1).Trim();
                    return;
                }
            }
            // Fallback: first .exe substring, everything after is args.
            int cut = s.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (cut > 0) { exe = s.Substring(0, cut + 4); args = s.Substring(cut + 4).Trim(); return; }
            // When nothing on disk matches, the first space-separated token is taken as the exe.
            exe = tokens[0];
            args = string.Join(" ", tokens, 1, tokens.Length - 1).Trim();
        }

        public static bool SafeFileExists(string p)
        {
            // The invalid-character check and the catch mean a malformed path reads as absent
            // rather than throwing.
            try { return !string.IsNullOrWhiteSpace(p) && p.IndexOfAny(Path.GetInvalidPathChars()) < 0 && File.Exists(p); }
            catch { return false; }
        }

        public static bool SafeDirExists(string p)
        {
            try { return !string.IsNullOrWhiteSpace(p) && p.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Directory.Exists(p); }
            catch { return false; }
        }

        public static bool Exists(string p) => SafeFileExists(p) || SafeDirExists(p);

        // Final path after kernel junction/symlink resolution — a link into a protected root must not pass on its own text.
        public static string FinalPath(string path)
        {
            var full = Normalize(path);
            if (full == null) return null;
            // Walk down to the first segment that exists — a missing tail costs nothing but the resolution.
            var existing = full;
            while (existing != null && !Exists(existing)) existing = Parent(existing);
            if (existing == null) return null;
            try
            {
                // A zero access mask with backup semantics opens directories as well as files
                // without needing read rights.
                using (var h = NativeMethods.CreateFileW(@"\\?\" + existing, 0, NativeMethods.FILE_SHARE_READ
                        | NativeMethods.FILE_SHARE_WRITE | NativeMethods.FILE_SHARE_DELETE,
                        IntPtr.Zero, NativeMethods.OPEN_EXISTING, NativeMethods.FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
                {
                    if (h.IsInvalid) return null;
                    var sb = new StringBuilder(1024);
                    var n = NativeMethods.GetFinalPathNameByHandleW(h, sb, (uint)sb.Capacity, NativeMethods.FILE_NAME_NORMALIZED | NativeMethods.VOLUME_NAME_DOS);
                    // A result at or over capacity means the buffer was too small, so the value is
                    // discarded rather than truncated.
                    if (n == 0 || n >= (uint)sb.Capacity) return null;
                    var resolved = sb.ToString();
                    if (resolved.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase))
                        resolved = @"\\" + resolved.Substring(8);
                    else if (resolved.StartsWith(@"\\?\", StringComparison.Ordinal))
                        resolved = resolved.Substring(4);
                    // The missing tail is re-appended to the resolved ancestor, e.g. existing
                    // "C:\Link" resolving to "D:\Real" turns "C:\Link\a\b" into "D:\Real\a\b".
                    var tail = full.Substring(existing.Length).TrimStart('\\');
                    return tail.Length == 0 ? resolved.TrimEnd('\\') : resolved.TrimEnd('\\') + "\\" + tail;
                }
            }
            catch { return null; }
        }

        // Any reparse point in the chain under root redirects where a path lands — existence alone proves nothing about intent.
        public static bool HasReparseAncestor(string path, string root = null)
        {
            string cur = Parent(path);
            // Stops at the drive root and, when a root is given, before reaching the root itself,
            // so the root's own reparse state is not checked.
            while (cur != null && cur.Length > 3 && (root == null || IsUnder(cur, root, false)))
            {
                try { if ((File.GetAttributes(cur) & FileAttributes.ReparsePoint) != 0) return true; }
                catch { return true; }   // fail closed — a link we cannot inspect is not a path we may touch
                cur = Parent(cur);
            }
            return false;
        }

        // "Absent because nobody should look". True only when every signal along the walk is an authoritative negative:
        // the volume is there, NTFS answers missing-file on this spelling, and the deepest surviving ancestor still enumerates.
        // Any uncertainty — gone drive, removable, network or optical volume, UNC, odd name, denied ancestor — is false.
        public static bool DefinitelyMissing(string p)
        {
            var n = Normalize(p);
            if (n == null) return false;
            // Packaged-app folders may report entries as absent while they are being serviced; never call them missing.
            if (n.IndexOf(@"\WindowsApps\", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            // Only fixed, ready local volumes count; on removable, network, optical or unready
            // drives absence cannot be trusted.
            try { var d = new DriveInfo(n.Substring(0, 3)); if (!d.IsReady) return false; var dt = d.DriveType; if (dt == DriveType.NoRootDirectory || dt == DriveType.Removable
                    || dt == DriveType.Network || dt == DriveType.CDRom) return false; }
            catch { return false; }
            IntPtr fh = NativeMethods.FindFirstFileExW(@"\\?\" + n, 1, out var fd, 0, IntPtr.Zero, 0);
            if (fh != NativeMethods.INVALID_HANDLE_VALUE) { NativeMethods.FindClose(fh); return false; }
            int err = Marshal.GetLastWin32Error();
            // Only "file not found" (2) and "path not found" (3) count as absence; access denied
            // or any other error means unknown.
            if (err != 2 && err != 3) return false;
            var a = Parent(n);
            while (a != null && a.Length > 3 && !SafeDirExists(a)) a = Parent(a);
            if (a == null) return false;
            // Enumerating the nearest surviving ancestor confirms the caller could have seen the
            // entry; a denied or failed listing returns false.
            try { using (var e = Directory.EnumerateFileSystemEntries(a).GetEnumerator()) e.MoveNext(); } catch { return false; }   // vacancy the caller cannot verify is not vacancy
            return true;
        }

        // Lowercase alnum key for comparing display names across sources ("Microsoft Visual C++ 2015-2022 Redistributable (x64) - 14.36" → same as registry entry).
        public static string NameKey(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return "";
            var sb = new StringBuilder(s.Length);
            foreach (var ch in s.ToLowerInvariant())
                if (char.IsLetterOrDigit(ch) || ch == '+' || ch == '#') sb.Append(ch);
            return sb.ToString();
        }

        static readonly Regex IconIndex = new Regex(@",\s*-?\d+\s*$", RegexOptions.Compiled);

        public static bool IsGuid(string s)
        {
            // The length check rejects short forms Guid.TryParse would still accept, keeping only
            // 36+ character spellings.
            return s != null && Guid.TryParse(s.Trim('{', '}'), out _) && s.Trim().Length >= 36;
        }

        public static string Expand(string s) => string.IsNullOrEmpty(s) ? s : Environment.ExpandEnvironmentVariables(s);
    }
}
