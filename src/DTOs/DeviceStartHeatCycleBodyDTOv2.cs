/*
 * Extends the start heat cycle body with four bakeout settings: soak temperature, soak time,
 * ramp-down rate and end temperature.
 */
namespace Insight.ArcReachHeaterData.UI.DTOs
{
    public class DeviceStartHeatCycleBodyDTOv2 : DeviceStartHeatCycleBodyDTO
    {
        public DeviceUnitValueTemperatureDTO Bakeout_SoakTemp { get; set; }
        public DeviceUnitValueTimeDTO Bakeout_SoakTime { get; set; }
        public DeviceUnitValueTimeDTO Bakeout_RampDownRate { get; set; }
        public DeviceUnitValueTemperatureDTO Bakeout_EndTemp { get; set; }
    }
}
