namespace Insight.ArcReachHeaterData.UI.Dialogs
{
    /// <summary>
    /// Text of an AutoCloseMessageBox: the message and the window caption.
    /// </summary>
    public class AutoCloseMessageBoxViewModel
    {
        public AutoCloseMessageBoxViewModel(string message, string caption)
        {
            Message = message;
            Caption = caption;
        }

        public string Message { get; private set; }
        public string Caption { get; private set; }
    }
}
