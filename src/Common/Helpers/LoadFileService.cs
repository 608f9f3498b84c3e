/*
 * Loads the heater trace files the user picked, parses each JSON device record into a
 * SelectedFilesDTO and prepares it for display. ReadingUserFiles drives the flow. ReadInFiles
 * reads and parses every file on worker tasks, copies the start-heat-cycle settings and the trace
 * body onto each entry, converts its start time to local time and drops one duplicate. Each entry
 * then gets a column layout, either stored with it or built by CreateDisplayColumns.
 * LoadTemperatureData turns the entry's raw rows into chart points, table rows and preheat limit
 * points. Column numbers are kept per device serial, so entries from one device share column
 * indexes.
 */
using DevExpress.Mvvm;
using Insight.ArcReachHeaterData.UI;
using Insight.ArcReachHeaterData.UI.Common.Helpers;
using Insight.ArcReachHeaterData.UI.DTOs;
using Insight.ArcReachHeaterData.UI.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using TimeZoneNames;
using System.Windows;
using System.Windows.Documents;

namespace Insight.ArcReachHeaterData.UI.Common.Helpers
{
    /// <summary>
    /// Holds no fields. All state lives in locals and in the entries it returns, apart from the
    /// last-used folder it writes to the application settings.
    /// </summary>
    public class LoadFileService
    {
        /// <summary>
        /// Entries are handled in the order ReadInFiles returns them. The first entry carrying a
        /// serial fixes the column index for every later entry with that serial.
        /// </summary>
        public async Task<List<SelectedFilesDTO>> ReadingUserFiles(List<UserFileListDTO> filePaths, string temperatureScale)
        {
            var files = await ReadInFiles(filePaths, temperatureScale);
            // Maps each device serial to the first column number its sensors use. TryGetValue with
            // a null serial throws ArgumentNullException.
            var deviceFirstDataIndex = new Dictionary<string, int>();

            var index = 0;
            // totalColumns is the start column for a serial not seen yet. It is 1 for the first
            // one and becomes 7 once any entry has been processed.
            int totalColumns = 1;
            int columnIndex = 1;

            foreach (var file in files)
            {
                var serial = file.DeviceSerial;
                var columnDefs = file.TraceData?.TraceData?.FirstOrDefault()?.TabularDataPeriod.ColumnDefs;

                // Example: serials A, A, B give column 1 to both A entries and column 7 to B. A
                // further new serial C would also get 7, since the value stays 7.
                if (deviceFirstDataIndex.TryGetValue(file.DeviceSerial, out index))
                {
                    columnIndex = index;
                }
                else
                {
                    deviceFirstDataIndex.Add(file.DeviceSerial, totalColumns);
                    columnIndex = totalColumns;
                }

                DynamicColumnConfigDTO dynamicColumnConfig = null;
                // A layout stored in the device JSON is reused as it is. Otherwise one is built
                // from the trace column definitions, starting at columnIndex.
                if (file.DynamicColumnConfig != null)
                {
                    dynamicColumnConfig = file.DynamicColumnConfig;
                }
                else
                {
                    // columnDefs is null when the entry has no trace period. CreateDisplayColumns
                    // then yields only the time column.
                    dynamicColumnConfig = await CreateDisplayColumns(file.HeatCycleStartTime, columnIndex, columnDefs, temperatureScale);
                }

                totalColumns = 7;
                // HeatCycleStartTime is set for every entry in ReadInFiles, so .Value holds here.
                // The preheat limits are already in the display scale.
                var temperatureData = await LoadTemperatureData(file.TraceData, file.HeatCycleStartTime.Value, columnIndex, dynamicColumnConfig, file.PreheatMaximumTemp, file.PreheatMinimumTemp, temperatureScale, serial);

                file.ChartTemperatureData = temperatureData.ChartTemperaturesData;
                file.TemperatureData = temperatureData.DataViewTemperatureData;
                file.PreheatTemperatureData = temperatureData.PreheatValues;

                // Preheat points only carry the names "Preheat Max" and "Preheat Min", so at most
                // two columns are added, both placed at the device's first column index.
                if (temperatureData.PreheatValues.Count() > 0)
                {
                    foreach (var d in temperatureData.PreheatValues.Select(f => f.SensorName).Distinct())
                    {
                        // These columns are added even when the layout came from the file, and
                        // into the same list object the entry keeps.
                        dynamicColumnConfig.Columns.Add(new DynamicColumnDTO
                        {
                            DataField = d,
                            Width = 100,
                            Converter = "DecimalToStringConverter",
                            ParentId = columnIndex,
                            Index = columnIndex,
                            Name = d,
                            CustomLabel = string.Empty,
                            TemperatureScale = temperatureScale,
                            IsSensorSelected = true
                        });
                    }
                }

                file.DynamicColumnConfig = dynamicColumnConfig;
                // The limit points are also appended after the thermocouple points in the chart
                // series list, while PreheatTemperatureData keeps the list itself.
                file.ChartTemperatureData.AddRange(temperatureData.PreheatValues);
            }
            return files;
        }

