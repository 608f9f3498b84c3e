/*
 * Loads temperature log files from heater devices, checks them, and shows their readings both as
 * chart series and as a table with the columns TC01 to TC12. SelectAndLoadFile (or OnLoaded, for a
 * startup file) calls ReadFile, which fills _userSelectedFiles through LoadFileService.
 * VerifyReadInFiles then copies the header values into the bound properties, relabels the sensors
 * and validates each file by hash and by the service. _userSelectedFiles and DynamicColumnConfig
 * are the shared state that saving, CSV export, label edits and legend restore all read. The view
 * is driven through events: OnDataUnLoad lets it fill in sensor check states, OnDataReLoad hands
 * them back, and OnDataRefreshed asks it to redraw.
 */
using DevExpress.Mvvm.Native;
using Insight.ArcReachHeaterData.UI.Common;
using Insight.ArcReachHeaterData.UI.Common.Commands;
using Insight.ArcReachHeaterData.UI.Common.Constants;
using Insight.ArcReachHeaterData.UI.Common.Extensions;
using Insight.ArcReachHeaterData.UI.Common.Helpers;
using Insight.ArcReachHeaterData.UI.Dialogs;
using Insight.ArcReachHeaterData.UI.DTOs;
using Insight.ArcReachHeaterData.UI.Logging;
using Insight.ArcReachHeaterData.UI.ServiceProxies;
using Insight.ArcReachHeaterData.UI.ViewModels.Base;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using AppContext = Insight.ArcReachHeaterData.UI.Common.AppContext;

namespace Insight.ArcReachHeaterData.UI.ViewModels.TemperatureData
{
	public class TemperatureChartViewModel : BaseViewModel
	{
		public TemperatureChartViewModel()
		{
		}

		/// <summary>
		/// Raised, always with null arguments, after chart or table collections are replaced, so
		/// the view redraws from the new collections.
		/// </summary>
		public EventHandler OnDataRefreshed;
		/// <summary>
		/// Handed a CustomEventsArgs carrying sensor check states and the preheat flag, so the view
		/// can restore legend check boxes and preheat line visibility after data changes.
		/// </summary>
		public SensorStatusLoadEventHandler OnDataReLoad;
		/// <summary>
		/// Raised by SaveLegendStatus with an args object that handlers fill with the current
		/// sensor check states; PopulateModifiedDataObject reads args.SensorStatus right after this
		/// call.
		/// </summary>
		public SensorStatusLoadEventHandler OnDataUnLoad;
		public SensorStatusLoadEventHandler OnForceUnLoad;
		public EventHandler OnDataClear;

		/// <summary>
		/// Prefix used to rebuild sensor labels in two-digit form, so "3" becomes "TC03".
		/// </summary>
		private const string _labelPrefix = "TC";
		/// <summary>
		/// Limit values that TemperatureIsSet treats as not set; they are compared after rounding
		/// to whole degrees.
		/// </summary>
		private const decimal _preheatMinTempC = -273.2M;
		private const decimal _preheatMaxTempC = 999.9M;

		/// <summary>
		/// Shown by ClearData during a merge when more than one column carries a custom label.
		/// </summary>
		private readonly string reallocationMessage = "Note: Customized TC label(s) were removed after merging data files.";
		private readonly string applyingCustomLabels = "Applying Custom Labels . . .";

		/// <summary>
		/// Whether preheat min and max lines are shown; ShowPreheatLines flips it, and every
		/// OnDataReLoad raised after a load passes it on.
		/// </summary>
		private bool showingPreheat { get; set; } = false;
		/// <summary>
		/// File set from the last successful selection; ReadFile reloads this set when a merge is
		/// refused, and a ClearCommand empties it.
		/// </summary>
		private List<UserFileListDTO> _lastReadInFiles = new List<UserFileListDTO>();
		/// <summary>
		/// Everything read from the current files: per-file data in FilesReadIn plus the merged
		/// values that AppendMergeFiles copies into the bound properties.
		/// </summary>
		private ReadInFilesDTO _userSelectedFiles = new ReadInFilesDTO();

		/// <summary>
		/// Scale of every value this view model currently holds; RefreshPage compares it with the
		/// application setting to decide whether to convert.
		/// </summary>
		private string _temperatureScale = AppContext.Settings.TemperatureScale;
		public string TemperatureScale
		{
			get
			{
				return _temperatureScale;
			}
			set
			{
				_temperatureScale = value;
				NotifyPropertyChanged();
				// Axis title and crosshair patterns embed the scale text, so bindings on them are
				// refreshed here as well.
				NotifyPropertyChanged("ChartYAxisTitle");
				NotifyPropertyChanged("ChartCrossHairLabelPattern");
				NotifyPropertyChanged("ChartCrossHairHeaderLabelPattern");
			}
		}

		private DateTime _heatCycleStartTime = new DateTime();
		public DateTime HeatCycleStartTime
		{
			get
			{
				return _heatCycleStartTime;
			}
			set
			{
				_heatCycleStartTime = value;
				NotifyPropertyChanged();
			}
		}

		private bool _filterSpikes = false;
		public bool FilterSpikes
		{
			get
			{
				return _filterSpikes;
			}
			set
			{
				_filterSpikes = value;
				NotifyPropertyChanged();
			}
		}

		private string _changeLog;
		public string ChangeLog
		{
			get
			{
				return _changeLog;
			}
			set
			{
				_changeLog = value;
				NotifyPropertyChanged();
			}
		}

		private string _jointIdentifierLabel1 = AppContext.Settings.JointIdentifier1;
		public string JointIdentifierLabel1
		{
			get
			{
				return _jointIdentifierLabel1;
			}
			set
			{
				// Null or empty input falls back to the application's label, so the label is blank
				// only when the setting itself is blank.
				_jointIdentifierLabel1 = string.IsNullOrEmpty(value) ? AppContext.Settings.JointIdentifier1 : value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("HasJointIdentifier1");
			}
		}

		private string _jointIdentifierLabel2 = AppContext.Settings.JointIdentifier2;
		public string JointIdentifierLabel2
		{
			get
			{
				return _jointIdentifierLabel2;
			}
			set
			{
				_jointIdentifierLabel2 = string.IsNullOrEmpty(value) ? AppContext.Settings.JointIdentifier2 : value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("HasJointIdentifier2");

			}
		}

		private string _jointIdentifierLabel3 = AppContext.Settings.JointIdentifier3;
		public string JointIdentifierLabel3
		{
			get
			{
				return _jointIdentifierLabel3;
			}
			set
			{
				_jointIdentifierLabel3 = string.IsNullOrEmpty(value) ? AppContext.Settings.JointIdentifier3 : value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("HasJointIdentifier3");
			}
		}

		private string _jointIdentifier1;
		public string JointIdentifier1
		{
			get
			{
				return _jointIdentifier1;
			}
			set
			{
				_jointIdentifier1 = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("HasJointIdentifier1");
				// HasPreheatSetPoint is computed from JointIdentifier1, so it is re-announced
				// here.
				NotifyPropertyChanged("HasPreheatSetPoint");
			}
		}

		private string _jointIdentifier2;
		public string JointIdentifier2
		{
			get
			{
				return _jointIdentifier2;
			}
			set
			{
				_jointIdentifier2 = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("HasJointIdentifier2");
			}
		}

		private string _jointIdentifier3;
		public string JointIdentifier3
		{
			get
			{
				return _jointIdentifier3;
			}
			set
			{
				_jointIdentifier3 = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("HasJointIdentifier3");
			}
		}

		private string _technician;
		public string Technician
		{
			get
			{
				return _technician;
			}
			set
			{
				_technician = value;
				NotifyPropertyChanged();

			}
		}

		private decimal? _preheatSetPoint;
		public decimal? PreheatSetPoint
		{
			get
			{
				return _preheatSetPoint;
			}
			set
			{
				_preheatSetPoint = value;
				NotifyPropertyChanged();

			}
		}

		/// <summary>
		/// The Celsius floor converted to Fahrenheit and rounded to whole degrees, which is the
		/// form TemperatureIsSet compares against.
		/// </summary>
		private decimal _preheatMinTempF
		{
			get
			{
				return TemperatureHelpers.ConvertTemperature(_preheatMinTempC, "C", "F", 0);
			}
		}

		private decimal? _preheatMinimumTemp;
		public decimal? PreheatMinimumTemp
		{
			get
			{
				return _preheatMinimumTemp;
			}
			set
			{
				_preheatMinimumTemp = value;
				NotifyPropertyChanged();
				// DisplayMinMaxButton depends on both limits through TemperatureIsSet.
				NotifyPropertyChanged("DisplayMinMaxButton");
			}
		}

		private decimal _preheatMaxTempF
		{
			get
			{
				return TemperatureHelpers.ConvertTemperature(_preheatMaxTempC, "C", "F", 0);
			}
		}

		private decimal? _preheatMaximumTemp;
		public decimal? PreheatMaximumTemp
		{
			get
			{
				return _preheatMaximumTemp;
			}
			set
			{
				_preheatMaximumTemp = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("DisplayMinMaxButton");
			}
		}

		private decimal? _holdtemperature;
		public decimal? HoldTemperature
		{
			get
			{
				return _holdtemperature;
			}
			set
			{
				_holdtemperature = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("DisplayBakeoutValues");

			}
		}

		private decimal? _endtemperature;
		public decimal? EndTemperature
		{
			get
			{
				return _endtemperature;
			}
			set
			{
				_endtemperature = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("DisplayBakeoutValues");

			}
		}
		private decimal? _rampdowntime;
		public decimal? RampDownTime
		{
			get
			{
				return _rampdowntime;
			}
			set
			{
				_rampdowntime = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("DisplayBakeoutValues");

			}
		}

		private TimeSpan? _holdtime;
		public TimeSpan? HoldTime
		{
			get
			{
				return _holdtime;
			}
			set
			{
				_holdtime = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("DisplayBakeoutValues");

			}
		}

		private string _deviceSerial;
		public string DeviceSerial
		{
			get
			{
				return _deviceSerial;
			}
			set
			{
				_deviceSerial = value;
				NotifyPropertyChanged();

			}
		}

		private string _extensionSerial;
		public string ExtensionSerial
		{
			get
			{
				return _extensionSerial;
			}
			set
			{
				_extensionSerial = value;
				NotifyPropertyChanged();

			}
		}

		private string _ToolType;
		public string ToolType
		{
			get
			{
				return _ToolType;
			}
			set
			{
				_ToolType = value;
				NotifyPropertyChanged();

			}
		}

		private string _userNotes;
		public string UserNotes
		{
			get
			{
				return _userNotes;
			}
			set
			{
				_userNotes = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("FormatedUserNotes");
			}
		}

		private List<FileListDTO> _fileList;

		public List<FileListDTO> FileList
		{
			get
			{
				if (_fileList == null)
				{
					return null;
				}
				// Returns a fresh list ordered by reading start time on each get, so adding to the
				// returned list does not change the stored field.
				return _fileList.OrderBy(f => f.ReadingStartDateTime).ToList();

			}
			set
			{
				_fileList = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("CanSave");
				NotifyPropertyChanged("CanMergeTemperatureFile");
				NotifyPropertyChanged("FileListVisibility");
			}
		}

		public string FormatedUserNotes
		{
			get
			{
				// Drops Windows line breaks so the notes show on one line; a lone "\n" is kept.
				return UserNotes?.Replace("\r\n", "");
			}
		}

		public bool HasJointIdentifier1
		{
			get
			{
				return !string.IsNullOrWhiteSpace(JointIdentifier1);
			}
		}

		public bool HasJointIdentifier2
		{
			get
			{
				// True when a value is present or when the settings require this identifier, so a
				// required field shows even while empty.
				return !string.IsNullOrWhiteSpace(JointIdentifier2) || AppContext.Settings.IsJointIdentifierRequired2;
			}
		}

		public bool HasJointIdentifier3
		{
			get
			{
				return !string.IsNullOrWhiteSpace(JointIdentifier3) || AppContext.Settings.IsJointIdentifierRequired3;
			}
		}

		public bool HasPreheatSetPoint
		{
			get
			{
				return !string.IsNullOrWhiteSpace(JointIdentifier1);
			}
		}

		public bool CanSave
		{
			get
			{
				// Saving needs only a loaded file name; Save checks separately that files were
				// read in.
				if (string.IsNullOrWhiteSpace(FileName1))
				{
					return false;
				}

				return true;
			}
		}

		public string TCNumbersDevice
		{
			get
			{
				// Range of column names that belong to device 1, for example "TC01 - TC12" when
				// those are the first and last names by index.
				return CreateTCNumberString(1);
			}
		}

		private bool _displayPreheatLinesOnChart;
		public bool DisplayPreheatLinesOnChart
		{
			get
			{
				return _displayPreheatLinesOnChart;
			}
			set
			{
				_displayPreheatLinesOnChart = value;
				NotifyPropertyChanged();
			}
		}

