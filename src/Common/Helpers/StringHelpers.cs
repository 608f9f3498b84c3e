using System;
using System.IO;
using System.Linq;

namespace Insight.ArcReachHeaterData.UI.Common.Helpers
{
    public static class StringHelpers
    {
        /// <summary>
        /// Joins the non-empty identifiers, the serial and the start date with "_", drops the
        /// characters a file name cannot hold and adds the extension: "J1_J2_AR100001_2024-05-01.pdf".
        /// </summary>
        public static string CreateFileName(string identifier1, string identifier2, string identifier3, string serialNumber, string extension, DateTime? startDate = null)
        {
            var parts = new[] { identifier1, identifier2, identifier3, serialNumber, startDate?.ToString("yyyy-MM-dd") };
            var name = string.Join("_", parts.Where(f => !string.IsNullOrWhiteSpace(f)).Select(f => f.Trim()));
            name = new string(name.Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
            return name + extension;
        }

        /// <summary>
        /// Replaces a trailing extension, whatever its case, by another: ("a.dat.mlr", ".dat.mlr",
        /// ".mlrdat") gives "a.mlrdat". A name not ending with it comes back unchanged.
        /// </summary>
        public static string AdjustFileNameExtensions(string fileName, string extension, string newExtension)
        {
            if (fileName != null && fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            {
                return fileName.Substring(0, fileName.Length - extension.Length) + newExtension;
            }
            return fileName;
        }

        /// <summary>
        /// 12.50 gives "12.5" and 12.00 gives "12"; null gives "".
        /// </summary>
        public static string DecimalToStringRemoveTrailingZeroes(decimal? value)
        {
            return value.HasValue ? value.Value.ToString("0.############################") : "";
        }
    }
}
