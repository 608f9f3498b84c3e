namespace Insight.ArcReachHeaterData.UI.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Quotes a value for one CSV cell, doubling its quotes: a "b" gives "a ""b""". Null gives
        /// an empty cell.
        /// </summary>
        public static string ToCSV(this string value)
        {
            if (value == null)
            {
                return "";
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Quotes a joint identifier as a text formula, ="007", so a spreadsheet keeps it as text
        /// and leading zeros stay.
        /// </summary>
        public static string ToCSVSpecial(this string value)
        {
            if (value == null)
            {
                return "";
            }
            return ("=\"" + value.Replace("\"", "\"\"") + "\"").ToCSV();
        }
    }
}
