/*
 * Three keep rules with fixed values zero to two: shortest path, oldest, newest.
 */
namespace LormeZo.Core.Engine;

public enum KeepRule
{
    ShortestPath = 0,
    Oldest = 1,
    Newest = 2,
}
