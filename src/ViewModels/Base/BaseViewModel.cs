using System.Threading.Tasks;
using Insight.ArcReachHeaterData.UI.Common.Commands;
using icONEct.WinApp.ViewModels.Base;

namespace Insight.ArcReachHeaterData.UI.ViewModels.Base
{
    /// <summary>
    /// Shared base for page view models: load and unload hooks plus a counter of pending busy
    /// operations.
    /// </summary>
    public abstract class BaseViewModel : ObservableBase
    {
        #region "Fields"
        private int _busyWaitCount;
        #endregion "Fields"

        #region "Constructors"
        protected BaseViewModel()
        {

        }
        #endregion "Constructors"

        #region "Public methods
        public virtual async Task OnLoaded()
        {
            // Drops every Messenger registration of this instance. Overrides must register after
            // calling the base method, or their registrations are lost.
            DevExpress.Mvvm.Messenger.Default.Unregister(this);

            // Each visit starts with no pending busy operations.
            ResetBusyWait();

            await Task.WhenAll(
                new Task[]
                {
                });
        }

        /// <summary>
        /// Called when the user leaves a page, this method unloads anything occurring in any of the loaded method's contents.
        /// </summary>
        public virtual async Task OnUnloaded()
        {
            await Task.WhenAll(
                new Task[]
                {
                });
        }
        #endregion "Public methods"

        #region Public properties

        /// <summary>
        /// An action to execute when the user first enters a page
        /// </summary>
        public RelayCommand OnPageLoaded
        {
            get
            {
                // Each read creates a new command instance.
                return new RelayCommand(async () => { await OnLoaded(); });
            }
        }

        /// <summary>
        /// An action to execute when the user leaves a page
        /// </summary>
        public RelayCommand OnPageUnloaded
        {
            get
            {
                return new RelayCommand(async () => { await OnUnloaded(); });
            }
        }
        public bool IsBusy
        {
            // Busy while at least one AddBusyWait has no matching RemoveBusyWait. Two adds and one
            // remove still report busy.
            get { return _busyWaitCount > 0; }
        }
        #endregion Public properties

        #region "Busy Wait Functionality"

        public void AddBusyWait()
        {
            _busyWaitCount++;
            NotifyPropertyChanged("IsBusy");
        }

        /// <summary>
        /// Pair each call with an earlier AddBusyWait. The count is not clamped at zero.
        /// </summary>
        public void RemoveBusyWait()
        {
            _busyWaitCount--;
            NotifyPropertyChanged("IsBusy");
        }

        public void ResetBusyWait()
        {
            _busyWaitCount = 0;
            NotifyPropertyChanged("IsBusy");
        }

    }

    #endregion "Busy Wait Functionality"
}
