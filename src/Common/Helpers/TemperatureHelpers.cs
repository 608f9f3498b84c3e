using System;

namespace Insight.ArcReachHeaterData.UI.Common.Helpers
{
    /// <summary>
    /// Converts between the scales "C" and "F". A value in the same scale, or in a scale other
    /// than these two, comes back unchanged; every result is rounded to the given decimals.
    /// </summary>
    public static class TemperatureHelpers
    {
        /// <summary>
        /// F = C x 9/5 + 32, so -273.2 °C is -459.76 °F and 315.6 °C is 600.08 °F.
        /// </summary>
        public static decimal ConvertTemperature(decimal value, string fromScale, string toScale, int decimals)
        {
            if (fromScale == "C" && toScale == "F")
            {
                value = value * 9 / 5 + 32;
            }
            else if (fromScale == "F" && toScale == "C")
            {
                value = (value - 32) * 5 / 9;
            }
            return Math.Round(value, decimals);
        }

        /// <summary>
        /// Null stays null.
        /// </summary>
        public static decimal? ConvertTemperature(decimal? value, string fromScale, string toScale, int decimals = 2)
        {
            return value.HasValue ? ConvertTemperature(value.Value, fromScale, toScale, decimals) : (decimal?)null;
        }

        /// <summary>
        /// A rate such as degrees per minute has no offset: F = C x 9/5.
        /// </summary>
        public static decimal ConvertTemperatureRate(decimal value, string fromScale, string toScale, int decimals)
        {
            if (fromScale == "C" && toScale == "F")
            {
                value = value * 9 / 5;
            }
            else if (fromScale == "F" && toScale == "C")
            {
                value = value * 5 / 9;
            }
            return Math.Round(value, decimals);
        }

        public static decimal? ConvertTemperatureRate(decimal? value, string fromScale, string toScale, int decimals = 2)
        {
            return value.HasValue ? ConvertTemperatureRate(value.Value, fromScale, toScale, decimals) : (decimal?)null;
        }

        /// <summary>
        /// Rounds to a whole number; null stays null.
        /// </summary>
        public static int? ConvertDecimalToInt(decimal? value)
        {
            return value.HasValue ? (int)Math.Round(value.Value) : (int?)null;
        }
    }
}