        private async Task<List<SelectedFilesDTO>> ReadInFiles(List<UserFileListDTO> filePaths, string temperatureScale)
        {
            List<SelectedFilesDTO> files = new List<SelectedFilesDTO>();

            foreach (var f in filePaths)
            {
                var dir = Path.GetDirectoryName(f.FileName);
                var name = Path.GetFileName(f.FileName);

                // After the loop the setting holds the folder of the last path in the list.
                AppContext.Settings.LastSetupFilePath = dir;
                // Each file is awaited before the next, so the worker tasks add to the shared list
                // one at a time and in path order.
                await ReadInAppendedFile(files, f);
            }
            foreach (var file in files)
            {
                DeviceTraceDataBodyDTO dataDto = null;
                DeviceStartHeatCycleBodyDTO bodyDtov1 = null;
                DeviceStartHeatCycleBodyDTOv2 bodyDtov2 = null;

                // The first data entry supplies the serial, the process and the start time. First
                // throws if the entry holds no data entries.
                var fileData = file.DeviceData.First();

                // Every data entry is scanned. When several carry the same kind of body, the last
                // one wins.
                foreach (var data in file.DeviceData)
                {
                    if (data.Body?.TraceDataBody_v1 != null)
                    {
                        dataDto = data.Body?.TraceDataBody_v1;
                    }
                    if (data.Body?.StartHeatCycleBody_v1 != null)
                    {
                        bodyDtov1 = data.Body?.StartHeatCycleBody_v1;
                    }

                    if (data.Body?.StartHeatCycleBody_v2 != null)
                    {
                        bodyDtov2 = data.Body?.StartHeatCycleBody_v2;
                    }
                }

                // This runs before the copies below, so a non-empty Process from the first entry's
                // v2 body overrides the one set here.
                await MapFileInformation(bodyDtov1, bodyDtov2, file, temperatureScale);

                if (!string.IsNullOrEmpty(fileData.DeviceSerial))
                {
                    file.DeviceSerial = fileData.DeviceSerial;
                }
                if (!string.IsNullOrEmpty(fileData.Body.StartHeatCycleBody_v2?.Process))
                {
                    file.Process = fileData.Body.StartHeatCycleBody_v2.Process;
                }
                // Device times are read as UTC and converted to local time. This replaces the time
                // set during parsing and is the key ValidateDuplicates groups on.
                file.HeatCycleStartTime = TimeZoneInfo.ConvertTimeFromUtc(fileData.Time, TimeZoneInfo.Local);

                if (dataDto != null)
                {
                    file.TraceData = dataDto;
                }

                dataDto = null;
            }
            // Runs after the start times are local, so every entry is compared on the converted
            // time.
            await ValidateDuplicates(files);

            return files;
        }

