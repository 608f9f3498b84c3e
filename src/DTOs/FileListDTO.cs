using System;
using System.Windows.Media;

namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// A file in the list of open files, with its verification state.
    /// </summary>
    public class FileListDTO
    {
        public string FileName { get; set; }
        public ImageSource FileImage { get; set; }
        public bool IsMergedFile { get; set; }
        public string FileVerificationStateDescription { get; set; }
        public DateTime? ReadingStartDateTime { get; set; }

        /// <summary>
        /// Ticked in the remove dialog for the files to remove.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
