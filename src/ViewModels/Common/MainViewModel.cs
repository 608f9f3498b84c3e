/*
 * Switches the main window among three pages (temperature chart, joint setup and settings), each
 * backed by a view model taken from the application's "viewModelLocator" resource. Setting any
 * DisplayPage property invokes OnNavigateToPage with a Pages value as the sender. NavigateToPage
 * then unloads the page now shown, loads the requested one, and only afterwards raises change
 * notifications for all three flags. The three private flags are the shared state, and once a
 * navigation finishes at most one of them is true.
 */
using System;
using DevExpress.Mvvm;
using Insight.ArcReachHeaterData.UI.ViewModels.Base;

namespace Insight.ArcReachHeaterData.UI.ViewModels.Common
{
    public class MainViewModel : BaseViewModel
    {
        #region Events

        /// <summary>
        /// A public delegate field rather than an event, so outside code can also invoke or replace
        /// it; the DisplayPage setters call it with the target Pages value boxed into sender and
        /// null event arguments.
        /// </summary>
        public EventHandler OnNavigateToPage;

        #endregion Events

        #region Fields

        bool _displayPageTemperatureChart = false;
        bool _displayPageJointSetup = false;
        bool _displayPageSettings = false;
        bool _isAppMaximized = true;

        #endregion Fields

        #region Constructors

        public MainViewModel()
        {
            // Removing before adding leaves exactly one NavigateToPage subscription from this
            // constructor.
            OnNavigateToPage -= NavigateToPage;
            OnNavigateToPage += NavigateToPage;
        }

        #endregion Constructors

        #region Public_Properties
        public bool DisplayPageTemperatureChart
        {
            get
            {
                return _displayPageTemperatureChart;
            }
            // The assigned value is ignored: setting true or false both request navigation to this
            // page, and the getter changes only after NavigateToPage finishes.
            set
            {
                OnNavigateToPage?.Invoke(Pages.TemperatureChart, null);
            }
        }

        public bool DisplayPageJointSetup
        {
            get
            {
                return _displayPageJointSetup;
            }
            // Same as the setter above: any assignment navigates to joint setup.
            set
            {
                OnNavigateToPage?.Invoke(Pages.JointSetup, null);
            }
        }

        public bool DisplayPageSettings
        {
            get
            {
                return _displayPageSettings;
            }
            set
            {
                OnNavigateToPage?.Invoke(Pages.Settings, null);
            }
        }

        public bool IsAppMaximized
        {
            get
            {
                return _isAppMaximized;
            }

            set
            {
                _isAppMaximized = value;
                NotifyPropertyChanged("IsAppMaximized");
            }
        }
        #endregion Public_Properties

        /// <summary>
        /// Forwards a settings refresh to the temperature chart view model, but only while that
        /// page is the one displayed.
        /// </summary>
        public void UpdateAppSettings()
        {
            if (DisplayPageTemperatureChart)
            {
                ((Common.ViewModelLocator)System.Windows.Application.Current.Resources["viewModelLocator"]).TemperatureChartViewModel.UpdateAppSettings();
            }
        }

        #region Methods
        /// <summary>
        /// An async void handler, so a setter returns before the unload and load have finished.
        /// </summary>
        private async void NavigateToPage(object sender, EventArgs e)
        {
            // sender must be a boxed Pages value; any other object makes this cast throw.
            Pages page = (Pages)sender;

            var vmLocator = (Common.ViewModelLocator)System.Windows.Application.Current.Resources["viewModelLocator"];

            // The page being left is unloaded while its flag is still true, before all flags are
            // cleared.
            if (_displayPageJointSetup == true) await vmLocator.JointSetupViewModel.OnUnloaded();
            if (_displayPageTemperatureChart == true) await vmLocator.TemperatureChartViewModel.OnUnloaded();
            if (_displayPageSettings == true) await vmLocator.SettingsViewModel.OnUnloaded();

            _displayPageTemperatureChart = false;
            _displayPageJointSetup = false;
            _displayPageSettings = false;


            // Each flag is set only after that page's OnLoaded completes; a value outside these
            // cases leaves every flag false, so no page shows.
            switch (page)
            {
                case Pages.JointSetup:
                    await vmLocator.JointSetupViewModel.OnLoaded();
                    _displayPageJointSetup = true;
                    break;
                case Pages.TemperatureChart:
                    await vmLocator.TemperatureChartViewModel.OnLoaded();
                    _displayPageTemperatureChart = true;
                    break;
                case Pages.Settings:
                    await vmLocator.SettingsViewModel.OnLoaded();
                    _displayPageSettings = true;
                    break;
                default:
                    break;
            }

            // All three are raised because one navigation can clear one flag and set another.
            NotifyPropertyChanged("DisplayPageTemperatureChart");
            NotifyPropertyChanged("DisplayPageJointSetup");
            NotifyPropertyChanged("DisplayPageSettings");
        }
        #endregion Methods

        #region Private_Enums

        private enum Pages
        {
            TemperatureChart,
            JointSetup,
            Settings
        }

        #endregion
    }
}
