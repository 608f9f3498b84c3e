/*
 * Backs a joint-setup page where a technician enters joint identifiers, preheat limits and
 * optional bakeout settings, then saves them as a setup file or writes them to an NFC tag. Setup
 * files are JSON whose Data member is itself a JSON array of device messages. Loading copies the
 * heat-cycle configuration bodies in that array into the page's properties, converting
 * temperatures into the page's current scale. Saving and tag writing both run IsValid first, then
 * build their payload from the same properties: a v2 configuration body for files and a protobuf
 * Configuration for tags. A settings change arrives through the messenger and makes RefreshPage
 * reconvert the entered temperatures and reapply the labels. Each command calls ResetBusyWait in a
 * finally block.
 */
using System;
using Insight.ArcReachHeaterData.UI.Common;
using Insight.ArcReachHeaterData.UI.Common.Helpers;
using DevExpress.Mvvm;
using System.Windows;
using Insight.ArcReachHeaterData.UI.Messages;
using Insight.ArcReachHeaterData.UI.Properties;
using System.IO;
using Insight.ArcReachHeaterData.UI.Common.Commands;
using Insight.ArcReachHeaterData.UI.Logging;
using Insight.ArcReachHeaterData.UI.DTOs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Insight.ArcReachHeaterData.UI.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;
using System.Security.RightsManagement;
using Microsoft.Win32;
using Google.Protobuf;
using Insight.ArcReachHeaterData.UI.NFC;
using NdefLibrary.Ndef;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Net.Http;
using NFCSharp;
using System.Web;
using System.Net.Http.Headers;
using System.Text;
using AppContext = Insight.ArcReachHeaterData.UI.Common.AppContext;

namespace Insight.ArcReachHeaterData.UI.ViewModels.JointSetup
{
    /// <summary>
    /// Page state lives in properties that raise change notifications. The load, validate and save
    /// steps below all read and write those same properties, not separate copies.
    /// </summary>
    public class JointSetupViewModel : BaseViewModel
    {
        #region objects
        /// <summary>
        /// Outer object of the last parsed setup file. LoadSetupFile assigns it and ClearData
        /// clears it.
        /// </summary>
        private DeviceDTO _deviceFile;
        /// <summary>
        /// Inner message list decoded from _deviceFile.Data. LoadFile walks it only after
        /// LoadSetupFile has checked that it is non-empty and holds at least one configuration
        /// body.
        /// </summary>
        private List<DeviceDataDTO> _deviceDataList;
        #endregion

        #region variables
        public string TemperatureScale { get { return _temperatureScale;  } set { _temperatureScale = value; NotifyPropertyChanged("TemperatureScale"); } }
        /// <summary>
        /// Scale in which the page's temperature values are currently held. It starts as the
        /// settings scale at construction and later changes only in RefreshPage, so it can lag
        /// behind the settings until that runs. Load conversions and the units written on save both
        /// use it.
        /// </summary>
        private string _temperatureScale = AppContext.Settings.TemperatureScale;

        public string Technician { get { return _technician; } set { _technician = value; NotifyPropertyChanged("Technician"); } }
        private string _technician;

        /// <summary>
        /// Switching bakeout off clears every bakeout value. HoldTime = null alone would leave 0:00
        /// (see its setter), so HoldTimeHR and HoldTimeMM are nulled after it and HoldTime then
        /// reads null. Switching bakeout on changes no values.
        /// </summary>
        public bool IsBakeoutEnabled
        {
            get { return _isBakeoutenabled; }
            set
            {
                _isBakeoutenabled = value;
                if (!value)
                {
                    HoldTime = null;
                    HoldTemperature = null;
                    EndTemperature = null;
                    RampDownRate = null;
                    HoldTimeHR = null;
                    HoldTimeMM = null;
                }
                NotifyPropertyChanged("IsBakeoutEnabled");
            }
        }
        /// <summary>
        /// Starts true. LoadDeviceHeaderData can only switch it off, so callers set it true before
        /// a load.
        /// </summary>
        private bool _isBakeoutenabled = true;

        public string JointIdentifier1 { get { return _jointIdentifier1; } set { _jointIdentifier1 = value; NotifyPropertyChanged("JointIdentifier1"); } }
        private string _jointIdentifier1;

        public string JointIdentifier2 { get { return _jointIdentifier2; } set { _jointIdentifier2 = value; NotifyPropertyChanged("JointIdentifier2"); } }
        private string _jointIdentifier2;

        public string JointIdentifier3 { get { return _jointIdentifier3; } set { _jointIdentifier3 = value; NotifyPropertyChanged("JointIdentifier3"); } }
        private string _jointIdentifier3;

        public string JointIdentifierLabel1 { get { return _jointIdentifierLabel1; } set { _jointIdentifierLabel1 = value; NotifyPropertyChanged("JointIdentifierLabel1"); } }
        private string _jointIdentifierLabel1 = AppContext.Settings.JointIdentifier1;

        /// <summary>
        /// Also notifies HasJointIdentifier2, because that flag is derived from this label.
        /// </summary>
        public string JointIdentifierLabel2 { get { return _jointIdentifierLabel2; } set { _jointIdentifierLabel2 = value; NotifyPropertyChanged("JointIdentifierLabel2"); NotifyPropertyChanged("HasJointIdentifier2"); } }
        private string _jointIdentifierLabel2 = AppContext.Settings.JointIdentifier2;

        public string JointIdentifierLabel3 { get { return _jointIdentifierLabel3; } set { _jointIdentifierLabel3 = value; NotifyPropertyChanged("JointIdentifierLabel3"); NotifyPropertyChanged("HasJointIdentifier3"); } }
        private string _jointIdentifierLabel3 = AppContext.Settings.JointIdentifier3;

        /// <summary>
        /// An identifier slot counts as present only when its label is non-blank; for example, a
        /// label of "  " hides slot 2. Loading, validation, the file save and file naming all skip
        /// slots 2 and 3 when they are absent.
        /// </summary>
        public bool HasJointIdentifier2 { get { return !string.IsNullOrWhiteSpace(JointIdentifierLabel2); } }
        public bool HasJointIdentifier3 { get { return !string.IsNullOrWhiteSpace(JointIdentifierLabel3); } }

        /// <summary>
        /// Identifier 1 is always required. The other identifiers, the technician and the preheat
        /// limits follow settings, and because these properties have no setters RefreshPage
        /// notifies them by name.
        /// </summary>
        public bool IsJointIdentifierRequired1 { get { return true; } }
        public bool IsJointIdentifierRequired2 { get { return AppContext.Settings.IsJointIdentifierRequired2; } }
        public bool IsJointIdentifierRequired3 { get { return AppContext.Settings.IsJointIdentifierRequired3; } }
        public bool IsTechnicianRequired { get { return AppContext.Settings.IsTechnicianRequired; } }
        public bool IsMaximumPreheatTempRequired { get { return AppContext.Settings.IsMaximumPreheatTempRequired; } }
        public bool IsMinimumPreheatTempRequired { get { return AppContext.Settings.IsMinimumPreheatTempRequired; } }

