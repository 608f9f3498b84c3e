/*
 * Tests LoadFileService.ReadingUserFiles against the data files kept with the tests, checking the
 * three views the chart page builds from one reading: chart points, table rows and column
 * configuration. Each test starts a new service and passes a list made by TestFiles.List with the
 * temperature scale letter. The later tests also combine the results in ReadInFilesDTO. They cover
 * duplicates, files holding several devices and unreadable input. WriteOneDevice and
 * TestFiles.Write make edited copies in the temporary folder, so the shared data files are never
 * changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Insight.ArcReachHeaterData.UI.Common.Constants;
using Insight.ArcReachHeaterData.UI.Common.Helpers;
using Insight.ArcReachHeaterData.UI.DTOs;
using Newtonsoft.Json;
using Xunit;

namespace Insight.ArcReachHeaterData.UI.Tests
{
    /// <summary>
    /// Opening and merging data files, as the chart page reads them.
    /// </summary>
    public class LoadFileServiceTests
    {
        [Fact]
        public async Task OpenFileGivesChartPointsRowsColumnsAndPreheatLines()
        {
            var file = (await new LoadFileService().ReadingUserFiles(TestFiles.List(TestFiles.Path("OneDevice.mlrdat")), "C")).Single();
            var start = file.HeatCycleStartTime.Value;

            // Readings at start time plus offset; -300 is below the leadoff temperature and
            // leaves a gap, and a last empty point closes each line.
            var tc02 = file.ChartTemperatureData.Where(f => f.SensorName == "TC02").ToList();
            // The null at 30 s matches the empty TC02 cell in table row 1 below, so both views
            // treat the reading the same way.
            Assert.Equal(new int?[] { 21, null, 190, null }, tc02.Select(f => f.ReadingValue));
            // The closing point comes one second after the last reading, at 61 s.
            Assert.Equal(new[] { 0d, 30, 60, 61 }, tc02.Select(f => (f.ReadingTime - start).TotalSeconds));

            Assert.Equal(3, file.TemperatureData.Count);
            Assert.Equal(100, file.TemperatureData[1].TC01);
            Assert.Null(file.TemperatureData[1].TC02);

            // The first column, with an empty name, is the time column; its label starts with
            // "Time (".
            Assert.Equal(new[] { "", "TC01", "TC02", "Preheat Max", "Preheat Min" }, file.DynamicColumnConfig.Columns.Select(f => f.Name));
            Assert.StartsWith("Time (", file.DynamicColumnConfig.Columns[0].Label);
            Assert.Equal(new int?[] { 250, 250 }, file.PreheatTemperatureData.Where(f => f.SensorName == "Preheat Max" && f.ReadingValue != null).Select(f => f.ReadingValue));
            Assert.Equal(150, file.PreheatTemperatureData.First(f => f.SensorName == "Preheat Min").ReadingValue);

            // The same file read in Fahrenheit: 21 C gives 69.8, shown as 70; 190 C gives 374; 100
            // C gives 212.
            var inF = (await new LoadFileService().ReadingUserFiles(TestFiles.List(TestFiles.Path("OneDevice.mlrdat")), "F")).Single();
            Assert.Equal(new int?[] { 70, null, 374, null }, inF.ChartTemperatureData.Where(f => f.SensorName == "TC02").Select(f => f.ReadingValue));
            Assert.Equal(212, inF.TemperatureData[1].TC01);
            // The preheat limits are converted as well as the readings: 250 C gives 482 F.
            Assert.Equal(482, inF.PreheatMaximumTemp);
            Assert.Equal(482, inF.PreheatTemperatureData.First().ReadingValue);
        }

        [Fact]
        public async Task DeviceRecordingInFahrenheitGivesTheSameValuesInChartPointsAndTableRows()
        {
            // Data is a JSON string nested in the file, so its quotes appear escaped; only the
            // unit of the Temp entry changes from C to F.
            var path = TestFiles.Write(File.ReadAllText(TestFiles.Path("OneDevice.mlrdat")).Replace("Temp\\\",\\\"Unit\\\":\\\"C", "Temp\\\",\\\"Unit\\\":\\\"F"));
            // Read in C, 20, 100 and 180 F become -6.67, 37.8 and 82.2, shown as -7, 38 and 82.
            // Read in F, they stay unchanged.
            foreach (var (scale, expected) in new[] { ("C", new int?[] { -7, 38, 82 }), ("F", new int?[] { 20, 100, 180 }) })
            {
                var file = (await new LoadFileService().ReadingUserFiles(TestFiles.List(path), scale)).Single();
                Assert.Equal(expected, file.ChartTemperatureData.Where(f => f.SensorName == "TC01" && f.ReadingValue != null).Select(f => f.ReadingValue));
                Assert.Equal(expected, file.TemperatureData.Select(f => f.TC01));
            }
        }

        [Fact]
        public async Task MergedDevicesTakeTheSecondSensorRangeAndJoinOnReadingTime()
        {
            var files = await new LoadFileService().ReadingUserFiles(TestFiles.List(TestFiles.Path("OneDevice.mlrdat"), TestFiles.Path("SecondDevice.mlrdat")), "C");

            var second = files.Single(f => f.DeviceSerial == "AR100002");
            Assert.Equal(new[] { "TC07", "TC08" }, second.DynamicColumnConfig.Columns.Where(f => f.Name.StartsWith("TC")).Select(f => f.Name));
            // Every column of a device names the device's first column as its parent.
            Assert.All(second.DynamicColumnConfig.Columns.Where(f => f.Name != ""), f => Assert.Equal(7, f.ParentId));
            // The reading 30 s into the second device's heat cycle.
            Assert.Equal(110, second.ChartTemperatureData.First(f => f.SensorName == "TC07" && f.Interval == 30).ReadingValue);

            var readIn = new ReadInFilesDTO { FilesReadIn = files };
            // Each serial is given a six-sensor range, even though each file has only two sensor
            // columns.
            Assert.Equal("AR100001(TC01-TC06), AR100002(TC07-TC12)", readIn.DeviceSerial);
            // The combined minimum is the lowest of the devices' minimums.
            second.PreheatMinimumTemp = 100;
            Assert.Equal(100, readIn.PreheatMinimumTemp);
            var rows = readIn.TemperatureData;
            // Readings of both devices at the same time share one row, so there are three rows,
            // not six.
            Assert.Equal(3, rows.Count);
            Assert.Equal(100, rows[1].TC01);
            Assert.Equal(110, rows[1].TC07);
            // A label that holds another column's label does not hide that column.
            files[0].DynamicColumnConfig.Columns.Single(f => f.Name == "TC01").CustomLabel = "near TC07";
            // The columns of the first device come first, then those of the second; the filter
            // leaves out the time column.
            Assert.Equal(new[] { "TC01", "TC02", "Preheat Max", "Preheat Min", "TC07", "TC08" }, readIn.DynamicColumnConfig.Columns.Where(f => f.Name != "").Select(f => f.Name));
        }

        [Fact]
        public async Task ReadingRulesForDuplicatesMergedFilesAndUnreadableFiles()
        {
            var service = new LoadFileService();
            var path = TestFiles.Path("OneDevice.mlrdat");

            // The same heat cycle twice: the copy is dropped and the first is marked.
            var twice = await service.ReadingUserFiles(TestFiles.List(path, path), "C");
            // Single proves that only one file is left after the copy is dropped.
            Assert.Equal(FileVerificationStates.Duplicate, twice.Single().Status);
            var withOther = await service.ReadingUserFiles(TestFiles.List(path, path, TestFiles.Path("SecondDevice.mlrdat")), "C");
            Assert.Equal(new[] { "AR100001", "AR100002" }, withOther.Select(f => f.DeviceSerial));
            // The order of the files is kept, and the copy is still dropped when another device
            // follows it.
            Assert.Equal(FileVerificationStates.Duplicate, withOther[0].Status);

            // A merged file holds an array of devices.
            var merged = TestFiles.Write("[" + File.ReadAllText(path) + "," + File.ReadAllText(TestFiles.Path("SecondDevice.mlrdat")) + "]");
            var devices = await service.ReadingUserFiles(TestFiles.List(merged), "C");
            Assert.Equal(new[] { "AR100001", "AR100002" }, devices.Select(f => f.DeviceSerial));
            Assert.All(devices, f => Assert.True(f.IsMergedFile));

            // A file or a device that cannot be read fails the load instead of being left out.
            await Assert.ThrowsAnyAsync<Exception>(() => service.ReadingUserFiles(TestFiles.List(path, TestFiles.Write("not a data file")), "C"));
            // The second device's Data is not a JSON list of records, so reading that device
            // fails.
            var badDevice = TestFiles.Write("[" + File.ReadAllText(path) + ",{\"Data\":\"not data\"}]");
            await Assert.ThrowsAnyAsync<Exception>(() => service.ReadingUserFiles(TestFiles.List(badDevice), "C"));

            // A file without a trace, or whose trace has no rows, is read for the page to report.
            var noTrace = await service.ReadingUserFiles(TestFiles.List(WriteOneDevice(data => data.RemoveAt(1))), "C");
            // The record at index 1 holds the trace, as the edit below shows; without it no chart
            // points are made.
            Assert.Empty(noTrace.Single().ChartTemperatureData);
            // Clearing TabularDataPeriod removes every row of the trace but keeps the trace record
            // itself.
            var noRows = await service.ReadingUserFiles(TestFiles.List(WriteOneDevice(data => data[1].Body.TraceDataBody_v1.TraceData[0].TabularDataPeriod.Value.Clear())), "C");
            Assert.Empty(noRows.Single().TemperatureData);
        }

        /// <summary>
        /// Writes OneDevice.mlrdat with its data records edited.
        /// </summary>
        private static string WriteOneDevice(Action<List<DeviceDataDTO>> edit)
        {
            // The records sit in Data as a JSON string inside the device JSON, so they are parsed
            // in a second step and serialized again before the file is written.
            var device = JsonConvert.DeserializeObject<DeviceDTO>(File.ReadAllText(TestFiles.Path("OneDevice.mlrdat")));
            var data = JsonConvert.DeserializeObject<List<DeviceDataDTO>>(device.Data);
            edit(data);
            device.Data = JsonConvert.SerializeObject(data);
            return TestFiles.Write(JsonConvert.SerializeObject(device));
        }
    }
}