		private ObservableCollection<TemperatureDataChartViewDTO> _preHeatTemperatureData = new ObservableCollection<TemperatureDataChartViewDTO>();
		public ObservableCollection<TemperatureDataChartViewDTO> PreHeatTemperatureData
		{
			get
			{
				return _preHeatTemperatureData;
			}
			set
			{
				_preHeatTemperatureData = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("ChartXAxisTitle");
				NotifyPropertyChanged("ChartCrossHairLabelPattern");
				NotifyPropertyChanged("ChartCrossHairHeaderLabelPattern");
			}
		}

		private ObservableCollection<TemperatureDataChartViewDTO> _chartViewTemperatureData = new ObservableCollection<TemperatureDataChartViewDTO>();
		public ObservableCollection<TemperatureDataChartViewDTO> ChartViewTemperatureData
		{
			get
			{
				return _chartViewTemperatureData;
			}
			set
			{
				_chartViewTemperatureData = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("ChartXAxisTitle");
				NotifyPropertyChanged("ChartCrossHairLabelPattern");
				NotifyPropertyChanged("ChartCrossHairHeaderLabelPattern");
			}
		}

		private ObservableCollection<TemperatureDataDataViewDTO> _dataViewTemperatureData = new ObservableCollection<TemperatureDataDataViewDTO>();
		public ObservableCollection<TemperatureDataDataViewDTO> DataViewTemperatureData
		{
			get
			{
				return _dataViewTemperatureData;
			}
			set
			{
				_dataViewTemperatureData = value;
				NotifyPropertyChanged();
			}
		}

		private DynamicColumnConfigDTO _dynamicColumnConfig;
		public DynamicColumnConfigDTO DynamicColumnConfig
		{
			get
			{
				return _dynamicColumnConfig;
			}
			set
			{
				_dynamicColumnConfig = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("TCNumbersDevice");
			}
		}

		private string _fileName1 = string.Empty;
		public string FileName1
		{
			get
			{
				return _fileName1;
			}
			set
			{
				_fileName1 = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("CanSave");
				NotifyPropertyChanged("CanMergeTemperatureFile");
			}
		}

		private FileVerificationStates _file1VerificationState;
		public FileVerificationStates File1VerificationState
		{
			get
			{
				return _file1VerificationState;
			}
			set
			{
				_file1VerificationState = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("File1VerificationStateImage");
				NotifyPropertyChanged("File1VerificationStateDescription");
			}
		}

		public ImageSource File1VerificationStateImage
		{
			get
			{
				return GetFileVerificationStateImage(File1VerificationState);
			}
		}

		public string File1VerificationStateDescription
		{
			get
			{
				return GetFileVerificationStateDescription(File1VerificationState);
			}
		}

		public string JointIdentifier1ToolTip
		{
			get
			{
				return Properties.Resources.Settings_ToolTipJointIdentifier1_Prefix;
			}
		}

		public string JointIdentifier2ToolTip
		{
			get
			{
				return Properties.Resources.Settings_ToolTipJointIdentifier2_Prefix;
			}
		}

		public string JointIdentifier3ToolTip
		{
			get
			{
				return Properties.Resources.Settings_ToolTipJointIdentifier3_Prefix;
			}
		}

