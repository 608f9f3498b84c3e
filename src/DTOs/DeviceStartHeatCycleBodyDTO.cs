/*
 * Carries the values fixed at the start of a heat cycle: the three joint identifiers, the
 * operator, the process and tool details, and the preheat band.
 */
namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// The header the device records when a heat cycle starts.
    /// </summary>
    public class DeviceStartHeatCycleBodyDTO
    {
        public DeviceUserDefinedValueDTO UserDefined1 { get; set; }
        public DeviceUserDefinedValueDTO UserDefined2 { get; set; }
        public DeviceUserDefinedValueDTO UserDefined3 { get; set; }
        public string OperatorId { get; set; }
        public string Process { get; set; }
        public string HeatCycleId { get; set; }
        public string ExtensionSerial { get; set; }
        public string ToolType { get; set; }
        /// <summary>
        /// Each limit carries its own Unit, with no unit shared across the three.
        /// </summary>
        public DeviceUnitValueTemperatureDTO CommandTempTarget { get; set; }
        public DeviceUnitValueTemperatureDTO CommandTempMin { get; set; }
        public DeviceUnitValueTemperatureDTO CommandTempMax { get; set; }
    }
}
