namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// The body of a device message; a message carries one of these parts and leaves the others
    /// null.
    /// </summary>
    public class DeviceBodyDTO
    {
        public DeviceTraceDataBodyDTO TraceDataBody_v1 { get; set; }
        public DeviceStartHeatCycleBodyDTO StartHeatCycleBody_v1 { get; set; }
        public DeviceStartHeatCycleBodyDTOv2 StartHeatCycleBody_v2 { get; set; }
        public DeviceHeatCycleConfigurationBodyDTO HeatCycleConfigurationBody_v1 { get; set; }
        public DeviceHeatCycleConfigurationBodyDTOv2 HeatCycleConfigurationBody_v2 { get; set; }
    }
}
