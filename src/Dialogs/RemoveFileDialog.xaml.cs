/*
 * Code-behind for a modal window whose OK button reports acceptance to the caller, with no data of
 * its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Insight.ArcReachHeaterData.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for RemoveFileDialog.xaml
    /// </summary>
    public partial class RemoveFileDialog : Window
    {
        public RemoveFileDialog()
        {            
            InitializeComponent();
        }
        
        public void InitializeControls()
        {

        }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {            
            // Setting DialogResult closes the window and makes ShowDialog return true to the
            // caller.
            this.DialogResult = true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }
    }
}
