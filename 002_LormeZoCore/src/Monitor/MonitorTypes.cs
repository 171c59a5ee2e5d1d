/*
 * Holds what an install monitor caught. MonitorItem is one selectable leftover shown in a list,
 * and MonitorResult gathers those items with uninstall keys, display names and a count of modified
 * values.
 */
using LormeZo.Core.Removal;
using LormeZo.Core.Util;

namespace LormeZo.Core.Monitor
{
    /// <summary>รายการที่จับได้ระหว่างติดตั้ง</summary>
    public sealed class MonitorItem : ObservableObject
    {
        private bool _isSelected = true;

        public LeftoverKind Kind { get; set; }
        public string Path { get; set; }
        public string ValueName { get; set; }
        /// <summary>เลือกไว้ตั้งแต่แรก</summary>
        public bool IsSelected { get => _isSelected; set => Set(ref _isSelected, value); }
        /// <summary>
        /// Gets its label from LeftoverItem by building a throwaway instance with only Kind set, so
        /// both types show the same text.
        /// </summary>
        public string KindText => new LeftoverItem { Kind = Kind }.KindText;
        /// <summary>
        /// Only registry values append the value name, e.g. "HKCU\Software\App" with "Run" shows as
        /// "HKCU\Software\App  →  Run".
        /// </summary>
        public string DisplayPath => Kind == LeftoverKind.RegistryValue ? Path + "  →  " + ValueName : Path;
        public TraceEntry ToEntry() => new TraceEntry { Kind = Kind, Path = Path, ValueName = ValueName };
    }

    public sealed class MonitorResult
    {
        public System.Collections.Generic.List<MonitorItem> Items { get; } =
            new System.Collections.Generic.List<MonitorItem>();
        public System.Collections.Generic.List<string> UninstallKeys { get; } = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> DisplayNames { get; } = new System.Collections.Generic.List<string>();
        public int ModifiedValues { get; set; }
    }
}
