using Insight.ArcReachHeaterData.UI.DTOs;

namespace Insight.ArcReachHeaterData.UI.Dialogs
{
    /// <summary>
    /// Data of the sensor label dialog: the column config whose custom labels the user edits.
    /// </summary>
    public class TCConfigureDialogViewModel
    {
        public DynamicColumnConfigDTO DynamicColumnConfig { get; set; }
    }
}
