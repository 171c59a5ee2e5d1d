/*
 * Two rule groups: files in the computer, traces in it.
 */
namespace LormeZo.Core.Models;

public enum RuleGroup
{
    FilesInComputer = 0,
    TracesInComputer = 1,
}
