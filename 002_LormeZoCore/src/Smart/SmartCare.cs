using System.Security.Principal;
using LormeZo.Core.Localization;
using LormeZo.Core.Startup;
using LormeZo.Core.Util;
using Microsoft.Win32;

namespace LormeZo.Core.Smart
{
    public enum FindingLevel { Good, Info, Warning }

    /// <summary>
    /// None means no advice was given, which is different from Keep.
    /// </summary>
    public enum AdviceKind
    {
        None,
        CanDisable,
        Optional,
        Keep
    }
}
