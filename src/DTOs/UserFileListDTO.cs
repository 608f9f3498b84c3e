namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// A data file chosen to be read. IsAddFile marks a file the user appended, which is then
    /// treated as merged.
    /// </summary>
    public class UserFileListDTO
    {
        public string FileName { get; set; }
        public bool IsAddFile { get; set; }
    }
}
