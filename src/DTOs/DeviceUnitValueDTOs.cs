namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// A temperature with its unit, "C" or "F"; Value is null when not set.
    /// </summary>
    public class DeviceUnitValueTemperatureDTO
    {
        public decimal? Value { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// A duration with its unit, such as "Minute".
    /// </summary>
    public class DeviceUnitValueTimeDTO
    {
        public decimal? Value { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// A joint identifier: its label (Description) and the value entered for it.
    /// </summary>
    public class DeviceUserDefinedValueDTO
    {
        public string Description { get; set; }
        public string Value { get; set; }
    }
}
