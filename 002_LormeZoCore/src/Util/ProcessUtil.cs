/*
 * Runs child processes with captured output, and finds or stops running ones. Run starts a hidden
 * process, collects stdout and stderr line by line into locked buffers, and folds a start failure
 * or timeout into a ProcessResult whose ExitCode is -1 in both cases. The scanning half takes a
 * toolhelp snapshot of process ids, resolves each image path through a limited-information handle,
 * and filters by folder with PathUtil.IsUnder. CloseProcesses then stops the matched ids, first by
 * asking and then by force.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace LormeZo.Core.Util
{
    public sealed class ProcessResult
    {
        public int ExitCode { get; set; }
        /// <summary>
        /// Output strings start empty, so callers can split them without null checks even when the
        /// process never started.
        /// </summary>
        public string StdOut { get; set; } = "";
        public string StdErr { get; set; } = "";
        public bool TimedOut { get; set; }
        /// <summary>
        /// A timeout or start failure leaves ExitCode at -1, so Ok is false for those cases as well
        /// as for any nonzero exit.
        /// </summary>
        public bool Ok => ExitCode == 0 && !TimedOut;
    }

    public static class ProcessUtil
    {
        public static string System32(string exe) =>
            Path.Combine(Environment.SystemDirectory, exe);

        public static ProcessResult Run(string exe, string args, int timeoutMs = 120000, Encoding encoding = null, Action<string> onLine = null)
        {
            var psi = new ProcessStartInfo(exe, args)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = encoding,
                StandardErrorEncoding = encoding,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            var result = new ProcessResult();
            var stdout = new StringBuilder();
            var stderr = new StringBuilder();

            using (var p = new Process { StartInfo = psi })
            {
                // The lock covers only the append; onLine is called outside it for each non-null
                // stdout line, while stderr lines are only buffered.
                p.OutputDataReceived += (_, e) => { if (e.Data != null) { lock (stdout) stdout.AppendLine(e.Data); onLine?.Invoke(e.Data); } };
                p.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (stderr) stderr.AppendLine(e.Data); };
                // A start failure, such as a missing file or denied access, returns at once with
                // the exception message as StdErr and no output.
                try { p.Start(); } catch (Exception ex) { result.ExitCode = -1; result.StdErr = ex.Message; return result; }
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // On timeout the process is killed without waiting for the readers, so StdOut and
                // StdErr may hold only part of what was written.
                if (!p.WaitForExit(timeoutMs))
                {
                    try { p.Kill(); } catch {}
                    result.TimedOut = true;
                    result.ExitCode = -1;
                }
                else
                {
                    // The parameterless wait also blocks until both redirected streams reach end
                    // of file, so the buffers are complete before they are copied below.
                    p.WaitForExit(); // flush async readers
                    result.ExitCode = p.ExitCode;
                }
                lock (stdout) result.StdOut = stdout.ToString();
                lock (stderr) result.StdErr = stderr.ToString();
            }
            return result;
        }

        // ---- process scanning (kernel32, no PSAPI dependency) -------------------------------

        public static string GetProcessPath(int pid)
        {
            // A failed open, for a process that has exited or is denied to this account, yields
            // null rather than an exception.
            var h = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_LIMITED_INFORMATION, false, (uint)pid);
            if (h == IntPtr.Zero) return null;
            try
            {
                var sb = new StringBuilder(1024);
                // size goes in as the buffer capacity in characters and comes back as the written
                // length; flag 0 asks for a Win32 drive-letter path rather than a device path.
                int size = sb.Capacity;
                return NativeMethods.QueryFullProcessImageNameW(h, 0, sb, ref size) ? sb.ToString() : null;
            }
            finally { NativeMethods.CloseHandle(h); }
        }

        public static DateTime? GetStartTimeUtc(int pid)
        {
            var h = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_LIMITED_INFORMATION, false, (uint)pid);
            if (h == IntPtr.Zero) return null;
            try
            {
                // Creation time arrives as a FILETIME count; the catch turns a value that cannot
                // be converted into null.
                if (!NativeMethods.GetProcessTimes(h, out long creation, out _, out _, out _)) return null;
                return DateTime.FromFileTimeUtc(creation);
            }
            catch { return null; }
            finally { NativeMethods.CloseHandle(h); }
        }

        public static Dictionary<int, (int parent, string exe)> Snapshot()
        {
            var map = new Dictionary<int, (int, string)>();
            var h = NativeMethods.CreateToolhelp32Snapshot(NativeMethods.TH32CS_SNAPPROCESS, 0);
            // If the snapshot cannot be taken, an empty map is returned, so callers see no
            // processes rather than an error.
            if (h == NativeMethods.INVALID_HANDLE_VALUE || h == IntPtr.Zero) return map;
            try
            {
                // dwSize must be set to the structure size before Process32FirstW, or the walk
                // fails.
                var entry = new NativeMethods.PROCESSENTRY32W { dwSize = (uint)Marshal.SizeOf<NativeMethods.PROCESSENTRY32W>() };
                // Each entry maps a pid to its parent pid and the executable's base name; a
                // repeated pid keeps the later entry.
                if (NativeMethods.Process32FirstW(h, ref entry))
                    do { map[(int)entry.th32ProcessID] = ((int)entry.th32ParentProcessID, entry.szExeFile); }
                    while (NativeMethods.Process32NextW(h, ref entry));
            }
            finally { NativeMethods.CloseHandle(h); }
            return map;
        }

        // All processes whose image path lies under any of the supplied roots.
        public static List<(int pid, string path)> ProcessesUnder(IEnumerable<string> folders)
        {
            var hits = new List<(int, string)>();
            // Copying the roots means the sequence is read only once rather than once per process,
            // and an empty list returns before any snapshot is taken.
            var roots = new List<string>(folders);
            if (roots.Count == 0) return hits;
            int self = Process.GetCurrentProcess().Id;
            var snap = Snapshot();
            foreach (var kv in snap)
            {
                int pid = kv.Key;
                if (pid == self || pid <= 4) continue;
                // Processes whose path cannot be read are skipped, so the result can miss
                // processes this account cannot open.
                var path = GetProcessPath(pid);
                if (path == null) continue;
                // The match is textual and case-insensitive, so roots must use the same drive-path
                // form the image name query returns; break adds each process once even when roots
                // overlap.
                foreach (var r in roots)
                {
                    if (PathUtil.IsUnder(path, r))
                    {
                        hits.Add((pid, path));
                        break;
                    }
                }
            }
            return hits;
        }

        /// <summary>
        /// Close requests go to every id before any waiting, so the processes shut down together;
        /// each then gets 4 s before Kill and another 4 s after it, and ids that no longer exist
        /// are dropped by the first loop's catch.
        /// </summary>
        public static void CloseProcesses(IEnumerable<int> pids)
        {
            var closed = new List<Process>();
            foreach (var pid in pids)
            {
                try
                {
                    var p = Process.GetProcessById(pid);
                    p.CloseMainWindow();
                    closed.Add(p);
                }
                catch { }
            }
            foreach (var p in closed)
            {
                try
                {
                    if (!p.WaitForExit(4000)) { p.Kill(); p.WaitForExit(4000); }
                    AppEnv.Log($"closed process {p.Id}");
                }
                catch { }
                finally { p.Dispose(); }
            }
        }

        // True when any process with one of the given base names is running.
        public static bool IsRunning(params string[] names)
        {
            foreach (var n in names)
            {
                try
                {
                    // Names are base names without the .exe extension; every returned Process is
                    // disposed, and a lookup error counts as not running.
                    var procs = Process.GetProcessesByName(n);
                    bool any = procs.Length > 0;
                    foreach (var p in procs) p.Dispose();
                    if (any) return true;
                }
                catch { }
            }
            return false;
        }
    }
}
