/*
 * Holds twelve numbered TC lead values as plain strings with no logic; each property stays null
 * until assigned.
 */
namespace Insight.ArcReachHeaterData.UI.DTOs
{
    public class CustomTemperatureControls
    {
        public string TCLead1 { get; set; }
        public string TCLead2 { get; set; }
        public string TCLead3 { get; set; }
        public string TCLead4 { get; set; }
        public string TCLead5 { get; set; }
        public string TCLead6 { get; set; }
        public string TCLead7 { get; set; }
        public string TCLead8 { get; set; }
        public string TCLead9 { get; set; }
        public string TCLead10 { get; set; }
        public string TCLead11 { get; set; }
        public string TCLead12 { get; set; }
    }
}
