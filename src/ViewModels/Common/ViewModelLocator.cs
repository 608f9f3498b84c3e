using Insight.ArcReachHeaterData.UI.ViewModels.JointSetup;
using Insight.ArcReachHeaterData.UI.ViewModels.Settings;
using Insight.ArcReachHeaterData.UI.ViewModels.TemperatureData;

namespace Insight.ArcReachHeaterData.UI.ViewModels.Common
{
    /// <summary>
    /// Holds the one instance of each page view model; App.xaml makes it the application resource
    /// "viewModelLocator", which the views and MainViewModel read.
    /// </summary>
    public class ViewModelLocator
    {
        public JointSetupViewModel JointSetupViewModel { get; } = new JointSetupViewModel();
        public TemperatureChartViewModel TemperatureChartViewModel { get; } = new TemperatureChartViewModel();
        public SettingsViewModel SettingsViewModel { get; } = new SettingsViewModel();
    }
}
