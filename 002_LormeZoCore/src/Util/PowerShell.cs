using System;
using System.Collections.Generic;
using System.Text;

namespace LormeZo.Core.Util
{
    // PowerShell is the only practical source of truth for things like UWP packages and MSI product GUIDs.
    // We never parse its text output for transactional data — we request a machine-readable sentinel and split on it.
    public static class PowerShell
    {
        public const char Sep = '\u001F'; // unit separator, will not appear in paths/names

        // Runs the script through -EncodedCommand and returns the process result.
        public static ProcessResult Run(string script, int timeoutMs = 300000, Action<string> onLine = null)
        {
            // Progress output is silenced and output encoding forced to UTF-8 so non-ASCII names
            // survive the redirected stream.
            var wrapped = "$ProgressPreference='SilentlyContinue';$ErrorActionPreference='Continue';" +
                          "[Console]::OutputEncoding=[System.Text.Encoding]::UTF8;" +
                          "$S=[string][char]31;\n" + script;
            // EncodedCommand expects Base64 of UTF-16LE text, which avoids every quoting issue on
            // the command line.
            var b = Convert.ToBase64String(Encoding.Unicode.GetBytes(wrapped));
            return ProcessUtil.Run(ProcessUtil.System32(@"WindowsPowerShell\v1.0\powershell.exe"),
                "-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand " + b,
                timeoutMs, Encoding.UTF8, onLine);
        }

        // Convenience: run the given script and return every output line containing the unit separator, split on it.
        public static List<string[]> Records(string script, int timeoutMs = 300000)
        {
            var r = Run(script, timeoutMs);
            var rows = new List<string[]>();
            foreach (var line in r.StdOut.Split('\n'))
            {
                var l = line.TrimEnd('\r');
                // Lines without the separator are treated as noise, such as warnings or banner
                // text, and dropped.
                if (l.IndexOf(Sep) >= 0) rows.Add(l.Split(Sep));
            }
            return rows;
        }

        // Escapes a literal PowerShell string.
        public static string Q(string s) => "'" + (s ?? "").Replace("'", "''") + "'";
    }
}
