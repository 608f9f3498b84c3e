using System;

namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// One point of a chart line: a sensor's reading at a time. A null ReadingValue leaves a gap.
    /// </summary>
    public class TemperatureDataChartViewDTO
    {
        public string SensorName { get; set; }
        public string SensorLabel { get; set; }
        public DateTime ReadingTime { get; set; }
        public int? ReadingValue { get; set; }

        /// <summary>
        /// Seconds from the start of the heat cycle.
        /// </summary>
        public double Interval { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// The last four characters of the serial number, or all of a shorter one; empty when
        /// there is none.
        /// </summary>
        public string ShortSerialNumber => SerialNumber == null ? "" : SerialNumber.Substring(Math.Max(0, SerialNumber.Length - 4));
        public bool IsSpike { get; set; }
    }
}
