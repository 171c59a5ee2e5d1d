/*
 * Holds one program's uninstall entry as read from the registry, plus text that the program list
 * shows for it. SizeText, InstallDateText, ScopeText, IsBroken and IconSource are computed on
 * every read from the stored fields, so they reflect later changes without being stored. Size,
 * trace, selection, advisory, usage note and icon are filled in after the entry is built.
 */
using System;
using LormeZo.Core.Localization;
using LormeZo.Core.Util;

namespace LormeZo.Core.Programs
{
    /// <summary>
    /// One row from an Uninstall registry key. Only SizeBytes and the fields set after the
    /// list is read raise change notifications; the rest are plain values set once.
    /// </summary>
    public sealed class InstalledProgram : ObservableObject
    {
        public string KeyPath { get; set; }        // HKLM/HKCU\...\Uninstall\{GUID}
        public string KeyName { get; set; }        // ชื่อคีย์
        public string DisplayName { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string InstallLocation { get; set; }
        public DateTime? InstallDate { get; set; }
        public string UninstallString { get; set; }
        public string QuietUninstallString { get; set; }
        public string DisplayIcon { get; set; }
        public bool IsMsi { get; set; }
        public string ProductCode { get; set; }
        public bool IsSystemComponent { get; set; }
        public bool IsUpdate { get; set; }
        public bool NoRemove { get; set; }
        public bool IsPerUser { get; set; }        // รายการนี้อยู่ใน HKCU/HKU ของผู้ใช้นี้เท่านั้น
        public bool Is32Bit { get; set; }          // อยู่ใน Wow6432Node (ทุกผู้ใช้ แต่เป็น 32-bit)

        /// <summary>
        /// Set returns true only when the value really changed, and only then is the dependent
        /// SizeText announced, so a list bound to SizeText refreshes without a separate
        /// notification.
        /// </summary>
        public long SizeBytes { get => _sizeBytes; set { if (Set(ref _sizeBytes, value)) OnPropertyChanged(nameof(SizeText)); } }
        long _sizeBytes;
        /// <summary>
        /// Zero or negative sizes show as an empty cell rather than "0 bytes", so an unknown size
        /// is not shown as zero.
        /// </summary>
        public string SizeText => SizeBytes > 0 ? Format.Bytes(SizeBytes) : "";
        public string InstallDateText => Format.Date(InstallDate);
        /// <summary>
        /// IsPerUser is tested first, so an entry flagged both per-user and 32-bit shows the
        /// per-user label.
        /// </summary>
        public string ScopeText => IsPerUser ? L.T("ผู้ใช้นี้") : (Is32Bit ? L.T("ทุกผู้ใช้ (32-bit)") : L.T("ทุกผู้ใช้"));

        /// <summary>ตัว uninstaller (ที่ระบุได้) มีอยู่จริงไหม — false = "ลบไม่ได้" ที่หน้ารายการจะขึ้นให้เห็น</summary>
        public bool UninstallerExists { get; set; }
        /// <summary>
        /// Computed from UninstallerExists, which raises no change notification, so a bound view
        /// only sees a new value when it reads this again.
        /// </summary>
        public bool IsBroken => !UninstallerExists;

        bool _hasTrace, _isSelected;
        public bool HasTrace { get => _hasTrace; set => Set(ref _hasTrace, value); }
        public bool IsSelected { get => _isSelected; set => Set(ref _isSelected, value); }

        string _advisory, _usageNote;
        object _icon;
        public string Advisory { get => _advisory; set => Set(ref _advisory, value); }
        /// <summary>บันทึกร่องรอยการใช้งานของโปรแกรม — ช่วยประกอบการตัดสินใจเท่านั้น ไม่ใช่หลักฐาน</summary>
        public string UsageNote { get => _usageNote; set => Set(ref _usageNote, value); }
        /// <summary>ไอคอนของตัวโปรแกรม — null = ยังไม่ได้โหลด</summary>
        public object Icon { get => _icon; set => Set(ref _icon, value); }

        /// <summary>ที่อยู่ไอคอน: DisplayIcon → uninstaller exe → อย่างใดอย่างหนึ่งที่เป็นไฟล์จริง</summary>
        public string IconSource
        {
            get
            {
                // Each read probes the file system, so callers that need the path more than once
                // should keep the result.
                var f = DisplayIcon;
                if (!string.IsNullOrWhiteSpace(f))
                {
                    var e = PathUtil.ExtractExecutable(f);      // "C:\x.exe,0" → C:\x.exe
                    if (e != null && PathUtil.SafeFileExists(e)) return e;
                }
                // Fallback when DisplayIcon is empty or names a missing file; null here means
                // neither source points at an existing file.
                var u = PathUtil.ExtractExecutable(UninstallString);
                return (u != null && PathUtil.SafeFileExists(u)) ? u : null;
            }
        }

        /// <summary>
        /// String conversion of an entry yields its DisplayName, which may be null.
        /// </summary>
        public override string ToString() => DisplayName;
    }
}
