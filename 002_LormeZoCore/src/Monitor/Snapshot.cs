/*
 * Captures pre-install system state as sets of 64-bit hashes plus task and service names, and
 * round-trips it through a GZip-compressed binary file. Save and Load walk the same fixed sequence
 * of sections, so a change to one must be mirrored in the other or saved files will be read out of
 * step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using LormeZo.Core.Localization;

namespace LormeZo.Core.Monitor
{
    /// <summary>
    /// สำเนาสถานะของระบบก่อนติดตั้ง — เก็บเป็น "เซ็ตของแฮช" ล้วน ๆ ไม่เก็บไฟล์ทั้งชุด
    /// เพราะตอนเทียบแค่ถามว่า "ก่อนหน้านี้เคยมีอยู่ไหม" เรื่องเนื้อไฟล์ไม่ใช่งานของมัน
    /// </summary>
    public sealed class Snapshot
    {
        /// <summary>
        /// Written first as a length-prefixed string and checked on Load, so a wrong file is
        /// rejected before any other field is read.
        /// </summary>
        private const string Magic = "CSSNAP1";

        public HashSet<ulong> Files { get; } = new HashSet<ulong>();
        public HashSet<ulong> Dirs { get; } = new HashSet<ulong>();
        public HashSet<ulong> Keys { get; } = new HashSet<ulong>();
        /// <summary>value id (key hash and value name) → hash of its type and data (เทียบแบบข้าม: เหลืออยู่ไหม / ค่าเปลี่ยนไปไหม)</summary>
        public Dictionary<ulong, ulong> Values { get; } = new Dictionary<ulong, ulong>();
        /// <summary>
        /// These name sets compare case-insensitively, so two names that differ only in letter case
        /// count as one entry.
        /// </summary>
        public HashSet<string> Tasks { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Services { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public DateTime TakenUtc { get; set; }

        public void Save(string file)
        {
            // File.Create overwrites an existing file, and disposal runs writer, then GZip stream,
            // then file, so compressed data is flushed before the file closes.
            using (var fs = File.Create(file))
            using (var gz = new GZipStream(fs, CompressionLevel.Fastest))
            using (var bw = new BinaryWriter(gz))
            {
                bw.Write(Magic);
                bw.Write(TakenUtc.Ticks);
                // Section order is Files, Dirs, Keys, then Values, then Tasks and Services, each
                // section prefixed by its Int32 count.
                foreach (var hs in new[] { Files, Dirs, Keys })
                {
                    bw.Write(hs.Count);
                    foreach (var v in hs) bw.Write(v);
                }
                bw.Write(Values.Count);
                foreach (var kv in Values) { bw.Write(kv.Key); bw.Write(kv.Value); }
                foreach (var hs in new[] { Tasks, Services })
                {
                    bw.Write(hs.Count);
                    foreach (var v in hs) bw.Write(v);
                }
            }
        }

        public static Snapshot Load(string file)
        {
            using (var fs = File.OpenRead(file))
            using (var gz = new GZipStream(fs, CompressionMode.Decompress))
            using (var br = new BinaryReader(gz))
            {
                if (br.ReadString() != Magic) throw new InvalidDataException(L.T("ไฟล์ snapshot ไม่ถูกต้อง"));
                // Ticks are restored with DateTimeKind.Utc so TakenUtc stays comparable with other
                // UTC times.
                var s = new Snapshot { TakenUtc = new DateTime(br.ReadInt64(), DateTimeKind.Utc) };
                foreach (var hs in new[] { s.Files, s.Dirs, s.Keys })
                {
                    int n = br.ReadInt32();
                    for (int i = 0; i < n; i++) hs.Add(br.ReadUInt64());
                }
                int nv = br.ReadInt32();
                // Indexer assignment means a repeated key keeps the last value instead of
                // throwing.
                for (int i = 0; i < nv; i++) s.Values[br.ReadUInt64()] = br.ReadUInt64();
                foreach (var hs in new[] { s.Tasks, s.Services })
                {
                    int n = br.ReadInt32();
                    for (int i = 0; i < n; i++) hs.Add(br.ReadString());
                }
                return s;
            }
        }
    }
}
