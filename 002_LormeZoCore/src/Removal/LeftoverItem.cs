/*
 * Holds one leftover found for a program: what it is, where it lives, why it was flagged and how
 * sure the scan is. It is an observable object that a UI can bind to. Size, selection, lock and
 * status raise change notifications, and the dependent SizeText and CanSelect are raised alongside
 * them. Display strings and a comparison key are derived from Kind, Path, ValueName and Detail.
 */
using System;
using LormeZo.Core.Localization;
using LormeZo.Core.Util;

namespace LormeZo.Core.Removal
{
    public sealed class LeftoverItem : ObservableObject
    {
        private long _size;
        private bool _isSelected;
        private bool _isLocked;
        private string _status;

        /// <summary>What it is.</summary>
        public LeftoverKind Kind { get; set; }
        /// <summary>File/folder path, or the registry key path for registry items.</summary>
        public string Path { get; set; }
        /// <summary>Registry value name (only for RegistryValue).</summary>
        public string ValueName { get; set; }
        /// <summary>Extra detail (service image path, task path, ...).</summary>
        public string Detail { get; set; }
        /// <summary>Plain-language reason this was flagged.</summary>
        public string Reason { get; set; }
        /// <summary>Group heading.</summary>
        public string Group { get; set; }
        public Confidence Confidence { get; set; }
        /// <summary>Allowed inside Windows / Program Files.</summary>
        public bool AllowSystemLocation { get; set; }
        /// <summary>Display name of the program this was found for.</summary>
        public string Owner { get; set; }

        public long SizeBytes
        {
            get { return _size; }
            // SizeText is derived from the size, so it is raised too, but only when Set reports an
            // actual change.
            set { if (Set(ref _size, value)) OnPropertyChanged("SizeText"); }
        }

        /// <summary>
        /// A size of zero or less shows as empty text rather than "0".
        /// </summary>
        public string SizeText => SizeBytes > 0 ? Format.Bytes(SizeBytes) : "";

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(ref _isSelected, value); }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            // Locking an item also raises CanSelect, because CanSelect is simply the inverse of
            // IsLocked.
            set { if (Set(ref _isLocked, value)) OnPropertyChanged("CanSelect"); }
        }

        public bool CanSelect => !IsLocked;

        public string Status { get => _status; set => Set(ref _status, value); }

        public string KindText
        {
            get
            {
                switch (Kind)
                {
                    case LeftoverKind.Folder: return L.T("โฟลเดอร์");
                    case LeftoverKind.File: return L.T("ไฟล์");
                    case LeftoverKind.RegistryKey: return L.T("คีย์รีจิสทรี");
                    case LeftoverKind.RegistryValue: return L.T("ค่ารีจิสทรี");
                    case LeftoverKind.Service: return L.T("บริการ (Service)");
                    case LeftoverKind.ScheduledTask: return L.T("งานตามกำหนดเวลา");
                    case LeftoverKind.PathEntry: return L.T("ตัวแปร PATH");
                    default: return Kind.ToString();
                }
            }
        }

        public string ConfidenceText
        {
            get
            {
                switch (Confidence)
                {
                    case Removal.Confidence.High: return L.T("แน่นอน");
                    case Removal.Confidence.Medium: return L.T("น่าจะใช่");
                    // Any confidence other than High or Medium falls through to the least-sure
                    // text.
                    default: return L.T("ไม่แน่ใจ");
                }
            }
        }

        public string DisplayPath
        {
            get
            {
                switch (Kind)
                {
                    // An empty value name is shown as "(Default)", the name Windows gives a key's
                    // unnamed value. A PATH entry shows the segment from Detail, followed by its
                    // key in parentheses.
                    case LeftoverKind.RegistryValue: return Path + "  →  " + (string.IsNullOrEmpty(ValueName) ? "(Default)" : ValueName);
                    case LeftoverKind.PathEntry: return Detail + "   (" + Path + ")";
                    default: return Path;
                }
            }
        }

        /// <summary>
        /// Forms a case-insensitive key from the four identifying fields, with null fields becoming
        /// empty. For example, a registry key HKLM\Software\X with no value name or detail gives
        /// "RegistryKey|HKLM\SOFTWARE\X||", so items that differ only in letter case get the same
        /// key.
        /// </summary>
        public string Identity => $"{Kind}|{Path?.ToUpperInvariant()}|{ValueName?.ToUpperInvariant()}|{Detail?.ToUpperInvariant()}";

        public override string ToString() => KindText + ": " + DisplayPath;
    }
}
