/*
 * Carries scan results to the display. SmartFinding holds one issue's texts, level, penalty and
 * target page. UnusedProgram pairs an installed program with its last-use time, idle days and a
 * reason.
 */
using LormeZo.Core.Programs;
using LormeZo.Core.Util;

namespace LormeZo.Core.Smart
{
    public sealed class SmartFinding : ObservableObject
    {
        bool _locked;

        public string Id { get; set; }
        public string Icon { get; set; }
        public string Tint { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public FindingLevel Level { get; set; }
        public int Penalty { get; set; }
        public string Page { get; set; }
        public string ActionText { get; set; }
        public bool RequiresPro { get; set; }

        /// <summary>
        /// Only this property goes through the base Set helper. SmartScanner assigns it after all
        /// findings exist, from RequiresPro and the license state.
        /// </summary>
        public bool IsLocked
        {
            get => _locked;
            set => Set(ref _locked, value);
        }
    }

    public sealed class UnusedProgram
    {
        public InstalledProgram Program { get; set; }
        public System.DateTime? LastUsedUtc { get; set; }
        public int DaysUnused { get; set; }
        public string Reason { get; set; }
    }
}
