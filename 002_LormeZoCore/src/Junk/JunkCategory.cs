using System;
using System.Collections.Generic;
using LormeZo.Core.Localization;
using LormeZo.Core.Util;

namespace LormeZo.Core.Junk
{
    /// <summary>A set of files to search (root + glob pattern).</summary>
    public sealed class JunkTarget
    {
        public JunkTarget(string root, string pattern = "*", bool recursive = true, TimeSpan? minAge = null, bool removeEmptyDirs = true)
        {
            Root = root; Pattern = pattern; Recursive = recursive;
            // A null minAge becomes zero, so the scan cutoff equals NowUtc and files of any age
            // qualify.
            MinAge = minAge ?? TimeSpan.Zero;
            RemoveEmptyDirs = removeEmptyDirs;
        }
        public string Root { get; }
        public string Pattern { get; }
        public bool Recursive { get; }
        public TimeSpan MinAge { get; }
        public bool RemoveEmptyDirs { get; }
    }

    /// <summary>
    /// A cleanable category. The UI binds to it; the Targets delegate decides which files to take.
    /// Categories are data, not subclasses.
    /// </summary>
    public sealed class JunkCategory : ObservableObject
    {
        private bool _isSelected;
        private long _size;
        private int _count;
        private bool _scanned;
        private string? _status;

        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public bool DefaultSelected { get; set; }

        /// <summary>Needs an elevated process to read or clean (e.g. Windows\Temp, Prefetch).</summary>
        public bool NeedsAdmin { get; set; }

        /// <summary>Resolved at scan time so the warning can state real numbers.</summary>
        public Func<string?>? Warning { get; set; }

        public Func<JunkContext, IEnumerable<JunkTarget>>? Targets { get; set; }
        public Func<(long bytes, int count)>? CustomScan { get; set; }
        public Func<long>? CustomClean { get; set; }

        public bool IsSelected { get => _isSelected; set => Set(ref _isSelected, value); }

        /// <summary>
        /// SizeText is derived from SizeBytes, FileCount and IsScanned, so each of them also
        /// notifies SizeText, but only when Set reports an actual change.
        /// </summary>
        public long SizeBytes { get => _size; set { if (Set(ref _size, value)) OnPropertyChanged(nameof(SizeText)); } }
        public int FileCount { get => _count; set { if (Set(ref _count, value)) OnPropertyChanged(nameof(SizeText)); } }
        public bool IsScanned { get => _scanned; set { if (Set(ref _scanned, value)) OnPropertyChanged(nameof(SizeText)); } }
        public string? Status { get => _status; set => Set(ref _status, value); }

        public bool IsAvailable => !NeedsAdmin || AppEnv.IsElevated;

        /// <summary>
        /// Categories in the browser, application, privacy and developer groups are Pro;
        /// every other group stays free.
        /// </summary>
        public bool RequiresPro => Group is "เบราว์เซอร์" or "แอปพลิเคชัน" or "ความเป็นส่วนตัว" or "นักพัฒนา";

        /// <summary>True when this category needs Pro and no Pro license is active.</summary>
        public bool IsLocked => RequiresPro && !Licensing.License.IsPro;

        /// <summary>What a user may actually act on right now (admin + license).</summary>
        public bool CanSelect => IsAvailable && !IsLocked;

        /// <summary>Called when the license state changes while the window is open.</summary>
        public void RefreshLock()
        {
            // Deselect before notifying, so a newly locked category is never left selected.
            // Unlocking keeps the current selection.
            if (IsLocked) IsSelected = false;
            OnPropertyChanged(nameof(IsLocked));
            OnPropertyChanged(nameof(CanSelect));
        }

        /// <summary>Categories that list items rather than files (registry keys, startup entries).</summary>
        public bool CountsItems { get; set; }

        private string CountText => CountsItems
            ? L.F("{0:N0} รายการ", FileCount)
            : L.F("{0:N0} ไฟล์", FileCount);

        public string SizeText
        {
            get
            {
                // The order of these checks matters. A CustomScan category reporting 0 bytes and 0
                // items must read as ready to clean, so it is tested before the generic clean
                // case.
                if (!IsScanned) return "";
                if (!IsAvailable) return L.T("ต้องใช้สิทธิ์ผู้ดูแล");
                if (CustomScan != null && SizeBytes == 0 && FileCount == 0) return L.T("พร้อมล้าง");
                if (SizeBytes == 0 && FileCount == 0) return L.T("สะอาดแล้ว");
                if (SizeBytes == 0) return CountText;
                // For example, 0 items with a size shows the size alone, and 0 bytes with 3 items
                // shows only the count.
                return FileCount > 0 ? $"{Format.Bytes(SizeBytes)} · {CountText}" : Format.Bytes(SizeBytes);
            }
        }

        // Internals filled by JunkCleaner.Scan, consumed by Clean.
        internal List<JunkFile> Files { get; set; } = new();
        /// <summary>
        /// Holds only roots of targets with RemoveEmptyDirs. After files are deleted, empty folders
        /// under these roots are removed.
        /// </summary>
        internal List<string> ScannedRoots { get; set; } = new();
    }

    public sealed class JunkContext
    {
        /// <summary>0 = empty the folders entirely; otherwise leave files modified within this window alone.</summary>
        public TimeSpan TempMinAge { get; set; } = TimeSpan.FromHours(24);
        /// <summary>
        /// Captured once when the context is built. A reused context keeps the old time, and every
        /// target cutoff is measured from it.
        /// </summary>
        public DateTime NowUtc { get; set; } = DateTime.UtcNow;
    }
}
