/*
 * Opens the settings page on the stored AppContext.Settings, edits three of its fields and checks
 * that CancelCommand brings back the stored values. The seeded settings are reset in finally
 * because AppContext.Settings is shared by all tests.
 */
using System.Linq;
using System.Threading.Tasks;
using Insight.ArcReachHeaterData.UI.ViewModels.Settings;
using Xunit;
using AppContext = Insight.ArcReachHeaterData.UI.Common.AppContext;

namespace Insight.ArcReachHeaterData.UI.Tests
{
    /// <summary>
    /// The settings page shows the stored settings and puts edits back on Cancel.
    /// </summary>
    public class SettingsViewModelTests
    {
        [Fact]
        public async Task SettingsPageShowsStoredSettingsAndCancelPutsEditsBack()
        {
            AppContext.Settings.JointIdentifier2 = "Line";
            AppContext.Settings.CanMergeTemperatureFiles = true;
            try
            {
                var viewModel = new SettingsViewModel();
                await viewModel.OnLoaded();

                Assert.Equal(new[] { "C", "F" }, viewModel.TemperatureScales.Select(f => f.Code));
                // C is the stored scale, which the other tests set back after changing it.
                Assert.Equal("C", viewModel.TemperatureScale);
                Assert.False(string.IsNullOrWhiteSpace(viewModel.JointIdentifier1));
                Assert.Equal("Line", viewModel.JointIdentifier2);
                Assert.True(viewModel.CanMergeTemperatureFiles);
                // Loading the page records it as the page to start on.
                Assert.Equal("SettingPage", AppContext.Settings.PageToStartOn);

                viewModel.TemperatureScale = "F";
                viewModel.JointIdentifier2 = "Other";
                viewModel.CanMergeTemperatureFiles = false;
                // Cancel fills the fields again from the stored settings.
                viewModel.CancelCommand.Execute(null);

                Assert.Equal("C", viewModel.TemperatureScale);
                Assert.Equal("Line", viewModel.JointIdentifier2);
                Assert.True(viewModel.CanMergeTemperatureFiles);
            }
            finally
            {
                AppContext.Settings.JointIdentifier2 = "";
                AppContext.Settings.CanMergeTemperatureFiles = false;
            }
        }
    }
}
