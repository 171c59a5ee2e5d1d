using System.Runtime.CompilerServices;
using Xunit;

// License, Settings and L keep static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LormeZo.Core.Tests
{
    internal static class TestEnv
    {
        /// <summary>AppEnv.DataDir follows XDG_DATA_HOME on Linux: point it at a fresh temp folder before any test runs.</summary>
        [ModuleInitializer]
        internal static void Init()
        {
            var dir = Directory.CreateTempSubdirectory("lormezo-tests-").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(dir, true); } catch { } };
        }
    }
}
