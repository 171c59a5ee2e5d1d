using System;
using System.Collections.Generic;
using LormeZo.Core.Removal;
using LormeZo.Core.Util;

namespace LormeZo.Core.Startup
{
    // PLACEHOLDER — to be replaced by the real implementation.
    public sealed class StartupItem : ObservableObject
    {
        private bool _enabled, _adviceLocked;
        private string _adviceKind, _adviceLabel, _adviceText;
        public string Name { get; set; }
        public string Publisher { get; set; }
        public string Command { get; set; }
        public string TargetPath { get; set; }
        public StartupSource Source { get; set; }
        public bool IsBroken { get; set; }
        public bool Enabled { get => _enabled; set => Set(ref _enabled, value); }
        public string AdviceKind { get => _adviceKind; set => Set(ref _adviceKind, value); }
        public string AdviceLabel { get => _adviceLabel; set => Set(ref _adviceLabel, value); }
        public string AdviceText { get => _adviceText; set => Set(ref _adviceText, value); }
        public bool AdviceLocked { get => _adviceLocked; set => Set(ref _adviceLocked, value); }
        public LeftoverItem ToLeftover() => throw new NotImplementedException();
    }

    public static class StartupManager
    {
        public static List<StartupItem> List(bool includeTasks) => throw new NotImplementedException();
        public static bool SetEnabled(StartupItem item, bool enabled, out string error) => throw new NotImplementedException();
        public static RemovalResult Delete(IEnumerable<StartupItem> items, bool useRecycleBin) => throw new NotImplementedException();
    }
}
