namespace Insight.ArcReachHeaterData.UI.Common.Constants
{
    /// <summary>
    /// Names of pages as stored in the PageToStartOn setting.
    /// </summary>
    public enum PageKey
    {
        TempChart
    }
}
