using System.Collections.Generic;
using Insight.ArcReachHeaterData.UI.DTOs;

namespace Insight.ArcReachHeaterData.UI.Common.Helpers
{
    /// <summary>
    /// The readings of one file as LoadFileService lays them out: chart points, data view rows and
    /// the preheat limit lines.
    /// </summary>
    public class LoadTemperatureFile
    {
        public List<TemperatureDataChartViewDTO> ChartTemperaturesData { get; set; } = new List<TemperatureDataChartViewDTO>();
        public List<TemperatureDataDataViewDTO> DataViewTemperatureData { get; set; } = new List<TemperatureDataDataViewDTO>();
        public List<TemperatureDataChartViewDTO> PreheatValues { get; set; } = new List<TemperatureDataChartViewDTO>();
    }
}
