/*
 * Enumerations for removal: what kind a leftover item is, the confidence given to it, and how an
 * attempt to delete it ended.
 */
using LormeZo.Core.Util;

namespace LormeZo.Core.Removal
{
    public enum LeftoverKind { Folder, File, RegistryKey, RegistryValue, Service, ScheduledTask, PathEntry }
    public enum Confidence { High, Medium, Low }

    public enum DeleteOutcome
    {
        Deleted,        // ลบแล้วจริง
        Recycled,       // ย้ายไปถังรีไซเคิล
        PendingReboot,  // ตั้งลบตอนรีบูต
        Failed,
        Missing         // ไม่มีตั้งแต่แรก
    }
}
