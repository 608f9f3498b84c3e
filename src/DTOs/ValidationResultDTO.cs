namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// The validation service's answer for a data file.
    /// </summary>
    public class ValidationResultDTO
    {
        public bool Success { get; set; }
        public string Error { get; set; }
    }
}
