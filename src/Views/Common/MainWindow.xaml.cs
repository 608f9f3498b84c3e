using System.ComponentModel;
using System.Windows;
using Insight.ArcReachHeaterData.UI.ViewModels.Common;
using AppContext = Insight.ArcReachHeaterData.UI.Common.AppContext;

namespace Insight.ArcReachHeaterData.UI.Views.Common
{
    /// <summary>
    /// The program's window: a navigation bar over the three pages, and the message boxes that
    /// AppContext shows for the view models.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private MainViewModel ViewModel
        {
            get { return (MainViewModel)DataContext; }
        }

        #region Window events

        /// <summary>
        /// AppContext needs the loaded window; it then opens the start page.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AppContext.Initialize(this);
        }

        /// <summary>
        /// Lets the chart page record itself as the start page, then stores the user's settings for
        /// the next start.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ViewModel.UpdateAppSettings();
            AppContext.Settings.Save();
        }

        #endregion

        #region Navigation

        // Any write to a DisplayPage* property navigates, so each button writes only its own
        // page's flag, and not when that page is already shown (which would reload it).

        private void TemperatureChartButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.DisplayPageTemperatureChart) ViewModel.DisplayPageTemperatureChart = true;
        }

        private void JointSetupButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.DisplayPageJointSetup) ViewModel.DisplayPageJointSetup = true;
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.DisplayPageSettings) ViewModel.DisplayPageSettings = true;
        }

        #endregion

        #region Message boxes

        // View models call these from worker threads: each box runs on the window's thread and
        // is owned by the window.

        public void ShowErrorMessageBox(string message, string caption)
        {
            Dispatcher.Invoke(() => MessageBox.Show(this, message, caption, MessageBoxButton.OK, MessageBoxImage.Error));
        }

        public void ShowMessageBox(string message, string caption)
        {
            Dispatcher.Invoke(() => MessageBox.Show(this, message, caption));
        }

        /// <summary>
        /// True when the user answers Yes.
        /// </summary>
        public bool ShowConfirmationBox(string message, string caption)
        {
            return Dispatcher.Invoke(() => MessageBox.Show(this, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
        }

        #endregion
    }
}
