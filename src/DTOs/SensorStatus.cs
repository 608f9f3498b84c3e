namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// Whether a sensor's line is ticked in the chart legend.
    /// </summary>
    public class SensorStatus
    {
        public string SensorName { get; set; }
        public bool SensorChecked { get; set; }
    }

    public delegate void SensorStatusLoadEventHandler(object sender, CustomEventsArgs e);
}
