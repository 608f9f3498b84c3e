using System;
using System.Windows.Input;

namespace Insight.ArcReachHeaterData.UI.Common.Commands
{
    /// <summary>
    /// A command that runs its action and can always execute. An async lambda runs as async void,
    /// so callers of Execute do not wait for it.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Never raised, because CanExecute never changes.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
