using Newtonsoft.Json;

namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// One column of the data view. Name is the sensor name, such as TC01, and is empty for the
    /// reading time column; CustomLabel is the text the user gave the sensor. Both start empty,
    /// never null.
    /// </summary>
    public class DynamicColumnDTO
    {
        private string _dataField = "";
        private string _name = "";
        private string _customLabel = "";

        public string DataField { get { return _dataField; } set { _dataField = value ?? ""; } }
        public int Width { get; set; }
        public string Converter { get; set; }

        /// <summary>
        /// Index of the first column of the device this column belongs to, for example 7 for
        /// every column of a second device reading TC07 - TC12.
        /// </summary>
        public int ParentId { get; set; }
        public int Index { get; set; }
        public string Name { get { return _name; } set { _name = value ?? ""; } }
        public string CustomLabel { get { return _customLabel; } set { _customLabel = value ?? ""; } }
        public string TemperatureScale { get; set; }
        public bool IsSensorSelected { get; set; }

        /// <summary>
        /// The name followed by the custom label, for example "TC01 Inlet"; the time column, which
        /// has no name, reads as its custom label alone, such as "Time (EST)".
        /// </summary>
        [JsonIgnore]
        public string Label => (Name + " " + CustomLabel).Trim();

        /// <summary>
        /// The name, or "TC" and the two-digit Index when there is none, so the time column reads
        /// "TC00".
        /// </summary>
        [JsonIgnore]
        public string DisplayLabel => Name != "" ? Name : "TC" + Index.ToString().PadLeft(2, '0');

        [JsonIgnore]
        public string Header => Label;
    }
}
