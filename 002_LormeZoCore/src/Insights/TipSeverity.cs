/*
 * Tip severities by value: Info zero, Warning one, Critical two.
 */
namespace LormeZo.Core.Insights;

public enum TipSeverity
{
    Info = 0,
    Warning = 1,
    Critical = 2,
}
