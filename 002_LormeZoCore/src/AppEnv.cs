using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace LormeZo.Core
{
    /// <summary>
    /// Where things are on this machine, whether we run elevated, and the program's log.
    /// The program's own data lives in %LOCALAPPDATA%\LormeZo (the history database
    /// keeps the path LormeZoDatabase gives it).
    /// </summary>
    public static class AppEnv
    {
        private static readonly object LogLock = new object();
        private static bool? _elevated;

        public static bool IsElevated
        {
            get
            {
                if (_elevated == null)
                {
                    try
                    {
                        using (var id = WindowsIdentity.GetCurrent())
                            _elevated = new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
                    }
                    catch { _elevated = false; }
                }
                return _elevated.Value;
            }
        }

        public static string ExePath => Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName;
        public static string AppDir => AppContext.BaseDirectory.TrimEnd('\\', '/');

        public static string WindowsDir => Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        public static string ProgramFiles => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        public static string ProgramFilesX86 => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        public static string ProgramData => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        public static string LocalAppData => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public static string RoamingAppData => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        public static string UserProfile => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        public static string LocalLow => Path.Combine(UserProfile, "AppData", "LocalLow");
        public static string TempDir => Path.GetTempPath().TrimEnd('\\', '/');
        public static string PublicDesktop => Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
        public static string CommonStartMenuPrograms => Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);

        public static string StartMenuPrograms(string profileDir) =>
            Path.Combine(profileDir, "AppData", "Roaming", "Microsoft", "Windows", "Start Menu", "Programs");

        public static string Desktop(string profileDir) => Path.Combine(profileDir, "Desktop");

        public static string DataDir => Path.Combine(LocalAppData, "LormeZo");
        public static string LogDir => Path.Combine(DataDir, "Logs");
        public static string BackupDir => Path.Combine(DataDir, "Backups");
        public static string TraceDir => Dir(Path.Combine(DataDir, "Traces"));
        public static string MonitorDir => Dir(Path.Combine(DataDir, "Monitor"));
        public static string CurrentLogFile => Path.Combine(LogDir, "LormeZo-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");

        /// <summary>Sortable time stamp for file and folder names.</summary>
        public static string Stamp() => DateTime.Now.ToString("yyyyMMdd-HHmmss");

        /// <summary>
        /// The profile folders of every account on this machine (ProfileList), the current one
        /// always included.
        /// </summary>
        public static List<string> UserProfiles()
        {
            var list = new List<string>();
            try
            {
                using (var pl = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList"))
                    foreach (var sid in pl?.GetSubKeyNames() ?? Array.Empty<string>())
                    {
                        // S-1-5-21-… are real accounts; the service profiles (S-1-5-18/19/20) are not.
                        if (!sid.StartsWith("S-1-5-21-", StringComparison.OrdinalIgnoreCase)) continue;
                        using (var k = pl.OpenSubKey(sid))
                        {
                            var p = k?.GetValue("ProfileImagePath") as string;
                            if (string.IsNullOrEmpty(p)) continue;
                            p = Environment.ExpandEnvironmentVariables(p).TrimEnd('\\');
                            if (Directory.Exists(p) && !list.Exists(x => string.Equals(x, p, StringComparison.OrdinalIgnoreCase))) list.Add(p);
                        }
                    }
            }
            catch { }
            var me = UserProfile;
            if (!string.IsNullOrEmpty(me) && !list.Exists(x => string.Equals(x, me, StringComparison.OrdinalIgnoreCase))) list.Add(me);
            return list;
        }

        /// <summary>Appends a time-stamped line to today's log; never throws.</summary>
        public static void Log(string message)
        {
            try
            {
                lock (LogLock)
                {
                    Directory.CreateDirectory(LogDir);
                    File.AppendAllText(CurrentLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + message + Environment.NewLine);
                }
            }
            catch { }
        }

        private static string Dir(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
