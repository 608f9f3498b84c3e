using System.ComponentModel;
using Insight.ArcReachHeaterData.UI.DTOs;

namespace Insight.ArcReachHeaterData.UI.Dialogs
{
    /// <summary>
    /// Data of the remove dialog: the open files, of which the ticked ones (IsSelected) are
    /// removed.
    /// </summary>
    public class RemoveFileDialogViewModel
    {
        public BindingList<FileListDTO> FileList { get; set; }
    }
}
