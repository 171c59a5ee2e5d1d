using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using LormeZo.Core.Localization;
using LormeZo.Core.Programs;
using LormeZo.Core.Removal;
using LormeZo.Core.Util;

namespace LormeZo.Core.Startup
{
    /// <summary>
    /// Lists, turns on/off and deletes startup entries. On/off uses the StartupApproved values, as
    /// Task Manager does, so the entry itself stays in place.
    /// </summary>
    public static class StartupManager
    {
        const string Approved = "\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\";

        /// <summary>Run keys and the StartupApproved key of each; RunOnce has none.</summary>
        static readonly (string Key, string ApprovedKey)[] RunKeys =
        {
            ("HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\Run", "HKCU\\Software" + Approved + "Run"),
            ("HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce", null),
            ("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", "HKLM\\SOFTWARE" + Approved + "Run"),
            ("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce", null),
            ("HKLM\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Run", "HKLM\\SOFTWARE" + Approved + "Run32"),
            ("HKLM\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\RunOnce", null),
        };

        public static List<StartupItem> List(bool includeTasks)
        {
            var list = new List<StartupItem>();
            foreach (var rk in RunKeys)
                using (var key = RegUtil.Open(rk.Key, false))
                {
                    if (key == null) continue;
                    foreach (var name in RegUtil.ValueNames(key))
                    {
                        // The unnamed default value is no entry.
                        if (name.Length == 0) continue;
                        string cmd = RegUtil.GetString(key, name);
                        list.Add(Make(StartupSource.Registry, name, cmd, PathUtil.ExtractExecutable(cmd), rk.Key, name, rk.ApprovedKey));
                    }
                }

            foreach (var (dir, approvedKey) in new[]
            {
                (Environment.GetFolderPath(Environment.SpecialFolder.Startup), "HKCU\\Software" + Approved + "StartupFolder"),
                (Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), "HKLM\\SOFTWARE" + Approved + "StartupFolder"),
            })
            {
                if (!PathUtil.SafeDirExists(dir)) continue;
                foreach (var file in Directory.GetFiles(dir))
                {
                    string leaf = Path.GetFileName(file);
                    if (leaf.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase)) continue;
                    // A shortcut starts its target; any other file starts itself.
                    string target = Path.GetExtension(file).Equals(".lnk", StringComparison.OrdinalIgnoreCase) ? ShellLink.GetTarget(file) : file;
                    list.Add(Make(StartupSource.StartupFolder, Path.GetFileNameWithoutExtension(file), target ?? file, target, file, leaf, approvedKey));
                }
            }

            if (includeTasks)
                // Windows' own tasks (under \Microsoft\) are left out, as Remover refuses them.
                foreach (var t in ScheduledTasks.Query().Where(t => t.HasLogonOrBootTrigger && !t.IsMicrosoft))
                {
                    string exe = t.Executables.FirstOrDefault();
                    string args = (t.Arguments ?? "").Split('|')[0];
                    var item = Make(StartupSource.ScheduledTask, t.Name, (exe + " " + args).Trim(), PathUtil.Normalize(exe), t.FullPath, null, null);
                    item.Enabled = t.Enabled;
                    list.Add(item);
                }
            return list;
        }

        static StartupItem Make(StartupSource source, string name, string command, string target, string location, string valueName, string approvedKey)
        {
            return new StartupItem
            {
                Source = source,
                Name = name,
                Command = command,
                TargetPath = target,
                Location = location,
                ValueName = valueName,
                ApprovedKey = approvedKey,
                Enabled = IsApproved(approvedKey, valueName),
                IsBroken = target != null && PathUtil.DefinitelyMissing(target),
                Publisher = PathUtil.SafeFileExists(target) ? FileVersionInfo.GetVersionInfo(target).CompanyName : null,
            };
        }

        /// <summary>An even first byte (2, 6) or no value means on; an odd one (3) means off.</summary>
        static bool IsApproved(string approvedKey, string valueName)
        {
            if (approvedKey == null) return true;
            using (var k = RegUtil.Open(approvedKey, false))
                return !(k?.GetValue(valueName) is byte[] data && data.Length > 0 && (data[0] & 1) == 1);
        }

        public static bool SetEnabled(StartupItem item, bool enabled, out string error)
        {
            if (item.Source == StartupSource.ScheduledTask)
            {
                if (!ScheduledTasks.SetEnabled(item.Location, enabled, out error)) return false;
            }
            else
            {
                if (item.ApprovedKey == null) { error = L.T("รายการนี้เปิด/ปิดไม่ได้ (RunOnce)"); return false; }
                // Task Manager's layout: byte 0 is 2 (on) or 3 (off), bytes 4-11 the FILETIME it was turned off.
                var data = new byte[12];
                data[0] = (byte)(enabled ? 2 : 3);
                if (!enabled) BitConverter.GetBytes(DateTime.Now.ToFileTime()).CopyTo(data, 4);
                try
                {
                    using (var k = RegUtil.Create(item.ApprovedKey)) k.SetValue(item.ValueName, data, RegistryValueKind.Binary);
                }
                catch (Exception ex)
                {
                    // The all-users (HKLM) keys refuse the write without admin rights.
                    error = ex is UnauthorizedAccessException && item.ApprovedKey.StartsWith("HKLM", StringComparison.Ordinal)
                        ? L.T("รายการของ 'ทุกผู้ใช้' ต้องใช้สิทธิ์ผู้ดูแลระบบ") : ex.Message;
                    return false;
                }
            }
            error = null;
            item.Enabled = enabled;
            return true;
        }

        public static RemovalResult Delete(IEnumerable<StartupItem> items, bool useRecycleBin)
        {
            var list = new List<LeftoverItem>();
            foreach (var i in items)
            {
                list.Add(i.ToLeftover());
                // The on/off state is removed (and backed up) with the entry, so a restore brings back both.
                if (i.ApprovedKey != null && RegUtil.ValueExists(i.ApprovedKey, i.ValueName))
                    list.Add(new LeftoverItem { Kind = LeftoverKind.RegistryValue, Path = i.ApprovedKey, ValueName = i.ValueName });
            }
            return new Remover { UseRecycleBin = useRecycleBin }.Remove(list, L.T("ลบรายการเริ่มอัตโนมัติ"));
        }
    }
}
