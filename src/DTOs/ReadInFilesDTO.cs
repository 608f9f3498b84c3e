/*
 * Combines the per-file SelectedFilesDTO records of one read-in batch into single values for
 * display. Header text fields become comma-joined distinct non-empty values, numeric limits become
 * the max or min across files, and temperature rows, chart readings and column configs are merged
 * into new collections. Every getter recomputes from FilesReadIn on each access and stores
 * nothing, so callers get a fresh object each time. Getters that call First(), or Min over
 * HeatCycleStartTime.Value, need at least one file.
 */
using Insight.ArcReachHeaterData.UI.Common.Constants;
using Insight.ArcReachHeaterData.UI.DTOs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// Wraps the list of read-in files and shows them to the UI as one merged record. FileList is
    /// the only getter that checks FilesReadIn for null or empty.
    /// </summary>
    public class ReadInFilesDTO
    {
        /// <summary>
        /// The constructor sets this to an empty list. With no files, the Max/Min nullable getters
        /// return null and the string-join getters return an empty string.
        /// </summary>
        public List<SelectedFilesDTO> FilesReadIn { get; set; }

        #region Single values applied to all files

        /// <summary>
        /// Throws if FilesReadIn is empty, because First() is called before anything else. Example:
        /// base descriptions "Weld A", "", "Weld A", "Weld B" give "Weld A, Weld B". If every base
        /// description is empty, only the first file's JointIdentifierDesc1 is used.
        /// </summary>
        public string JointIdentifierDesc1 
        {
            get
            {
                var baseCaseVal = FilesReadIn.First().JointIdentifierDesc1;
                //different files could have had different values for the  JointIdentifierBaseDesc1 field. Get those.
                var differentValues = string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.JointIdentifierBaseDesc1))
                    .Select(f => f.JointIdentifierBaseDesc1).Distinct());
                //if not empty, use it instead
                return !string.IsNullOrEmpty(differentValues) ? differentValues : baseCaseVal;

            }
        }

        /// <summary>
        /// Same rule as JointIdentifierDesc1, applied to the second description pair.
        /// </summary>
        public string JointIdentifierDesc2
        {
            get
            {
                var baseCaseVal = FilesReadIn.First().JointIdentifierDesc2;
                //different files could have had different values for the  JointIdentifierBaseDesc2 field. Get those.
                var differentValues = string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.JointIdentifierBaseDesc2))
                    .Select(f => f.JointIdentifierBaseDesc2).Distinct());
                //if not empty, use it instead
                return !string.IsNullOrEmpty(differentValues) ? differentValues : baseCaseVal;

            }
        }

        /// <summary>
        /// Same rule as JointIdentifierDesc1, applied to the third description pair.
        /// </summary>
        public string JointIdentifierDesc3
        {
            get
            {
                var baseCaseVal = FilesReadIn.First().JointIdentifierDesc3;
                //different files could have had different values for the  JointIdentifierBaseDesc3 field. Get those.
                var differentValues = string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.JointIdentifierBaseDesc3))
                    .Select(f => f.JointIdentifierBaseDesc3).Distinct());
                //if not empty, use it instead
                return !string.IsNullOrEmpty(differentValues) ? differentValues : baseCaseVal;

            }
        }


        /// <summary>
        /// Unlike the Desc getters, the fallback here joins the distinct non-empty
        /// JointIdentifierValue1 of all files, not just the first file's value. The base values win
        /// whenever any file has one.
        /// </summary>
        public string JointIdentifierValue1
        {
            get
            {
                // Both joins are always computed, even when the base values end up being used.
                var differentValues = string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.JointIdentifierValue1))
                    .Select(f => f.JointIdentifierValue1).Distinct());

                //different files could have had different values for the  JointIdentifierBaseValue1 field. Get those.
                var baseValues = string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.JointIdentifierBaseValue1))
                    .Select(f => f.JointIdentifierBaseValue1).Distinct());
                //if not empty, use it instead
                return !string.IsNullOrEmpty(baseValues) ? baseValues : differentValues;
            }
        }

        public string JointIdentifierValue2
        {
            get
            {
                var differentValues = string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.JointIdentifierValue2))
                    .Select(f => f.JointIdentifierValue2).Distinct());
                
                //different files could have had different values for the  JointIdentifierBaseValue2 field. Get those.
                var baseValues = string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.JointIdentifierBaseValue2))
                    .Select(f => f.JointIdentifierBaseValue2).Distinct());
                //if not empty, use it instead
                return !string.IsNullOrEmpty(baseValues) ? baseValues : differentValues;
            }
        }

        public string JointIdentifierValue3
        {
            get
            {
                var differentValues = string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.JointIdentifierValue3))
                    .Select(f => f.JointIdentifierValue3).Distinct());
                
                //different files could have had different values for the  JointIdentifierBaseValue3 field. Get those.
                var baseValues = string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.JointIdentifierBaseValue3))
                    .Select(f => f.JointIdentifierBaseValue3).Distinct());
                //if not empty, use it instead
                return !string.IsNullOrEmpty(baseValues) ? baseValues : differentValues;
            }
        }


        /// <summary>
        /// Calls MergeTemperatureData on every get, so each read builds a new collection, and edits
        /// to a returned collection are not kept.
        /// </summary>
        public ObservableCollection<TemperatureDataDataViewDTO> TemperatureData //Data View
        {
            get
            {
                return MergeTemperatureData();
            }
        }

        /// <summary>
        /// Builds table rows that pair readings from files with channels 1-6 and files with
        /// channels 7-12. Rows are grouped in order: matched times first, then left-only rows, then
        /// right-only rows. They are not sorted by time.
        /// </summary>
        private ObservableCollection<TemperatureDataDataViewDTO> MergeTemperatureData()
        {
            var viewResults = new List<TemperatureDataDataViewDTO>();
            
            var file1Data = new List<TemperatureDataDataViewDTO>();
            var file2Data = new List<TemperatureDataDataViewDTO>();

            // A file can land in both lists if it has values in both channel groups. In that case
            // its rows also match themselves by reading time. A file with no values in any of the
            // 12 channels is left out.
            foreach (var sel in FilesReadIn)
            {
                //determin wheter the file has temperates on the left chart
                var hasChan1Temps = sel.TemperatureData.Any(f => f.TC01.HasValue || f.TC02.HasValue
                     || f.TC03.HasValue || f.TC04.HasValue || f.TC05.HasValue
                     || f.TC06.HasValue);

                if (hasChan1Temps)
                {
                    //add the temps to the list
                    file1Data.AddRange(sel.TemperatureData);
                }

                //determin whether the file has temperates on the right chart
                var hasChan2Temps = sel.TemperatureData.Any(f => f.TC07.HasValue || f.TC08.HasValue
                    || f.TC09.HasValue || f.TC10.HasValue || f.TC11.HasValue
                    || f.TC12.HasValue);
                if (hasChan2Temps)
                {
                    //add the temps to the list
                    file2Data.AddRange(sel.TemperatureData);
                }          

            }

            //glue together readings that meet on reading time
            var commonReadingTimes = file1Data.Join(file2Data, listOne => listOne.ReadingTime, listTwo => listTwo.ReadingTime,
                (listOne, listTwo) => new TemperatureDataDataViewDTO
                {
                   ReadingTime = listOne.ReadingTime,
                   TC01 = listOne.TC01, TC01Label = listOne.TC01Label, TC02  = listOne.TC02, TC02Label = listOne.TC02Label,
                   TC03 = listOne.TC03, TC03Label = listOne.TC03Label, TC04  = listOne.TC04, TC04Label = listOne.TC04Label,
                   TC05 = listOne.TC05, TC05Label = listOne.TC05Label, TC06  = listOne.TC06, TC06Label = listOne.TC06Label,

                   TC07 = listTwo.TC07, TC07Label = listTwo.TC07Label, TC08  = listTwo.TC08, TC08Label = listTwo.TC08Label,
                   TC09 = listTwo.TC09, TC09Label = listTwo.TC09Label, TC10  = listTwo.TC10, TC10Label = listTwo.TC10Label,
                   TC11 = listTwo.TC11, TC11Label = listTwo.TC11Label, TC12  = listTwo.TC12, TC12Label = listTwo.TC12Label
                }).ToList();


            // Join is an inner equality join on ReadingTime, and each matching pair becomes one
            // row. Example: file A has TC01 at 10:00 and file B has TC07 at 10:00, giving one
            // 10:00 row with A's TC01-TC06 and B's TC07-TC12. If two rows on one side share a
            // time, each pairs with every match on the other side.
            viewResults.AddRange(commonReadingTimes);

            //get row items to add that don't have common reading times
            var listOneLeftOver = file1Data.Where(listOne => !file2Data.Any(f => f.ReadingTime == listOne.ReadingTime)).Select(listOne => new TemperatureDataDataViewDTO
            {
                ReadingTime = listOne.ReadingTime,
                TC01 = listOne.TC01, TC01Label = listOne.TC01Label, TC02  = listOne.TC02, TC02Label = listOne.TC02Label,
                TC03 = listOne.TC03, TC03Label = listOne.TC03Label, TC04  = listOne.TC04, TC04Label = listOne.TC04Label,
                TC05 = listOne.TC05, TC05Label = listOne.TC05Label, TC06  = listOne.TC06, TC06Label = listOne.TC06Label,
                TC07 = listOne.TC07, TC07Label = listOne.TC07Label, TC08  = listOne.TC08, TC08Label = listOne.TC08Label,
                TC09 = listOne.TC09, TC09Label = listOne.TC09Label, TC10  = listOne.TC10, TC10Label = listOne.TC10Label,
                TC11 = listOne.TC11, TC11Label = listOne.TC11Label, TC12  = listOne.TC12, TC12Label = listOne.TC12Label

            }).ToList();

            // Left-only rows copy all twelve channels from their own source row, because no
            // partner row exists to supply TC07-TC12.
            viewResults.AddRange(listOneLeftOver);

            //get row items to add that don't have common reading times
            var listTwoLeftOver = file2Data.Where(listTwo => !file1Data.Any(f => f.ReadingTime == listTwo.ReadingTime)).Select(listTwo => new TemperatureDataDataViewDTO
            {
                ReadingTime = listTwo.ReadingTime,
                TC01 = listTwo.TC01, TC01Label = listTwo.TC01Label, TC02  = listTwo.TC02, TC02Label = listTwo.TC02Label,
                TC03 = listTwo.TC03, TC03Label = listTwo.TC03Label, TC04  = listTwo.TC04, TC04Label = listTwo.TC04Label,
                TC05 = listTwo.TC05, TC05Label = listTwo.TC05Label, TC06  = listTwo.TC06, TC06Label = listTwo.TC06Label,
                TC07 = listTwo.TC07, TC07Label = listTwo.TC07Label, TC08  = listTwo.TC08, TC08Label = listTwo.TC08Label,
                TC09 = listTwo.TC09, TC09Label = listTwo.TC09Label, TC10  = listTwo.TC10, TC10Label = listTwo.TC10Label,
                TC11 = listTwo.TC11, TC11Label = listTwo.TC11Label, TC12  = listTwo.TC12, TC12Label = listTwo.TC12Label
            }).ToList();

            // These are the channel-2 rows whose time never appears in file1Data, again copied
            // with all twelve channels.
            viewResults.AddRange(listTwoLeftOver);

            // Wraps the assembled list in a new ObservableCollection. Nothing is shared with
            // FilesReadIn except the row objects' values, which are copied into new
            // TemperatureDataDataViewDTO instances.
            return new ObservableCollection<TemperatureDataDataViewDTO>(viewResults);
        }

        /// <summary>
        /// Each file's readings are kept as a series. A sensor is kept only if at least one of its
        /// readings has a value, but then all of its readings are kept, including those with null
        /// values.
        /// </summary>
        public ObservableCollection<TemperatureDataChartViewDTO> ChartTemperatureData //Chart View
        {
            get
            {
                List<TemperatureDataChartViewDTO> chartedTempData = new List<TemperatureDataChartViewDTO>();

                //combine all of the chart temp info (each file is treated as a series of data)
                foreach (var sel in FilesReadIn)
                {
                    //get a distinct list of columns that returned readings
                    var distinctList = sel.ChartTemperatureData.Where(f => f.ReadingValue.HasValue).Select(f => f.SensorName).Distinct();

                    // Joining against the distinct sensor names filters without duplicating rows,
                    // since each name appears once in distinctList. Readings keep the order they
                    // have in the file.
                    var joinResults = sel.ChartTemperatureData.Join(distinctList, temp => temp.SensorName, col => col, (temp, col) => temp);
                    chartedTempData.AddRange(joinResults);
                }

                return new ObservableCollection<TemperatureDataChartViewDTO>(chartedTempData);
            }
        }

        /// <summary>
        /// Builds one column set across all files, with no repeated labels compared after Trim. The
        /// first file that supplies a label wins. Columns whose label contains the Temperature_Time
        /// resource text skip the data check and are kept.
        /// </summary>
        public DynamicColumnConfigDTO DynamicColumnConfig
        {
            get
            {
                var allCharts = new DynamicColumnConfigDTO();
                allCharts.Columns = new List<DynamicColumnDTO>();

                foreach (var sel in FilesReadIn)
                {
                    // The data check looks at any reading with a matching trimmed sensor name,
                    // even one with a null value. This is looser than the HasValue filter in
                    // ChartTemperatureData.
                    foreach (var column in sel.DynamicColumnConfig.Columns)
                    {
                        //if the sensor label contains temperate--> chart it, since this is the temp on/temp off chart
                        if (column.Label.Contains(Properties.Resources.Temperature_Time))
                        {
                        }
                        //otherwise determine if the file has temp data for the sensor, if so chart it (left chart with temp over time)
                        else if (!sel.ChartTemperatureData.Any(f => f.SensorName.Trim() == column.Name.Trim()))
                        {
                            //no data for this sensor, don't chart it
                            continue;
                        }

                        //then the sensor has either temp data or is on the upper chart, chart it
                        if (!allCharts.Columns.Any(x => x.Label.Trim() == column.Label.Trim()))
                        {
                            // Only the first column seen for a given trimmed label is added. Later
                            // files with the same label but a different Name are ignored.
                            allCharts.Columns.Add(column);
                        }

                    }
                }

                return allCharts;
            }
        }

        /// <summary>
        /// Concatenates every file's preheat readings in file order, with no filtering or
        /// de-duplication.
        /// </summary>
        public ObservableCollection<TemperatureDataChartViewDTO> PreHeatTemperatureData
        {
            get
            {
                var readingsList = new List<TemperatureDataChartViewDTO>();

                foreach (var sel in FilesReadIn)
                {
                    readingsList.AddRange(sel.PreheatTemperatureData);
                }

                return new ObservableCollection<TemperatureDataChartViewDTO>(readingsList);
            }
        }

        /// <summary>
        /// The Max/Min getters below use the nullable LINQ overloads. These skip files with a null
        /// value and return null when no file has one.
        /// </summary>
        public TimeSpan? HoldTime
        {
            get
            {
                return FilesReadIn.Max(f => f.HoldTime);
            }
        }

        public decimal? EndTemperature
        {
            get
            {
                return FilesReadIn.Max(f => f.EndTemperature);
            }
        }

        public decimal? HoldTemperature
        {
            get
            {
                return FilesReadIn.Max(f => f.HoldTemperature);
            }
        }

        public decimal? RampDownTime
        {
            get
            {
                return FilesReadIn.Max(f => f.RampDownTime);
            }
        }

        public string DeviceSerial
        {
            get
            {
                return CombineDeviceSerialAndSensors(); 
            }

        }

        /// <summary>
        /// With several files, each distinct non-empty serial is followed by the sensor list of the
        /// first file carrying that serial, in parentheses. Example: serials "A", "A", "B" with
        /// sensor lists s1, s2, s3 give "A(s1), B(s3)".
        /// </summary>
        private string CombineDeviceSerialAndSensors()
        {
            string serial = "";

            // A single file takes the else branch and shows only its serial, with no sensor list.
            if (FilesReadIn.Count() > 1)
            {


                string spacer = "";

                var devices = FilesReadIn
                    .Where(f => !string.IsNullOrEmpty(f.DeviceSerial))
                    .Select(f => f.DeviceSerial)
                    .Distinct();

                // Starting the spacer empty and setting it to ", " after the first pass puts
                // separators only between devices.
                foreach(var deviceId in devices)
                {
                    serial += spacer;
                    serial += !string.IsNullOrEmpty(deviceId) ? deviceId : "";

                    //Find sensors connected to device, if there are any, add them
                    var sensors = FilesReadIn
                        .Where(ff => ff.DeviceSerial == deviceId)
                        .Select(ff => ff.SensorNameList).FirstOrDefault();

                    // Parentheses are added only when the first matching file has a non-null
                    // SensorNameList.
                    if (sensors != null)
                    {
                        serial = serial + "(" + sensors + ")";
                    }

                    spacer = ", ";
                }
            }
            else
            {

                // With one file this yields that file's serial, or an empty string if it has none.
                serial = string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.DeviceSerial))
                   .Select(f => f.DeviceSerial).Distinct());

            }

            return serial;
        }

        public string ExtensionSerial
        {
            get
            {
                return string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.ExtensionSerial))
                   .Select(f => f.ExtensionSerial).Distinct());
            }

        }

        public string ToolType
        {
            get
            {
                // Each tool type code is turned into display text through the resource key
                // "Temperature_ToolType_" plus the code. Distinct runs after the lookup, so codes
                // with the same text show once. A missing key gives null from GetString, which
                // string.Join writes as empty text.
                return string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.ToolType))
                    .Select(f => Properties.Resources.ResourceManager.GetString($"Temperature_ToolType_{f.ToolType}", Properties.Resources.Culture)).Distinct());
            }
        }

        public string Technician
        {
            get
            {
                //if technician does not match, concat the values
                return string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.Technician))
                  .Select(f => f.Technician).Distinct());
            }
        }

        public string Process
        {
            get
            {
                return string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.Process))
                   .Select(f => f.Process).Distinct());
            }
        }

        public decimal? PreheatMaximumTemp
        {
            get
            {
                return FilesReadIn.Max(f => f.PreheatMaximumTemp);
            }
        }

        public decimal? PreheatSetPoint
        {
            get
            {
                return FilesReadIn.Max(f => f.PreheatSetPoint);
            }
        }

        /// <summary>
        /// Unlike the other limits, this takes the lowest minimum across files.
        /// </summary>
        public decimal? PreheatMinimumTemp
        {
            get
            {
                return FilesReadIn.Min(f => f.PreheatMinimumTemp);
            }
        }

        public string UserNotes
        {
            get
            {
                // There is no Distinct here or in ChangeLog, so identical notes from several files
                // are repeated in file order.
                return string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.UserNotes))
                   .Select(f => f.UserNotes));
            }
        }

        public string ChangeLog
        {
            get
            {
                return string.Join(", ", FilesReadIn.Where(f => !string.IsNullOrEmpty(f.ChangeLog))
                   .Select(f => f.ChangeLog));
            }
        }

        public DateTime HeatCycleStartTime
        {
            get
            {
                // Reads .Value on each file's start time, so a file with a null HeatCycleStartTime
                // throws. An empty FilesReadIn also throws, because this is the non-nullable Min.
                return FilesReadIn.Min(f => f.HeatCycleStartTime.Value);
            }
        }


        #endregion

        #region File Info

        /// <summary>
        /// Returns one entry per distinct combination of file name, status and merged flag. The
        /// same path read twice with the same state appears once.
        /// </summary>
        public List<FileListDTO> FileList
        {
            get
            {
                if (FilesReadIn != null && FilesReadIn.Count() > 0)
                {
                    // Grouping includes Status and IsMergedFile, so one path with two different
                    // states gives two entries. The shown name drops the directory part. The start
                    // time is the earliest non-null HeatCycleStartTime in the group.
                    var filesList = FilesReadIn.GroupBy(y => new { fn = y.FileName, st = y.Status, mg = y.IsMergedFile }).Select(g => new FileListDTO
                    {
                        FileName = System.IO.Path.GetFileName(g.Key.fn),
                        FileImage = GetFileVerificationStateImage(g.Key.st),
                        IsMergedFile = g.Key.mg,
                        FileVerificationStateDescription = GetFileVerificationStateDescription(g.Key.st),
                        ReadingStartDateTime = g.Min(mm => mm.HeatCycleStartTime)
                    });
                    
                    return filesList.ToList();
                }
                return new List<FileListDTO>();
            }
        }

        /// <summary>
        /// Starts with an empty list so the getters can run before files are added. The getters
        /// that need at least one file still throw on an empty list.
        /// </summary>
        public ReadInFilesDTO()
        {
            FilesReadIn = new List<SelectedFilesDTO>();
        }

        /// <summary>
        /// Looks up the icon in the running application's resource dictionary by key. The as cast
        /// returns null if the key holds something other than an ImageSource, and any other state
        /// also gets null.
        /// </summary>
        private System.Windows.Media.ImageSource GetFileVerificationStateImage(FileVerificationStates state)
        {
            switch (state)
            {
                case FileVerificationStates.Invalidated:
                    return System.Windows.Application.Current.Resources["FileState_InvalidatedIcon"] as System.Windows.Media.ImageSource;
                case FileVerificationStates.NotChecked:
                    return System.Windows.Application.Current.Resources["FileState_NotCheckedIcon"] as System.Windows.Media.ImageSource;
                case FileVerificationStates.Validated:
                    return System.Windows.Application.Current.Resources["FileState_ValidatedIcon"] as System.Windows.Media.ImageSource;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Validated and Invalidated get their own text. Every other value, NotChecked included,
        /// falls to the not-checked description, so this never returns null from an unknown state.
        /// </summary>
        private string GetFileVerificationStateDescription(FileVerificationStates state)
        {
            switch (state)
            {
                case FileVerificationStates.Validated:
                    return Properties.Resources.Temperature_FileState_Validated;
                case FileVerificationStates.Invalidated:
                    return Properties.Resources.Temperature_FileState_Invalidated;
                default:
                    return Properties.Resources.Temperature_FileState_NotChecked;
            }
        }

        #endregion
    }
}
