/*
 * Kinds of duplicate files, numbered from zero with explicit values.
 */
namespace LormeZo.Core.Engine;

public enum DuplicateKind
{
    Image = 0,
    Video = 1,
    Audio = 2,
    Document = 3,
    Application = 4,
    Compressed = 5,
    Other = 6,
}