        /// <summary>
        /// CanSaveNFCTag follows settings, while CanReadNFCTag is always false.
        /// </summary>
        public bool CanSaveNFCTag { get { return AppContext.Settings.CanSaveNfcConfiguration; } }
        public bool CanReadNFCTag { get { return false; } }

        /// <summary>
        /// Each of the three preheat setters notifies all three names, so anything bound to one of
        /// the trio is refreshed whenever any of them changes.
        /// </summary>
        public int? PreheatSetPoint { get { return _preheatSetPoint; } set { _preheatSetPoint = TextToNullInt.SetIntValue(value); NotifyPropertyChanged("PreheatSetPoint"); NotifyPropertyChanged("PreheatMaximumTemp"); NotifyPropertyChanged("PreheatMinimumTemp"); } }
        private int? _preheatSetPoint;

        public int? PreheatMinimumTemp { get { return _preheatMinimumTemp; } set { _preheatMinimumTemp = TextToNullInt.SetIntValue(value); NotifyPropertyChanged("PreheatMinimumTemp"); NotifyPropertyChanged("PreheatMaximumTemp"); NotifyPropertyChanged("PreheatSetPoint"); } }
        private int? _preheatMinimumTemp;

        public int? PreheatMaximumTemp { get { return _preheatMaximumTemp; } set { _preheatMaximumTemp = TextToNullInt.SetIntValue(value); NotifyPropertyChanged("PreheatMaximumTemp"); NotifyPropertyChanged("PreheatMinimumTemp"); NotifyPropertyChanged("PreheatSetPoint"); } }
        private int? _preheatMaximumTemp;

        /// <summary>
        /// File name and extension of the last loaded file, without its directory. ClearData does
        /// not reset it.
        /// </summary>
        public string FileName { get { return _fileName; } set { _fileName = value; NotifyPropertyChanged("FileName"); } }
        private string _fileName;

        /// <summary>
        /// Bakeout values. All of them are nulled whenever bakeout is switched off.
        /// </summary>
        public int? HoldTemperature { get { return _holdTemperature; } set { _holdTemperature = TextToNullInt.SetIntValue(value); NotifyPropertyChanged("HoldTemperature"); } }
        private int? _holdTemperature;

        public int? EndTemperature { get { return _endTemperature; } set { _endTemperature = TextToNullInt.SetIntValue(value); NotifyPropertyChanged("EndTemperature"); } }
        private int? _endTemperature;

        public int? RampDownRate { get { return _rampDownRate; } set { _rampDownRate = TextToNullInt.SetIntValue(value); NotifyPropertyChanged("RampDownRate"); } }
        private int? _rampDownRate;

        public TimeSpan? HoldTime
        {
            // A hold time exists only when both the hour and minute parts are set. With either
            // part null the getter returns null; for example, HR 2 with MM null gives null.
            get { if (_holdTimeHR.HasValue && _holdTimeMM.HasValue) { return new TimeSpan(_holdTimeHR.Value, _holdTimeMM.Value, 0); } return null; }
            set
            {
                // A null value is stored as 0:00, which fills both parts, so after this setter the
                // getter returns 0:00 rather than null. The whole hours, days included, and the
                // minutes are copied; seconds are dropped. For example, 1:30:45 becomes HR 1 and
                // MM 30, and 1 day 6:00 becomes HR 30 and MM 0.
                _holdTime = (value.HasValue) ? value : new TimeSpan(0, 0, 0);
                if (_holdTime.HasValue)
                {
                    _holdTimeHR = (int)_holdTime.Value.TotalHours;
                    _holdTimeMM = _holdTime.Value.Minutes;
                }
                NotifyPropertyChanged("HoldTime");
                NotifyPropertyChanged("HoldTimeHR");
                NotifyPropertyChanged("HoldTimeMM");
            }
        }
        private TimeSpan? _holdTime;

        public int? HoldTimeHR
        {
            get { return _holdTimeHR; }
            set
            {
                _holdTimeHR = TextToNullInt.SetIntValue(value);
                // When the hours get a value, the minutes are taken from the current HoldTime, or
                // 0 when it is null, and a null minute part is then filled with 0 so the getter
                // yields a value. Example: with MM null, setting HR to 3 gives MM 0 and HoldTime
                // 3:00. Setting HR to null leaves MM unchanged and makes HoldTime null.
                if (_holdTimeHR.HasValue)
                {
                    _holdTime = new TimeSpan(_holdTimeHR.Value, (HoldTime.HasValue) ? HoldTime.Value.Minutes : 0, 0);
                    if (!_holdTimeMM.HasValue)
                    {
                        // Calls the HoldTimeMM setter. That setter sees _holdTimeHR already set,
                        // so it does not call back into this one.
                        HoldTimeMM = 0;
                    }
                }
                NotifyPropertyChanged("HoldTimeHR");
                NotifyPropertyChanged("HoldTime");
            }
        }
        private int? _holdTimeHR;

        public int? HoldTimeMM
        {
            get { return _holdTimeMM; }
            set
            {
                _holdTimeMM = TextToNullInt.SetIntValue(value);
                // Mirrors the hour setter. The hours come from the Hours component of the current
                // HoldTime, or 0 when HoldTime is null, and a null hour part is filled with 0.
                // Example: with HR null, setting MM to 45 gives HR 0 and HoldTime 0:45.
                if (_holdTimeMM.HasValue)
                {
                    _holdTime = new TimeSpan((HoldTime.HasValue) ? HoldTime.Value.Hours : 0, _holdTimeMM.Value, 0);
                    if (!_holdTimeHR.HasValue)
                    {
                        // Re-enters the HoldTimeHR setter, which finds _holdTimeMM already set and
                        // stops there.
                        HoldTimeHR = 0;
                    }
                }
                NotifyPropertyChanged("HoldTimeMM");
                NotifyPropertyChanged("HoldTime");
            }
        }
        private int? _holdTimeMM;
        #endregion

        #region events

        /// <summary>
        /// Runs each time the page loads. A startup file name held in AppContext is used once: it
        /// is cleared before loading, so a later visit refreshes the page instead of reloading the
        /// file. Afterwards this page's name is stored as the page to start on.
        /// </summary>
        public override async Task OnLoaded()
        {
            await base.OnLoaded();
            SubscribeToNotifications();
            if (!string.IsNullOrWhiteSpace(AppContext.StartupFileName))
            {
                string startupFileName = AppContext.StartupFileName;
                AppContext.StartupFileName = "";
                // Switched on before the load, because LoadDeviceHeaderData can only switch
                // bakeout off. A later visit keeps the bakeout state the page holds.
                IsBakeoutEnabled = true;
                LoadFile(startupFileName);
            }
            else
            {
                RefreshPage();
            }
            AppContext.Settings.PageToStartOn = nameof(JointSetup);
        }

