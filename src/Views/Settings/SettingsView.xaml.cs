using System.Windows.Controls;

namespace Insight.ArcReachHeaterData.UI.Views.Settings
{
    /// <summary>
    /// The settings page; its view model comes from the application's view model locator.
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
