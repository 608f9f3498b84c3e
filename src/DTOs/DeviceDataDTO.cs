/*
 * Describes one timestamped device message, keyed by device and message serial, with its body, and
 * a heat cycle body with id, lifetime count and duration.
 */
using System;

namespace Insight.ArcReachHeaterData.UI.DTOs
{
    public class DeviceDataDTO
    {
        public DateTime Time { get; set; }
        public string DeviceSerial { get; set; }
        public int MessageSerial { get; set; }

        public DeviceBodyDTO Body { get; set; }
    }

    public class DeviceHeatCycleBodyDTO
    {
        public string HeatCyleId { get; set; }
        public int LifetimeHeatCycle { get; set; }

        public DeviceUnitValueTimeDTO HeatCycleDuration { get; set; }
    }
}