        /// <summary>
        /// Registers this instance for SettingsRefreshMessage, so a settings change reconverts the
        /// values and reapplies the labels through RefreshPage.
        /// </summary>
        private void SubscribeToNotifications()
        {
            Messenger.Default.Register(this, new Action<SettingsRefreshMessage>((obj) =>
            {
                RefreshPage();
            }));
        }

        /// <summary>
        /// Brings the page in line with the current settings. Identifier values and the technician
        /// are left as they are.
        /// </summary>
        private void RefreshPage()
        {
            // TemperatureScale still holds the scale the current values were entered in. It must
            // be updated only after the conversions, because each conversion reads it as the
            // source scale. The preheat and bakeout temperatures are converted, and the ramp-down
            // rate with the rate conversion.
            if (TemperatureScale != AppContext.Settings.TemperatureScale)
            {
                // Each value is converted with zero decimals and then turned into an int. A null
                // value stays null, so an empty set point remains empty after a scale switch.
                decimal? convertedTemp = TemperatureHelpers.ConvertTemperature(this.PreheatMaximumTemp, TemperatureScale, AppContext.Settings.TemperatureScale, 0);
                this.PreheatMaximumTemp = convertedTemp.HasValue ? Convert.ToInt32(convertedTemp.Value) : (int?)null;
                convertedTemp = TemperatureHelpers.ConvertTemperature(this.PreheatSetPoint, TemperatureScale, AppContext.Settings.TemperatureScale, 0);
                this.PreheatSetPoint = convertedTemp.HasValue ? Convert.ToInt32(convertedTemp.Value) : (int?)null;
                convertedTemp = TemperatureHelpers.ConvertTemperature(this.PreheatMinimumTemp, TemperatureScale, AppContext.Settings.TemperatureScale, 0);
                this.PreheatMinimumTemp = convertedTemp.HasValue ? Convert.ToInt32(convertedTemp.Value) : (int?)null;
                convertedTemp = TemperatureHelpers.ConvertTemperature(this.HoldTemperature, TemperatureScale, AppContext.Settings.TemperatureScale, 0);
                this.HoldTemperature = convertedTemp.HasValue ? Convert.ToInt32(convertedTemp.Value) : (int?)null;
                convertedTemp = TemperatureHelpers.ConvertTemperature(this.EndTemperature, TemperatureScale, AppContext.Settings.TemperatureScale, 0);
                this.EndTemperature = convertedTemp.HasValue ? Convert.ToInt32(convertedTemp.Value) : (int?)null;
                convertedTemp = TemperatureHelpers.ConvertTemperatureRate(this.RampDownRate, TemperatureScale, AppContext.Settings.TemperatureScale, 0);
                this.RampDownRate = convertedTemp.HasValue ? Convert.ToInt32(convertedTemp.Value) : (int?)null;
                this.TemperatureScale = AppContext.Settings.TemperatureScale;
            }
            // Labels are reset to the settings even when a loaded file supplied others, and each
            // label setter refreshes its HasJointIdentifier flag.
            JointIdentifierLabel1 = AppContext.Settings.JointIdentifier1;
            JointIdentifierLabel2 = AppContext.Settings.JointIdentifier2;
            JointIdentifierLabel3 = AppContext.Settings.JointIdentifier3;
            // These values either read settings directly or did not change here, so notification
            // is the only way to make bound views read them again.
            NotifyPropertyChanged("IsJointIdentifierRequired2");
            NotifyPropertyChanged("IsJointIdentifierRequired3");
            NotifyPropertyChanged("IsTechnicianRequired");
            NotifyPropertyChanged("IsBakeoutEnabled");
            NotifyPropertyChanged("IsMaximumPreheatTempRequired");
            NotifyPropertyChanged("IsMinimumPreheatTempRequired");
            NotifyPropertyChanged("CanSaveNFCTag");
            NotifyPropertyChanged("CanReadNFCTag");
            NotifyPropertyChanged("HoldTemperature");
            NotifyPropertyChanged("RampDownRate");
            NotifyPropertyChanged("HoldTime");
            NotifyPropertyChanged("EndTemperature");
        }

        #endregion

        #region command handlers

