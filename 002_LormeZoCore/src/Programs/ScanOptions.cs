/*
 * Collects the switches and extra search roots that the leftover scan reads. Every switch defaults
 * to on and both root lists start empty; the lists have no setter, so callers add roots to them
 * rather than replace them.
 */
using System.Collections.Generic;

namespace LormeZo.Core.Programs
{
    /// <summary>
    /// ตัวเลือกการสแกนหาของเหลือของโปรแกรม
    /// </summary>
    public sealed class ScanOptions
    {
        public bool AllUserProfiles { get; set; } = true;
        public bool DeepRegistry { get; set; } = true;
        /// <summary>
        /// FromSettings leaves this untouched, so scheduled tasks are always scanned when options
        /// come from settings.
        /// </summary>
        public bool ScanScheduledTasks { get; set; } = true;
        public List<string> ExtraFolderRoots { get; } = new List<string>();
        public List<string> ExtraSoftwareRoots { get; } = new List<string>();

        /// <summary>ประกอบจาก Settings + ระดับลิขสิทธิ์ — ของที่ Pro-only (เช่น deep scan) ถูกปิดเสมอถ้าเป็น Basic</summary>
        public static ScanOptions FromSettings(Settings s) => new ScanOptions
        {
            AllUserProfiles = s.ScanAllProfiles,
            DeepRegistry = s.DeepRegistryScan && Licensing.License.IsPro,
        };
    }
}
