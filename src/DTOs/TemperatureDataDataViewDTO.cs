using System;

namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// One row of the data view: the readings of TC01 to TC12 at a reading time, null where a
    /// sensor has no reading.
    /// </summary>
    public class TemperatureDataDataViewDTO
    {
        public DateTime ReadingTime { get; set; }
        public int? TC01 { get; set; }
        public string TC01Label { get; set; }
        public int? TC02 { get; set; }
        public string TC02Label { get; set; }
        public int? TC03 { get; set; }
        public string TC03Label { get; set; }
        public int? TC04 { get; set; }
        public string TC04Label { get; set; }
        public int? TC05 { get; set; }
        public string TC05Label { get; set; }
        public int? TC06 { get; set; }
        public string TC06Label { get; set; }
        public int? TC07 { get; set; }
        public string TC07Label { get; set; }
        public int? TC08 { get; set; }
        public string TC08Label { get; set; }
        public int? TC09 { get; set; }
        public string TC09Label { get; set; }
        public int? TC10 { get; set; }
        public string TC10Label { get; set; }
        public int? TC11 { get; set; }
        public string TC11Label { get; set; }
        public int? TC12 { get; set; }
        public string TC12Label { get; set; }
    }
}
