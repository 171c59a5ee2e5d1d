/*
 * Records what an installer created as typed entries, plus the uninstall keys and display names it
 * registered, and stores each record as one XML file in the trace directory. TraceStore reads
 * every XML file there, drops any that fail to deserialize, and returns the rest newest first.
 * Save writes a record, naming a new file from a timestamp and the sanitized name. FindFor matches
 * an installed program to a record by uninstall key before falling back to display name. FilePath
 * is not serialized but is set on load and save, so Save overwrites the file a record came from
 * and Delete removes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LormeZo.Core.Localization;
using LormeZo.Core.Programs;
using LormeZo.Core.Removal;

namespace LormeZo.Core.Monitor
{
    /// <summary>trace ของตัวติดตั้ง 1 ครั้ง (เก็บเป็น XML)</summary>
    [XmlRoot("InstallTrace")]
    public sealed class InstallTrace
    {
        public string Name { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Excluded from the XML; Load and Save fill it so later Save and Delete calls reach the
        /// same file.
        /// </summary>
        [XmlIgnore] public string FilePath { get; set; }
        public List<string> UninstallKeys { get; set; } = new List<string>();
        public List<string> DisplayNames { get; set; } = new List<string>();
        public List<TraceEntry> Entries { get; set; } = new List<TraceEntry>();

        /// <summary>
        /// Entries fall into three counts: for example, two File entries, one Folder and one
        /// RegistryValue give 3, 1 and 0. Kinds outside these pairs are not counted.
        /// </summary>
        public string Summary
        {
            get
            {
                int files = Entries.Count(e => e.Kind == LeftoverKind.File || e.Kind == LeftoverKind.Folder);
                int reg = Entries.Count(e => e.Kind == LeftoverKind.RegistryKey || e.Kind == LeftoverKind.RegistryValue);
                int svc = Entries.Count(e => e.Kind == LeftoverKind.Service || e.Kind == LeftoverKind.ScheduledTask);
                return L.F("{0} ไฟล์/โฟลเดอร์ · {1} รีจิสทรี · {2} บริการ/งาน", files, reg, svc);
            }
        }
    }

    public sealed class TraceEntry
    {
        [XmlAttribute] public LeftoverKind Kind { get; set; }
        [XmlAttribute] public string Path { get; set; }
        [XmlAttribute] public string ValueName { get; set; }
    }

    public static class TraceStore
    {
        public static List<InstallTrace> LoadAll()
        {
            var list = new List<InstallTrace>();
            foreach (var f in SafeFiles(AppEnv.TraceDir, "*.xml"))
            {
                var t = Load(f);
                if (t != null) list.Add(t);
            }
            // Created comes from the stored XML, so the most recent traces come first.
            return list.OrderByDescending(t => t.Created).ToList();
        }

        public static InstallTrace Load(string file)
        {
            try
            {
                using (var fs = File.OpenRead(file))
                {
                    var s = new XmlSerializer(typeof(InstallTrace));
                    // Deserialize throws on malformed XML; the catch logs the failure and returns
                    // null, which LoadAll skips.
                    var t = (InstallTrace)s.Deserialize(fs);
                    t.FilePath = file;
                    return t;
                }
            }
            catch (Exception ex) { AppEnv.Log("trace load failed " + file + ": " + ex.Message); return null; }
        }

        public static string Save(InstallTrace trace)
        {
            // Each invalid file-name character becomes an underscore, and a null Name becomes
            // "trace".
            var safe = new string((trace.Name ?? "trace").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            // An existing FilePath takes priority, so a trace that was loaded or saved before is
            // overwritten in place rather than written to a second file.
            string file = trace.FilePath ?? Path.Combine(AppEnv.TraceDir, AppEnv.Stamp() + "-" + safe + ".xml");
            using (var fs = File.Create(file))
            {
                var s = new XmlSerializer(typeof(InstallTrace));
                s.Serialize(fs, trace);
            }
            trace.FilePath = file;
            return file;
        }

        public static void Delete(InstallTrace trace)
        {
            // A null trace or FilePath does nothing, and any exception from the delete is
            // swallowed.
            try { if (trace?.FilePath != null) File.Delete(trace.FilePath); }
            catch { }
        }

        /// <summary>trace ที่ตรงกับโปรแกรม (ดูจาก UninstallKey หรือชื่อ)</summary>
        public static InstallTrace FindFor(InstalledProgram p, IEnumerable<InstallTrace> traces)
        {
            // All traces are checked by key before any is checked by name, so a key match on a
            // later trace beats a name match on an earlier one. Both comparisons ignore case.
            foreach (var t in traces)
            {
                if (t.UninstallKeys.Any(k => string.Equals(k, p.KeyPath, StringComparison.OrdinalIgnoreCase)))
                    return t;
            }
            foreach (var t in traces)
            {
                if (!string.IsNullOrEmpty(p.DisplayName) &&
                    t.DisplayNames.Any(n => string.Equals(n, p.DisplayName, StringComparison.OrdinalIgnoreCase)))
                    return t;
            }
            return null;
        }

        private static IEnumerable<string> SafeFiles(string dir, string pattern)
        {
            // A missing or unreadable directory yields no files instead of an exception.
            try { return Directory.GetFiles(dir, pattern); } catch { return Array.Empty<string>(); }
        }
    }
}
