/*
 * Two rule risk values: Safe is zero, Consequential is one.
 */
namespace LormeZo.Core.Models;

public enum RuleRisk
{
    Safe = 0,
    Consequential = 1,
}
