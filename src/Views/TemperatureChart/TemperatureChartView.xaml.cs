/*
 * Keeps the check states of the temperature chart's legend (which sensor series are shown) in a
 * list that outlives view-model reloads, and prints or exports the chart. Events from the view
 * model drive the list. On unload the legend states are read into the list and passed out through
 * the event args. On reload the incoming states are merged in and applied to the legend again, and
 * on clear they are dropped. Export copies the on-screen chart through a stream, binds the copy to
 * the view model's data and sends it to the printer or to a PDF file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Printing;
using Insight.ArcReachHeaterData.UI.DTOs;
using Insight.ArcReachHeaterData.UI.Properties;
using Insight.ArcReachHeaterData.UI.ViewModels.TemperatureData;

namespace Insight.ArcReachHeaterData.UI.Views.TemperatureChart
{
	/// <summary>
	/// Interaction logic for TemperatureChartView.xaml
	/// </summary>
	public partial class TemperatureChartView
	{
		/// <summary>
		/// One entry per line series, holding its legend text and checked flag; several handlers
		/// replace the list rather than clearing it.
		/// </summary>
		private List<SensorStatus> SensorStatus { get; set; }
		private enum ExportTypes
		{
			Print = 0,
			Pdf = 1
		}

		public TemperatureChartView()
		{
			InitializeComponent();
			((TemperatureChartViewModel)DataContext).OnDataRefreshed -= DataRefreshed;
			((TemperatureChartViewModel)DataContext).OnDataRefreshed += DataRefreshed;
			((TemperatureChartViewModel)DataContext).OnDataUnLoad -= DataUnload;
			((TemperatureChartViewModel)DataContext).OnDataUnLoad += DataUnload;
			((TemperatureChartViewModel)DataContext).OnDataReLoad -= DataReload;
			((TemperatureChartViewModel)DataContext).OnDataReLoad += DataReload;
			((TemperatureChartViewModel)DataContext).OnDataClear -= DataClear;
			((TemperatureChartViewModel)DataContext).OnDataClear += DataClear;
			((TemperatureChartViewModel)DataContext).OnForceUnLoad -= ForceReload;
			((TemperatureChartViewModel)DataContext).OnForceUnLoad += ForceReload;

			SensorStatus = new List<SensorStatus>();
		}

		private void BeginDataRefreshed(object sender, EventArgs e)
		{
		}

		private void DataReload(object sender, CustomEventsArgs e)
		{
			if (e != null)
			{
				// A reload that carries a preheat flag only shows or hides the preheat series and
				// skips the merge.
				if (e.ProcessPreheat != null)
				{
					ShowHidePreheat(e.ProcessPreheat.Value);
					return;
				}
			}
			
			
			try
			{
				// The first reload after the list is emptied takes the incoming list itself; later
				// reloads only append sensors that are not yet known.
				if (SensorStatus.Count() == 0)
				{
					SensorStatus = e.SensorStatus;
				}

				MergeLegend(e.SensorStatus);
				UpdateLegend();
			}
			catch (Exception ex)
			{
				// Exceptions are caught and not rethrown, so a failed merge reports nothing to the
				// event raiser.
				string mess = ex.Message;
			}
		}

		private void ForceReload(object sender, CustomEventsArgs e)
		{
			 UpdateLegend();
		}
	

		private void ShowHidePreheat(bool show)
		{
			foreach (LegendItem item in HeatingChartControl.Legend.Items)
			{
				if (item.ChartElement.GetType() == typeof (LineSeries2D))
				{
					var lineSeries = (LineSeries2D) item.ChartElement;
					if (item.Text.StartsWith(Properties.Resources.Constant_Preheat))
					{
						lineSeries.CheckedInLegend = show;

					}
				}
			}
		}

		private void MergeLegend(List<SensorStatus> status)
		{
			if (status != null)
			{
				foreach (SensorStatus s in status)
				{
					// For example, a known entry "T1 " matches an incoming "T1 Inner", because the
					// incoming name starts with the trimmed "T1", so nothing is added.
					SensorStatus sSensorStatus = SensorStatus.Where(f => s.SensorName.StartsWith(f.SensorName.Trim())).FirstOrDefault();
					if (sSensorStatus == null)
					{
						SensorStatus.Add(s);
					}
				}
			}
		}

		


		private void UpdateLegend()
		{
			foreach (LegendItem item in HeatingChartControl.Legend.Items)
			{
				if (item.ChartElement.GetType() == typeof (LineSeries2D))
				{
					var lineSeries = (LineSeries2D) item.ChartElement;

					// Example: the legend text "Sensor 3" searches for "Sens", and texts of four
					// characters or fewer are used whole. The first entry that matches wins, so
					// series whose names share their first four characters all take that entry's
					// state.
					String searchValue = item.Text.Length > 4 ? item.Text.Substring(0, 4) : item.Text;
					var legend = (from f in SensorStatus where f.SensorName.Trim().StartsWith(searchValue) select f).FirstOrDefault();
					if (legend != null)
					{
						// A series with no matching entry keeps its current check state.
						lineSeries.CheckedInLegend = legend.SensorChecked;
					}
				}
			}
		}
		

		private void DataUnload(object sender, CustomEventsArgs e)
		{
			try
			{
				// The legend is read first so the states passed out match what the user last
				// checked.
				GetSensorSelections();

				if (e == null)
				{
					e = new CustomEventsArgs {SensorStatus = new List<SensorStatus>()};
				}
				// The args receive the same list instance that this view keeps.
				e.SensorStatus = SensorStatus;
			}
			catch (Exception ex)
			{
				string mess = ex.Message;
			}
		}

		private void DataClear(object sender, EventArgs e)
		{
			// Once the list is empty, the next reload takes the incoming list whole.
			SensorStatus = new List<SensorStatus>();
		}

		private void GetSensorSelections()
		{
			try
			{
				// The list is rebuilt from scratch, keyed by the full legend text.
				SensorStatus= new List<SensorStatus>();
				foreach (LegendItem item in HeatingChartControl.Legend.Items)
				{
					if (item.ChartElement.GetType() == typeof(LineSeries2D))
					{
						var lineSeries = (LineSeries2D)item.ChartElement;
						SensorStatus.Add(new SensorStatus {SensorName = item.Text, SensorChecked = lineSeries.CheckedInLegend});
					}
				}
			}
			catch (Exception ex)
			{
				string mess = ex.Message;
			}
		}

		private void DataRefreshed(object sender, EventArgs e)
		{
			var diagram = (XYDiagram2D)HeatingChartControl.Diagram;
			// New data resets both axes to their automatic range, which undoes any zoom or scroll.
			diagram.ActualAxisX.ActualVisualRange.SetAuto();
			diagram.ActualAxisY.ActualVisualRange.SetAuto();
		}

		private void PrintButton_Click(object sender, RoutedEventArgs e)
		{
			ExportChart(ExportTypes.Print);
		}

		private void PdfExportButton_Click(object sender, RoutedEventArgs e)
		{
			ExportChart(ExportTypes.Pdf);
		}

		private void EnteredPressedMaximum(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter || e.Key == Key.Return)
			{
				var chartModel = (TemperatureChartViewModel)DataContext;
				int temp;
				// Text that is not an integer is ignored, and the view model keeps its previous
				// maximum.
				if (int.TryParse(txtChartTempMax.Text, out temp))
				{
					chartModel.ChartTempMaximum = temp;
				}
			}
		}

		private void EnteredPressedMinimum(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter || e.Key == Key.Return)
			{
				var chartModel = (TemperatureChartViewModel)DataContext;
				int temp;
				if (int.TryParse(txtChartTempMin.Text, out temp))
				{
					chartModel.ChartTempMinimum = temp;
				}
			}
		}

		private void ExportChart(ExportTypes exportType)
		{
            // The legend states are refreshed from the on-screen chart before the copy is made.
            GetSensorSelections();
            var chart = new ChartControl();

            var chartViewModel = (TemperatureChartViewModel)DataContext;

            using (var ms = new MemoryStream())
            {
                // The on-screen chart is serialized and loaded into a new control, so the printout
                // shares its layout while the displayed chart stays unchanged. The seek is needed
                // because saving leaves the stream at its end.
                HeatingChartControl.SaveToStream(ms);
                ms.Seek(0, SeekOrigin.Begin);
                chart.LoadFromStream(ms);
            }

			// The copy gets its data by binding to the view model's ChartViewTemperatureData.
			var binding = new Binding("ChartViewTemperatureData")
			{
				Source = chartViewModel
			};
			chart.SetBinding(ChartControl.DataSourceProperty, binding);

			// The title from the resources is bound to this view's DataContext so that its own
			// bindings resolve against the view model.
			var chartTitle = (Title)Resources["PrintableChartTitle"];
			var dataContextBinding = new Binding("DataContext")
			{
				Source = this
			};
			chartTitle.SetBinding(FrameworkElement.DataContextProperty, dataContextBinding);

			chart.Titles.Add(chartTitle);
			chart.Background = Brushes.White;
			chart.BorderThickness = new Thickness(0);
			// Auto ranges are restored and navigation is turned off, so the output shows the whole
			// data range whatever the on-screen zoom is.
			var diag = (XYDiagram2D)chart.Diagram;
			diag.ActualAxisX.ActualVisualRange.SetAuto();
			diag.ActualAxisY.ActualVisualRange.SetAuto();
			diag.EnableAxisXNavigation = false;
			chart.Titles.First().Visible = true;
			chart.PrintOptions = new ChartPrintOptions();
			chart.PrintOptions.SizeMode = PrintSizeMode.Stretch;
			var link = new PrintableControlLink(chart);

			link.Landscape = true;
			// System.Drawing margins are in hundredths of an inch, so 30 gives 0.3 inch on each
			// side.
			link.Margins = new System.Drawing.Printing.Margins(30, 30, 30, 30);

			// The document must be created before it can be printed or exported.
			link.CreateDocument();

			if (exportType == ExportTypes.Print)
			{
				link.Print();
			}
			else if (exportType == ExportTypes.Pdf)
			{
				var pdfPath = chartViewModel.GetExportFilePath();
				var pdfOptions = new DevExpress.XtraPrinting.PdfExportOptions();
				pdfOptions.PasswordSecurityOptions.PermissionsOptions.EnableScreenReaders = true;

				// The PDF is written only when the view model returns a non-blank path.
				if (!String.IsNullOrWhiteSpace(pdfPath))
				{
					link.ExportToPdf(pdfPath, pdfOptions);
				}
			}
		}				
		
		private void ZoomInButton_Click(object sender, RoutedEventArgs e)
		{
			const int ZoomFactor = 2;

			var diagram = (XYDiagram2D)HeatingChartControl.Diagram;
			// Dividing by 2 gives the diagram's centre, so a diagram of 800 by 400 zooms around
			// (400, 200).
			diagram.ZoomIn(new Point(diagram.ActualWidth/ZoomFactor, diagram.ActualHeight/ZoomFactor)); 
		}

		private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
		{
			const int ZoomFactor = 2;

			var diagram = (XYDiagram2D)HeatingChartControl.Diagram;
			diagram.ZoomOut(new Point(diagram.ActualWidth / ZoomFactor, diagram.ActualHeight / ZoomFactor));
		}

		private void HeatingChartControl_TargetUpdated(object sender, DataTransferEventArgs e)
		{
			// The legend states are applied again whenever a binding on the chart pushes new data
			// to it.
			UpdateLegend();
		}
	}
	

}
