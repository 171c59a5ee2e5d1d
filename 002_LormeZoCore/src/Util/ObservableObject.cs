using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LormeZo.Core.Util
{
    /// <summary>Base of the models the views bind to: raises PropertyChanged when a value changes.</summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores the value and raises the notice; false when the value was already equal.</summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
