using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace icONEct.WinApp.ViewModels.Base
{
    /// <summary>
    /// Raises PropertyChanged for bindings. Without an argument the caller's own property name
    /// is used.
    /// </summary>
    public abstract class ObservableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