        /// <summary>
        /// One path can yield several entries, one for each element of a JSON array. Parsing runs
        /// on a thread-pool task that the caller awaits before reading the list.
        /// </summary>
        private async Task ReadInAppendedFile(List<SelectedFilesDTO> files, UserFileListDTO fileDTO)
        {
            // The prefix puts the file name into ApplicationMessage for each error code set below.
            string errorPrefix = "File Validation: (" + fileDTO.FileName + ") ";
            // This first instance only reaches the list when the read or the outer parse fails.
            // Each device record gets its own entry.
            SelectedFilesDTO file = new SelectedFilesDTO();

            await Task.Run(() =>
            {
                try
                {
                    var devices = new List<DeviceDTO>();
                    bool isMergedFile = false;
                    string json = File.ReadAllText(fileDTO.FileName);
                    // A leading '[' marks a merged file holding an array of device records.
                    // Anything else, including JSON with whitespace before the bracket, is parsed
                    // as a single record.
                    if (json.StartsWith("["))
                    {
                        devices = JsonConvert.DeserializeObject<List<DeviceDTO>>(json);
                        isMergedFile = true;
                    }
                    else
                    {
                        // json files with only one device
                        var device = JsonConvert.DeserializeObject<DeviceDTO>(json);
                        devices.Add(device);
                    }

                    foreach (var device in devices)
                    {
                        try
                        {
                            file = new SelectedFilesDTO();
                            file.FileName = fileDTO.FileName;
                            file.Device = device;
                            file.IsMergedFile = isMergedFile;

                            // Files flagged as added count as merged even when they hold one
                            // record.
                            if (fileDTO.IsAddFile)
                            {
                                file.IsMergedFile = true;
                            }

                            file.Status = Constants.FileVerificationStates.Validated;

                            // Device.Data is itself a JSON string holding the list of data
                            // entries, so it is parsed apart from the outer record.
                            file.AddData(JsonConvert.DeserializeObject<List<DeviceDataDTO>>(file.Device.Data));
                            file.JointIdentifierBaseValue1 = device.JointIdentifierBaseValue1;
                            file.JointIdentifierBaseValue2 = device.JointIdentifierBaseValue2;
                            file.JointIdentifierBaseValue3 = device.JointIdentifierBaseValue3;

                            file.JointIdentifierBaseDesc1 = device.JointIdentifierBaseDesc1;
                            file.JointIdentifierBaseDesc2 = device.JointIdentifierBaseDesc2;
                            file.JointIdentifierBaseDesc3 = device.JointIdentifierBaseDesc3;
                            file.DynamicColumnConfig = device.DynamicColumnConfig;
                            file.Process = device.Process;
                            file.FileString = json;
                            file.DataString = file.Device.Data;
                            // Takes the first data entry's raw time. ReadInFiles later overwrites
                            // it with the local conversion.
                            file.HeatCycleStartTime = file.DeviceData.First().Time;
                            file.AddData(JsonConvert.DeserializeObject<List<DeviceDataDTO>>(file.Device.Data));

                            if (file.DeviceData == null && !file.DeviceData.Any())
                            {
                                file.Status = Constants.FileVerificationStates.CorruptFile;
                                file.UserMessage = Properties.Resources.Temperature_CorruptFileMessage;
                                file.ApplicationMessage = errorPrefix + " No data in file";
                                file.ErrorCode = "101";
                            }
                            files.Add(file);
                        }
                        catch (Exception ex)
                        {
                            // The entry keeps whatever was set before the exception. FileName and
                            // Device are assigned first, so they are normally present.
                            file.Status = Constants.FileVerificationStates.CorruptFile;
                            file.UserMessage = Properties.Resources.Temperature_CorruptFileMessage;
                            file.ApplicationMessage = errorPrefix + " Unable to parse file" + ex.Message;
                            file.ErrorCode = "102";
                            // Added with its error, so the failure reaches the caller.
                            files.Add(file);
                        }

                        // Leaves Validated in place unless the record was marked CorruptFile.
                        if (file.Status != Constants.FileVerificationStates.CorruptFile)
                        {
                            file.Status = Constants.FileVerificationStates.Validated;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // When reading or the outer parse fails, `file` is still the first empty
                    // entry, so the file name reaches the caller only through ApplicationMessage.
                    file.UserMessage = Properties.Resources.Temperature_CorruptFileMessage;
                    file.ApplicationMessage = errorPrefix + " Unable to parse file" + ex.Message;
                    file.Status = Constants.FileVerificationStates.CorruptFile;
                    file.ErrorCode = "100";
                    files.Add(file);
                }
            });
        }

        /// <summary>
        /// Uses only the first trace period. It yields one chart point per sensor per row, one
        /// table row per row, and the preheat limit points. With no trace period all three lists
        /// come back empty.
        /// </summary>
        private async Task<LoadTemperatureFile> LoadTemperatureData(DeviceTraceDataBodyDTO deviceTraceData, DateTime? startDateTime, int columnIndex, DynamicColumnConfigDTO tcColumns, decimal? preheatMax, decimal? preheatMin, string temperatureScale, string serialNumber)
        {

            // Absolute zero is given in Celsius and converted to the display scale. Readings at or
            // below its rounded value are treated as no reading. In Celsius, round(-273.2) is
            // -273, so -273 or lower becomes null.
            var leadoffTemp = TemperatureHelpers.ConvertTemperature(-273.2m, "C", temperatureScale, 2);
            LoadTemperatureFile tempData = new LoadTemperatureFile();

            var fileTempScale = "C";
            int readingsCount = 0;

            var readingData = deviceTraceData?.TraceData?.FirstOrDefault()?.TabularDataPeriod;

            double offset = 0;

            if (readingData != null)
            {
                // The file's own unit comes from the first column definition typed "Temp". First
                // throws if no definition has that type, and the "C" default then only applies
                // when there is no trace period.
                fileTempScale = readingData.ColumnDefs.Where(x => x.Type == "Temp").First().Unit;

                DateTime readingTime = startDateTime != null ? startDateTime.Value : DateTime.Now;
                bool isFirst = true;
                // Each row is [offset in seconds, sensor 1, sensor 2, ...]. A row's time is the
                // start time plus its offset.
                foreach (var readings in readingData.Value)
                {
                    offset = readings[0];
                    readingTime = startDateTime.Value.AddSeconds(offset);
                    // After the loop this holds the last row's sensor count, which sizes the
                    // closing points below.
                    readingsCount = readings.Count() - 1;
                    for (var i = 1; i <= readingsCount; i++)
                    {
                        // Example: with columnIndex 7, i = 1 gives indexer 7 and label TC07, and i
                        // = 2 gives TC08. These match the numbers used by CreateDisplayColumns and
                        // the table row.
                        var indexer = columnIndex - 1 + i;
                        // The value is converted to the display scale with two decimals, then
                        // rounded to a 16-bit integer. A value outside that range throws
                        // OverflowException, which is not caught here and ends the load.
                        var chartValue = (int?)System.Convert.ToInt16(TemperatureHelpers.ConvertTemperature(System.Convert.ToDecimal(readings[i]), fileTempScale, temperatureScale, 2));
                        tempData.ChartTemperaturesData.Add(await LoadChartTemperatureDataSingle(chartValue, readingTime, indexer, leadoffTemp, tcColumns, offset, "TC", serialNumber));
                    }

                    // Limits get a point at the first row's time. isFirst is cleared only when at
                    // least one limit was added, so with neither limit in range the checks run on
                    // every row and add nothing.
                    if (isFirst)
                    {
                        // preheatMax is already in the display scale, so it is not converted
                        // again. A maximum of 1800 or more, or a minimum of -200 or less, is left
                        // off the chart.
                        if (preheatMax != null && preheatMax.Value < 1800)
                        {
                            var chartValue = (int?)System.Convert.ToInt16(preheatMax);
                            tempData.PreheatValues.Add(await LoadChartTemperatureDataSingle(chartValue, readingTime, null, leadoffTemp, tcColumns, 0, "Preheat Max", serialNumber));
                            isFirst = false;
                        }

                        if (preheatMin != null && preheatMin.Value > -200)
                        { 
                            var chartValue = (int?)System.Convert.ToInt16(preheatMin);
                            tempData.PreheatValues.Add(await LoadChartTemperatureDataSingle(chartValue, readingTime, null, leadoffTemp, tcColumns, 0, "Preheat Min", serialNumber));
                            isFirst = false;
                        }
                    }

                    // A row whose table conversion throws is left out of the table only. Its chart
                    // points were already added.
                    try
                    {
                        tempData.DataViewTemperatureData.Add(await LoadDataTemperatureDataSingle(readings, readingTime, columnIndex, leadoffTemp, tcColumns, fileTempScale, temperatureScale, "TC"));
                    }
                    catch (Exception ex)
                    {
                        var message = ex.Message;
                    }
                }



                //add the last reading to extend the chart line to the end.
                if (preheatMax != null && preheatMax.Value < 1800)
                {
                    // Uses the last row's offset, so each limit line reaches the final reading
                    // time.
                    readingTime = startDateTime.Value.AddSeconds(offset);
                    var chartValue = (int?)System.Convert.ToInt16(preheatMax);
                    tempData.PreheatValues.Add(await LoadChartTemperatureDataSingle(chartValue, readingTime, null, leadoffTemp, tcColumns, offset, "Preheat Max", serialNumber));
                }
                if (preheatMin != null && preheatMin.Value > -200)
                {
                    readingTime = startDateTime.Value.AddSeconds(offset);
                    var chartValue = (int?)System.Convert.ToInt16(preheatMin);
                    tempData.PreheatValues.Add(await LoadChartTemperatureDataSingle(chartValue, readingTime, null, leadoffTemp, tcColumns, offset, "Preheat Min", serialNumber));
                }

                //reading after to round off the line
                offset += 1;
                // One second after the last row, each sensor gets a null point so its series ends
                // there. When both limits are set, a null pair of limit points is added per
                // sensor, so readingsCount pairs share that time.
                for (var i = 1; i <= readingsCount; i++)
                {
                    var indexer = columnIndex - 1 + i;
                    readingTime = startDateTime.Value.AddSeconds(offset);
                    tempData.ChartTemperaturesData.Add(await LoadChartTemperatureDataSingle(null, readingTime, indexer, leadoffTemp, tcColumns, offset, "TC", serialNumber));

                    // Checks only that both limits are non-null, not the range tests used above.
                    if (preheatMax != null && preheatMin != null)
                    {
                        tempData.PreheatValues.Add(await LoadChartTemperatureDataSingle(null, readingTime, null, leadoffTemp, tcColumns, offset, "Preheat Max", serialNumber));
                        tempData.PreheatValues.Add(await LoadChartTemperatureDataSingle(null, readingTime, null, leadoffTemp, tcColumns, offset, "Preheat Min", serialNumber));
                    }
                }
            }

            await Task.Run(() =>
            {
            });

            return tempData;
        }

        /// <summary>
        /// Builds one chart point. Thermocouple points get the prefix plus a two-digit index, so
        /// "TC" and 3 give "TC03". Preheat points pass a null index and keep the prefix alone.
        /// Interval carries the row offset in seconds.
        /// </summary>
        private async Task<TemperatureDataChartViewDTO> LoadChartTemperatureDataSingle(int? readingValue, DateTime readingTime, int? indexer, decimal leadoffTemp, DynamicColumnConfigDTO dynamicColumnConfig, double interval, string labelPrefix, string serialNumber)
        {
            TemperatureDataChartViewDTO returnValue = null;
            await Task.Run(() =>
            {
                var label = labelPrefix ?? "";
                var sensorName = labelPrefix ?? "";

                if (indexer != null)
                {
                    // PadLeft pads to at least two digits: 12 stays "TC12" and 123 gives "TC123".
                    label = labelPrefix + indexer.ToString().PadLeft(2, '0');
                    sensorName = labelPrefix + indexer.ToString().PadLeft(2, '0');
                }

                if (dynamicColumnConfig != null)
                {
                    var sensorColumn = dynamicColumnConfig.Columns.Where(f => f.Index == indexer).FirstOrDefault();
                    if (sensorColumn != null)
                    {
                        label = labelPrefix + indexer.ToString().PadLeft(2, '0');
                        sensorName = labelPrefix + indexer.ToString().PadLeft(2, '0');
                    }
                }

                // A null reading compares false here and stays null.
                if (readingValue <= (int)Math.Round(leadoffTemp))
                {
                    readingValue = null;
                }
                returnValue = new TemperatureDataChartViewDTO
                {
                    SensorName = sensorName,
                    SensorLabel = label,
                    ReadingTime = readingTime,
                    ReadingValue = readingValue,
                    Interval = interval,
                    SerialNumber = serialNumber
                };

            });
            return returnValue;
        }

        /// <summary>
        /// Builds one table row from a raw row. Element 0 is the offset and is skipped, and values
        /// are converted from the trace's unit, as the chart points are.
        /// </summary>
        private async Task<TemperatureDataDataViewDTO> LoadDataTemperatureDataSingle(List<double> readings, DateTime readingTime, int startIndex, decimal leadoffTemp, DynamicColumnConfigDTO tcColumns, string fileTempScale, string temperatureScale, string labelPrefix)
        {
            var tempData = new TemperatureDataDataViewDTO();

            int? readingValue = null;

            var isFirstColumn = true;
            await Task.Run(() =>
            {
                // startIndex is also incremented for element 0, so element k (k ≥ 1) lands in
                // column startIndex + k - 1. With startIndex 7, the row [offset, a, b] fills TC07
                // = a and TC08 = b, matching the chart labels.
                foreach (var reading in readings)
                {
                    if (!isFirstColumn)
                    {
                        var indexer = startIndex - 1;
                        // Same rounding as the chart points. An out-of-range value throws
                        // OverflowException, which LoadTemperatureData catches for this row.
                        readingValue = System.Convert.ToInt16(TemperatureHelpers.ConvertTemperature(System.Convert.ToDecimal(reading), fileTempScale, temperatureScale, 2));
                        var label = labelPrefix + indexer.ToString().PadLeft(2, '0');

                        if (tcColumns != null)
                        {
                            var tcColumn = tcColumns.Columns.Where(f => f.Index == indexer).FirstOrDefault();

                            if (tcColumn != null)
                            {
                                label = labelPrefix + indexer.ToString().PadLeft(2, '0');
                            }
                        }

                        // Same lower cutoff as the chart points.
                        if (readingValue <= (int)Math.Round(leadoffTemp))
                        {
                            readingValue = null;
                        }

                        tempData.ReadingTime = readingTime;
                        // Only columns 1 to 12 have fields. Values for higher columns are left out
                        // of the table but still charted.
                        switch (indexer)
                        {
                            case 1:
                                tempData.TC01 = readingValue;
                                tempData.TC01Label = label;
                                break;
                            case 2:
                                tempData.TC02 = readingValue;
                                tempData.TC02Label = label;
                                break;
                            case 3:
                                tempData.TC03 = readingValue;
                                tempData.TC03Label = label;
                                break;
                            case 4:
                                tempData.TC04 = readingValue;
                                tempData.TC04Label = label;
                                break;
                            case 5:
                                tempData.TC05 = readingValue;
                                tempData.TC05Label = label;
                                break;
                            case 6:
                                tempData.TC06 = readingValue;
                                tempData.TC06Label = label;
                                break;
                            case 7:
                                tempData.TC07 = readingValue;
                                tempData.TC07Label = label;
                                break;
                            case 8:
                                tempData.TC08 = readingValue;
                                tempData.TC08Label = label;
                                break;
                            case 9:
                                tempData.TC09 = readingValue;
                                tempData.TC09Label = label;
                                break;
                            case 10:
                                tempData.TC10 = readingValue;
                                tempData.TC10Label = label;
                                break;
                            case 11:
                                tempData.TC11 = readingValue;
                                tempData.TC11Label = label;
                                break;
                            case 12:
                                tempData.TC12 = readingValue;
                                tempData.TC12Label = label;
                                break;
                            default:
                                break;
                        }
                    }

                    isFirstColumn = false;
                    startIndex++;
                }
            });

            return tempData;
        }

        /// <summary>
        /// Builds the grid layout: a time column, then sensor columns numbered from columnIndex.
        /// maxIndex is exclusive, so 5 column definitions with columnIndex 1 give maxIndex 5 and
        /// columns TC01 to TC04, one fewer than the definition count.
        /// </summary>
        private async Task<DynamicColumnConfigDTO> CreateDisplayColumns(DateTime? readingTime, int columnIndex, List<DeviceTabularDataPeriodColumnDefDTO> columnDefs, string temperatureScale, string labelPrefix = "TC")
        {
            var tempData = new TemperatureDataDataViewDTO();
            // The time header shows the local zone's standard abbreviation for the UI culture. If
            // the lookup gives null, the parentheses are left empty.
            var timezone = TZNames.GetAbbreviationsForTimeZone(TimeZoneInfo.Local.Id, System.Threading.Thread.CurrentThread.CurrentUICulture.ToString())?.Standard;

            var dynamicColumnConfig = new DynamicColumnConfigDTO { Columns = new List<DynamicColumnDTO>() };

            await Task.Run(() =>
            {
                var maxIndex = (columnDefs?.Count() ?? 0) + columnIndex - 1;
                dynamicColumnConfig.Columns.Add(new DynamicColumnDTO { DataField = "ReadingTime", Width = 175, CustomLabel = Properties.Resources.Temperature_Time + " (" + timezone + ")", TemperatureScale = temperatureScale, IsSensorSelected = true });

                // Every column of the device keeps the device's first column as its parent.
                var parentId = columnIndex;
                for (int i = columnIndex; i < maxIndex; i++)
                {
                    var dataField = labelPrefix + i.ToString().PadLeft(2, '0');
                    // Index takes the running columnIndex, which equals i on each pass. So Index
                    // matches the number in DataField, which the chart and table lookups compare
                    // against.
                    dynamicColumnConfig.Columns.Add(new DynamicColumnDTO { DataField = dataField ?? "", Width = 100, Converter = "DecimalToStringConverter", ParentId = parentId, Index = columnIndex, Name = dataField ?? "", CustomLabel = string.Empty, TemperatureScale = temperatureScale, IsSensorSelected = true });
                    columnIndex++;
                }
            });

            return dynamicColumnConfig;
        }

        /// <summary>
        /// Copies the start-heat-cycle settings onto the entry, converting temperatures to the
        /// display scale and then to integers. A v1 body takes precedence. The v2 body is used, and
        /// its bakeout fields filled, only when there is no v1 body.
        /// </summary>
        private async Task MapFileInformation(DeviceStartHeatCycleBodyDTO body1, DeviceStartHeatCycleBodyDTOv2 body2, SelectedFilesDTO file, string temperatureScale)
        {
            await Task.Run(() =>
            {
                // The v2 body can be held through the v1 type because it is assignable to it. With
                // neither body present, the first body2 access throws NullReferenceException.
                var body = body1;
                if (body1 == null)
                {
                    body = body2;
                    file.HoldTemperature = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(body2.Bakeout_SoakTemp?.Value, body2.Bakeout_SoakTemp?.Unit, temperatureScale, 2));

                    if (body2.Bakeout_SoakTime != null)
                    {
                        // TimeSpan(hours, minutes, seconds) takes the soak time as minutes, and
                        // the cast drops any fraction: 90.5 gives 1 h 30 min.
                        file.HoldTime = new TimeSpan(0, (int)body2.Bakeout_SoakTime.Value, 0);
                    }

                    file.EndTemperature = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(body2.Bakeout_EndTemp?.Value, body2.Bakeout_EndTemp?.Unit, temperatureScale, 2));
                    file.RampDownTime = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperatureRate(body2.Bakeout_RampDownRate?.Value, body2.Bakeout_RampDownRate?.Unit, temperatureScale, 2));
                }

                // UserDefined1 to 3 must be non-null. Each pair is copied only when its
                // description is non-empty; otherwise the entry's earlier values stay.
                if (!string.IsNullOrEmpty(body.UserDefined1.Description))
                {
                    file.JointIdentifierDesc1 = body.UserDefined1.Description;
                    file.JointIdentifierValue1 = body.UserDefined1.Value;
                }
                if (!string.IsNullOrEmpty(body.UserDefined2.Description))
                {
                    file.JointIdentifierDesc2 = body.UserDefined2.Description;
                    file.JointIdentifierValue2 = body.UserDefined2.Value;
                }
                if (!string.IsNullOrEmpty(body.UserDefined3.Description))
                {
                    file.JointIdentifierDesc3 = body.UserDefined3.Description;
                    file.JointIdentifierValue3 = body.UserDefined3.Value;
                }
                if (!string.IsNullOrEmpty(body.OperatorId))
                {
                    file.Technician = body.OperatorId;
                }
                if (!string.IsNullOrEmpty(body.Process))
                {
                    file.Process = body.Process;
                }
                if (!string.IsNullOrEmpty(body.HeatCycleId))
                {
                    file.HeatCycleId = body.HeatCycleId;
                }
                if (!string.IsNullOrEmpty(body.ExtensionSerial))
                {
                    file.ExtensionSerial = body.ExtensionSerial;
                }
                if (!string.IsNullOrEmpty(body.ToolType))
                {
                    file.ToolType = body.ToolType;
                }
  
                // These three limits are rounded to integers in the display scale. The minimum and
                // maximum feed the preheat lines drawn by LoadTemperatureData.
                file.PreheatSetPoint = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(body.CommandTempTarget?.Value, body.CommandTempTarget?.Unit, temperatureScale, 2));

                file.PreheatMinimumTemp = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(body.CommandTempMin?.Value, body.CommandTempMin?.Unit, temperatureScale, 2));

