namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// The first version of the joint setup: operator, identifiers and the preheat band, without
    /// bakeout.
    /// </summary>
    public class DeviceHeatCycleConfigurationBodyDTO
    {
        public string OperatorId { get; set; }
        public DeviceUserDefinedValueDTO UserDefined1 { get; set; }
        public DeviceUserDefinedValueDTO UserDefined2 { get; set; }
        public DeviceUserDefinedValueDTO UserDefined3 { get; set; }
        public DeviceUnitValueTemperatureDTO CommandTempTarget { get; set; }
        public DeviceUnitValueTemperatureDTO CommandTempMin { get; set; }
        public DeviceUnitValueTemperatureDTO CommandTempMax { get; set; }
    }
}
