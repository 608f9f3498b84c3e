namespace Insight.ArcReachHeaterData.UI.Common.Helpers
{
    /// <summary>
    /// Used by the setters of the whole-number inputs, where an emptied text box gives null.
    /// </summary>
    public static class TextToNullInt
    {
        public static int? SetIntValue(int? value)
        {
            return value;
        }
    }
}
