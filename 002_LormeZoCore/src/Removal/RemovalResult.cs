/*
 * Totals from a removal run: the counts removed, failed and pending reboot, the error texts, the
 * items that could not be recycled, the bytes freed, and the backup folder used.
 */
using System.Collections.Generic;

namespace LormeZo.Core.Removal
{
    public sealed class RemovalResult
    {
        public int Removed { get; set; }
        public int Failed { get; set; }
        public int PendingReboot { get; set; }
        public List<string> Errors { get; } = new List<string>();
        /// <summary>Items that were in use / not recycled.</summary>
        public List<LeftoverItem> RecycleFailures { get; } = new List<LeftoverItem>();
        public long FreedBytes { get; set; }
        public string BackupDir { get; set; }
    }
}
