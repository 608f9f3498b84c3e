using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Insight.ArcReachHeaterData.UI.ViewModels.JointSetup;

namespace Insight.ArcReachHeaterData.UI.Views.JointSetup
{
    /// <summary>
    /// The joint setup page; its view model comes from the application's view model locator.
    /// Saving runs the input rules of the form first, so the commands see only checked input.
    /// </summary>
    public partial class JointSetupView : UserControl
    {
        #region "Constructors"
        public JointSetupView()
        {
            InitializeComponent();
        }
        #endregion "Constructors"

        #region "Event handlers"
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsFormValid())
            {
                ICommand command = ((JointSetupViewModel)DataContext).SaveCommand;
                command.Execute(null);
            }
        }

        private void SaveNFCTagButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsFormValid())
            {
                ICommand command = ((JointSetupViewModel)DataContext).SaveNFCTagCommand;
                command.Execute(null);
            }
        }
        #endregion "Event handlers"

        #region "Helpers"
        /// <summary>
        /// Runs Validator over each visible part of the form, marking every failing field. Collapsed
        /// parts (identifiers 2 and 3 without a label) are left out, because Validator walks
        /// collapsed elements too and would fail on a hidden required identifier.
        /// </summary>
        private bool IsFormValid()
        {
            bool valid = true;
            foreach (UIElement child in FormGrid.Children)
            {
                if (child.Visibility == Visibility.Visible && !Validator.IsValid(child))
                {
                    valid = false;
                }
            }
            return valid;
        }
        #endregion "Helpers"
    }
}
