using System.Security.Cryptography;
using LormeZo.Core.Util;
using Microsoft.Win32;

namespace LormeZo.Core.Licensing
{
    public enum Plan { Free, Trial, Pro }

    /// <summary>
    /// This lists the features one at a time. General covers features that have no specific entry.
    /// </summary>
    public enum ProFeature
    {
        General,
        BatchUninstall,
        DeepScan,
        ForceUninstall,
        InstallMonitor,
        StoreApps,
        DeepJunk,
        AutoClean,
        SystemRepair,
        SmartCare
    }
}
