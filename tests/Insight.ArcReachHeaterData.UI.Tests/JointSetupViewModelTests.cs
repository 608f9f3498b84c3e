/*
 * Drives the joint setup page through OnLoaded with a setup file named in
 * AppContext.StartupFileName, then through later visits. Both tests change the shared static
 * AppContext.Settings and set the temperature scale back in finally, since other tests read the
 * same settings. The first load converts the file's Celsius values into the scale then in force,
 * and a later load converts the shown values again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Insight.ArcReachHeaterData.UI.DTOs;
using Insight.ArcReachHeaterData.UI.ViewModels.JointSetup;
using Newtonsoft.Json;
using Xunit;
using AppContext = Insight.ArcReachHeaterData.UI.Common.AppContext;

namespace Insight.ArcReachHeaterData.UI.Tests
{
    /// <summary>
    /// The joint setup page opened with a .mlrset setup file given at start.
    /// </summary>
    public class JointSetupViewModelTests
    {
        [Fact]
        public async Task StartupSetupFileFillsFieldsInSettingsScaleAndLaterVisitConvertsThem()
        {
            AppContext.Settings.TemperatureScale = "F";
            var viewModel = new JointSetupViewModel();
            AppContext.StartupFileName = TestFiles.Path("Setup.mlrset");
            try
            {
                await viewModel.OnLoaded();

                // OnLoaded clears the name once the file is read, so the second OnLoaded below
                // converts the shown values instead of reloading the file.
                Assert.Equal("", AppContext.StartupFileName);
                Assert.Equal("Setup.mlrset", viewModel.FileName);
                Assert.Equal("Weld", viewModel.JointIdentifierLabel1);
                Assert.Equal("W-12", viewModel.JointIdentifier1);
                Assert.Equal("Tech B", viewModel.Technician);
                // The file holds 150, 200 and 250 °C; ×9/5 + 32 gives 302, 392 and 482 °F.
                Assert.Equal(new int?[] { 302, 392, 482 }, new[] { viewModel.PreheatMinimumTemp, viewModel.PreheatSetPoint, viewModel.PreheatMaximumTemp });
                // All bakeout values of the file (in °C) are zero: 0 °C is not taken for 32 °F.
                Assert.False(viewModel.IsBakeoutEnabled);
                Assert.Equal("JointSetup", AppContext.Settings.PageToStartOn);

                AppContext.Settings.TemperatureScale = "C";
                await viewModel.OnLoaded();
                // With the scale back to C, the next load converts 302, 392 and 482 °F back to
                // 150, 200 and 250.
                Assert.Equal(new int?[] { 150, 200, 250 }, new[] { viewModel.PreheatMinimumTemp, viewModel.PreheatSetPoint, viewModel.PreheatMaximumTemp });
                Assert.Equal("C", viewModel.TemperatureScale);

                // A required maximum does not make the minimum required.
                AppContext.Settings.IsMaximumPreheatTempRequired = true;
                viewModel.PreheatMinimumTemp = null;
                // IsValid is private and is called through reflection.
                Assert.True((bool)typeof(JointSetupViewModel).GetMethod("IsValid", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(viewModel, null));
            }
            finally
            {
                // Restores the shared settings even when an assertion fails.
                AppContext.Settings.TemperatureScale = "C";
                AppContext.Settings.IsMaximumPreheatTempRequired = false;
            }
        }

        [Fact]
        public async Task SetupFileWithBakeoutFillsItsValuesAndHoldTimeParts()
        {
            // Data of a setup file is itself a JSON string of device data, so it is read, edited
            // and serialized back into the DTO.
            var setup = JsonConvert.DeserializeObject<DeviceDTO>(File.ReadAllText(TestFiles.Path("Setup.mlrset")));
            var data = JsonConvert.DeserializeObject<List<DeviceDataDTO>>(setup.Data);
            var body = data.Single().Body.HeatCycleConfigurationBody_v2;
            body.Bakeout_SoakTemp.Value = 100;
            // 1830 minutes is 30 hours and 30 minutes.
            body.Bakeout_SoakTime.Value = 1830;
            body.CommandTempMax = null;
            body.Bakeout_EndTemp.Value = 50;
            body.Bakeout_RampDownRate.Value = 10;
            setup.Data = JsonConvert.SerializeObject(data);

            AppContext.Settings.TemperatureScale = "F";
            var viewModel = new JointSetupViewModel();
            // The edited setup is written to a new .mlrset file, and its path becomes the startup
            // file.
            AppContext.StartupFileName = TestFiles.Write(JsonConvert.SerializeObject(setup), ".mlrset");
            try
            {
                await viewModel.OnLoaded();
            }
            finally
            {
                // The scale is set back to C before the assertions; the shown values stay in °F
                // until the next OnLoaded.
                AppContext.Settings.TemperatureScale = "C";
            }

            Assert.True(viewModel.IsBakeoutEnabled);
            // 100 °C gives 212 °F and 50 °C gives 122 °F.
            Assert.Equal(212, viewModel.HoldTemperature);
            Assert.Equal(122, viewModel.EndTemperature);
            // A rate converts without the 32 degree offset.
            Assert.Equal(18, viewModel.RampDownRate);
            // Hours past a day stay hours.
            Assert.Equal(30, viewModel.HoldTimeHR);
            Assert.Equal(30, viewModel.HoldTimeMM);
            // A limit missing from the file stays empty.
            Assert.Null(viewModel.PreheatMaximumTemp);
            Assert.Equal(392, viewModel.PreheatSetPoint);

            // A later visit with the scale set back converts the bakeout values too.
            await viewModel.OnLoaded();
            // 212, 122 and 18 in °F convert back to 100, 50 and 10 in °C.
            Assert.Equal(new int?[] { 100, 50, 10 }, new[] { viewModel.HoldTemperature, viewModel.EndTemperature, viewModel.RampDownRate });

            // Switching bakeout off empties its values.
            viewModel.IsBakeoutEnabled = false;
            Assert.Null(viewModel.HoldTemperature);
            Assert.Null(viewModel.HoldTimeHR);
            Assert.Null(viewModel.HoldTime);
        }
    }
}