                file.PreheatMaximumTemp = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(body.CommandTempMax?.Value, body.CommandTempMax?.Unit, temperatureScale, 2));
            });
        }

        /// <summary>
        /// Files are grouped by serial and local start time. If any group holds more than one file,
        /// the group's first file is marked Duplicate and its last file is removed. This happens
        /// once per call, however many duplicates there are.
        /// </summary>
        private async Task ValidateDuplicates(List<SelectedFilesDTO> files)
        {
            await Task.Run(() =>
            {
                // Entries with the same serial and the same local start time count as one cycle,
                // and null serials group together.
                var duplicates = files.GroupBy(f => new { SN = f.DeviceSerial, HC = f.HeatCycleStartTime }).FirstOrDefault(g => g.Count() > 1);

                if (duplicates != null)
                {
                    var x = duplicates.First();
                    x.UserMessage = Properties.Resources.Temperature_DuplicateHeatCycleIdMessage;
                    x.ApplicationMessage = "Duplicate HeatCycleId selected";
                    x.Status = Constants.FileVerificationStates.Duplicate;
                    x.ErrorCode = "200";
                    // With two copies, the first is marked Duplicate and the second removed. With
                    // three, the first is marked, the last removed, and the middle one stays
                    // Validated.
                    files.Remove(duplicates.Last());
                    return;
                }
            });
        }
    }
}
