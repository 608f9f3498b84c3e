/*
 * Carries a heat cycle configuration: bakeout soak, ramp-down and end settings, operator and
 * extension identifiers, three user-defined values, command temperature target with its bounds,
 * and a process name.
 */
namespace Insight.ArcReachHeaterData.UI.DTOs
{
    public class DeviceHeatCycleConfigurationBodyDTOv2
    {
        public DeviceUnitValueTemperatureDTO Bakeout_SoakTemp { get; set; }
        public DeviceUnitValueTimeDTO Bakeout_SoakTime { get; set; }
        /// <summary>
        /// Typed as a temperature value here, whereas DeviceStartHeatCycleBodyDTOv2 types its
        /// property of the same name as a time value.
        /// </summary>
        public DeviceUnitValueTemperatureDTO Bakeout_RampDownRate { get; set; }
        public DeviceUnitValueTemperatureDTO Bakeout_EndTemp { get; set; }
        public string OperatorId { get; set; }
        public string ExtensionSerial { get; set; }
        public DeviceUserDefinedValueDTO UserDefined1 { get; set; }
        public DeviceUserDefinedValueDTO UserDefined2 { get; set; }
        public DeviceUserDefinedValueDTO UserDefined3 { get; set; }
        public DeviceUnitValueTemperatureDTO CommandTempTarget { get; set; }
        public DeviceUnitValueTemperatureDTO CommandTempMin { get; set; }
        public DeviceUnitValueTemperatureDTO CommandTempMax { get; set; }

        public string Process { get; set; }
    }
}