		public bool FileListVisibility
		{
			get
			{
				// Visible only when at least one entry has a file name; Save blanks names so that
				// this becomes false afterwards.
				if (_fileList == null || _fileList.Where(f => !string.IsNullOrEmpty(f.FileName)).Count() <= 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		private FileVerificationStates _file2VerificationState;
		public FileVerificationStates File2VerificationState
		{
			get
			{
				return _file2VerificationState;
			}
			set
			{
				_file2VerificationState = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("File2VerificationStateImage");
				NotifyPropertyChanged("File2VerificationStateDescription");
			}
		}

		public ImageSource File2VerificationStateImage
		{
			get
			{
				return GetFileVerificationStateImage(File2VerificationState);
			}
		}

		public string File2VerificationStateDescription
		{
			get
			{
				return GetFileVerificationStateDescription(File2VerificationState);
			}
		}

		public bool CanMergeTemperatureFile
		{
			get
			{
				// Needs both the setting allowing merges and a file already open to merge into.
				if (AppContext.Settings.CanMergeTemperatureFiles && !string.IsNullOrWhiteSpace(FileName1))
				{
					return true;
				}
				return false;
			}
		}

		private bool _isChartViewVisible = true;
		public bool IsChartViewVisible
		{
			get
			{
				return _isChartViewVisible;
			}
			set
			{
				_isChartViewVisible = value;
				NotifyPropertyChanged();
			}
		}

		public bool DisplayMinMaxButton
		{
			get
			{
				// The min/max pair is shown only when JointIdentifier1 is present and at least one
				// limit differs from the not-set values.
				return HasPreheatSetPoint && TemperatureIsSet();
			}
		}

		private string _process = string.Empty;
		public string Process
		{
			get
			{
				return _process;
			}
			set
			{
				_process = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged("DisplayBakeoutValues");

			}
		}

		public bool DisplayBakeoutValues
		{
			get
			{
				// Bakeout values appear only for the process text "Preheat Bakeout" with at least
				// one of the four bakeout values present.
				return Process == "Preheat Bakeout" && (RampDownTime != null || HoldTemperature != null || HoldTime != null || EndTemperature != null);
			}
		}

		public string ChartYAxisTitle
		{
			get
			{
				return Properties.Resources.Temperature_Temperature + " (°" + this.TemperatureScale + ")";
			}
		}

		public string ChartXAxisTitle
		{
			get
			{
				string value = "";
				// Standard abbreviation of the local time zone in the UI culture; it may be null,
				// which leaves "()" in the title.
				string tzDisplay = TimeZoneNames.TZNames.GetAbbreviationsForTimeZone(TimeZoneInfo.Local.Id, Thread.CurrentThread.CurrentUICulture.ToString())?.Standard;

				// Adds the first reading date, plus " - " and the last date when the readings span
				// more than one day.
				if (ChartViewTemperatureData != null && ChartViewTemperatureData.Any())
				{
					var start = ChartViewTemperatureData?.Where(x => x != null).Select(x => x?.ReadingTime.Date).Min();
					var end = ChartViewTemperatureData?.Where(x => x != null).Select(x => x?.ReadingTime.Date).Max();
					if (start != null)
					{
						value = ": " + start.Value.ToString("yyyy-MM-dd");
						if (end != null)
						{
							if (start.Value != end.Value)
							{
								value += " - " + end.Value.ToString("yyyy-MM-dd");
							}
						}
					}
				}

				return Properties.Resources.Temperature_RunTime + value + " (" + tzDisplay + ")";
			}
		}

		public string ChartCrossHairHeaderLabelPattern
		{
			get
			{
				if (ChartViewTemperatureData != null && ChartViewTemperatureData.Any())
				{
					var start = ChartViewTemperatureData?.Where(x => x != null).Select(x => x?.ReadingTime.Date).Min();
					var end = ChartViewTemperatureData?.Where(x => x != null).Select(x => x?.ReadingTime.Date).Max();

					if (start != null && end != null && start != end)
					{
						return "{A:yyyy-MM-dd hh:mm:ss tt}";
					}
				}

				return "{A:yyyy-MM-dd hh:mm:ss tt}";
			}
		}

		public string AxisLabelPattern
		{
			get
			{
				// The newline splits each axis label into a date line and a time line.
				return "{A:yyyy-MM-dd \nhh:mm:ss tt}";
			}
		}

		public string ChartCrossHairLabelPattern
		{
			get
			{
				// Crosshair text such as "TC01 : 150°F", with the series name and value filled in
				// by the chart.
				return "{S} : {V}°" + this.TemperatureScale;
			}
		}

		/// <summary>
		/// Bounds the y axis resets to; ClearData and RefreshPage (for a bound of 0) fall back to
		/// these.
		/// </summary>
		private int? DefaultChartTempMinimum;
		private int? _chartTempMinimum;
		public int? ChartTempMinimum
		{
			get
			{
				return _chartTempMinimum;
			}
			set
			{
				_chartTempMinimum = value;
				NotifyPropertyChanged();
			}
		}

		private int? DefaultChartTempMaximum;
		private int? _chartTempMaximum;
		public int? ChartTempMaximum
		{
			get
			{
				return _chartTempMaximum;
			}
			set
			{
				_chartTempMaximum = value;
				NotifyPropertyChanged();
			}
		}

		/// <summary>
		/// When a startup file was given it is read and verified in place of a refresh; otherwise
		/// RefreshPage picks up any scale or label setting changes made on other pages.
		/// </summary>
		public override async Task OnLoaded()
		{
			await base.OnLoaded();

			if (!string.IsNullOrWhiteSpace(AppContext.StartupFileName))
			{
				string startupFileName = AppContext.StartupFileName;
				// Cleared before reading so that a later visit does not read the startup file again.
				AppContext.StartupFileName = "";
				List<UserFileListDTO> files = new List<UserFileListDTO>();
				files.Add(new UserFileListDTO()
				{
					FileName = startupFileName,
					IsAddFile = false
				});
				try
				{
					AddBusyWait();
					// Verified and shown as a file picked with Load is.
					if (await ReadFile(files))
					{
						await VerifyReadInFiles();
					}
				}
				finally
				{
					ResetBusyWait();
				}
			}
			else
			{
				await RefreshPage();
			}

			// Set after loading so that the application reopens on this page.
			AppContext.Settings.PageToStartOn = PageKey.TempChart.ToString();
		}

		public override async Task OnUnloaded()
		{
			await base.OnUnloaded();
			// Runs after the base unload so that the page settings are stored as the view goes
			// away.
			UpdateAppSettings();
		}

		/// <summary>
		/// Returns the chosen PDF path, or "" when the dialog is cancelled; only a confirmed choice
		/// updates LastExportFilePath.
		/// </summary>
		public string GetExportFilePath()
		{
			string path = "";
			SaveFileDialog saveFileDialog = new SaveFileDialog()
			{
				DefaultExt = ".pdf",
				Filter = "PDF File (.pdf)|*.pdf"
			};

			var lastExportFilePath = AppContext.Settings.LastExportFilePath;

			if (Directory.Exists(lastExportFilePath))
			{
				saveFileDialog.InitialDirectory = lastExportFilePath;
			}

			// Suggested name built from the joint identifiers, the serial, the extension and the
			// heat cycle start time.
			saveFileDialog.FileName = StringHelpers.CreateFileName(this.JointIdentifier1, this.JointIdentifier2, this.JointIdentifier3, this.DeviceSerial, ".pdf", this.HeatCycleStartTime);
			if (saveFileDialog.ShowDialog() == true)
			{

				path = saveFileDialog.FileName;
				string directoryName = Path.GetDirectoryName(path);
				AppContext.Settings.LastExportFilePath = directoryName;

			}
			return path;
		}

		public void UpdateAppSettings()
		{
			// Recorded again on unload, matching OnLoaded.
			AppContext.Settings.PageToStartOn = PageKey.TempChart.ToString();

			if (!string.IsNullOrWhiteSpace(FileName1))
			{
				if (AppContext.Settings.JointIdentifier1 != JointIdentifierLabel1 || AppContext.Settings.JointIdentifier2 != JointIdentifierLabel2 || AppContext.Settings.JointIdentifier3 != JointIdentifierLabel3)
				{
					String updateAppSettingsMessage = Properties.Resources.Temperature_UpdateAppSettingsMessage;
					updateAppSettingsMessage += Environment.NewLine + Environment.NewLine + Properties.Resources.Temperature_CurrentApplicationSettings;
					updateAppSettingsMessage += Environment.NewLine + "    • " + AppContext.Settings.JointIdentifier1;

					if (!string.IsNullOrWhiteSpace(AppContext.Settings.JointIdentifier2))
					{
						updateAppSettingsMessage += Environment.NewLine + "    • " + AppContext.Settings.JointIdentifier2;
					}
					if (!string.IsNullOrWhiteSpace(AppContext.Settings.JointIdentifier3))
					{
						updateAppSettingsMessage += Environment.NewLine + "    • " + AppContext.Settings.JointIdentifier3;
					}

					updateAppSettingsMessage += Environment.NewLine + Environment.NewLine;
					updateAppSettingsMessage += Properties.Resources.Temperature_ProposedApplicationSettings;
					updateAppSettingsMessage += Environment.NewLine + "    • " + JointIdentifierLabel1;

					if (!string.IsNullOrWhiteSpace(JointIdentifierLabel2))
					{
						updateAppSettingsMessage += Environment.NewLine + "    • " + JointIdentifierLabel2;
					}
					if (!string.IsNullOrWhiteSpace(JointIdentifierLabel3))
					{
						updateAppSettingsMessage += Environment.NewLine + "    • " + JointIdentifierLabel3;
					}
				}
			}
		}

		#region File Reading
		/// <summary>
		/// Runs on the dispatcher because it replaces collections bound to the chart and table.
		/// isSensorLabelChanged reapplies custom labels after the label dialog; a scale difference
		/// converts every stored temperature.
		/// </summary>
		private async Task RefreshPage(bool isSensorLabelChanged = false)
		{
			await AppContext.Dispatcher.InvokeAsync(() =>
			{
				// First, non-preheat labels are normalised to the TCnn form and sorted, and only
				// then are custom labels applied from the columns, so the sort uses the plain TC
				// names.
				if (isSensorLabelChanged)
				{
					ObservableCollection<TemperatureDataChartViewDTO> tempData = new ObservableCollection<TemperatureDataChartViewDTO>();
					foreach (TemperatureDataChartViewDTO row in this.ChartViewTemperatureData)
					{
						if (!row.SensorName.StartsWith(Properties.Resources.Constant_Preheat))
						{
							// TrimStart removes every leading 'T' and 'C', so "TC3" gives "3",
							// which is padded to "03".
							var sensorNumber = row.SensorLabel?.TrimStart('T', 'C').Trim();
							if (sensorNumber?.Length == 1)
							{
								sensorNumber = sensorNumber.PadLeft(2, '0');
							}
							row.SensorLabel = _labelPrefix + sensorNumber;
						}
					}

					this.ChartViewTemperatureData = new ObservableCollection<TemperatureDataChartViewDTO>(ChartViewTemperatureData.OrderBy(x => x.SensorLabel));

					tempData.AddRange(this.ChartViewTemperatureData);

					foreach (var row in tempData)
					{

						// The first column whose Name contains the row's SensorName supplies the
						// custom label.
						DynamicColumnDTO col = DynamicColumnConfig.Columns.Where(f => f.Name.Contains(row.SensorName)).FirstOrDefault();
						if (col != null)
						{
							row.SensorLabel = col.Label.Trim();
						}
					}

					this.ChartViewTemperatureData = tempData;

					OnDataRefreshed?.Invoke(null, null);
				}

				// Every conversion below reads this.TemperatureScale as its source scale, so
				// TemperatureScale is updated only at the very end; changing it earlier would make
				// each conversion a no-op.
				if (this.TemperatureScale != AppContext.Settings.TemperatureScale)
				{
					this.PreheatMaximumTemp = TemperatureHelpers.ConvertTemperature(this.PreheatMaximumTemp, this.TemperatureScale, AppContext.Settings.TemperatureScale, 0);
					this.PreheatSetPoint = TemperatureHelpers.ConvertTemperature(this.PreheatSetPoint, this.TemperatureScale, AppContext.Settings.TemperatureScale, 0);
					this.PreheatMinimumTemp = TemperatureHelpers.ConvertTemperature(this.PreheatMinimumTemp, this.TemperatureScale, AppContext.Settings.TemperatureScale, 0);

					// Hold time is a duration and is not converted; the self-assignment only
					// re-raises its change notifications.
					this.HoldTime = this.HoldTime;
					this.EndTemperature = TemperatureHelpers.ConvertTemperature(this.EndTemperature, this.TemperatureScale, AppContext.Settings.TemperatureScale, 0);
					this.HoldTemperature = TemperatureHelpers.ConvertTemperature(this.HoldTemperature, this.TemperatureScale, AppContext.Settings.TemperatureScale, 0);
					// A ramp-down rate is converted as a rate per degree, not as an absolute
					// temperature.
					this.RampDownTime = TemperatureHelpers.ConvertTemperatureRate(this.RampDownTime, this.TemperatureScale, AppContext.Settings.TemperatureScale, 0);

					if (DynamicColumnConfig?.Columns != null && DynamicColumnConfig.Columns.Any())
					{
						foreach (DynamicColumnDTO col in DynamicColumnConfig.Columns)
						{
							col.TemperatureScale = AppContext.Settings.TemperatureScale;
						}
						// Self-assignment re-raises DynamicColumnConfig and TCNumbersDevice so
						// that headers show the new scale.
						DynamicColumnConfig = DynamicColumnConfig;
					}

					// A bound of 0 is replaced by the default before conversion, so it does not
					// turn into a converted zero such as 32 in Fahrenheit.
					if (ChartTempMaximum == 0)
					{
						ChartTempMaximum = DefaultChartTempMaximum;
					}
					if (ChartTempMinimum == 0)
					{
						ChartTempMinimum = DefaultChartTempMinimum;
					}

					if (ChartViewTemperatureData != null && ChartViewTemperatureData.Any())
					{
						ObservableCollection<TemperatureDataChartViewDTO> tempData = new ObservableCollection<TemperatureDataChartViewDTO>();
						tempData.AddRange(this.ChartViewTemperatureData);
						foreach (TemperatureDataChartViewDTO row in tempData)
						{
							// Readings are converted and then stored as whole numbers; converting
							// the same value back and forth can drift by rounding.
							row.ReadingValue = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.ReadingValue, this.TemperatureScale, AppContext.Settings.TemperatureScale));
						}

						ChartViewTemperatureData = tempData;
						OnDataRefreshed?.Invoke(null, null);
					}

					if (DataViewTemperatureData != null && DataViewTemperatureData.Any())
					{
						foreach (TemperatureDataDataViewDTO row in DataViewTemperatureData)
						{
							row.TC01 = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.TC01, this.TemperatureScale, AppContext.Settings.TemperatureScale));
							row.TC02 = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.TC02, this.TemperatureScale, AppContext.Settings.TemperatureScale));
							row.TC03 = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.TC03, this.TemperatureScale, AppContext.Settings.TemperatureScale));
							row.TC04 = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.TC04, this.TemperatureScale, AppContext.Settings.TemperatureScale));
							row.TC05 = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.TC05, this.TemperatureScale, AppContext.Settings.TemperatureScale));
							row.TC06 = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.TC06, this.TemperatureScale, AppContext.Settings.TemperatureScale));
							row.TC07 = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.TC07, this.TemperatureScale, AppContext.Settings.TemperatureScale));
							row.TC08 = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.TC08, this.TemperatureScale, AppContext.Settings.TemperatureScale));
							row.TC09 = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.TC09, this.TemperatureScale, AppContext.Settings.TemperatureScale));
							row.TC10 = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.TC10, this.TemperatureScale, AppContext.Settings.TemperatureScale));
							row.TC11 = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.TC11, this.TemperatureScale, AppContext.Settings.TemperatureScale));
							row.TC12 = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(row.TC12, this.TemperatureScale, AppContext.Settings.TemperatureScale));
						}
						// A new collection, so that the data table takes the rows again and shows the
						// converted values.
						DataViewTemperatureData = new ObservableCollection<TemperatureDataDataViewDTO>(DataViewTemperatureData);
					}

					// The y axis bounds are converted as well, so the chart keeps showing the same
					// temperature range.
					if (ChartTempMinimum != null)
					{
						ChartTempMinimum = (int)TemperatureHelpers.ConvertTemperature(ChartTempMinimum, this.TemperatureScale, AppContext.Settings.TemperatureScale, 0);
					}
					if (ChartTempMaximum != null)
					{
						ChartTempMaximum = (int)TemperatureHelpers.ConvertTemperature(ChartTempMaximum, this.TemperatureScale, AppContext.Settings.TemperatureScale, 0);
					}

					this.TemperatureScale = AppContext.Settings.TemperatureScale;

				}
				// With no file open, the labels follow the application settings so that a later
				// load starts from them.
				if (String.IsNullOrWhiteSpace(FileName1))
				{
					this.JointIdentifierLabel1 = AppContext.Settings.JointIdentifier1;
					this.JointIdentifierLabel2 = AppContext.Settings.JointIdentifier2;
					this.JointIdentifierLabel3 = AppContext.Settings.JointIdentifier3;
				}
				NotifyPropertyChanged(nameof(CanMergeTemperatureFile));
			});
		}

		/// <summary>
		/// Lets the user pick one data file and either replace the open data with it or merge it
		/// into the open files. After a read, files are verified and spike bounds are applied; an
		/// exception shows a message chosen by its text.
		/// </summary>
		private async Task SelectAndLoadFile(bool isMergingFile)
		{
			try
			{
				bool hasData = false;
				OpenFileDialog openFileDialog = new OpenFileDialog()
				{
					DefaultExt = ".mlrdat",
					Filter = "Northwind Equipment Data Documents (*.dat.mlr,*.mlrdat)|*.dat.mlr;*.mlrdat",
					Multiselect = false
				};
				var lastSetupFilePath = AppContext.Settings.LastSetupFilePath;

				if (Directory.Exists(lastSetupFilePath))
				{
					openFileDialog.InitialDirectory = lastSetupFilePath;
				}

				List<UserFileListDTO> filesToLoad = new List<UserFileListDTO>();

				if (openFileDialog.ShowDialog() == true)
				{
					AddBusyWait();

					// Spike filtering is switched off for the new data; IgnoreSpikes only
					// recomputes the bounds and does not set this flag.
					FilterSpikes = false;
					foreach (var file in openFileDialog.FileNames)
					{
						filesToLoad.Add(new UserFileListDTO()
						{
							FileName = file,
							IsAddFile = true
						});
						hasData = true;
					}
					if (hasData)
					{
						// For a merge, the already open files are listed after the new one with
						// IsAddFile false, so all of them are read again together.
						if (isMergingFile)
						{
							foreach (var file in _userSelectedFiles.FilesReadIn.Select(f => f.FileName).ToList())
							{
								filesToLoad.Add(new UserFileListDTO()
								{
									FileName = file,
									IsAddFile = false
								});
							}
						}

						// A merge clear passes isMerge so that custom labels dropped by the merge
						// are reported.
						if (isMergingFile)
						{
							await ClearData(false, true);
						}
						else
						{
							await ClearData(false);
						}
						// Bounds are cleared so that VerifyReadInFiles and IgnoreSpikes set them
						// from the new data.
						this.ChartTempMaximum = null;
						this.ChartTempMinimum = null;
						if (await ReadFile(filesToLoad))
						{
							await VerifyReadInFiles();
						}
					}
				}

				// Spike detection and the fallback set use the list as ReadFile may have rewritten
				// it after a refused merge.
				if (hasData)
				{
					await IgnoreSpikes();
					_lastReadInFiles = filesToLoad;
				}
			}
			catch (Exception ex)
			{
				string exceptionType = "File loading ";
				string message = Properties.Resources.Temperature_CorruptFileMessage;
				// A message equal to the no-data resource text gets its own dialog; any other
				// failure is reported as a corrupt file.
				if (ex.Message == Properties.Resources.Error_FileNoData)
				{
					message = Properties.Resources.Error_FileNoData;
					AppContext.ShowMessageBox(message, Properties.Resources.Error_NoFileLeads);
				}
				else
				{
					AppContext.ShowErrorMessage(message);
				}
				ApplicationLogger<TemperatureChartViewModel>.Error($"{exceptionType} No data in file");
			}
		}

		/// <summary>
		/// Reads the listed files in the current scale into _userSelectedFiles and applies the
		/// rules for merged sets: preheat labels are told apart by serial, recordings more than 24
		/// hours apart trigger a warning, and sets with too many serials or with merged files are
		/// refused. It returns true in every path that completes.
		/// </summary>
		private async Task<bool> ReadFile(List<UserFileListDTO> filePaths)
		{
			LoadFileService lfs = new LoadFileService();
			_userSelectedFiles.FilesReadIn = await lfs.ReadingUserFiles(filePaths, this.TemperatureScale);

			// The span and preheat checks only apply when more than one file was read.
			if (_userSelectedFiles.FilesReadIn.Count() > 1)
			{
				List<FileReadingStartEndDTO> fileList = new List<FileReadingStartEndDTO>();
				var globalStart = DateTime.MaxValue;
				var globalEnd = DateTime.MinValue;

				foreach (var file in _userSelectedFiles.FilesReadIn)
				{
					FileReadingStartEndDTO temp = new FileReadingStartEndDTO();
					temp.SerialNumber = file.DeviceSerial;
					temp.MaxValue = file.PreheatMaximumTemp.HasValue ? file.PreheatMaximumTemp.Value : 0;
					temp.MinValue = file.PreheatMinimumTemp.HasValue ? file.PreheatMinimumTemp.Value : 0;
					// Start and end are the first and last readings in file order; a file with no
					// readings would throw on First().
					temp.StartDateTime = file.TemperatureData.First().ReadingTime;
					temp.EndDateTime = file.TemperatureData.Last().ReadingTime;
					if (temp.StartDateTime < globalStart) { globalStart = temp.StartDateTime; }
					if (temp.EndDateTime > globalEnd) { globalEnd = temp.EndDateTime; }
					fileList.Add(temp);
				}

				var numOfFiles = fileList.Count();
				// Counts files whose limits equal those of the first file; a missing limit counts
				// as 0.
				var numOfMaxValues = fileList.Where(f => f.MaxValue == fileList.First().MaxValue).Count();
				var numOfMinValues = fileList.Where(f => f.MinValue == fileList.First().MinValue).Count();

				// When devices used different limits, every preheat Max and Min line gets the
				// short serial added, so the lines of each device stay apart on the chart.
				if ((numOfFiles != numOfMaxValues || numOfFiles != numOfMinValues))
				{
					foreach (var file in _userSelectedFiles.FilesReadIn)
					{
						foreach (var file2 in _userSelectedFiles.FilesReadIn)
						{
							foreach (TemperatureDataChartViewDTO tempData in file2.PreheatTemperatureData)
							{
								// The label check stops the serial from being added again on later
								// passes of the outer loop.
								if (!tempData.SensorLabel.Contains(tempData.ShortSerialNumber))
								{
									tempData.SensorLabel = tempData.SensorLabel.Replace(Properties.Resources.Constant_Preheat + " Max", Properties.Resources.Constant_Preheat + " Max " + tempData.ShortSerialNumber + " ");
									tempData.SensorName = tempData.SensorName.Replace(Properties.Resources.Constant_Preheat + " Max", Properties.Resources.Constant_Preheat + " Max " + tempData.ShortSerialNumber + " ");

									tempData.SensorLabel = tempData.SensorLabel.Replace(Properties.Resources.Constant_Preheat + " Min", Properties.Resources.Constant_Preheat + " Min " + tempData.ShortSerialNumber + " ");
									tempData.SensorName = tempData.SensorName.Replace(Properties.Resources.Constant_Preheat + " Min", Properties.Resources.Constant_Preheat + " Min " + tempData.ShortSerialNumber + " ");
								}
							}
						}
					}
				}

				// Only a warning; the files stay loaded.
				if (globalEnd - globalStart > TimeSpan.FromHours(24))
				{
					AppContext.ShowErrorMessage("The file selected was recorded more than 24 hours apart from the file(s) currently open");
				}
			}

			// Too many serials, for example three files from three devices, shows the message and
			// reloads only the files that are not merged files.
			if ((_userSelectedFiles.FileList.Count() > 2 && _userSelectedFiles.DeviceSerial.Split(',').Length > 2))
			{
				AppContext.ShowErrorMessage("Only data files with two or less unique ArcReach Heater serial numbers can be opened or merged");
				var selectedFiles = _userSelectedFiles.FilesReadIn.Where(f => !f.IsMergedFile).Select(f => new UserFileListDTO { FileName = f.FileName, IsAddFile = false }).ToList();
				await RemoveFiles(selectedFiles);
			}

			// When the set mixes merged files with other files and holds more than one merged
			// file, the load is refused and the last accepted set is read back.
			if (_userSelectedFiles.FileList.Count() != _userSelectedFiles.FilesReadIn.Where(f => f.IsMergedFile).Count() && _userSelectedFiles.FileList.Count() > 1)
			{
				if (_userSelectedFiles.FilesReadIn.Where(f => f.IsMergedFile).Count() > 1)
				{
					String mergeErrorMessage = "Can't add a new file to an existing merged file -- create a new merged file using the original data files";
					AppContext.ShowErrorMessage(mergeErrorMessage);
					ApplicationLogger<TemperatureChartViewModel>.Error(mergeErrorMessage);
					await ClearData(false);
					await ReadFile(_lastReadInFiles);
					// The caller keeps this list as the set to fall back to, so it now names the
					// files that stay open instead of the refused set.
					filePaths.Clear();
					filePaths.AddRange(_lastReadInFiles);
				}
			}
			return true;
		}

		/// <summary>
		/// Completes loading after ReadFile. It takes header bodies from each file, publishes the
		/// merged values, relabels and sorts the chart series, validates each file, and sets the y
		/// axis bounds from all readings. It returns the combined state that
		/// DisplayLoadFileMessages produces.
		/// </summary>
		private async Task<FileVerificationStates> VerifyReadInFiles()
		{
			foreach (SelectedFilesDTO file in _userSelectedFiles.FilesReadIn)
			{
				DeviceTraceDataBodyDTO traceDataBody = null;
				DeviceStartHeatCycleBodyDTO startBody1 = null;
				DeviceStartHeatCycleBodyDTOv2 startBody2 = null;
				var dataDeviceDto = file.DeviceData.First();

				// Every file starts as NotChecked; ValidateFile sets its final status later.
				file.Status = FileVerificationStates.NotChecked;

				// If a file contains several bodies of one kind, the last non-null one found wins.
				foreach (DeviceDataDTO deviceData in file.DeviceData)
				{
					if (deviceData.Body?.TraceDataBody_v1 != null)
					{
						traceDataBody = deviceData.Body?.TraceDataBody_v1;
					}
					if (deviceData.Body?.StartHeatCycleBody_v1 != null)
					{
						startBody1 = deviceData.Body?.StartHeatCycleBody_v1;
					}
					if (deviceData.Body?.StartHeatCycleBody_v2 != null)
					{
						startBody2 = deviceData.Body?.StartHeatCycleBody_v2;
					}
				}

				MapFileInformation(startBody1, startBody2, file);
				if (!string.IsNullOrEmpty(dataDeviceDto.DeviceSerial))
				{
					file.DeviceSerial = dataDeviceDto.DeviceSerial;
				}
				// Device times are UTC; the start time is shown in local time.
				file.HeatCycleStartTime = TimeZoneInfo.ConvertTimeFromUtc(dataDeviceDto.Time, TimeZoneInfo.Local);

				if (traceDataBody != null)
				{
					file.TraceData = traceDataBody;

				}
			}

			// Properties are published before relabelling because relabelling reads
			// ChartViewTemperatureData, which AppendMergeFiles sets.
			await AppendMergeFiles();

			// Each label becomes TCnn and is matched against DisplayLabel; a match gives the
			// custom label, otherwise the plain TCnn label is kept.
			this.ChartViewTemperatureData.ForEach(x =>
			{
				var sensorNumber = x.SensorLabel.TrimStart('T', 'C').Trim();
				if (sensorNumber.Length == 1)
				{
					sensorNumber = "0" + sensorNumber;
				}
				var col = DynamicColumnConfig.Columns.Where(f => f.DisplayLabel == (_labelPrefix + sensorNumber)).FirstOrDefault();
				if (col != null)
				{
					x.SensorLabel = col.Label;
				}
				else
				{
					if (!sensorNumber.StartsWith(Properties.Resources.Constant_Preheat))
					{
						x.SensorLabel = _labelPrefix + sensorNumber;
					}
				}
			});

			// Sorted by the final labels so that the legend order follows them.
			this.ChartViewTemperatureData = new ObservableCollection<TemperatureDataChartViewDTO>(ChartViewTemperatureData.OrderBy(x => x.SensorLabel));

			// This state replaces the provisional one set by AppendMergeFiles.
			FileVerificationStates status = await DisplayLoadFileMessages();
			File1VerificationState = status;

			this.FileList = _userSelectedFiles.FileList;
			if (ChartViewTemperatureData != null && ChartViewTemperatureData.Count > 0)
			{
				// Bounds include preheat lines here; IgnoreSpikes, called afterwards by
				// SelectAndLoadFile, narrows them.
				this.ChartTempMaximum = ChartViewTemperatureData.Where(f => f.ReadingValue != null).Max(f => f.ReadingValue.Value);
				this.ChartTempMinimum = ChartViewTemperatureData.Where(f => f.ReadingValue != null).Min(f => f.ReadingValue.Value);
			}
			await AppContext.Dispatcher.InvokeAsync(() =>
			{
				OnDataRefreshed?.Invoke(null, null);
			});

			return status;
		}

		/// <summary>
		/// Copies a file's header values into its SelectedFilesDTO, preferring the v1 body. Bakeout
		/// values exist only in v2, and every temperature is converted from the unit in the file to
		/// the current scale and then to a whole number.
		/// </summary>
		private void MapFileInformation(DeviceStartHeatCycleBodyDTO body1, DeviceStartHeatCycleBodyDTOv2 body2, SelectedFilesDTO file)
		{
			DeviceStartHeatCycleBodyDTO body;

			if (body1 != null)
			{
				body = body1;
			}
			else
			{
				body = body2;
				file.HoldTemperature = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(body2.Bakeout_SoakTemp?.Value, body2.Bakeout_SoakTemp?.Unit, TemperatureScale));
				if (body2.Bakeout_SoakTime != null)
				{
					// Soak time is read as minutes, so 90 becomes a TimeSpan of 1:30:00.
					file.HoldTime = new TimeSpan(0, (int)body2.Bakeout_SoakTime.Value, 0);
				}
				file.EndTemperature = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(body2.Bakeout_EndTemp?.Value, body2.Bakeout_EndTemp?.Unit, TemperatureScale));
				file.RampDownTime = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperatureRate(body2.Bakeout_RampDownRate?.Value, body2.Bakeout_RampDownRate?.Unit, TemperatureScale));
			}

			// Identifier description and value are taken only as a pair, and only when the
			// description is present.
			if (!string.IsNullOrEmpty(body.UserDefined1.Description))
			{
				file.JointIdentifierDesc1 = body.UserDefined1.Description;
				file.JointIdentifierValue1 = body.UserDefined1.Value;
			}
			if (!string.IsNullOrEmpty(body.UserDefined2.Description))
			{
				file.JointIdentifierDesc2 = body.UserDefined2.Description;
				file.JointIdentifierValue2 = body.UserDefined2.Value;
			}
			if (!string.IsNullOrEmpty(body.UserDefined3.Description))
			{
				file.JointIdentifierDesc3 = body.UserDefined3.Description;
				file.JointIdentifierValue3 = body.UserDefined3.Value;
			}

			if (!string.IsNullOrEmpty(body.OperatorId))
			{
				file.Technician = body.OperatorId;
			}

			if (!string.IsNullOrEmpty(body.HeatCycleId))
			{
				// Marks the file when more than one read-in file already carries this heat cycle
				// ID at this point.
				if (_userSelectedFiles.FilesReadIn.Where(f => f.HeatCycleId == body.HeatCycleId).Count() > 1)
				{
					file.HasDuplicateHeatCycleId = true;
				}
				file.HeatCycleId = body.HeatCycleId;
			}

			if (!string.IsNullOrEmpty(body.ToolType))
			{
				file.ToolType = body.ToolType;
			}

			// A missing target or limit passes null through the conversions.
			file.PreheatSetPoint = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(body.CommandTempTarget?.Value, body.CommandTempTarget?.Unit, TemperatureScale));
			file.PreheatMinimumTemp = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(body.CommandTempMin?.Value, body.CommandTempMin?.Unit, TemperatureScale));
			file.PreheatMaximumTemp = TemperatureHelpers.ConvertDecimalToInt(TemperatureHelpers.ConvertTemperature(body.CommandTempMax?.Value, body.CommandTempMax?.Unit, TemperatureScale));
		}

		/// <summary>
		/// Copies the merged header values from _userSelectedFiles into the bound properties and
		/// replaces the chart, table and preheat collections. The view is then asked to redraw on
		/// the dispatcher.
		/// </summary>
		private async Task AppendMergeFiles()
		{
			this.FileList = _userSelectedFiles.FileList;

			if (_userSelectedFiles.FilesReadIn.Count() > 1)
			{
				FileName1 = Path.GetFileName(_userSelectedFiles.FilesReadIn.First().FileName);
				var count = _userSelectedFiles.FilesReadIn.Where(f => f.Status != FileVerificationStates.NotChecked).Count();
				// VerifyReadInFiles has just reset every file to NotChecked, so this is
				// provisional; the result of DisplayLoadFileMessages overwrites it.
				File1VerificationState = count > 0 ? FileVerificationStates.Validated : FileVerificationStates.NotChecked;
			}
			else
			{
				FileName1 = Path.GetFileName(_userSelectedFiles.FilesReadIn.First().FileName);
				File1VerificationState = _userSelectedFiles.FilesReadIn.First().Status;
			}
			DeviceSerial = _userSelectedFiles.DeviceSerial;
			ExtensionSerial = _userSelectedFiles.ExtensionSerial;
			ToolType = _userSelectedFiles.ToolType;
			JointIdentifierLabel1 = _userSelectedFiles.JointIdentifierDesc1;
			JointIdentifierLabel2 = _userSelectedFiles.JointIdentifierDesc2;
			JointIdentifierLabel3 = _userSelectedFiles.JointIdentifierDesc3;
			JointIdentifier1 = _userSelectedFiles.JointIdentifierValue1;
			JointIdentifier2 = _userSelectedFiles.JointIdentifierValue2;
			JointIdentifier3 = _userSelectedFiles.JointIdentifierValue3;
			PreheatSetPoint = _userSelectedFiles.PreheatSetPoint;
			PreheatMinimumTemp = _userSelectedFiles.PreheatMinimumTemp;
			PreheatMaximumTemp = _userSelectedFiles.PreheatMaximumTemp;
			UserNotes = _userSelectedFiles.UserNotes;
			Technician = _userSelectedFiles.Technician;
			// The stored log uses '~' between lines; it is shown with real line breaks.
			ChangeLog = _userSelectedFiles.ChangeLog.Replace('~', '\n');
			EndTemperature = _userSelectedFiles.EndTemperature;
			HoldTime = _userSelectedFiles.HoldTime;
			RampDownTime = _userSelectedFiles.RampDownTime;
			HoldTemperature = _userSelectedFiles.HoldTemperature;
			HeatCycleStartTime = _userSelectedFiles.HeatCycleStartTime;
			ChartViewTemperatureData = _userSelectedFiles.ChartTemperatureData;
			// The table rows are ordered by reading time, whatever order the files had.
			DataViewTemperatureData = new ObservableCollection<TemperatureDataDataViewDTO>(_userSelectedFiles.TemperatureData.OrderBy(f => f.ReadingTime).ToList());
			Process = _userSelectedFiles.Process;

			PreHeatTemperatureData = _userSelectedFiles.PreHeatTemperatureData;

			await AppContext.Dispatcher.InvokeAsync(() =>
			{
				OnDataRefreshed?.Invoke(null, null);
			});
		}

		/// <summary>
		/// Shows the first load error reported for any file, validates every file, and combines the
		/// results. Any Invalidated file gives Invalidated; all Validated gives Validated; anything
		/// else, such as a CorruptFile next to a Validated file, gives NotChecked.
		/// </summary>
		private async Task<FileVerificationStates> DisplayLoadFileMessages()
		{
			FileName1 = Path.GetFileName(_userSelectedFiles.FilesReadIn.First().FileName);

			// Files carrying an application message; only the first one is shown and logged.
			var filesWithError = _userSelectedFiles.FilesReadIn.Where(f => !string.IsNullOrEmpty(f.ApplicationMessage));

			if (filesWithError.Count() > 0)
			{
				AppContext.ShowErrorMessage(filesWithError.First().UserMessage);
				ApplicationLogger<TemperatureChartViewModel>.Error(filesWithError.First().ApplicationMessage);
			}
			// Header presence is checked only for merged sets.
			bool isMerging = _userSelectedFiles.FilesReadIn.Count() > 1;

			foreach (SelectedFilesDTO dto in _userSelectedFiles.FilesReadIn)
			{
				// The returned state is not used here. The outcome is read from dto.Status, so
				// every exit of ValidateFile has to set it.
				await ValidateFile(dto, isMerging);
			}
			if (_userSelectedFiles.FilesReadIn.Where(fd => fd.Status == FileVerificationStates.Invalidated).Count() > 0)
			{
				return FileVerificationStates.Invalidated;
			}
			return _userSelectedFiles.FilesReadIn.All(fd => fd.Status == FileVerificationStates.Validated) ? FileVerificationStates.Validated : FileVerificationStates.NotChecked;
		}

		/// <summary>
		/// Checks one file in a fixed order: header bodies (only when merging), the column layout
		/// and readings of the trace data, presence of both hashes, a local SHA-256 of DataString
		/// against the stored hash, and finally the service check. The first failure shows a
		/// message, sets ErrorCode and Status, and returns.
		/// </summary>
		private async Task<FileVerificationStates> ValidateFile(SelectedFilesDTO dto, bool isMergingFile = false)
		{
			// Starts as Invalidated, so a failing service call stores Invalidated.
			FileVerificationStates state = FileVerificationStates.Invalidated;
			string file = dto.FileName;
			string deviceSerial = dto.DeviceSerial;

			if (isMergingFile)
			{
				var body1 = dto.DeviceData.Where(x => x.Body?.StartHeatCycleBody_v1 != null).Select(x => x.Body.StartHeatCycleBody_v1).FirstOrDefault();
				var body2 = dto.DeviceData.Where(x => x.Body?.StartHeatCycleBody_v2 != null).Select(x => x.Body.StartHeatCycleBody_v2).FirstOrDefault();

				if (body1 == null && body2 == null)
				{
					AppContext.ShowErrorMessage(Properties.Resources.Temperature_CorruptFileMessage);
					ApplicationLogger<TemperatureChartViewModel>.Error($"{file} No header data in file");
					dto.Status = FileVerificationStates.CorruptFile;
					dto.ErrorCode = "300";
					return FileVerificationStates.CorruptFile;
				}
			}

			var traceDataBody = dto.DeviceData.Where(x => x.Body?.TraceDataBody_v1 != null).Select(x => x.Body.TraceDataBody_v1).FirstOrDefault();

			if (traceDataBody != null)
			{
				var tabularDataPeriod = traceDataBody.TraceData?.FirstOrDefault()?.TabularDataPeriod;

				if (tabularDataPeriod.ColumnDefs == null || tabularDataPeriod.ColumnDefs.Count() < 2)
				{
					AppContext.ShowErrorMessage(Properties.Resources.Temperature_CorruptFileMessage);
					ApplicationLogger<TemperatureChartViewModel>.Error($"{file}' ColumnDefs' do not include at least 2 columns of data");
					dto.Status = FileVerificationStates.CorruptFile;
					dto.ErrorCode = "301";
					return FileVerificationStates.CorruptFile;
				}
				if (!tabularDataPeriod.ColumnDefs.Any() || tabularDataPeriod.ColumnDefs.FirstOrDefault()?.Type != "TimeOffset")
				{
					AppContext.ShowErrorMessage(Properties.Resources.Temperature_CorruptFileMessage);
					ApplicationLogger<TemperatureChartViewModel>.Error($"{file} First 'ColumnDefs' is not TimeOffset");
					dto.Status = FileVerificationStates.CorruptFile;
					dto.ErrorCode = "302";
					return FileVerificationStates.CorruptFile;
				}
				// All columns after the time column must be "Temp"; for example [TimeOffset, Temp,
				// Temp] passes because 2 equals 3 - 1.
				if (tabularDataPeriod.ColumnDefs.Where(x => x.Type == "Temp").Count() != tabularDataPeriod.ColumnDefs.Count() - 1)
				{
					AppContext.ShowErrorMessage(Properties.Resources.Temperature_CorruptFileMessage);
					ApplicationLogger<TemperatureChartViewModel>.Error($"{file}' ColumnDefs' does not include 1 TimeOffset and the rest Temp Type values");
					dto.Status = FileVerificationStates.CorruptFile;
					dto.ErrorCode = "303";
					return FileVerificationStates.CorruptFile;
				}
				if (tabularDataPeriod.Value == null || !tabularDataPeriod.Value.Any())
				{
					AppContext.ShowErrorMessage(Properties.Resources.Temperature_NoDataInFile);
					ApplicationLogger<TemperatureChartViewModel>.Error($"{file}' Value' does not include any readings");
					dto.Status = FileVerificationStates.CorruptFile;
					dto.ErrorCode = "304";
					return FileVerificationStates.CorruptFile;
				}
				if (tabularDataPeriod.Value.Count() == 1)
				{
					AppContext.ShowErrorMessage(Properties.Resources.Temperature_OneDataPointInFile);
					ApplicationLogger<TemperatureChartViewModel>.Error($"{file}' Value' only has one readings");
					// Only a notice: the file still goes through the hash and service checks below.
					dto.ErrorCode = "301";
				}
			}
			else
			{
				AppContext.ShowErrorMessage(Properties.Resources.Temperature_CorruptFileMessage);
				ApplicationLogger<TemperatureChartViewModel>.Error($"{file}' TraceDataBody_v1' is not found in file");
				dto.Status = FileVerificationStates.CorruptFile;
				dto.ErrorCode = "305";
				return FileVerificationStates.CorruptFile;
			}
			if (string.IsNullOrWhiteSpace(dto.Hash) || string.IsNullOrWhiteSpace(dto.EncryptedHash))
			{
				AppContext.ShowMessageBox(Properties.Resources.Temperature_InvalidFileMessage);
				ApplicationLogger<TemperatureChartViewModel>.Error($"{file} Hash or encrypted hash value not set in file");
				dto.Status = FileVerificationStates.CorruptFile;
				dto.ErrorCode = "306";
				return FileVerificationStates.Invalidated;
			}
			if (string.IsNullOrEmpty(dto.Hash))
			{
				AppContext.ShowMessageBox(Properties.Resources.Temperature_InvalidFileMessage);
				dto.ErrorCode = "400";
				dto.Status = state;
				return state;
			}

			// The hash is recomputed over the stored data text, so any edit to that text makes it
			// differ from the stored hash.
			var generatedHash = EncryptionHelpers.GetSha256HashAsBase64(dto.DataString);

			if (generatedHash == dto.Hash)
			{
				try
				{
					// The service decides with the serial, the hash and the encrypted hash; only
					// Validated moves on to the final step.
					state = await InsightService.ValidateTemperatureFile(deviceSerial, dto.Hash, dto.EncryptedHash);
				}
				catch
				{
					AppContext.ShowMessageBox(Properties.Resources.Temperature_InvalidFileMessage);
					dto.ErrorCode = "403";
					dto.Status = state;
					return state;
				}

				if (state == FileVerificationStates.Invalidated)
				{
					AppContext.ShowMessageBox(Properties.Resources.Temperature_InvalidFileMessage);
					dto.ErrorCode = "400";
					dto.Status = state;
					return state;
				}
				else if (state == FileVerificationStates.NotChecked)
				{
					AppContext.ShowMessageBox(Properties.Resources.Temperature_UnableToValidateFileMessage);
					dto.ErrorCode = "401";
					dto.Status = state;
					return state;
				}
			}
			else
			{
				AppContext.ShowMessageBox(Properties.Resources.Temperature_InvalidFileMessage);
				ApplicationLogger<TemperatureChartViewModel>.Error($"{file} Data does not match the hashed value");
				dto.Status = FileVerificationStates.Invalidated;
				dto.ErrorCode = "402";
				return FileVerificationStates.Invalidated;
			}


			// Reached only when the local hash matched and the service returned Validated.
			dto.Status = FileVerificationStates.Validated;
			return FileVerificationStates.Validated;
		}

		#endregion

		#region Functionality
		/// <summary>
		/// Shows or hides the preheat lines and recomputes the y axis bounds to include or exclude
		/// them. keepStatus reapplies the current choice without flipping it.
		/// </summary>
		internal async Task ShowPreheatLines(bool keepStatus = false)
		{
			if (ChartViewTemperatureData != null)
			{
				if (!keepStatus)
				{
					if (showingPreheat)
					{
						showingPreheat = false;
					}
					else
					{
						showingPreheat = true;
					}
				}

				CustomEventsArgs args = new CustomEventsArgs();
				args.ProcessPreheat = showingPreheat;
				// The view shows or hides the preheat series from this flag.
				OnDataReLoad?.Invoke(null, args);

				if (ChartViewTemperatureData != null && ChartViewTemperatureData.Count > 0)
				{
					if (showingPreheat)
					{
						//this looks at all lines, including values shown on the chart when the pre-heat min and max values ar eincluded
						this.ChartTempMaximum = ChartViewTemperatureData.Where(f => f.ReadingValue != null).Max(f => f.ReadingValue.Value);
						this.ChartTempMinimum = ChartViewTemperatureData.Where(f => f.ReadingValue != null).Min(f => f.ReadingValue.Value);
					}
					else
					{
						// Without preheat lines the bounds come only from series whose name does
						// not start with the preheat prefix.
						this.ChartTempMaximum = ChartViewTemperatureData.Where(f => f.ReadingValue != null && !f.SensorName.StartsWith(Properties.Resources.Constant_Preheat)).Max(f => f.ReadingValue.Value);
						this.ChartTempMinimum = ChartViewTemperatureData.Where(f => f.ReadingValue != null && !f.SensorName.StartsWith(Properties.Resources.Constant_Preheat)).Min(f => f.ReadingValue.Value);
					}
				}
			}

			await Task.Run(() =>
			{

			});
		}

		/// <summary>
		/// Writes the open files to a new data file with the edits. After a confirmed save, the
		/// change log on screen is replaced by the one that was written.
		/// </summary>
		private void Save()
		{
			if ((_userSelectedFiles.FilesReadIn.Count > 0) && !string.IsNullOrWhiteSpace(FileName1))
			{
				// Change log and legend state are gathered before the dialog opens, so a cancelled
				// dialog leaves nothing written.
				List<DeviceDTO> deviceData = PopulateModifiedDataObject();
				string filePath = SaveFile(deviceData);

				if (!string.IsNullOrWhiteSpace(filePath))
				{
					AppContext.ShowMessageBox(Properties.Resources.Temperature_FileWasSavedSuccessfully + Environment.NewLine + Environment.NewLine + filePath);

					if (_fileList.Count() > 1)
					{
						foreach (var fl in _fileList)
						{
							if (!fl.FileName.Contains(string.Empty))
							{
								fl.FileName = string.Empty;
							}
						}
					}
					this.ChangeLog = deviceData.First().ChangeLog.Replace('~', '\n');
					NotifyPropertyChanged(nameof(FileListVisibility));
				}
			}
			else
			{
				AppContext.ShowMessageBox(Properties.Resources.Temperature_UnableToSaveFile);
			}
		}

		/// <summary>
		/// Builds one DeviceDTO per read-in file. Each carries that file's signed data and hashes
		/// unchanged, with the edited fields held next to them. Only the first file produces change
		/// log entries and receives the column selection, and every DTO gets the same change log
		/// text.
		/// </summary>
		private List<DeviceDTO> PopulateModifiedDataObject()
		{
			// Each entry is stamped with this moment, formatted in the entry lines below.
			DateTime changeDate = DateTime.Now.ToLocalTime();
			string changeLog = "";
			// firstFileDone turns true after the first file, so only the first read-in file
			// contributes change log entries and receives the legend state.
			bool firstFileDone = false;
			foreach (SelectedFilesDTO file in _userSelectedFiles.FilesReadIn)
			{
				if (!firstFileDone)
				{
					// For example, a file value "A" under description "Weld" that is now "B" adds
					// "<time>,Weld,A:".
					if (!string.IsNullOrEmpty(file.JointIdentifierValue1) && file.JointIdentifierValue1 != JointIdentifier1)
					{
						// Entry form: time,description,previous value: and the existing log
						// follows the new entries once. The previous value is the saved base value
						// when present, otherwise the value read from the file.
						changeLog += $"{changeDate.ToString("yyyy-MM-ddThhmmttZ")},{file.JointIdentifierDesc1},{(String.IsNullOrEmpty(file.JointIdentifierBaseValue1) ? file.JointIdentifierValue1 : file.JointIdentifierBaseValue1)}:";
					}

					if (!string.IsNullOrEmpty(file.JointIdentifierDesc1) && file.JointIdentifierDesc1 != JointIdentifierLabel1)
					{
						changeLog += $"{changeDate.ToString("yyyy-MM-ddThhmmttZ")},JointIdentifierDesc1,{(String.IsNullOrEmpty(file.JointIdentifierDesc1) ? file.JointIdentifierDesc1 : file.JointIdentifierDesc1)}:";
					}

					if (!string.IsNullOrEmpty(file.JointIdentifierValue2) && file.JointIdentifierValue2 != JointIdentifier2)
					{
						changeLog += $"{changeDate.ToString("yyyy-MM-ddThhmmttZ")},{file.JointIdentifierDesc2},{(String.IsNullOrEmpty(file.JointIdentifierBaseValue2) ? file.JointIdentifierValue2 : file.JointIdentifierBaseValue2)}:";
					}

					if (!string.IsNullOrEmpty(file.JointIdentifierDesc2) && file.JointIdentifierDesc2 != JointIdentifierLabel2)
					{
						changeLog += $"{changeDate.ToString("yyyy-MM-ddThhmmttZ")},JointIdentifierDesc2,{(String.IsNullOrEmpty(file.JointIdentifierDesc2) ? file.JointIdentifierDesc2 : file.JointIdentifierDesc2)}:";
					}

					if (!string.IsNullOrEmpty(file.JointIdentifierValue3) && file.JointIdentifierValue3 != JointIdentifier3)
					{
						changeLog += $"{changeDate.ToString("yyyy-MM-ddThhmmttZ")},{file.JointIdentifierDesc3},{(String.IsNullOrEmpty(file.JointIdentifierBaseValue3) ? file.JointIdentifierValue3 : file.JointIdentifierBaseValue3)}:";
					}

					if (!string.IsNullOrEmpty(file.JointIdentifierDesc3) && file.JointIdentifierDesc3 != JointIdentifierLabel3)
					{
						changeLog += $"{changeDate.ToString("yyyy-MM-ddThhmmttZ")},JointIdentifierDesc3,{(String.IsNullOrEmpty(file.JointIdentifierDesc3) ? file.JointIdentifierDesc3 : file.JointIdentifierDesc3)}:";
					}
					// Kept as well when nothing changed, so a save does not drop the history.
					changeLog += file.ChangeLog ?? "";

					CustomEventsArgs arg = new CustomEventsArgs();
					// Handlers fill arg.SensorStatus with the legend check states the view holds
					// now.
					SaveLegendStatus(arg);

					// Columns with no reported status are saved as selected.
					foreach (DynamicColumnDTO col in DynamicColumnConfig.Columns)
					{
						SensorStatus ss = arg.SensorStatus.Where(f => f.SensorName == col.Name).FirstOrDefault();
						if (ss != null)
						{
							col.IsSensorSelected = ss.SensorChecked;
						}
						else
						{
							col.IsSensorSelected = true;
						}
					}
					file.DynamicColumnConfig = DynamicColumnConfig;

					firstFileDone = true;
				}
			}

			// The base values store what the identifiers and labels are now, so the next save logs
			// changes against them.
			return _userSelectedFiles.FilesReadIn.Select(x => new DeviceDTO
			{
				Data = x.DataString,
				EncryptedHash = x.EncryptedHash,
				Hash = x.Hash,
				Notes = this.UserNotes,
				OperatorIdRevised = this.Technician,
				Process = this.Process,
				ChangeLog = changeLog,
				JointIdentifierBaseValue1 = this.JointIdentifier1,
				JointIdentifierBaseValue2 = this.JointIdentifier2,
				JointIdentifierBaseValue3 = this.JointIdentifier3,
				JointIdentifierBaseDesc1 = this.JointIdentifierLabel1,
				JointIdentifierBaseDesc2 = this.JointIdentifierLabel2,
				JointIdentifierBaseDesc3 = this.JointIdentifierLabel3,
				DynamicColumnConfig = DynamicColumnConfig,
				HeatCycleStartTime = HeatCycleStartTime
			}).ToList();
		}

		/// <summary>
		/// Asks for a target file and writes deviceData to it as compact JSON in UTF-8, with null
		/// members left out. It returns the path, or "" when the dialog is cancelled.
		/// </summary>
		private string SaveFile<T>(T deviceData)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog
			{
				DefaultExt = ".mlrdat",
				Filter = "Northwind Equipment Data Documents (*.dat.mlr,*.mlrdat)|*.dat.mlr;*.mlrdat"
			};
			var lastSetupFilePath = AppContext.Settings.LastSetupFilePath;

			if (Directory.Exists(lastSetupFilePath))
			{
				saveFileDialog.InitialDirectory = lastSetupFilePath;
			}

			if (_fileList.Count > 0)
			{
				saveFileDialog.FileName = StringHelpers.AdjustFileNameExtensions(FileName1, ".dat.mlr", ".mlrdat");
			}
			else
			{
				saveFileDialog.FileName = StringHelpers.AdjustFileNameExtensions(FileName1, ".mlrdat", string.Empty);
				saveFileDialog.FileName = StringHelpers.AdjustFileNameExtensions(saveFileDialog.FileName, ".dat.mlr", ".mlrdat"); //special case if a signed file (.dat.mlr) is edited and saved unsigned, there will be a double .mlrdat extension
			}

			if (saveFileDialog.ShowDialog() == true)
			{
				String path = saveFileDialog.FileName;

				string directoryName = Path.GetDirectoryName(path);

				// Only the first device keeps notes and the change log, so they are not repeated
				// for each merged file.
				if (deviceData is List<DeviceDTO>)
				{
					List<DeviceDTO> newDeviceDto = deviceData as List<DeviceDTO>;
					int i = 0;
					foreach (var device in newDeviceDto)
					{
						if (i > 0)
						{
							device.Notes = string.Empty;
							device.ChangeLog = string.Empty;
							device.DynamicColumnConfig = this.DynamicColumnConfig;
						}

						i++;
					}
				}

				// Null members are left out, so properties that were never set do not appear in
				// the saved file.
				string saveString = JsonConvert.SerializeObject(deviceData, Formatting.None, new JsonSerializerSettings
				{
					NullValueHandling = NullValueHandling.Ignore
				});
				File.WriteAllText(path, saveString, Encoding.UTF8);

				AppContext.Settings.LastSetupFilePath = directoryName;
				// From now on the page shows the saved file's name.
				FileName1 = Path.GetFileName(saveFileDialog.FileName);

				return path;
			}
			return "";
		}

		/// <summary>
		/// Resets every loaded value to its empty state and drops the read-in files. isCommand also
		/// forgets the fallback set; isMerge reports custom labels that will be lost.
		/// </summary>
		private async Task ClearData(bool isCommand, bool isMerge = false)
		{
			JointIdentifierLabel1 = String.IsNullOrEmpty(AppContext.Settings.JointIdentifier1) ? "" : AppContext.Settings.JointIdentifier1;
			JointIdentifierLabel2 = String.IsNullOrEmpty(AppContext.Settings.JointIdentifier2) ? "" : AppContext.Settings.JointIdentifier2;
			JointIdentifierLabel3 = String.IsNullOrEmpty(AppContext.Settings.JointIdentifier3) ? "" : AppContext.Settings.JointIdentifier3;
			DeviceSerial = "";
			ExtensionSerial = "";
			ToolType = "";
			HeatCycleStartTime = DateTime.MinValue;
			Technician = "";
			JointIdentifier1 = "";
			JointIdentifier2 = "";
			JointIdentifier3 = "";
			EndTemperature = null;
			HoldTemperature = null;
			RampDownTime = null;
			HoldTime = null;
			Process = null;
			UserNotes = null;
			ChangeLog = null;
			PreheatSetPoint = null;
			PreheatMinimumTemp = null;
			PreheatMaximumTemp = null;
			FilterSpikes = false;
			// Chart and table collections are bound to the view, so they are cleared on the
			// dispatcher and a redraw is requested.
			await AppContext.Dispatcher.InvokeAsync(() =>
			{
				ChartViewTemperatureData = null;
				DataViewTemperatureData = null;
				PreHeatTemperatureData = null;
				OnDataRefreshed?.Invoke(null, null);
			});

			if (isMerge)
			{
				// Checked before DynamicColumnConfig is replaced below, since the replacement has
				// no columns.
				if (DynamicColumnConfig.Columns.Where(f => f.CustomLabel != "").Count() > 1)
				{
					ShowAutoCloseMessageBox(reallocationMessage, "", 5000);
				}
			}

			DynamicColumnConfig = new DynamicColumnConfigDTO() { Columns = new List<DynamicColumnDTO>() };
			ChartTempMaximum = DefaultChartTempMaximum;
			ChartTempMinimum = DefaultChartTempMinimum;
			FileName1 = "";
			File1VerificationState = FileVerificationStates.NotChecked;
			FileList = new List<FileListDTO>();
			IsChartViewVisible = true;
			_userSelectedFiles = new ReadInFilesDTO();

			// Only the Clear command forgets the fallback set that ReadFile reloads after a
			// refused merge.
			if (isCommand)
			{
				_lastReadInFiles = new List<UserFileListDTO>();
			}
		}

		/// <summary>
		/// Icon resources from the application; states without a case, such as CorruptFile, get no
		/// image.
		/// </summary>
		private ImageSource GetFileVerificationStateImage(FileVerificationStates state)
		{
			switch (state)
			{
				case FileVerificationStates.Invalidated:
					return (ImageSource)Application.Current.Resources["FileState_InvalidatedIcon"];
				case FileVerificationStates.NotChecked:
					return (ImageSource)Application.Current.Resources["FileState_NotCheckedIcon"];
				case FileVerificationStates.Validated:
					return (ImageSource)Application.Current.Resources["FileState_ValidatedIcon"];
			}
			return null;
		}

		/// <summary>
		/// States other than Validated and Invalidated read as not checked.
		/// </summary>
		private string GetFileVerificationStateDescription(FileVerificationStates state)
		{
			switch (state)
			{
				case FileVerificationStates.Validated:
					return Properties.Resources.Temperature_FileState_Validated;
				case FileVerificationStates.Invalidated:
					return Properties.Resources.Temperature_FileState_Invalidated;
				case FileVerificationStates.NotChecked:
					return Properties.Resources.Temperature_FileState_NotChecked;
				default:
					return Properties.Resources.Temperature_FileState_NotChecked;
			}
		}

		/// <summary>
		/// Builds the CSV text on a worker thread before asking for a path, so a cancelled dialog
		/// discards the text.
		/// </summary>
		private async Task CsvExport()
		{
			String csvFile = await Task.Run(() => GenerateCsvFile());

			SaveFileDialog saveFileDialog = new SaveFileDialog
			{
				DefaultExt = ".csv",
				Filter = "CSV File (.csv)|*.csv"
			};
			var lastExportFilePath = AppContext.Settings.LastExportFilePath;
			if (Directory.Exists(lastExportFilePath))
			{
				saveFileDialog.InitialDirectory = lastExportFilePath;
			}

			saveFileDialog.FileName = StringHelpers.CreateFileName(this.JointIdentifier1, this.JointIdentifier2, this.JointIdentifier3, this.DeviceSerial, ".csv", this.HeatCycleStartTime);

			if (saveFileDialog.ShowDialog() == true)
			{
				String path = saveFileDialog.FileName;
				string directoryName = Path.GetDirectoryName(path);

				// Written as Windows-1252 rather than UTF-8, so the degree sign is a single byte
				// and the file has no byte order mark.
				File.WriteAllText(path, csvFile, Encoding.GetEncoding("Windows-1252"));
				AppContext.Settings.LastExportFilePath = directoryName;
				AppContext.ShowMessageBox(Properties.Resources.Temperature_FileWasSavedSuccessfully + Environment.NewLine + Environment.NewLine + path);
			}
		}

		/// <summary>
		/// Builds the CSV text: header lines of labels and values, a blank line, a header row, and
		/// one row per table entry with only the TC columns that the configuration defines. Without
		/// columns or table rows, only the header lines are written.
		/// </summary>
		private string GenerateCsvFile()
		{
			var csvFile = new StringBuilder();

			// Identifier lines follow the same rules that decide whether the page shows them.
			if (HasJointIdentifier1)
			{
				CsvAddLineJoints(csvFile, JointIdentifierLabel1, JointIdentifier1);
			}
			if (HasJointIdentifier2)
			{
				CsvAddLineJoints(csvFile, JointIdentifierLabel2, JointIdentifier2);
			}
			if (HasJointIdentifier3)
			{
				CsvAddLineJoints(csvFile, JointIdentifierLabel3, JointIdentifier3);
			}

			CsvAddLine(csvFile, Properties.Resources.Temperature_Technician, Technician);

			if (DisplayMinMaxButton)
			{
				CsvAddLine(csvFile, Properties.Resources.Temperature_MinimumTemp, CreateTemperatureString(PreheatMinimumTemp));
				CsvAddLine(csvFile, Properties.Resources.Temperature_MaximumTemp, CreateTemperatureString(PreheatMaximumTemp));
			}
			if (HasPreheatSetPoint)
			{
				CsvAddLine(csvFile, Properties.Resources.Temperature_SetPoint, CreateTemperatureString(PreheatSetPoint));
			}

			CsvAddLine(csvFile, Properties.Resources.Temperature_SystemIdentifier, DeviceSerial);
			CsvAddLine(csvFile, Properties.Resources.Temperature_OutputExtIdentifier, ExtensionSerial);
			CsvAddLine(csvFile, Properties.Resources.Temperature_ToolType, ToolType);
			CsvAddLine(csvFile, Properties.Resources.Temperature_HoldTemperature, CreateTemperatureString(HoldTemperature));
			CsvAddLine(csvFile, Properties.Resources.Temperature_HoldTime, CreateHoldTimeString(HoldTime));
			CsvAddLine(csvFile, Properties.Resources.Temperature_RampDownRate, CreateTemperatureString(RampDownTime));
			CsvAddLine(csvFile, Properties.Resources.Temperature_EndTemperature, CreateTemperatureString(EndTemperature));

			CsvAddLine(csvFile, Properties.Resources.Temperature_Notes, UserNotes);
			csvFile.AppendLine();

			// Marks which TC columns exist, so that every data row writes exactly the columns in
			// the header row.
			List<bool> currentTCNumbers = new List<bool>();
			for (int i = 0; i <= 12; i++)
			{
				currentTCNumbers.Add(false);
			}

			if (DynamicColumnConfig?.Columns != null && DynamicColumnConfig.Columns.Any() && DataViewTemperatureData != null && DataViewTemperatureData.Any())
			{
				int index = 1;
				// The first cell of the header row is the Header of the first column.
				csvFile.Append(DynamicColumnConfig.Columns.Select(x => x.Header).FirstOrDefault().ToCSV());

				for (int columnIndex = 0; columnIndex <= 12; columnIndex++)
				{
					// columnIndex 0 looks up "TC01", 1 looks up "TC02", and so on.
					DynamicColumnDTO dynamicColumn = DynamicColumnConfig.Columns.Where(f => f.Name == _labelPrefix + index.ToString().PadLeft(2, '0')).FirstOrDefault();
					if (dynamicColumn != null)
					{
						csvFile.Append(",");
						currentTCNumbers[columnIndex] = true;
						csvFile.Append(string.Format("{0} ({1}{2})", dynamicColumn.Label, "°", this.TemperatureScale).ToCSV());
					}
					index++;
				}
				csvFile.AppendLine();

				// Each row starts with its reading time, followed by the marked TC values with
				// trailing zeros removed.
				foreach (TemperatureDataDataViewDTO temperature in DataViewTemperatureData)
				{
					csvFile.Append(temperature.ReadingTime.ToString().ToCSV());
					if (currentTCNumbers[0])
					{
						csvFile.Append("," + StringHelpers.DecimalToStringRemoveTrailingZeroes(temperature.TC01).ToCSV());
					}
					if (currentTCNumbers[1])
					{
						csvFile.Append("," + StringHelpers.DecimalToStringRemoveTrailingZeroes(temperature.TC02).ToCSV());
					}
					if (currentTCNumbers[2])
					{
						csvFile.Append("," + StringHelpers.DecimalToStringRemoveTrailingZeroes(temperature.TC03).ToCSV());
					}
					if (currentTCNumbers[3])
					{
						csvFile.Append("," + StringHelpers.DecimalToStringRemoveTrailingZeroes(temperature.TC04).ToCSV());
					}
					if (currentTCNumbers[4])
					{
						csvFile.Append("," + StringHelpers.DecimalToStringRemoveTrailingZeroes(temperature.TC05).ToCSV());
					}
					if (currentTCNumbers[5])
					{
						csvFile.Append("," + StringHelpers.DecimalToStringRemoveTrailingZeroes(temperature.TC06).ToCSV());
					}
					if (currentTCNumbers[6])
					{
						csvFile.Append("," + StringHelpers.DecimalToStringRemoveTrailingZeroes(temperature.TC07).ToCSV());
					}
					if (currentTCNumbers[7])
					{
						csvFile.Append("," + StringHelpers.DecimalToStringRemoveTrailingZeroes(temperature.TC08).ToCSV());
					}
					if (currentTCNumbers[8])
					{
						csvFile.Append("," + StringHelpers.DecimalToStringRemoveTrailingZeroes(temperature.TC09).ToCSV());
					}
					if (currentTCNumbers[9])
					{
						csvFile.Append("," + StringHelpers.DecimalToStringRemoveTrailingZeroes(temperature.TC10).ToCSV());
					}
					if (currentTCNumbers[10])
					{
						csvFile.Append("," + StringHelpers.DecimalToStringRemoveTrailingZeroes(temperature.TC11).ToCSV());
					}
					if (currentTCNumbers[11])
					{
						csvFile.Append("," + StringHelpers.DecimalToStringRemoveTrailingZeroes(temperature.TC12).ToCSV());
					}
					csvFile.AppendLine();
				}
			}
			return csvFile.ToString();
		}

		/// <summary>
		/// Identifier values use ToCSVSpecial instead of ToCSV.
		/// </summary>
		private void CsvAddLineJoints(StringBuilder csvFile, string label, string value)
		{
			csvFile.AppendLine(label.ToCSV() + "," + value.ToCSVSpecial());
		}

		private void CsvAddLine(StringBuilder csvFile, string label, string value)
		{
			csvFile.AppendLine(label.ToCSV() + "," + value.ToCSV());
		}

		private string CreateHoldTimeString(TimeSpan? ts)
		{
			if (ts != null)
			{
				// Whole hours, days included, so 25 hours reads 25:00.
				return ((int)ts.Value.TotalHours).ToString("00") + ts.Value.ToString(@"\:mm");
			}
			return string.Empty;
		}

		/// <summary>
		/// For example, 150 with scale F gives "150 °F"; null gives "".
		/// </summary>
		private string CreateTemperatureString(decimal? temp)
		{
			if (temp != null)
			{
				return string.Format("{0} °{1}", temp, this.TemperatureScale);
			}
			return "";
		}

		/// <summary>
		/// Takes the columns of the given device ordered by Index and joins the first and last
		/// names; with no such column it returns "".
		/// </summary>
		private string CreateTCNumberString(int deviceNumber)
		{
			if (DynamicColumnConfig?.Columns != null && DynamicColumnConfig.Columns.Any(x => x.ParentId == deviceNumber))
			{
				var list = DynamicColumnConfig.Columns.Where(x => x.ParentId == deviceNumber).OrderBy(x => x.Index).Select(x => x.Name).ToList();
				return list.First() + " - " + list.Last();
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// True when either limit holds a value other than -273.2 or 999.9 in C, or their F
		/// conversions, each rounded to whole degrees as the limits are read. DisplayMinMaxButton
		/// shows the limits only then.
		/// </summary>
		private bool TemperatureIsSet()
		{
			if (PreheatMinimumTemp.HasValue && PreheatMinimumTemp.Value != Math.Round(_preheatMinTempC) && PreheatMinimumTemp.Value != _preheatMinTempF)
			{
				return true;
			}
			if (PreheatMaximumTemp.HasValue && PreheatMaximumTemp.Value != Math.Round(_preheatMaxTempC) && PreheatMaximumTemp.Value != _preheatMaxTempF)
			{
				return true;
			}
			return false;
		}

		private async Task IncludeSpikes()
		{
			this.ChartTempMaximum = ChartViewTemperatureData.Select(f => f.ReadingValue).Max();
			this.ChartTempMinimum = ChartViewTemperatureData.Select(f => f.ReadingValue).Min();
			await Task.Run(() =>
			{

			});
		}

		/// <summary>
		/// Marks readings as spikes and sets the y axis bounds from readings that are neither
		/// spikes nor preheat values. Detection runs only when no reading is marked yet, so calling
		/// it again keeps the earlier marks.
		/// </summary>
		private async Task IgnoreSpikes()
		{
			var sensorNames = ChartViewTemperatureData.Select(f => f.SensorName).Distinct();
			// Each sensor is scanned forward and then backward, so a jump at either end of a
			// series is compared with readings on both sides.
			if (!ChartViewTemperatureData.Any(f => f.IsSpike))
			{

				foreach (var sensor in sensorNames)
				{

					// Sliding window of the last ten non-null readings; the first, sixth and tenth
					// entries are compared with the current reading.
					int? value_MinusOne = null;
					int? value_MinusTwo = null;
					int? value_MinusThree = null;
					int? value_MinusFour = null;
					int? value_MinusFive = null;
					int? value_MinusSix = null;
					int? value_MinusSeven = null;
					int? value_MinusEight = null;
					int? value_MinusNine = null;
					int? value_MinusTen = null;

					foreach (var readingData in ChartViewTemperatureData.Where(f => f.SensorName == sensor).OrderBy(f => f.ReadingTime))
					{
						if (!value_MinusOne.HasValue)
						{
							// The first reading fills the whole window, so it is never marked
							// itself on this pass.
							value_MinusOne = value_MinusTwo = value_MinusThree = value_MinusFour = value_MinusFive = value_MinusSix = value_MinusSeven = value_MinusEight = value_MinusNine = value_MinusTen = readingData.ReadingValue;
						}
						else if (readingData.ReadingValue.HasValue)
						{
							// With all ranges at 50, readings 100, 102, 160 mark 160, since 160 >
							// 102 + 50. Null readings are skipped and do not shift the window.
							if (readingData.ReadingValue > value_MinusOne + posSpikeRange0) { readingData.IsSpike = true; }
							if (readingData.ReadingValue > value_MinusSix + posSpikeRange1) { readingData.IsSpike = true; }
							if (readingData.ReadingValue > value_MinusTen + posSpikeRange2) { readingData.IsSpike = true; }

							if (readingData.ReadingValue < value_MinusOne - negSpikeRange0) { readingData.IsSpike = true; }
							if (readingData.ReadingValue < value_MinusSix - negSpikeRange1) { readingData.IsSpike = true; }
							if (readingData.ReadingValue < value_MinusTen - negSpikeRange2) { readingData.IsSpike = true; }

							value_MinusTen = value_MinusNine;
							value_MinusNine = value_MinusEight;
							value_MinusEight = value_MinusSeven;
							value_MinusSeven = value_MinusSix;
							value_MinusSix = value_MinusFive;
							value_MinusFive = value_MinusFour;
							value_MinusFour = value_MinusThree;
							value_MinusThree = value_MinusTwo;
							value_MinusTwo = value_MinusOne;
							value_MinusOne = readingData.ReadingValue;
						}
					}

					// The window is emptied so the backward pass starts fresh from the last
					// reading.
					value_MinusOne = null;
					value_MinusTwo = null;
					value_MinusThree = null;
					value_MinusFour = null;
					value_MinusFive = null;
					value_MinusSix = null;
					value_MinusSeven = null;
					value_MinusEight = null;
					value_MinusNine = null;
					value_MinusTen = null;

					foreach (var readingData in ChartViewTemperatureData.Where(f => f.SensorName == sensor).OrderByDescending(f => f.ReadingTime))
					{
						if (!value_MinusOne.HasValue)
						{
							value_MinusOne = value_MinusTwo = value_MinusThree = value_MinusFour = value_MinusFive = value_MinusSix = value_MinusSeven = value_MinusEight = value_MinusNine = value_MinusTen = readingData.ReadingValue;
						}
						else if (readingData.ReadingValue.HasValue)
						{
							if (readingData.ReadingValue > value_MinusOne + posSpikeRange0) { readingData.IsSpike = true; }
							if (readingData.ReadingValue > value_MinusSix + posSpikeRange1) { readingData.IsSpike = true; }
							if (readingData.ReadingValue > value_MinusTen + posSpikeRange2) { readingData.IsSpike = true; }

							if (readingData.ReadingValue < value_MinusOne - negSpikeRange0) { readingData.IsSpike = true; }
							if (readingData.ReadingValue < value_MinusSix - negSpikeRange1) { readingData.IsSpike = true; }
							if (readingData.ReadingValue < value_MinusTen - negSpikeRange2) { readingData.IsSpike = true; }

							value_MinusTen = value_MinusNine;
							value_MinusNine = value_MinusEight;
							value_MinusEight = value_MinusSeven;
							value_MinusSeven = value_MinusSix;
							value_MinusSix = value_MinusFive;
							value_MinusFive = value_MinusFour;
							value_MinusFour = value_MinusThree;
							value_MinusThree = value_MinusTwo;
							value_MinusTwo = value_MinusOne;
							value_MinusOne = readingData.ReadingValue;
						}
					}
				}
			}

			// Bounds exclude marked readings and any series whose name contains the preheat text;
			// null readings are ignored by Max and Min.
			this.ChartTempMaximum = ChartViewTemperatureData.Where(f => f.IsSpike != true && !f.SensorName.Contains(Properties.Resources.Constant_Preheat)).Select(f => f.ReadingValue).Max();
			this.ChartTempMinimum = ChartViewTemperatureData.Where(f => f.IsSpike != true && !f.SensorName.Contains(Properties.Resources.Constant_Preheat)).Select(f => f.ReadingValue).Min();

			await Task.Run(() =>
			{
			});
		}

		/// <summary>
		/// One spike range of 50 degrees in the current scale, used for every direction and
		/// distance.
		/// </summary>
		private static readonly int posSpikeRange0 = 50;
		private static readonly int negSpikeRange0 = posSpikeRange0;
		private static readonly int posSpikeRange1 = posSpikeRange0;
		private static readonly int negSpikeRange1 = posSpikeRange0;
		private static readonly int posSpikeRange2 = posSpikeRange1;
		private static readonly int negSpikeRange2 = posSpikeRange1;

		/// <summary>
		/// Lists the open files once per file name with their earliest start time. After
		/// confirmation, the files left unselected are read in again and everything else is
		/// dropped.
		/// </summary>
		private async Task ShowRemoveDialog()
		{
			RemoveFileDialogViewModel dialogModel = new RemoveFileDialogViewModel();
			dialogModel.FileList = new BindingList<FileListDTO>((
				_userSelectedFiles.FilesReadIn.GroupBy(f => f.FileName).Select(newGrp => new FileListDTO { FileName = newGrp.Key, IsSelected = false, ReadingStartDateTime = newGrp.Min(f => f.HeatCycleStartTime) }).ToList()));

			RemoveFileDialog dialog = new RemoveFileDialog();
			dialog.DataContext = dialogModel;
			dialog.Owner = Application.Current.MainWindow;
			dialog.ShowInTaskbar = false;

			if (dialog.ShowDialog() == true)
			{
				var model = (RemoveFileDialogViewModel)dialog.DataContext;
				// The files kept are those the user did not select.
				List<UserFileListDTO> filesToLoad = model.FileList.Where(f => !f.IsSelected).Select(f => new UserFileListDTO { FileName = f.FileName, IsAddFile = false }).ToList();

				AddBusyWait();
				await AppContext.Dispatcher.InvokeAsync(() =>
				{
					OnDataRefreshed?.Invoke(null, null);
				});

				await RemoveFiles(filesToLoad);
				RemoveBusyWait();
			}
		}

		/// <summary>
		/// An empty list does nothing, so selecting every file in the dialog leaves all data
		/// loaded.
		/// </summary>
		private async Task RemoveFiles(List<UserFileListDTO> filesToLoad)
		{
			if (filesToLoad.Count() > 0)
			{
				await ClearData(false, true);
				await ReadFile(filesToLoad);
				await VerifyReadInFiles();
			}
		}

		/// <summary>
		/// Shows a modal message dialog and passes the timeout in milliseconds to it.
		/// </summary>
		private void ShowAutoCloseMessageBox(string message, string caption, int milliseconds)
		{
			AutoCloseMessageBoxViewModel messageModel = new AutoCloseMessageBoxViewModel(message, caption);
			AutoCloseMessageBox messageDialog = new AutoCloseMessageBox(milliseconds);

			messageDialog.DataContext = messageModel;
			messageDialog.Owner = Application.Current.MainWindow;
			messageDialog.ShowInTaskbar = false;

			messageDialog.ShowDialog();
		}

		/// <summary>
		/// Normalises each column's DataField to TCnn form, opens the label dialog on
		/// DynamicColumnConfig, and takes the dialog's configuration when it is confirmed. Returns
		/// false on cancel or on a null result.
		/// </summary>
		private bool ShowLabelChangeDialog()
		{
			TCConfigureDialogViewModel dialogModel = new TCConfigureDialogViewModel();
			DynamicColumnConfig.Columns.ForEach(x =>
			{
				// "TC3" gives "3", then "03"; "ReadingTime" starts with neither letter, so it
				// stays unchanged and is kept as it is.
				String sensorNumber = x.DataField.TrimStart('T', 'C').Trim();
				if (sensorNumber.Length == 1)
				{
					sensorNumber = sensorNumber.PadLeft(2, '0');
				}
				if (sensorNumber == "ReadingTime")
				{
					x.DataField = sensorNumber ?? "";
				}
				else
				{
					x.DataField = _labelPrefix + sensorNumber;
				}
			});

			dialogModel.DynamicColumnConfig = DynamicColumnConfig;
			TCConfigureDialog dialog = new TCConfigureDialog();
			dialog.DataContext = dialogModel;
			dialog.Owner = Application.Current.MainWindow;
			dialog.ShowInTaskbar = false;

			var response = dialog.ShowDialog();
			if (response == true)
			{
				var model = (TCConfigureDialogViewModel)dialog.DataContext;
				DynamicColumnConfig = model.DynamicColumnConfig;
			}

			return response ?? false;
		}
		#endregion

		#region Commands
		/// <summary>
		/// Each get returns a new command. The column selection is captured and saved before
		/// loading, and restored in finally, together with the preheat flag and busy state, even
		/// when loading fails.
		/// </summary>
		public RelayCommand LoadCommand
		{
			get
			{
				return new RelayCommand(async () =>
				{
					CustomEventsArgs args = new CustomEventsArgs();
					try
					{
						foreach (DynamicColumnDTO col in _userSelectedFiles.DynamicColumnConfig.Columns)
						{
							args.SensorStatus.Add(new SensorStatus { SensorChecked = col.IsSensorSelected, SensorName = col.Name });
						}

						SaveLegendStatus(args);
						await SelectAndLoadFile(false);
					}
					finally
					{
						LoadLegendStatus(args);

						CustomEventsArgs arg = new CustomEventsArgs();
						arg.ProcessPreheat = showingPreheat;
						OnDataReLoad?.Invoke(null, arg);

						ResetBusyWait();
					}
				});
			}
		}

		public RelayCommand ShowLegendLabelCommand
		{
			get
			{
				// Shared between the delegate runs of this command instance; it is set again on
				// each run.
				bool labelUpdate = false;
				return new RelayCommand(async () =>
				{
					CustomEventsArgs args = new CustomEventsArgs();
					try
					{
						labelUpdate = await ApplyUpdateLabelsToLegend(args);
					}
					finally
					{
						// The message and the legend restore happen only when the label dialog was
						// confirmed.
						if (labelUpdate)
						{
							ShowAutoCloseMessageBox(applyingCustomLabels, "", 2000);
							FinishUpdateLabelsToLegend(args);
						}
					}

				});
			}
		}

		/// <summary>
		/// Records the legend state, opens the label dialog, and reapplies labels through
		/// RefreshPage when the dialog was confirmed. Returns whether it was confirmed.
		/// </summary>
		private async Task<bool> ApplyUpdateLabelsToLegend(CustomEventsArgs args)
		{
			bool labelUpdate = false;
			foreach (DynamicColumnDTO col in _userSelectedFiles.DynamicColumnConfig.Columns)
			{
				args.SensorStatus.Add(new SensorStatus { SensorChecked = col.IsSensorSelected, SensorName = col.Name });
			}

			SaveLegendStatus(args);

			labelUpdate = ShowLabelChangeDialog();

			if (labelUpdate)
			{
				await RefreshPage(true);
			}
			return labelUpdate;
		}

		/// <summary>
		/// Restores legend checks and the preheat flag on the UI thread, as the view handles these
		/// events there.
		/// </summary>
		private void FinishUpdateLabelsToLegend(CustomEventsArgs args)
		{
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				LoadLegendStatus(args);

				CustomEventsArgs arg = new CustomEventsArgs();
				arg.ProcessPreheat = showingPreheat;
				OnDataReLoad?.Invoke(null, arg);
			});
		}

		/// <summary>
		/// The same sequence as LoadCommand, but it merges the picked file into the open set.
		/// </summary>
		public RelayCommand MergeFileCommand
		{
			get
			{
				return new RelayCommand(async () =>
				{
					CustomEventsArgs args = new CustomEventsArgs();
					try
					{
						SaveLegendStatus(args);
						await SelectAndLoadFile(true);
					}
					finally
					{
						LoadLegendStatus(args);

						CustomEventsArgs arg = new CustomEventsArgs();
						arg.ProcessPreheat = showingPreheat;
						OnDataReLoad?.Invoke(null, arg);

						ResetBusyWait();
					}
				});
			}
		}

		public RelayCommand RemoveCommand
		{
			get
			{
				return new RelayCommand(async () =>
				{
					try
					{
						await ShowRemoveDialog();
					}
					finally
					{
						// A null argument makes LoadLegendStatus rebuild states from the column
						// selections of the files when there are any.
						LoadLegendStatus(null);
						ResetBusyWait();
					}
				});
			}
		}

		/// <summary>
		/// Runs synchronously; Save opens its dialog on the calling thread.
		/// </summary>
		public RelayCommand SaveCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					try
					{
						AddBusyWait();
						Save();
					}
					finally
					{
						ResetBusyWait();
					}
				});
			}
		}

		/// <summary>
		/// Passes true so that the fallback file set is dropped as well.
		/// </summary>
		public RelayCommand ClearCommand
		{
			get
			{
				return new RelayCommand(async () =>
				{
					try
					{
						AddBusyWait();
						await ClearData(true);
					}
					finally
					{
						ResetBusyWait();
					}
				});
			}
		}

		public RelayCommand CsvExportCommand
		{
			get
			{
				return new RelayCommand(async () =>
				{
					try
					{
						AddBusyWait();
						await CsvExport();
					}
					finally
					{
						ResetBusyWait();
					}

				});
			}
		}

		public RelayCommand ShowPreheatLinesCommand
		{
			get
			{
				return new RelayCommand(async () =>
				{
					try
					{
						AddBusyWait();
						await ShowPreheatLines();
					}
					finally
					{
						ResetBusyWait();
					}

				});
			}
		}
		#endregion

		private void ClearLegendStatus()
		{
			OnDataClear?.Invoke(null, null);
		}

		/// <summary>
		/// Handlers fill args with the current legend states, to be read back later.
		/// </summary>
		private void SaveLegendStatus(CustomEventsArgs args)
		{
			OnDataUnLoad?.Invoke(null, args);
		}

		/// <summary>
		/// Restores legend states through OnDataReLoad. With file columns present, it merges any
		/// columns missing by DisplayLabel, adopts the file configuration and sends its selections.
		/// Otherwise a non-null args is rebuilt from the current configuration. forceColumns only
		/// makes sure args is not null.
		/// </summary>
		private void LoadLegendStatus(CustomEventsArgs args, bool forceColumns = false)
		{
			if (forceColumns)
			{
				if (args == null)
				{
					args = new CustomEventsArgs();
				}
			}
			else if (_userSelectedFiles.DynamicColumnConfig.Columns.Count() > 0)
			{
				// A column is added only when no existing DisplayLabel contains its DisplayLabel.
				foreach (DynamicColumnDTO col in _userSelectedFiles.DynamicColumnConfig.Columns)
				{
					if (DynamicColumnConfig.Columns.Where(f => f.DisplayLabel.Contains(col.DisplayLabel)).FirstOrDefault() == null)
					{
						DynamicColumnConfig.Columns.Add(col);
					}
				}

				args = new CustomEventsArgs();

				// The file configuration replaces the page configuration, so the statuses below
				// come from the columns of the files.
				DynamicColumnConfig = _userSelectedFiles.DynamicColumnConfig;

				foreach (DynamicColumnDTO col in DynamicColumnConfig.Columns)
				{
					if (col.Name != "")
					{
						args.SensorStatus.Add(new SensorStatus { SensorChecked = col.IsSensorSelected, SensorName = col.Name });
					}
				}
			}
			else if (args != null)
			{
				// The incoming states are replaced by the selections held in the current
				// configuration; columns with an empty Name are skipped.
				args = new CustomEventsArgs();
				List<SensorStatus> statusList = new List<SensorStatus>();
				if (this.DynamicColumnConfig != null && DynamicColumnConfig.Columns != null)
				{
					foreach (DynamicColumnDTO column in DynamicColumnConfig.Columns)
					{
						if (column.Name != "")
						{
							statusList.Add(new SensorStatus { SensorChecked = column.IsSensorSelected, SensorName = column.Name });
						}
					}
					args.SensorStatus = statusList;
				}
			}
			OnDataReLoad?.Invoke(null, args);
		}
	}
}
