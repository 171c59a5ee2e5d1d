/*
 * Records what a removal changed so it can be undone, and writes that record to a backup folder.
 * BackupSession fills a BackupManifest whose Dir must already point at the folder. Registry keys
 * and services are exported to .reg files through reg.exe, and scheduled tasks to XML files.
 * Registry values, PATH edits and file paths are stored inline in the manifest. Each list grows
 * only after its capture succeeds, and Save then serializes the whole manifest to manifest.xml in
 * that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using LormeZo.Core.Localization;
using LormeZo.Core.Programs;
using LormeZo.Core.Util;
using Microsoft.Win32;

namespace LormeZo.Core.Removal
{
    /// <summary>
    /// XmlSerializer writes each public settable property as an element under a "Backup" root. The
    /// lists start empty, so a manifest with no captures still serializes, and Summary never counts
    /// a null list.
    /// </summary>
    [XmlRoot("Backup")]
    public sealed class BackupManifest
    {
        public DateTime Created { get; set; }
        public string Description { get; set; }
        public List<KeyBackup> Keys { get; set; } = new List<KeyBackup>();
        public List<ValueBackup> Values { get; set; } = new List<ValueBackup>();
        public List<TaskBackup> Tasks { get; set; } = new List<TaskBackup>();
        public List<ServiceBackup> Services { get; set; } = new List<ServiceBackup>();
        public List<PathBackup> PathEntries { get; set; } = new List<PathBackup>();
        public List<FileBackup> Files { get; set; } = new List<FileBackup>();
        public bool Restored { get; set; }

        /// <summary>
        /// Dir is not serialized, so the caller must set it before a session runs. NextFile and
        /// Save both build their paths from it.
        /// </summary>
        [XmlIgnore] public string Dir { get; set; }
        /// <summary>
        /// Files are left out of this count, while keys, values, tasks, services and PATH entries
        /// all count.
        /// </summary>
        [XmlIgnore] public int RestorableCount => Keys.Count + Values.Count + Tasks.Count + Services.Count + PathEntries.Count;

        [XmlIgnore]
        public string Summary
        {
            get
            {
                var parts = new List<string>();
                if (Files.Count > 0) parts.Add(L.F("{0} ไฟล์/โฟลเดอร์", Files.Count));
                // Keys and values share one registry label, so 2 exported keys plus 3 saved values
                // show as a single count of 5.
                if (Keys.Count + Values.Count > 0) parts.Add(L.F("{0} รายการรีจิสทรี", Keys.Count + Values.Count));
                if (Services.Count > 0) parts.Add(L.F("{0} บริการ", Services.Count));
                if (Tasks.Count > 0) parts.Add(L.F("{0} งานตามกำหนดเวลา", Tasks.Count));
                if (PathEntries.Count > 0) parts.Add($"{PathEntries.Count} PATH");
                // Non-empty parts are joined with " · ". If every list is empty, a localized
                // empty-list label is returned instead.
                return parts.Count == 0 ? L.T("ไม่มีรายการ") : string.Join(" · ", parts);
            }
        }

        [XmlIgnore] public string CreatedText => Format.DateTime(Created);
    }

    /// <summary>
    /// File holds only the exported file's name, not a full path, and is resolved against the
    /// backup folder.
    /// </summary>
    public sealed class KeyBackup { [XmlAttribute] public string Path { get; set; } [XmlAttribute] public string File { get; set; } }

    public sealed class ValueBackup
    {
        [XmlAttribute] public string Key { get; set; }
        [XmlAttribute] public string Name { get; set; }
        /// <summary>
        /// Kind decides which of Text, Lines, Number or Base64 holds the data; BackupValue fills
        /// only that one.
        /// </summary>
        [XmlAttribute] public RegistryValueKind Kind { get; set; }
        public string Text { get; set; }
        public List<string> Lines { get; set; }
        public long Number { get; set; }
        public string Base64 { get; set; }
    }

    public sealed class TaskBackup { [XmlAttribute] public string Path { get; set; } [XmlAttribute] public string File { get; set; } }
    public sealed class ServiceBackup { [XmlAttribute] public string Name { get; set; } [XmlAttribute] public string File { get; set; } }
    public sealed class PathBackup
    {
        [XmlAttribute] public string Key { get; set; }
        [XmlAttribute] public RegistryValueKind Kind { get; set; }
        public string Original { get; set; }
        public string Segment { get; set; }
    }
    public sealed class FileBackup
    {
        [XmlAttribute] public string Path { get; set; }
        [XmlAttribute] public bool Recycled { get; set; }
    }

    /// <summary>
    /// Writes a backup folder: one manifest plus everything «Undo» needs. Every export is verified —
    /// a step whose backup could not be produced is simply left out of the manifest, so a restore can
    /// only ever be asked to undo something that was actually captured.
    /// </summary>
    public sealed class BackupSession
    {
        /// <summary>
        /// One counter is shared by every prefix, so a session writes key001.reg, then svc002.reg,
        /// then task003.xml.
        /// </summary>
        private int _fileNumber;
        public BackupManifest Manifest { get; }
        public string Dir => Manifest.Dir;

        internal BackupSession(BackupManifest m) { Manifest = m; }

        /// <summary>
        /// The counter is incremented before use, so numbering starts at 001. D3 pads to three
        /// digits, and the 1000th file becomes four digits wide.
        /// </summary>
        private string NextFile(string prefix, string ext) => Path.Combine(Dir, $"{prefix}{++_fileNumber:D3}{ext}");

        public bool ExportKey(string keyPath)
        {
            // The number is used up even when the export fails, so the numbered files can have
            // gaps.
            string file = NextFile("key", ".reg");
            if (!RegExport(keyPath, file)) return false;
            Manifest.Keys.Add(new KeyBackup { Path = keyPath, File = Path.GetFileName(file) });
            return true;
        }

        public bool ExportService(string name)
        {
            string file = NextFile("svc", ".reg");
            // A service is captured as a full export of its key under the Services registry
            // branch.
            if (!RegExport(@"HKLM\SYSTEM\CurrentControlSet\Services\" + name, file)) return false;
            Manifest.Services.Add(new ServiceBackup { Name = name, File = Path.GetFileName(file) });
            return true;
        }

        internal static bool RegExport(string keyPath, string file)
        {
            // A quote inside the key path would break out of its argument.
            if (keyPath != null && keyPath.IndexOf('"') >= 0) return false;
            // /y overwrites an existing file without asking, and /reg:64 reads the 64-bit registry
            // view. Success needs both a good exit and the file on disk.
            var r = ProcessUtil.Run(ProcessUtil.System32("reg.exe"), $"export \"{keyPath}\" \"{file}\" /y /reg:64");
            return r.Ok && File.Exists(file);
        }

        public bool BackupValue(string keyPath, string name)
        {
            using (var key = RegUtil.Open(keyPath, false))
            {
                if (key == null) return false;
                object raw;
                RegistryValueKind kind;
                try
                {
                    // DoNotExpandEnvironmentNames keeps ExpandString text unexpanded, so the
                    // stored text is the literal value. A missing value returns null, and nothing
                    // is recorded for it.
                    raw = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    if (raw == null) return false;
                    kind = key.GetValueKind(name);
                }
                catch { return false; }

                var b = new ValueBackup { Key = keyPath, Name = name, Kind = kind };
                switch (kind)
                {
                    case RegistryValueKind.String:
                    case RegistryValueKind.ExpandString: b.Text = (string)raw; break;
                    case RegistryValueKind.MultiString: b.Lines = ((string[])raw).ToList(); break;
                    // A DWord comes back as a boxed int and a QWord as a boxed long, so both need
                    // their own cast into Number.
                    case RegistryValueKind.DWord: b.Number = (int)raw; break;
                    case RegistryValueKind.QWord: b.Number = (long)raw; break;
                    // Binary and any other kind are stored as Base64. Data that is not a byte
                    // array is saved as an empty string.
                    default: b.Base64 = Convert.ToBase64String(raw as byte[] ?? Array.Empty<byte>()); break;
                }
                Manifest.Values.Add(b);
                return true;
            }
        }

        public bool ExportTask(string fullPath)
        {
            string xml = ScheduledTasks.Export(fullPath);
            if (xml == null) return false;
            // The file number is taken only after the task XML has been obtained, so a failed task
            // export leaves no gap.
            string file = NextFile("task", ".xml");
            // The task XML is written in Encoding.Unicode, which is UTF-16.
            File.WriteAllText(file, xml, Encoding.Unicode);
            Manifest.Tasks.Add(new TaskBackup { Path = fullPath, File = Path.GetFileName(file) });
            return true;
        }

        /// <summary>
        /// PATH entries and files are only recorded as given. Nothing is exported or checked here.
        /// </summary>
        public void AddPath(string key, RegistryValueKind kind, string original, string segment)
        {
            Manifest.PathEntries.Add(new PathBackup { Key = key, Kind = kind, Original = original, Segment = segment });
        }

        public void AddFile(string path, bool recycled)
        {
            Manifest.Files.Add(new FileBackup { Path = path, Recycled = recycled });
        }

        public void Save()
        {
            // The manifest is written over any earlier one in the same folder. Call Save after
            // the last export so all captured steps are listed.
            using (var fs = File.Create(Path.Combine(Dir, "manifest.xml")))
                new XmlSerializer(typeof(BackupManifest)).Serialize(fs, Manifest);
        }
    }

    public sealed class RestoreResult
    {
        /// <summary>
        /// Messages collects one text line per restore step, while Restored and Failed count the
        /// outcomes.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();
        public int Restored { get; set; }
        public int Failed { get; set; }
    }
}
