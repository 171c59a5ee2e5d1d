/*
 * Three operation values: deleting paths, defrag analyze and defrag optimize.
 */
namespace LormeZo.Core.Engine;

public enum ElevatedOp
{
    DeletePaths = 0,
    DefragAnalyze = 1,
    DefragOptimize = 2,
}
