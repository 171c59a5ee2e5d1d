namespace LormeZo.Core.Engine;

/// <summary>
/// One removable slice of the OS: a set of paths with a size computed at
/// scan time and a plain-language reason for removal.
/// </summary>
public sealed class SlimComponent
{
    public required string Id { get; init; }
    public required string Glyph { get; init; }
    public required string Name { get; init; }
    public required string Description { get; init; }
    /// <summary>Why a user might remove this (no internals jargon).</summary>
    public required string Suggestion { get; init; }
    /// <summary>Included in the default selection.</summary>
    public required bool SafeDefault { get; init; }
    /// <summary>
    /// This marks a component that needs elevation to remove.
    /// </summary>
    public required bool RequiresAdmin { get; init; }
    /// <summary>
    /// These are the filesystem paths that make up this component. Bytes and Present are filled in
    /// from them at scan time.
    /// </summary>
    public required List<string> Paths { get; init; }
    // Computed at scan time
    public long Bytes { get; set; }
    /// <summary>
    /// Present is set during the scan and stays false until a scan has run.
    /// </summary>
    public bool Present { get; set; }
}
