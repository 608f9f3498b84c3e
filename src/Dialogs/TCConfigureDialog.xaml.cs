/*
 * Code-behind for a modal window whose OK button only reports acceptance to whoever opened it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Insight.ArcReachHeaterData.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for TCConfigureDialog.xaml
    /// </summary>
    public partial class TCConfigureDialog : Window
    {
        public TCConfigureDialog()
        {            
            InitializeComponent();
        }
        
        public void InitializeControls()
        {

        }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {            
            // Setting DialogResult closes the window, and ShowDialog then returns true.
            this.DialogResult = true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }
    }
}
