/*
 * Defines the levels of a finding and the kinds of advice for a startup item, and Advice, which
 * pairs a kind with text and maps that kind to a short label.
 */
using System.Security.Principal;
using LormeZo.Core.Localization;
using LormeZo.Core.Startup;
using LormeZo.Core.Util;
using Microsoft.Win32;

namespace LormeZo.Core.Smart
{
    public enum FindingLevel { Good, Info, Warning }

    public enum AdviceKind
    {
        None,
        CanDisable,
        Optional,
        Keep
    }
}

namespace LormeZo.Core.Smart
{
    /// <summary>What the advisor says of one startup item.</summary>
    public sealed class Advice
    {
        public AdviceKind Kind { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Label is worked out from Kind on each read; None, and any value not listed, gives an
        /// empty string.
        /// </summary>
        public string Label
        {
            get
            {
                switch (Kind)
                {
                    case AdviceKind.CanDisable: return L.T("ปิดได้");
                    case AdviceKind.Optional: return L.T("แล้วแต่การใช้งาน");
                    case AdviceKind.Keep: return L.T("ควรเปิดไว้");
                    default: return "";
                }
            }
        }
    }
}
