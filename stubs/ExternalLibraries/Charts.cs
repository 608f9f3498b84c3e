// Stand-in for the DevExpress WPF chart control, written from the program's callers (the
// temperature chart view and its XAML). It holds what the view sets and reads, but draws
// nothing: no series, so its legend stays empty, and zooming changes nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// The chart element of the view, bound to its data through DataSource.
    /// </summary>
    public class ChartControl : Control
    {
        #region "Fields"
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(object), typeof(ChartControl));
        #endregion "Fields"

        #region "Properties"
        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public Legend Legend { get; } = new Legend();

        public XYDiagram2D Diagram { get; } = new XYDiagram2D();

        public Collection<Title> Titles { get; } = new Collection<Title>();

        public ChartPrintOptions PrintOptions { get; set; }
        #endregion "Properties"

        #region "Public methods"
        /// <summary>
        /// Writes the chart layout to the stream; the stand-in has none to write.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
        }

        /// <summary>
        /// Reads a layout written by SaveToStream; the stand-in has none to read.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
        }
        #endregion "Public methods"
    }

    /// <summary>
    /// The chart legend: one item per series shown.
    /// </summary>
    public class Legend
    {
        public List<LegendItem> Items { get; } = new List<LegendItem>();
    }

    /// <summary>
    /// A legend entry: the series it stands for and its text.
    /// </summary>
    public class LegendItem
    {
        public object ChartElement { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// A line series; CheckedInLegend is whether it is shown.
    /// </summary>
    public class LineSeries2D
    {
        public bool CheckedInLegend { get; set; }
    }

    /// <summary>
    /// The plot area, with its two axes and its zoom.
    /// </summary>
    public class XYDiagram2D : FrameworkElement
    {
        #region "Properties"
        public Axis2D ActualAxisX { get; } = new Axis2D();
        public Axis2D ActualAxisY { get; } = new Axis2D();

        /// <summary>
        /// Whether the user may scroll and zoom along the X axis.
        /// </summary>
        public bool EnableAxisXNavigation { get; set; }
        #endregion "Properties"

        #region "Public methods"
        public void ZoomIn(Point center)
        {
        }

        public void ZoomOut(Point center)
        {
        }
        #endregion "Public methods"
    }

    /// <summary>
    /// An axis of the diagram.
    /// </summary>
    public class Axis2D
    {
        public AxisRange ActualVisualRange { get; } = new AxisRange();
    }

    /// <summary>
    /// The part of an axis in view.
    /// </summary>
    public class AxisRange
    {
        /// <summary>
        /// Brings the whole data range back into view, undoing any zoom.
        /// </summary>
        public void SetAuto()
        {
        }
    }

    /// <summary>
    /// A chart title; its Content is the text shown.
    /// </summary>
    public class Title : ContentControl
    {
        public bool Visible { get; set; }
    }

    /// <summary>
    /// How the chart is laid out on the printed page.
    /// </summary>
    public class ChartPrintOptions
    {
        public PrintSizeMode SizeMode { get; set; }
    }

    public enum PrintSizeMode
    {
        Stretch
    }
}
