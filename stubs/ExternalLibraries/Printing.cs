// Stand-in for the DevExpress printing of a WPF control and its PDF export options, written from
// the program's callers (the temperature chart view). It holds the page settings but prints and
// exports nothing.
using System.Drawing.Printing;
using DevExpress.Xpf.Charts;

namespace DevExpress.Xpf.Printing
{
    /// <summary>
    /// Turns a chart into a printable document: CreateDocument first, then Print or ExportToPdf.
    /// </summary>
    public class PrintableControlLink
    {
        public PrintableControlLink(ChartControl control)
        {
        }

        public bool Landscape { get; set; }
        public Margins Margins { get; set; }

        public void CreateDocument()
        {
        }

        public void Print()
        {
        }

        public void ExportToPdf(string filePath, DevExpress.XtraPrinting.PdfExportOptions options)
        {
        }
    }
}

namespace DevExpress.XtraPrinting
{
    /// <summary>
    /// Options of a PDF export.
    /// </summary>
    public class PdfExportOptions
    {
        public PdfPasswordSecurityOptions PasswordSecurityOptions { get; } = new PdfPasswordSecurityOptions();
    }

    public class PdfPasswordSecurityOptions
    {
        public PdfPermissionsOptions PermissionsOptions { get; } = new PdfPermissionsOptions();
    }

    /// <summary>
    /// What a reader of the PDF is allowed to do.
    /// </summary>
    public class PdfPermissionsOptions
    {
        public bool EnableScreenReaders { get; set; }
    }
}
