/*
 * Tests the chart page's view model without its view: the preheat-line toggle and its effect on
 * the chart bounds, the change log written when joint identifiers were edited, and the CSV text.
 * Private members (_userSelectedFiles, PopulateModifiedDataObject, GenerateCsvFile) are reached
 * through reflection, so renaming them breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Insight.ArcReachHeaterData.UI.DTOs;
using Insight.ArcReachHeaterData.UI.ViewModels.TemperatureData;
using Xunit;

namespace Insight.ArcReachHeaterData.UI.Tests
{
    /// <summary>
    /// The chart page's preheat lines and CSV export, short of the view and the save dialog.
    /// </summary>
    public class TemperatureChartViewModelTests
    {
        /// <summary>
        /// Builds a chart point with the sensor as both name and label.
        /// </summary>
        private static TemperatureDataChartViewDTO Point(string sensor, int? value)
        {
            return new TemperatureDataChartViewDTO { SensorName = sensor, SensorLabel = sensor, ReadingValue = value };
        }

        [Fact]
        public void PreheatLinesToggleWhetherTheChartBoundsTakeThemIn()
        {
            var viewModel = new TemperatureChartViewModel();
            viewModel.ChartViewTemperatureData = new ObservableCollection<TemperatureDataChartViewDTO>
            {
                Point("TC01", 100), Point("TC01", 180), Point("TC01", null), Point("Preheat Max", 250), Point("Preheat Min", 50)
            };

            // The first run shows the preheat lines, so the bounds widen to their 50 and 250.
            viewModel.ShowPreheatLinesCommand.Execute(null);
            Assert.Equal(new int?[] { 50, 250 }, new[] { viewModel.ChartTempMinimum, viewModel.ChartTempMaximum });

            viewModel.ShowPreheatLinesCommand.Execute(null);
            // The second run hides them again: the bounds come from TC01 only, 100 to 180, and its
            // null reading is left out.
            Assert.Equal(new int?[] { 100, 180 }, new[] { viewModel.ChartTempMinimum, viewModel.ChartTempMaximum });

            // Unset limits (-273.2 and 999.9 °C) are read as whole degrees and stay hidden.
            viewModel.JointIdentifier1 = "J-007";
            viewModel.PreheatMinimumTemp = -273;
            viewModel.PreheatMaximumTemp = 1000;
            // Limits at their unset values show no min/max button; one real limit, 150, is enough
            // to show it.
            Assert.False(viewModel.DisplayMinMaxButton);
            viewModel.PreheatMinimumTemp = 150;
            Assert.True(viewModel.DisplayMinMaxButton);
        }

        [Fact]
        public void SavedFileAddsEachChangedIdentifierAndKeepsTheExistingChangeLogOnce()
        {
            var file = new SelectedFilesDTO
            {
                JointIdentifierDesc1 = "Joint ID",
                JointIdentifierValue1 = "J-1",
                JointIdentifierDesc2 = "Line",
                JointIdentifierValue2 = "L-1",
                Device = new DeviceDTO { ChangeLog = "earlier" }
            };
            var viewModel = new TemperatureChartViewModel
            {
                JointIdentifierLabel1 = "Joint ID",
                JointIdentifier1 = "J-1",
                JointIdentifierLabel2 = "Line",
                JointIdentifier2 = "L-1",
                DynamicColumnConfig = new DynamicColumnConfigDTO { Columns = new List<DynamicColumnDTO>() }
            };
            // Seeds the files read in through the private field that PopulateModifiedDataObject
            // works from.
            var readIn = (ReadInFilesDTO)typeof(TemperatureChartViewModel).GetField("_userSelectedFiles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewModel);
            readIn.FilesReadIn = new List<SelectedFilesDTO> { file };
            var populate = typeof(TemperatureChartViewModel).GetMethod("PopulateModifiedDataObject", BindingFlags.NonPublic | BindingFlags.Instance);

            // Nothing edited: the change log stays as it was.
            Assert.Equal("earlier", ((List<DeviceDTO>)populate.Invoke(viewModel, null)).Single().ChangeLog);

            viewModel.JointIdentifier1 = "J-2";
            viewModel.JointIdentifier2 = "L-2";
            // Each edited identifier adds a timestamped entry with its label and old value, such
            // as ...,Joint ID,J-1; entries are joined by ':' with the earlier log once at the end.
            var changeLog = ((List<DeviceDTO>)populate.Invoke(viewModel, null)).Single().ChangeLog;
            Assert.Matches(@"^\d{4}-[^,]+,Joint ID,J-1:\d{4}-[^,]+,Line,L-1:earlier$", changeLog);
        }

        [Fact]
        public void CsvExportWritesTheValuesThenTheSensorColumnsWithTheirLabels()
        {
            var viewModel = new TemperatureChartViewModel
            {
                JointIdentifierLabel1 = "Joint ID",
                JointIdentifier1 = "007",
                Technician = "Tech \"A\"",
                UserNotes = null,
                DynamicColumnConfig = new DynamicColumnConfigDTO
                {
                    Columns = new List<DynamicColumnDTO>
                    {
                        new DynamicColumnDTO { CustomLabel = "Time (UTC)" },
                        new DynamicColumnDTO { Name = "TC02", Index = 2 },
                        new DynamicColumnDTO { Name = "TC01", Index = 1, CustomLabel = "Inlet" }
                    }
                },
                DataViewTemperatureData = new ObservableCollection<TemperatureDataDataViewDTO>
                {
                    new TemperatureDataDataViewDTO { ReadingTime = new DateTime(2024, 5, 1, 10, 0, 30), TC01 = 100, TC03 = 5 }
                }
            };

            // GenerateCsvFile returns the whole file as one string.
            var csv = (string)typeof(TemperatureChartViewModel).GetMethod("GenerateCsvFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(viewModel, null);
            var lines = csv.Split(Environment.NewLine);

            // A joint identifier stays text in a spreadsheet, so its leading zeros stay.
            Assert.Equal("\"Joint ID\",\"=\"\"007\"\"\"", lines[0]);
            // Each value is quoted, and a quote inside it is doubled: Tech "A" becomes "Tech
            // ""A""".
            Assert.Equal("\"Technician\",\"Tech \"\"A\"\"\"", lines[1]);
            // Null notes leave an empty value after the label.
            Assert.Contains("\"Notes\",", lines);
            // An empty line separates the identifier block from the table.
            var header = Array.IndexOf(lines, "");
            // Sensor columns in TC order, whatever their order in the config.
            Assert.Equal("\"Time (UTC)\",\"TC01 Inlet (°C)\",\"TC02 (°C)\"", lines[header + 1]);
            // The reading time is written with DateTime's default text; TC02 has no reading and
            // gives an empty value, and TC03 has no column, so its 5 is not written.
            Assert.Equal("\"" + new DateTime(2024, 5, 1, 10, 0, 30) + "\",\"100\",\"\"", lines[header + 2]);
        }
    }
}
