/*
 * Gathers everything known about one loaded heater data file: its name and text, joint
 * identifiers, heat cycle settings, parsed device messages, derived temperature series, and
 * verification status with messages. Raw messages accumulate through AddData into a list created
 * by the constructor, and DeviceData exposes that same list. Technician and Process return the
 * stored value unless the attached Device holds a different non-empty revision. The notes, change
 * log and hash members read straight through Device, so Device must be set before they are used.
 */
using Constants = Insight.ArcReachHeaterData.UI.Common.Constants;
using Insight.ArcReachHeaterData.UI.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Insight.ArcReachHeaterData.UI.DTOs
{
    public class SelectedFilesDTO
    {
        /// <summary>
        /// Creates every list and sets NotChecked, so the series exist before any data arrives and
        /// verification starts unchecked.
        /// </summary>
        public SelectedFilesDTO()
        {
            RawData = new List<DeviceDataDTO>();
            Status = Constants.FileVerificationStates.NotChecked;
            TemperatureData = new List<TemperatureDataDataViewDTO>();
            ChartTemperatureData = new List<TemperatureDataChartViewDTO>();
            PreheatTemperatureData = new List<TemperatureDataChartViewDTO>();
        }

        public string ApplicationMessage { get; set; }

        public string UserMessage { get; set; }

        public string FileName { get; set; }
        public string FileString { get; set; }

        public string JointIdentifierDesc1 { get; set; }
        public string JointIdentifierDesc2 { get; set; }
        public string JointIdentifierDesc3 { get; set; }

        public string JointIdentifierValue1 { get; set; }
        public string JointIdentifierValue2 { get; set; }
        public string JointIdentifierValue3 { get; set; }

        public string JointIdentifierBaseValue1 { get; set; }
        public string JointIdentifierBaseValue2 { get; set; }
        public string JointIdentifierBaseValue3 { get; set; }

        public string JointIdentifierBaseDesc1 { get; set; }
        public string JointIdentifierBaseDesc2 { get; set; }
        public string JointIdentifierBaseDesc3 { get; set; }

        public DynamicColumnConfigDTO DynamicColumnConfig { get; set; }

        /// <summary>
        /// Takes the first column label that is not TC00 and does not contain the preheat resource
        /// text; if it contains TC01 the result is TC01-TC06, otherwise TC07-TC12. Example: labels
        /// TC00, TC07, TC08 give TC07-TC12. First throws when no label qualifies, and
        /// DynamicColumnConfig must be set.
        /// </summary>
        public string SensorNameList => DynamicColumnConfig.Columns.Where(f => f.DisplayLabel != "TC00" && !f.DisplayLabel.Contains(Resources.Constant_Preheat)).Select(f => f.DisplayLabel).First().Contains("TC01") ? "TC01-TC06" : "TC07-TC12";

        public string DeviceSerial { get; set; }

        public string ExtensionSerial { get; set; }

        public string HeatCycleId { get; set; }
        public string ToolType { get; set; }

        public decimal? PreheatMaximumTemp { get; set; }
        public decimal? PreheatSetPoint { get; set; }
        public decimal? PreheatMinimumTemp { get; set; }

        public decimal? HoldTemperature { get; set; }
        public decimal? EndTemperature { get; set; }
        public decimal? RampDownTime { get; set; }
        public TimeSpan? HoldTime { get; set; }

        public string DataString { get; set; }
        public DateTime? HeatCycleStartTime { get; set; }

        public string HeatCycleStartTimeAsString
        {
            get
            {
                if (!HeatCycleStartTime.HasValue)
                {
                    return string.Empty;
                }

                // Date followed by 12-hour time with a trailing space; 14:05 renders as 2:05 PM,
                // with the designator taken from the current culture.
                return $"{HeatCycleStartTime.Value.ToString("yyyy-MM-dd")} {HeatCycleStartTime.Value.ToString("h:mm tt")} ";
            }
        }

        public bool HasDuplicateHeatCycleId { get; set; } = false;

        public bool IsMergedFile { get; set; } = false;

        public List<TemperatureDataDataViewDTO> TemperatureData { get; set; }
        public List<TemperatureDataChartViewDTO> ChartTemperatureData { get; set; }
        public List<TemperatureDataChartViewDTO> PreheatTemperatureData { get; set; }
        private string _technician = "";

        public string Technician
        {
            get
            {
                // Uses Device.OperatorIdRevised only when a technician is already stored and the
                // revision is non-empty and different; with an empty stored value the revision is
                // ignored and the empty string is returned.
                if (!string.IsNullOrEmpty(_technician) && !string.IsNullOrEmpty(Device?.OperatorIdRevised) && Device?.OperatorIdRevised != _technician)
                {
                    return Device?.OperatorIdRevised;
                }
                return _technician;
            }
            set { _technician = value; }
        }

        private string _process = "";

        public string Process
        {
            get
            {
                // Same rule as Technician, with Device.Process as the revision.
                if (!string.IsNullOrEmpty(_process) && !string.IsNullOrEmpty(Device?.Process) && Device?.Process != _process)
                {
                    return Device?.Process;
                }
                return _process;
            }
            set { _process = value; }
        }

        /// <summary>
        /// Throws when Device is null, unlike Technician and Process, which tolerate a missing
        /// Device.
        /// </summary>
        public string UserNotes => Device.Notes;

        public string ChangeLog
        {
            get { return Device.ChangeLog; }
            set { Device.ChangeLog = value; }
        }

        public string Hash => Device.Hash;
    
        public string EncryptedHash => Device.EncryptedHash;

        public DeviceDTO Device { get; set; }

        /// <summary>
        /// The private setter keeps the constructor-created list; outside code extends it only
        /// through AddData.
        /// </summary>
        public List<DeviceDataDTO> RawData { get; private set; }

        public DeviceTraceDataBodyDTO TraceData { get; set; }

        /// <summary>
        /// Same list instance as RawData, not a copy.
        /// </summary>
        public List<DeviceDataDTO> DeviceData => RawData;

        public Constants.FileVerificationStates Status { get; set; }

        public string ErrorCode { get; set; }

        public string StatusMessage { get; set; }

        public string ExceptionMessage { get; set; }

        /// <summary>
        /// Appends in the given order without sorting or removing duplicates; a null argument makes
        /// AddRange throw.
        /// </summary>
        public void AddData(List<DeviceDataDTO> data)
        {
            RawData.AddRange(data);
        }

        #region Data Validation

        /// <summary>
        /// Walks messages in time order and, for each carrying trace data, computes an end time by
        /// adding the first element of the last tabular row, as seconds, to the message time,
        /// keeping the first start and latest end; it returns true.
        /// </summary>
        public bool ValidateRawData()
        {
            DateTime? lastTime = DateTime.MinValue;
            DateTime? currentFirstTime = DateTime.MinValue;

            // OrderBy is stable, so messages with equal times keep their insertion order.
            var ordered = RawData.OrderBy(f => f.Time).ToList();
            foreach (var data in ordered)
            {
                DateTime adjustedLastDateTime = data.Time;
                DateTime adjustedFirstDateTime = data.Time;
                if (data.Body.TraceDataBody_v1 != null)
                {
                    // Example: a message at 10:00:00 whose last row starts with 90 ends at
                    // 10:01:30. Last throws if the trace list or its value list is empty.
                    var traceDataValue = data.Body.TraceDataBody_v1.TraceData.Last().TabularDataPeriod.Value.Last();
                    var seconds = traceDataValue[0];

                    adjustedLastDateTime = adjustedFirstDateTime.AddSeconds(seconds);

                    // MinValue means no trace message has been seen yet, so only the first one
                    // sets the start time.
                    if (currentFirstTime == DateTime.MinValue)
                    {
                        currentFirstTime = adjustedFirstDateTime;
                        lastTime = adjustedLastDateTime;
                    }
                    else
                    {
                        lastTime = adjustedLastDateTime;
                    }
                }
            }

            return true;
        }

        #endregion
    }
}
