using LormeZo.Core.Util;

namespace LormeZo.Dialogs
{
    /// <summary>One step in the uninstall window's step list.</summary>
    public sealed class StepVm : ObservableObject
    {
        private int _number;
        private string _title = "";
        private string? _note;
        private StepState _state;

        public int Number { get => _number; set => Set(ref _number, value); }
        public string Title { get => _title; set => Set(ref _title, value); }
        public string? Note { get => _note; set => Set(ref _note, value); }
        public StepState State { get => _state; set => Set(ref _state, value); }
    }
}
