/*
 * Four tweak categories numbered from zero: privacy, performance, gaming, network.
 */
namespace LormeZo.Core.Tweaks;

public enum TweakCategory
{
    Privacy = 0,
    Performance = 1,
    Gaming = 2,
    Network = 3,
}
