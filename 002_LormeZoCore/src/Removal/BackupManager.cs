/*
 * Backups live as folders under AppEnv.BackupDir, each holding a manifest.xml plus the files that
 * the manifest entries name. CreateSession makes a new folder and wraps a fresh manifest in a
 * BackupSession. List reads the manifests back from disk, while Delete and TotalSize act on the
 * folders themselves. Restore replays a manifest in a fixed order (registry keys, service keys,
 * single values, scheduled tasks, then PATH entries), tallies each item through Count, reports
 * files it cannot bring back, and then rewrites the manifest with Restored set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using LormeZo.Core.Localization;
using LormeZo.Core.Programs;
using LormeZo.Core.Util;
using Microsoft.Win32;
namespace LormeZo.Core.Removal
{
    public static class BackupManager
    {
        /// <summary>
        /// Makes the folder name from a timestamp and up to 40 characters of the description,
        /// turning every character that is not a letter or digit into '_' and trimming '_' from
        /// both ends. For example, "My App!" becomes "My_App", and a null description becomes
        /// "backup". If the folder already exists, "-1", "-2", … are appended until a free name is
        /// found, with the stamp taken again each time. The manifest keeps the raw description,
        /// which may be null.
        /// </summary>
        public static BackupSession CreateSession(string description)
        {
            string safeDesc = new string((description ?? "backup").Take(40).Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray()).Trim('_');
            string dir = Path.Combine(AppEnv.BackupDir, AppEnv.Stamp() + "-" + safeDesc);
            int n = 1;
            while (Directory.Exists(dir)) dir = Path.Combine(AppEnv.BackupDir, AppEnv.Stamp() + "-" + safeDesc + "-" + (n++));
            Directory.CreateDirectory(dir);
            return new BackupSession(new BackupManifest { Created = DateTime.Now, Description = description, Dir = dir });
        }

        /// <summary>
        /// A missing or unreadable backup root gives an empty list. Folders without manifest.xml,
        /// or with one that fails to deserialize, are skipped silently. Dir is set to the folder
        /// the manifest was actually found in, so a moved backup still points at its own files. The
        /// result is sorted newest first.
        /// </summary>
        public static List<BackupManifest> List()
        {
            var list = new List<BackupManifest>();
            string[] dirs;
            try { dirs = Directory.GetDirectories(AppEnv.BackupDir); } catch { return list; }
            foreach (string d in dirs)
            {
                string mf = Path.Combine(d, "manifest.xml");
                if (!File.Exists(mf)) continue;
                try
                {
                    using (FileStream fs = File.OpenRead(mf))
                    {
                        var m = (BackupManifest)new XmlSerializer(typeof(BackupManifest)).Deserialize(fs);
                        m.Dir = d;
                        list.Add(m);
                    }
                }
                catch { }
            }
            return list.OrderByDescending(m => m.Created).ToList();
        }

        public static void Delete(BackupManifest m)
        {
            // The folder is removed only when PathUtil.IsUnder places it under the backup root. A
            // null manifest or Dir does nothing, and delete errors are swallowed.
            try { if (m != null && m.Dir != null && PathUtil.IsUnder(m.Dir, AppEnv.BackupDir)) Directory.Delete(m.Dir, true); } catch { }
        }

        public static long TotalSize()
        {
            // Returns 0 if the size scan throws.
            try { return FastDir.Size(AppEnv.BackupDir, CancellationToken.None); } catch { return 0; }
        }

        /// <summary>
        /// Keys are imported before values and services, so a value's parent key exists before
        /// SetValue writes to it. Each item succeeds or fails on its own, and one failure does not
        /// stop the rest.
        /// </summary>
        public static RestoreResult Restore(BackupManifest m)
        {
            var r = new RestoreResult();
            // registry keys first: values may live under them
            foreach (KeyBackup k in m.Keys)
            {
                // Quotes are stripped from the file path before it is wrapped in quotes, so the
                // path stays a single argument to reg.exe. A failed import adds its stderr text to
                // the failure message.
                ProcessResult pr = ProcessUtil.Run(ProcessUtil.System32("reg.exe"), "import \"" + Path.Combine(m.Dir, k.File).Replace("\"", "") + "\" /reg:64", 120000);
                Count(r, pr.Ok, L.F("รีจิสทรี {0}", k.Path), pr.StdErr);
            }
            foreach (ServiceBackup s in m.Services)
            {
                ProcessResult pr = ProcessUtil.Run(ProcessUtil.System32("reg.exe"), "import \"" + Path.Combine(m.Dir, s.File).Replace("\"", "") + "\" /reg:64", 120000);
                Count(r, pr.Ok, L.F("บริการ {0} (มีผลหลังรีสตาร์ท)", s.Name), pr.StdErr);
            }
            foreach (ValueBackup v in m.Values)
            {
                try
                {
                    using (RegistryKey rk = RegUtil.Create(v.Key))
                    {
                        object val; RegistryValueKind kind;
                        // Rebuilds the stored value from the field that matches its kind: Text for
                        // string kinds, Lines for multi-string, Number cast to int for DWord,
                        // Number as is for QWord, and Base64 bytes for every other kind. A null
                        // field becomes an empty string, array or byte array.
                        switch (v.Kind)
                        {
                            case RegistryValueKind.String: case RegistryValueKind.ExpandString:
                                val = v.Text ?? ""; break;
                            case RegistryValueKind.MultiString:
                                val = (v.Lines ?? new List<string>()).ToArray(); break;
                            case RegistryValueKind.DWord:
                                val = (int)v.Number; break;
                            case RegistryValueKind.QWord:
                                val = v.Number; break;
                            default:
                                val = Convert.FromBase64String(v.Base64 ?? ""); break;
                        }
                        // A value saved with kind Unknown is written back as Binary, because
                        // SetValue is given an explicit kind.
                        kind = v.Kind == RegistryValueKind.Unknown ? RegistryValueKind.Binary : v.Kind;
                        rk.SetValue(v.Name, val, kind);
                        Count(r, true, null, null);
                    }
                }
                catch (Exception ex) { Count(r, false, L.F("ค่า {0}", v.Key + "\\" + v.Name), ex.Message); }
            }
            foreach (TaskBackup t in m.Tasks)
            {
                string err;
                bool ok = ScheduledTasks.Register(t.Path, Path.Combine(m.Dir, t.File), out err);
                Count(r, ok, L.F("งาน {0}", t.Path), err);
            }
            foreach (PathBackup p in m.PathEntries)
            {
                try
                {
                    using (RegistryKey rk = RegUtil.Create(p.Key))
                    {
                        RegistryValueKind kind = p.Kind == RegistryValueKind.ExpandString ? RegistryValueKind.ExpandString : RegistryValueKind.String;
                        string after;
                        // An empty Segment means the whole original PATH was saved, so it
                        // overwrites the current value as it was.
                        if (string.IsNullOrEmpty(p.Segment))
                        {
                            after = p.Original ?? "";
                        }
                        else
                        {
                            // The value is read unexpanded so that %VAR% references survive being
                            // written back.
                            string cur = (rk.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string) ?? "";
                            string seg = PathUtil.Normalize(p.Segment);
                            bool present = cur.Split(';').Any(s => s.Trim().Length > 0 && PathUtil.Same(PathUtil.Normalize(s), seg));
                            // The segment is appended only when no normalized existing entry
                            // matches it. For example, "C:\A;" plus "C:\B" gives "C:\A;C:\B", and
                            // an empty PATH gives just "C:\B".
                            after = present ? cur : cur.TrimEnd(';') + (cur.Length > 0 ? ";" : "") + p.Segment;
                        }
                        rk.SetValue("Path", after, kind);
                        Count(r, true, null, null);
                    }
                }
                catch (Exception ex) { Count(r, false, "PATH " + p.Key, ex.Message); }
            }
            // The environment change is broadcast once, after all PATH writes, so running programs
            // can pick up the new value.
            if (m.PathEntries.Count > 0) NativeMethods.BroadcastEnvironmentChange();
            // Files are never copied back. The user only gets counts: recycled items can be
            // restored from the Windows recycle bin, and the others were deleted permanently.
            if (m.Files.Any(f => f.Recycled)) r.Messages.Add(L.F("ไฟล์/โฟลเดอร์ {0} รายการอยู่ในถังรีไซเคิล — กู้คืนได้จากถังรีไซเคิลของ Windows", m.Files.Count(f => f.Recycled)));
            if (m.Files.Any(f => !f.Recycled)) r.Messages.Add(L.F("ไฟล์ {0} รายการถูกลบถาวร กู้คืนไม่ได้", m.Files.Count(f => !f.Recycled)));
            // Restored is set and saved even when some items failed. A failure to write the
            // manifest is ignored, so the flag may then exist only in memory.
            m.Restored = true;
            try
            {
                using (FileStream fs = File.Create(Path.Combine(m.Dir, "manifest.xml")))
                    new XmlSerializer(typeof(BackupManifest)).Serialize(fs, m);
            }
            catch { }
            AppEnv.Log(string.Format("restore '{0}': ok={1} failed={2}", m.Description, r.Restored, r.Failed));
            return r;
        }

        /// <summary>
        /// A success only increments Restored. A failure increments Failed and adds a message
        /// naming the item, followed by the trimmed error text when there is any.
        /// </summary>
        private static void Count(RestoreResult r, bool ok, string what, string err)
        {
            if (ok) r.Restored++;
            else
            {
                r.Failed++;
                r.Messages.Add(L.F("กู้คืนไม่สำเร็จ: {0}", what + (string.IsNullOrWhiteSpace(err) ? "" : " — " + err.Trim())));
            }
        }
    }
}
