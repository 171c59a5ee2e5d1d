/*
 * Three health levels valued zero to two: Good, Warning, Problem.
 */
namespace LormeZo.Core.Insights;

public enum HealthLevel
{
    Good = 0,
    Warning = 1,
    Problem = 2,
}
