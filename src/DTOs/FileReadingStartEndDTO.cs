/*
 * Records one serial number's reading span: start and end times with minimum and maximum decimal
 * values.
 */
using System;

namespace Insight.ArcReachHeaterData.UI.DTOs
{
    public class FileReadingStartEndDTO
    {
        public string SerialNumber { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
    }
}