        /// <summary>
        /// A new RelayCommand is built on every get. ResetBusyWait runs in finally whether the
        /// dialog was cancelled, the load failed or an exception escaped, while AddBusyWait is
        /// called only once a file has been picked.
        /// </summary>
        public RelayCommand LoadCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        SelectAndLoadFile(false);
                    }
                    finally
                    {
                        ResetBusyWait();
                    }
                });
            }
        }

        private void SelectAndLoadFile(bool isMergingFile)
        {
            // The filter accepts both the .config.mlr and .mlrset extensions. The dialog opens in
            // the last setup directory if that directory still exists.
            OpenFileDialog dlg = new OpenFileDialog()
            {
                DefaultExt = ".mlrset",
                Filter = "Contoso Thermal Config Documents (*.config.mlr,*.mlrset)" + "| *.config.mlr;*.mlrset",
                Multiselect = false
            };
            string lastDirectory = AppContext.Settings.LastSetupFilePath;
            if (Directory.Exists(lastDirectory))
            {
                dlg.InitialDirectory = lastDirectory;
            }

            // Cancelling the dialog leaves the page untouched.
            if (dlg.ShowDialog().GetValueOrDefault(false))
            {
                AddBusyWait();
                // Clearing first resets the labels to the settings and switches bakeout on. Fields
                // the file lacks therefore stay blank, and the bakeout rule in
                // LoadDeviceHeaderData starts from the on state.
                ClearData();
                LoadFile(dlg.FileName);
            }
        }

        private void LoadFile(string filePath)
        {
            // The directory is remembered before parsing, so even a file that fails to load sets
            // where the next dialog opens.
            string path = Path.GetDirectoryName(filePath);
            AppContext.Settings.LastSetupFilePath = path;

            // On failure LoadSetupFile has already shown an error, and neither FileName nor the
            // page values are changed here.
            if (!LoadSetupFile(filePath))
            {
                return;
            }

            this.FileName = Path.GetFileName(filePath);
            // Messages are applied in list order, the v1 body before the v2 body, so a later
            // message overwrites values set by an earlier one. Only the v2 overload reads the
            // bakeout fields.
            foreach (DeviceDataDTO dataItem in _deviceDataList)
            {
                if (dataItem.Body?.HeatCycleConfigurationBody_v1 != null)
                {
                    LoadDeviceHeaderData(dataItem.Body?.HeatCycleConfigurationBody_v1);
                }
                if (dataItem.Body?.HeatCycleConfigurationBody_v2 != null)
                {
                    LoadDeviceHeaderData(dataItem.Body?.HeatCycleConfigurationBody_v2);
                }
            }
        }

        /// <summary>
        /// Returns true only when the file parses and holds at least one message with a v1 or v2
        /// configuration body. The outer JSON is a DeviceDTO whose Data string is itself a JSON
        /// array of DeviceDataDTO. Every failure shows the same corrupt-file message but logs its
        /// own reason.
        /// </summary>
        private bool LoadSetupFile(string filePath)
        {
            string messageContext = $"File Validation: ({filePath}) ";
            try
            {
                string fileText = File.ReadAllText(filePath);
                this._deviceFile = JsonConvert.DeserializeObject<DeviceDTO>(fileText);
                this._deviceDataList = JsonConvert.DeserializeObject<List<DeviceDataDTO>>(this._deviceFile.Data);
            }
            catch (Exception ex)
            {
                // Any exception from reading the file or from either deserialization ends up here.
                // By then the fields may already hold objects from this attempt.
                AppContext.ShowErrorMessage(Resources.Temperature_CorruptFileMessage);
                ApplicationLogger<JointSetupViewModel>.Error(messageContext + "Unable to parse file", ex);
                return false;
            }
            if (_deviceDataList == null || !_deviceDataList.Any())
            {
                AppContext.ShowErrorMessage(Resources.Temperature_CorruptFileMessage);
                ApplicationLogger<JointSetupViewModel>.Error(messageContext + "No data in file");
                return false;
            }
            // Messages without a body are accepted, as long as some other message has a
            // configuration body.
            if (!_deviceDataList.Any(x => x.Body?.HeatCycleConfigurationBody_v1 != null) &&
                !_deviceDataList.Any(x => x.Body?.HeatCycleConfigurationBody_v2 != null))
            {
                AppContext.ShowErrorMessage(Resources.Temperature_CorruptFileMessage);
                ApplicationLogger<JointSetupViewModel>.Error(messageContext + "No config data in file");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies one v2 configuration body into the page. Labels 2 and 3 are replaced only when
        /// the current label is non-blank, so a file cannot show a slot that the settings hide, and
        /// their values follow the same rule. Identifier 1 is always assigned, even when the file's
        /// value is null.
        /// </summary>
        private void LoadDeviceHeaderData(DeviceHeatCycleConfigurationBodyDTOv2 headerData)
        {
            if (!string.IsNullOrWhiteSpace(headerData.OperatorId))
            {
                this.Technician = headerData.OperatorId;
            }
            if (!string.IsNullOrWhiteSpace(headerData.UserDefined1?.Description))
            {
                this.JointIdentifierLabel1 = headerData.UserDefined1?.Description;
            }
            if (!string.IsNullOrWhiteSpace(headerData.UserDefined2?.Description) && HasJointIdentifier2)
            {
                this.JointIdentifierLabel2 = headerData.UserDefined2?.Description;
            }
            if (!string.IsNullOrWhiteSpace(headerData.UserDefined3?.Description) && HasJointIdentifier3)
            {
                this.JointIdentifierLabel3 = headerData.UserDefined3?.Description;
            }

            this.JointIdentifier1 = headerData.UserDefined1?.Value;
            if (HasJointIdentifier2)
            {
                this.JointIdentifier2 = headerData.UserDefined2?.Value;
            }
            if (HasJointIdentifier3)
            {
                this.JointIdentifier3 = headerData.UserDefined3?.Value;
            }

            // Each preheat value is converted from the file's unit into TemperatureScale with zero
            // decimals, and a missing value leaves the current property unchanged. All three
            // conversions read the unit from CommandTempTarget.
            if (headerData.CommandTempMax?.Value.HasValue == true)
            {
                PreheatMaximumTemp = Convert.ToInt32(TemperatureHelpers.ConvertTemperature(headerData.CommandTempMax?.Value, headerData.CommandTempTarget?.Unit, TemperatureScale, 0));
            }
            if (headerData.CommandTempTarget?.Value.HasValue == true)
            {
                PreheatSetPoint = Convert.ToInt32(TemperatureHelpers.ConvertTemperature(headerData.CommandTempTarget?.Value, headerData.CommandTempTarget?.Unit, TemperatureScale, 0));
            }
            if (headerData.CommandTempMin?.Value.HasValue == true)
            {
                PreheatMinimumTemp = Convert.ToInt32(TemperatureHelpers.ConvertTemperature(headerData.CommandTempMin?.Value, headerData.CommandTempTarget?.Unit, TemperatureScale, 0));
            }

            //bakeout setting
            int endTemperature = Convert.ToInt32(headerData.Bakeout_EndTemp?.Value);
            // Used only in the all-zero test below, in the file's own scale. These values are
            // converted when the properties are filled.
            int soakTemperature = Convert.ToInt32(headerData.Bakeout_SoakTemp?.Value);

            TimeSpan? soakTime = null;
            // A soak time counts only when it is positive and its unit is "Minute". Any other unit
            // gives no time.
            int soakTimeRaw = Convert.ToInt32(headerData.Bakeout_SoakTime?.Value);
            if (soakTimeRaw > 0)
            {
                if (headerData.Bakeout_SoakTime?.Unit == "Minute")
                {
                    soakTime = new TimeSpan(0, soakTimeRaw, 0);
                }
            }

            // The ramp-down rate is converted into the page scale before the zero test below. The
            // other three values are compared as stored in the file.
            int rampDownRate = Convert.ToInt32(TemperatureHelpers.ConvertTemperatureRate(headerData.Bakeout_RampDownRate?.Value, headerData.Bakeout_RampDownRate?.Unit, TemperatureScale, 0));

            if (endTemperature == 0 &&
                soakTemperature == 0 &&
                soakTimeRaw == 0 &&
                rampDownRate == 0)
            {
                // This method only ever switches bakeout off, and only when all four bakeout
                // values of the file are zero. It relies on OnLoaded or ClearData having switched
                // bakeout on beforehand. Missing fields count as zero, because Convert.ToInt32 of
                // a null nullable goes through the object overload and returns 0.
                IsBakeoutEnabled = false;
            }
            // Reads the field directly, so the bakeout values are filled in only when bakeout was
            // already on and this file did not switch it off.
            if (_isBakeoutenabled)
            {
                EndTemperature = Convert.ToInt32(TemperatureHelpers.ConvertTemperature(headerData.Bakeout_EndTemp?.Value, headerData.Bakeout_EndTemp?.Unit, TemperatureScale, 0));
                HoldTemperature = Convert.ToInt32(TemperatureHelpers.ConvertTemperature(headerData.Bakeout_SoakTemp?.Value, headerData.Bakeout_SoakTemp?.Unit, TemperatureScale, 0));
                // Example: a soak time of 90 with unit "Minute" becomes 1:30, which the HoldTime
                // setter splits into HR 1 and MM 30. A zero time or another unit leaves null,
                // which the setter stores as 0:00.
                TimeSpan? timeSpan = null;
                int timeRaw = Convert.ToInt32(headerData.Bakeout_SoakTime?.Value);
                if (timeRaw > 0)
                {
                    if (headerData.Bakeout_SoakTime?.Unit == "Minute")
                    {
                        timeSpan = new TimeSpan(0, timeRaw, 0);
                    }
                }
                HoldTime = timeSpan;
                RampDownRate = Convert.ToInt32(TemperatureHelpers.ConvertTemperatureRate(headerData.Bakeout_RampDownRate?.Value, headerData.Bakeout_RampDownRate?.Unit, TemperatureScale, 0));
            }
        }

        /// <summary>
        /// Uses the same header and preheat mapping as the v2 overload. A v1 body carries no
        /// bakeout fields here, so the bakeout state and values are left alone.
        /// </summary>
        private void LoadDeviceHeaderData(DeviceHeatCycleConfigurationBodyDTO headerData)
        {
            if (!string.IsNullOrWhiteSpace(headerData.OperatorId))
            {
                this.Technician = headerData.OperatorId;
            }
            if (!string.IsNullOrWhiteSpace(headerData.UserDefined1?.Description))
            {
                this.JointIdentifierLabel1 = headerData.UserDefined1?.Description;
            }
            if (!string.IsNullOrWhiteSpace(headerData.UserDefined2?.Description) && HasJointIdentifier2)
            {
                this.JointIdentifierLabel2 = headerData.UserDefined2?.Description;
            }
            if (!string.IsNullOrWhiteSpace(headerData.UserDefined3?.Description) && HasJointIdentifier3)
            {
                this.JointIdentifierLabel3 = headerData.UserDefined3?.Description;
            }

            this.JointIdentifier1 = headerData.UserDefined1?.Value;
            if (HasJointIdentifier2)
            {
                this.JointIdentifier2 = headerData.UserDefined2?.Value;
            }
            if (HasJointIdentifier3)
            {
                this.JointIdentifier3 = headerData.UserDefined3?.Value;
            }

            if (headerData.CommandTempMax?.Value.HasValue == true)
            {
                PreheatMaximumTemp = Convert.ToInt32(TemperatureHelpers.ConvertTemperature(headerData.CommandTempMax?.Value, headerData.CommandTempTarget?.Unit, TemperatureScale, 0));
            }
            if (headerData.CommandTempTarget?.Value.HasValue == true)
            {
                PreheatSetPoint = Convert.ToInt32(TemperatureHelpers.ConvertTemperature(headerData.CommandTempTarget?.Value, headerData.CommandTempTarget?.Unit, TemperatureScale, 0));
            }
            if (headerData.CommandTempMin?.Value.HasValue == true)
            {
                PreheatMinimumTemp = Convert.ToInt32(TemperatureHelpers.ConvertTemperature(headerData.CommandTempMin?.Value, headerData.CommandTempTarget?.Unit, TemperatureScale, 0));
            }
        }

        /// <summary>
        /// Validation errors are shown by IsValid itself. Nothing is written unless it returns
        /// true.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        Save();
                    }
                    finally
                    {
                        ResetBusyWait();
                    }
                });
            }
        }

        private void Save()
        {
            if (IsValid())
            {
                var data = PopulateDataObject();
                // SaveFile returns the written path, or an empty string when the dialog is
                // cancelled. The result is not used here.
                SaveFile(data);
            }
        }

        public RelayCommand SaveNFCTagCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        SaveNFCTag();
                    }
                    finally
                    {
                        ResetBusyWait();
                    }
                });
            }
        }

        /// <summary>
        /// Encodes the validated setup as a protobuf Configuration and base64-encodes its bytes. It
        /// then writes that text as the only record of an NDEF message to a tag on the first reader
        /// found.
        /// </summary>
        private void SaveNFCTag()
        {
            if (IsValid())
            {
                var data = PopulateNFCDataObject();
                byte[] deviceDataByteArray = data.ToByteArray();

                // Init comes before Readers is read. Release is called after the write loop ends.
                NFCHandler.Init();
                var readers = NFCHandler.Readers;
                if (readers == null || !readers.Any())
                {
                    AppContext.ShowMessageBox(Resources.Temperature_NoSmartCardReaderMessage);
                    return;
                }
                else
                {
                    // With several readers, only the first is used and the user is told its name.
                    var firstReader = readers.First();
                    if (readers.Count() > 1)
                    {
                        AppContext.ShowMessageBox(string.Format(Resources.Temperature_MultipleSmartCardReadersMessage, firstReader.Name));
                    }
                    // The loop retries Connect until a tag answers or 15 seconds pass. A null tag
                    // means no tag is present yet. After the deadline the user is told, and the
                    // loop ends without writing.
                    DateTime endAttemptTime = DateTime.Now.AddSeconds(15);
                    bool bWriteComplete = false;
                    while (!bWriteComplete)
                    {
                        using (NFCTag selectedTag = firstReader.Connect())
                        {
                            if (selectedTag == null)
                            {
                                if (DateTime.Now > endAttemptTime)
                                {
                                    AppContext.ShowMessageBox(Resources.Temperature_UnableToConnectToSmartCardReaderMessage);
                                    bWriteComplete = true;
                                };
                                // continue re-tests the loop flag, so once the deadline has passed
                                // the loop exits here.
                                continue;
                            }

                            NdefMessage message = new NdefMessage();
                            // An NDEF text record carries text, so the protobuf bytes are stored
                            // as base64. ReadNFCTag reverses this step.
                            string base64Data = Convert.ToBase64String(deviceDataByteArray);
                            NdefTextRecord record1 = new NdefTextRecord
                            {
                                Text = base64Data
                            };
                            message.Add(record1);

                            selectedTag.NDEFWrite(message);
                            AppContext.ShowMessageBox(Resources.Temperature_SetupDataWasWrittenToTagSuccessfully);
                            // One successful write ends the loop.
                            bWriteComplete = true;
                        }
                    }
                }
                NFCHandler.Release();
            }
        }

        public RelayCommand ReadNFCTagCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        ReadNFCTag();
                    }
                    finally
                    {
                        ResetBusyWait();
                    }
                });
            }
        }

        /// <summary>
        /// Reads the first NDEF record from a tag on the first reader, using the same 15-second
        /// connect loop as SaveNFCTag. It shows the result in a message box and changes no page
        /// values.
        /// </summary>
        private void ReadNFCTag()
        {
            NFCHandler.Init();
            var readers = NFCHandler.Readers;
            if (readers == null || !readers.Any())
            {
                AppContext.ShowMessageBox(Resources.Temperature_NoSmartCardReaderMessage);
                return;
            }

            var firstReader = readers.First();
            if (readers.Count() > 1)
            {
                AppContext.ShowMessageBox(string.Format(Resources.Temperature_MultipleSmartCardReadersMessage, firstReader.Name));
            }
            DateTime endAttemptTime = DateTime.Now.AddSeconds(15);
            bool bReadComplete = false;
            while (!bReadComplete)
            {
                using (NFCTag selectedTag = firstReader.Connect())
                {
                    if (selectedTag == null)
                    {
                        if (DateTime.Now > endAttemptTime)
                        {
                            AppContext.ShowMessageBox(Resources.Temperature_UnableToConnectToSmartCardReaderMessage);
                            bReadComplete = true;
                        };
                        continue;
                    }
                    var message = selectedTag.NDEFRead();
                    NdefRecord record = message.FirstOrDefault();
                    // There are three outcomes: no record, a record that is not a text record, or
                    // a text record. Any connected tag ends the loop after one read, whichever
                    // outcome occurs.
                    if (record == null)
                    {
                        AppContext.ShowMessageBox("No NFC NDEF Message found");
                    }
                    else if (record.CheckSpecializedType(false) != typeof(NdefTextRecord))
                    {
                        AppContext.ShowMessageBox("First NFC message found was not NdefTextRecord");
                    }
                    else
                    {
                        NdefTextRecord ndefRecord = new NdefTextRecord(record);
                        string recordText = ndefRecord.Text;
                        // Text that is valid base64 of a protobuf Configuration is shown as the
                        // parsed message's text form. Invalid base64 or a parse failure falls back
                        // to showing the raw text.
                        try
                        {
                            using (var ins = new CodedInputStream(Convert.FromBase64String(recordText)))
                            {
                                AppContext.ShowMessageBox(NFC.Configuration.Parser.ParseFrom(ins).ToString());
                            }

                        }
                        catch
                        {
                            AppContext.ShowMessageBox(recordText);
                        }
                    }

                    bReadComplete = true;
                }
            }
            NFCHandler.Release();
        }

        /// <summary>
        /// Collects every field error into one list and shows them all in a single message,
        /// returning false when there are any. The range checks use the settings scale, not
        /// TemperatureScale.
        /// </summary>
        private bool IsValid()
        {
            List<string> validationErrors = new List<string>();

            if (string.IsNullOrWhiteSpace(this.JointIdentifier1))
            {
                validationErrors.Add(string.Format(Resources.Error_Common_IsRequired, JointIdentifierLabel1));
            }
            if (!string.IsNullOrWhiteSpace(this.JointIdentifier1))
            {
                // A leading dot is rejected. The blank check above ensures the string is
                // non-empty, so Substring has a character to read.
                if (this.JointIdentifier1.Substring(0, 1) == ".")
                {
                    validationErrors.Add(string.Format(Resources.Error_Common_InValidCharacter, JointIdentifierLabel1, "."));
                }
            }
            // Slots 2 and 3 are required only when they are shown and settings mark them as
            // required.
            if (HasJointIdentifier2 && AppContext.Settings.IsJointIdentifierRequired2 && string.IsNullOrWhiteSpace(this.JointIdentifier2))
            {
                validationErrors.Add(string.Format(Resources.Error_Common_IsRequired, JointIdentifierLabel2));
            }
            if (HasJointIdentifier3 && AppContext.Settings.IsJointIdentifierRequired3 && string.IsNullOrWhiteSpace(this.JointIdentifier3))
            {
                validationErrors.Add(string.Format(Resources.Error_Common_IsRequired, JointIdentifierLabel3));
            }
            if (AppContext.Settings.IsTechnicianRequired && string.IsNullOrWhiteSpace(this.Technician))
            {
                validationErrors.Add(string.Format(Resources.Error_Common_IsRequired, Resources.Temperature_Technician));
            }

            // The three preheat values share bounds that depend on the scale: 6 to 5555 for "C",
            // and 10 to 9999 for any other scale value. Example: in "C" a set point of 5 fails and
            // 6 passes.
            decimal? maximumMaximumPreheatTemp = (AppContext.Settings.TemperatureScale == "C") ? 5555 : 9999;
            decimal minimumMaximumPreheatTemp = (AppContext.Settings.TemperatureScale == "C") ? 6 : 10;
            if (AppContext.Settings.IsMaximumPreheatTempRequired && !PreheatMaximumTemp.HasValue)
            {
                validationErrors.Add(string.Format(Resources.Error_Common_IsRequired, Resources.Temperature_MaximumTemp));
            }
            else if (PreheatMaximumTemp.HasValue)
            {
                if (PreheatMaximumTemp.Value < minimumMaximumPreheatTemp || PreheatMaximumTemp.Value > maximumMaximumPreheatTemp)
                {
                    validationErrors.Add(string.Format(Resources.Error_Common_ValueBetweenMinAndMax, Resources.Temperature_MaximumTemp, minimumMaximumPreheatTemp, maximumMaximumPreheatTemp));
                }
            }

            decimal? maximumSetPointTemp = (AppContext.Settings.TemperatureScale == "C") ? 5555 : 9999;
            decimal minimumSetPointTemp = (AppContext.Settings.TemperatureScale == "C") ? 6 : 10;
            // The set point is always required, unlike the maximum and minimum.
            if (!PreheatSetPoint.HasValue)
            {
                validationErrors.Add(string.Format(Resources.Error_Common_IsRequired, Resources.Temperature_SetPoint));
            }
            else
            {
                if (PreheatSetPoint.Value < minimumSetPointTemp || PreheatSetPoint.Value > maximumSetPointTemp)
                {
                    validationErrors.Add(string.Format(Resources.Error_Common_ValueBetweenMinAndMax, Resources.Temperature_SetPoint, minimumSetPointTemp, maximumSetPointTemp));
                }
            }

            decimal? maximumMinimumPreheatTemp = (AppContext.Settings.TemperatureScale == "C") ? 5555 : 9999;
            decimal minimumMinimumPreheatTemp = (AppContext.Settings.TemperatureScale == "C") ? 6 : 10;
            if (AppContext.Settings.IsMinimumPreheatTempRequired && !PreheatMinimumTemp.HasValue)
            {
                validationErrors.Add(string.Format(Resources.Error_Common_IsRequired, Resources.Temperature_MinimumTemp));
            }
            else if (PreheatMinimumTemp.HasValue)
            {
                if (PreheatMinimumTemp.Value < minimumMinimumPreheatTemp || PreheatMinimumTemp.Value > maximumMinimumPreheatTemp)
                {
                    validationErrors.Add(string.Format(Resources.Error_Common_ValueBetweenMinAndMax, Resources.Temperature_MinimumTemp, minimumMinimumPreheatTemp, maximumMinimumPreheatTemp));
                }
            }

            if (IsBakeoutEnabled)
            {
                // The bakeout bounds are fixed in Celsius and converted to the settings scale with
                // two decimals, and the maximum is then rounded to a whole number. The hold
                // temperature is checked against the same bounds as the end temperature.
                decimal minimumEndTemperature = TemperatureHelpers.ConvertTemperature(10, "C", AppContext.Settings.TemperatureScale, 2);
                decimal maximumEndTemperature = Math.Round(TemperatureHelpers.ConvertTemperature(315.6M, "C", AppContext.Settings.TemperatureScale, 2));

                decimal minimumRampDownRate = TemperatureHelpers.ConvertTemperatureRate(50, "C", AppContext.Settings.TemperatureScale, 2);
                decimal maximumRampDownRate = TemperatureHelpers.ConvertTemperatureRate(9999, "C", AppContext.Settings.TemperatureScale, 2);

                if (!HoldTemperature.HasValue)
                {
                    validationErrors.Add(string.Format(Resources.Error_Common_IsRequired, Resources.Error_HoldTemperature));
                }
                else
                {
                    if (HoldTemperature.Value < minimumEndTemperature || HoldTemperature.Value > maximumEndTemperature)
                    {
                        validationErrors.Add(string.Format(Resources.Error_Common_ValueBetweenMinAndMax, Resources.Temperature_HoldTemperature, minimumEndTemperature, maximumEndTemperature));
                    }
                }

                if (!HoldTime.HasValue)
                {
                    validationErrors.Add(string.Format(Resources.Error_Common_IsRequired, Resources.Error_HoldTime));
                }
                else
                {
                    // HoldTime combines the hours and minutes. For example, HR 121 with MM 0 is
                    // past 120:59 and fails, while 120:59 passes.
                    if (HoldTime.Value < new TimeSpan(0, 0, 0) || HoldTime.Value > new TimeSpan(120, 59, 0))
                    {
                        validationErrors.Add(string.Format(Resources.Error_Common_ValueBetweenMinAndMax, Resources.Temperature_HoldTime, "0:00", "120:00"));
                    }
                }

                if (!EndTemperature.HasValue)
                {
                    validationErrors.Add(string.Format(Resources.Error_Common_IsRequired, Resources.Error_EndTemperature));

                }
                else
                {
                    if (EndTemperature.Value < minimumEndTemperature || EndTemperature.Value > maximumEndTemperature)
                    {
                        validationErrors.Add(string.Format(Resources.Error_Common_ValueBetweenMinAndMax, Resources.Temperature_EndTemperature, minimumEndTemperature, maximumEndTemperature));
                    }
                }

                if (!RampDownRate.HasValue)
                {
                    validationErrors.Add(string.Format(Resources.Error_Common_IsRequired, Resources.Error_RampDownRate));

                }
                else
                {
                    if (RampDownRate.Value < minimumRampDownRate || RampDownRate.Value > maximumRampDownRate)
                    {
                        validationErrors.Add(string.Format(Resources.Error_Common_ValueBetweenMinAndMax, Resources.Temperature_RampDownRate, minimumRampDownRate, maximumRampDownRate));
                    }
                }
            }

            // The ordering checks run only when every field check passed, which means the set
            // point has a value here. Only the first failing rule is reported. Example: min 150
            // with max 120 reports the min-above-max error, and min 100, set point 90, max 200
            // reports the set-point error.
            if (!validationErrors.Any())
            {
                if (PreheatMinimumTemp.HasValue && PreheatMaximumTemp.HasValue && PreheatMinimumTemp.Value > PreheatMaximumTemp.Value)
                {
                    validationErrors.Add(string.Format(Resources.Error_Temperature_MinumumTempMustBeLessThanMaximum));
                }
                else if (PreheatMinimumTemp.HasValue && PreheatSetPoint.Value < PreheatMinimumTemp.Value)
                {
                    validationErrors.Add(string.Format(Resources.Error_Temperature_SetPointMustBeBetweenMinumumAndMaximumTemperatures));
                }
                else if (PreheatMaximumTemp.HasValue && PreheatSetPoint.Value > PreheatMaximumTemp.Value)
                {
                    validationErrors.Add(string.Format(Resources.Error_Temperature_SetPointMustBeBetweenMinumumAndMaximumTemperatures));
                }
            }

            if (validationErrors.Any())
            {
                AppContext.ShowErrorMessage(string.Join(Environment.NewLine, validationErrors));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the busy indicator while ClearData resets the page.
        /// </summary>
        public RelayCommand ClearCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        AddBusyWait();
                        ClearData();
                    }
                    finally
                    {
                        ResetBusyWait();
                    }
                });
            }
        }

        /// <summary>
        /// Builds a one-message list holding a v2 configuration body from the page values. It
        /// serializes that list to a JSON string and wraps the string in a DeviceDTO, the same
        /// nesting LoadSetupFile reads.
        /// </summary>
        private DeviceDTO PopulateDataObject()
        {
            List<DeviceDataDTO> dataList = new List<DeviceDataDTO>();

            // A null bakeout value is written as 0 and an absent hold time as 0 minutes. With
            // bakeout off all four are null, so the file holds zeros, matching the all-zero case
            // that LoadDeviceHeaderData checks for. Null preheat values are dropped from the JSON.
            var data = new DeviceDataDTO()
            {
                Time = DateTime.Now.ToUniversalTime(),
                DeviceSerial = "",
                MessageSerial = 1,
                Body = new DeviceBodyDTO()
                {
                    HeatCycleConfigurationBody_v2 = new DeviceHeatCycleConfigurationBodyDTOv2()
                    {
                        Process = IsBakeoutEnabled ? "Preheat Bakeout" : "Preheat",
                        OperatorId = this.Technician,
                        UserDefined1 = new DeviceUserDefinedValueDTO()
                        {
                            Description = JointIdentifierLabel1,
                            Value = this.JointIdentifier1
                        },
                        UserDefined2 = new DeviceUserDefinedValueDTO()
                        {
                            Description = HasJointIdentifier2 ? JointIdentifierLabel2 : "",
                            Value = HasJointIdentifier2 ? this.JointIdentifier2 : ""
                        },
                        UserDefined3 = new DeviceUserDefinedValueDTO()
                        {
                            Description = HasJointIdentifier3 ? JointIdentifierLabel3 : "",
                            Value = HasJointIdentifier3 ? this.JointIdentifier3 : ""
                        },
                        CommandTempMax = new DeviceUnitValueTemperatureDTO()
                        {
                            Value = PreheatMaximumTemp,
                            Unit = TemperatureScale
                        },
                        CommandTempTarget = new DeviceUnitValueTemperatureDTO()
                        {
                            Value = PreheatSetPoint,
                            Unit = TemperatureScale
                        },
                        CommandTempMin = new DeviceUnitValueTemperatureDTO()
                        {
                            Value = PreheatMinimumTemp,
                            Unit = TemperatureScale
                        },
                        Bakeout_EndTemp = new DeviceUnitValueTemperatureDTO()
                        {
                            Value = EndTemperature ?? 0,
                            Unit = TemperatureScale
                        },
                        Bakeout_SoakTemp = new DeviceUnitValueTemperatureDTO()
                        {
                            Value = HoldTemperature ?? 0,
                            Unit = TemperatureScale
                        },
                        Bakeout_SoakTime = new DeviceUnitValueTimeDTO()
                        {
                            Value = FormatTimeSpanAsDecimal(this.HoldTime),
                            Unit = "Minute"
                        },
                        Bakeout_RampDownRate = new DeviceUnitValueTemperatureDTO()
                        {
                            Value = RampDownRate ?? 0,
                            Unit = TemperatureScale
                        }
                    }
                }
            };

            dataList.Add(data);

            // The inner list is serialized here, and SaveFile serializes the returned DeviceDTO
            // again. Data therefore ends up as a JSON string inside the outer JSON.
            var dataAsString = JsonConvert.SerializeObject(dataList, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });

            return new DeviceDTO()
            {
                Data = dataAsString
            };
        }
        /// <summary>
        /// Converts the hold time to minutes; for example, 2:15 gives 135 and 0:00 gives 0. No
        /// value also gives 0.
        /// </summary>
        private decimal FormatTimeSpanAsDecimal(TimeSpan? ts)
        {
            if (ts.HasValue)
            {
                TimeSpan timespan = HoldTime ?? new TimeSpan();
                return Convert.ToDecimal(timespan.TotalMinutes);
            }
            return 0;
        }

        /// <summary>
        /// Maps the page to the protobuf Configuration written to NFC tags. Only preheat data is
        /// carried. Units are Fahrenheit only for scale "F" and Celsius otherwise, and null
        /// temperatures become 0.
        /// </summary>
        private Configuration PopulateNFCDataObject()
        {
            Configuration nfcConfiguration = new Configuration()
            {
                Preheat = new NFC.Preheat()
                {
                    Header = new UserHeaders()
                    {
                        Technician = new Technician()
                        {
                            Technician_ = this.Technician ?? ""
                        }
                    },
                    Command = new NFC.Value()
                    {
                        Units = (TemperatureScale == "F") ? NFC.Units.Fahrenheit : NFC.Units.Celsius,
                        Max = PreheatMaximumTemp ?? 0,
                        Set = PreheatSetPoint ?? 0,
                        Min = PreheatMinimumTemp ?? 0
                    }
                }
            };
            // All three user-defined entries are added in order, whether or not slots 2 and 3 are
            // shown. Null labels and values in slots 2 and 3 become empty strings, and slot 1's
            // value is non-blank because IsValid ran first.
            nfcConfiguration.Preheat.Header.Userdefined.Add(new UserDefinedString()
            {
                Description = JointIdentifierLabel1,
                Value = JointIdentifier1
            });
            nfcConfiguration.Preheat.Header.Userdefined.Add(new UserDefinedString()
            {
                Description = JointIdentifierLabel2 ?? "",
                Value = JointIdentifier2 ?? ""
            });
            nfcConfiguration.Preheat.Header.Userdefined.Add(new UserDefinedString()
            {
                Description = JointIdentifierLabel3 ?? "",
                Value = JointIdentifier3 ?? ""
            });
            return nfcConfiguration;
        }

        /// <summary>
        /// Asks for a target path, starting in the last setup directory and suggesting a name built
        /// from the shown identifiers. On confirmation it serializes the object with nulls omitted,
        /// writes it as UTF-8, remembers the directory and returns the path. On cancel it writes
        /// nothing and returns an empty string.
        /// </summary>
        private string SaveFile<T>(T deviceData)
        {
            SaveFileDialog dlg = new SaveFileDialog()
            {
                DefaultExt = ".mlrset",
                Filter = "Contoso Thermal Config Documents (*.config.mlr,*.mlrset)" + "| *.config.mlr;*.mlrset"
            };
            string saveDirectory = AppContext.Settings.LastSetupFilePath;
            if (Directory.Exists(saveDirectory))
            {
                dlg.InitialDirectory = saveDirectory;
            }
            dlg.FileName = StringHelpers.CreateFileName(JointIdentifier1, HasJointIdentifier2 ? JointIdentifier2 : "", HasJointIdentifier3 ? JointIdentifier3 : "", "", "");

            var result = dlg.ShowDialog();
            if (result.GetValueOrDefault(false))
            {
                var filename = StringHelpers.AdjustFileNameExtensions(dlg.FileName, ".mlrset", ".mlrset");
                string directory = Path.GetDirectoryName(filename);
                string dataAsString = JsonConvert.SerializeObject(deviceData, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
                File.WriteAllText(filename, dataAsString, Encoding.UTF8);
                // The directory is stored only after the write succeeds. If WriteAllText throws,
                // the setting keeps its old value.
                AppContext.Settings.LastSetupFilePath = directory;
                return filename;
            }
            return "";
        }

        /// <summary>
        /// Resets every entry to its empty state. Labels are restored first, so the
        /// HasJointIdentifier flags match the settings before anything reads them. The cached file
        /// objects are dropped as well.
        /// </summary>
        private void ClearData()
        {
            JointIdentifierLabel1 = AppContext.Settings.JointIdentifier1;
            JointIdentifierLabel2 = AppContext.Settings.JointIdentifier2;
            JointIdentifierLabel3 = AppContext.Settings.JointIdentifier3;
            this.Technician = "";
            this.JointIdentifier1 = "";
            this.JointIdentifier2 = "";
            this.JointIdentifier3 = "";
            this.PreheatSetPoint = null;
            this.PreheatMinimumTemp = null;
            this.PreheatMaximumTemp = null;
            // Bakeout is switched on before its values are nulled. HoldTime = null leaves 0:00,
            // which the HoldTimeHR and HoldTimeMM nulls that follow then clear back to null.
            this.IsBakeoutEnabled = true;
            this.HoldTemperature = null;
            this.HoldTime = null;
            this.EndTemperature = null;
            this.RampDownRate = null;
            this.HoldTimeHR = null;
            this.HoldTimeMM = null;
            this._deviceFile = null;
            this._deviceDataList = null;
        }


        #endregion
    }
}
