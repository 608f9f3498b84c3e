namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// A choice of a list: the stored Code and the Description shown.
    /// </summary>
    public class LookupItemDTO
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
