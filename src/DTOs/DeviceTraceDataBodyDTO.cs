using System.Collections.Generic;

namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// The recorded temperatures of a heat cycle.
    /// </summary>
    public class DeviceTraceDataBodyDTO
    {
        public List<DeviceTraceDataDTO> TraceData { get; set; }
    }

    public class DeviceTraceDataDTO
    {
        public DeviceTabularDataPeriodDTO TabularDataPeriod { get; set; }
    }

    /// <summary>
    /// A table of readings. ColumnDefs describe the columns: a TimeOffset in seconds, then one
    /// Temp column per thermocouple. Each row of Value holds the offset and then the readings,
    /// for example [30, 150.5, 148.2].
    /// </summary>
    public class DeviceTabularDataPeriodDTO
    {
        public List<DeviceTabularDataPeriodColumnDefDTO> ColumnDefs { get; set; }
        public List<List<double>> Value { get; set; }
    }

    public class DeviceTabularDataPeriodColumnDefDTO
    {
        public string Type { get; set; }
        public string Unit { get; set; }
    }
}
