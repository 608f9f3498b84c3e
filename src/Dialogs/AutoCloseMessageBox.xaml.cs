using System;
using System.Windows;
using System.Windows.Threading;

namespace Insight.ArcReachHeaterData.UI.Dialogs
{
    /// <summary>
    /// A message window that closes itself after the given time. Its DataContext is an
    /// AutoCloseMessageBoxViewModel.
    /// </summary>
    public partial class AutoCloseMessageBox : Window
    {
        public AutoCloseMessageBox(int milliseconds)
        {
            InitializeComponent();

            // The time runs from creation; the caller shows the window straight away.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                Close();
            };
            timer.Start();
        }
    }
}
