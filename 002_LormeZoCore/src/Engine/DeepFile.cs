using System.IO;

namespace LormeZo.Core.Engine;

/// One file on disk for the Deep Clean tree.
public sealed class DeepFile
{
    public required string Path { get; init; }
    public required long Bytes { get; init; }
    /// <summary>
    /// Last access time in UTC, so comparisons do not shift with the local time zone.
    /// </summary>
    public required DateTime AccessedUtc { get; init; }
    public required string Type { get; init; }
}
