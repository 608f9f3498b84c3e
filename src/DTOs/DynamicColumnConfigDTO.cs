using System.Collections.Generic;

namespace Insight.ArcReachHeaterData.UI.DTOs
{
    /// <summary>
    /// The columns of the data view and the sensors of the chart: the reading time column first,
    /// then one column per thermocouple, then the preheat lines. It is saved with a data file.
    /// </summary>
    public class DynamicColumnConfigDTO
    {
        public List<DynamicColumnDTO> Columns { get; set; }
    }
}
