using LormeZo.Core.Removal;
using LormeZo.Core.Util;

namespace LormeZo.Core.Startup
{
    /// <summary>
    /// One program that starts with Windows: a Run value, a Startup-folder file or a logon/boot task.
    /// </summary>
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
        /// <summary>Where the entry lives: the Run key path, the Startup-folder file or the task's full path.</summary>
        public string Location { get; set; }
        /// <summary>Name of the Run value or the Startup-folder file; the StartupApproved value has the same name.</summary>
        public string ValueName { get; set; }
        /// <summary>StartupApproved key holding the on/off state; null for RunOnce and tasks.</summary>
        public string ApprovedKey { get; set; }
        public bool Enabled { get => _enabled; set => Set(ref _enabled, value); }
        public string AdviceKind { get => _adviceKind; set => Set(ref _adviceKind, value); }
        public string AdviceLabel { get => _adviceLabel; set => Set(ref _adviceLabel, value); }
        public string AdviceText { get => _adviceText; set => Set(ref _adviceText, value); }
        public bool AdviceLocked { get => _adviceLocked; set => Set(ref _adviceLocked, value); }

        public LeftoverItem ToLeftover()
        {
            switch (Source)
            {
                case StartupSource.Registry: return new LeftoverItem { Kind = LeftoverKind.RegistryValue, Path = Location, ValueName = ValueName };
                case StartupSource.StartupFolder: return new LeftoverItem { Kind = LeftoverKind.File, Path = Location };
                default: return new LeftoverItem { Kind = LeftoverKind.ScheduledTask, Path = Location };
            }
        }
    }
}
