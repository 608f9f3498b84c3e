using System.Windows;
using log4net.Config;

namespace Insight.ArcReachHeaterData.UI
{
    /// <summary>
    /// The program's entry point; App.xaml opens the main window and holds the shared resources.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Loads the log4net section of App.config before anything runs, so ApplicationLogger
        /// writes to the rolling log file.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            XmlConfigurator.Configure();
            base.OnStartup(e);
        }
    }
}
