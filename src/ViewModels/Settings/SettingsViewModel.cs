/*
 * Keeps an editable copy of the application settings for a settings page. When the page loads, it
 * fills a two-entry temperature-scale list, copies each value from AppContext.Settings into its
 * own properties and clears a dirty flag. Every property setter raises a change notification and
 * marks the page dirty, so any edit made after loading is tracked. Saving runs SaveSettings on a
 * background task, either from SaveCommand or, after confirmation, when the page unloads with
 * unsaved edits. SaveSettings validates, writes the values back, reloads them and broadcasts a
 * SettingsRefreshMessage. CancelCommand discards edits by reloading from AppContext.Settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Deployment.Application;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using DevExpress.Mvvm;
using Insight.ArcReachHeaterData.UI.Common;
using Insight.ArcReachHeaterData.UI.Common.Commands;
using Insight.ArcReachHeaterData.UI.DTOs;
using Insight.ArcReachHeaterData.UI.Messages;
using Insight.ArcReachHeaterData.UI.ViewModels.Base;
using Insight.ArcReachHeaterData.UI.Properties;
using System.Collections.ObjectModel;

namespace Insight.ArcReachHeaterData.UI.ViewModels.Settings
{
    public class SettingsViewModel : BaseViewModel
    {
        #region Declarations and Properties

        /// <summary>
        /// Set to true by every property setter, including the assignments LoadSettings makes. That
        /// is why LoadSettings resets it as its last step. OnUnloaded reads it to decide whether to
        /// offer a save.
        /// </summary>
        private bool _isDirty = false;

        /// <summary>
        /// The same instance is kept for the object's lifetime. It is only cleared and refilled by
        /// LoadTemperatureUnitsOfMeasure.
        /// </summary>
        public ObservableCollection<LookupItemDTO> TemperatureScales { get; } = new ObservableCollection<LookupItemDTO>();

        private string _temperatureScale;
        public string TemperatureScale
        {
            get { return _temperatureScale; }
            // The dirty flag is set on every assignment, even when the new value equals the old
            // one.
            set { _temperatureScale = value; NotifyPropertyChanged("TemperatureScale"); _isDirty = true; }
        }

        private string _jointIdentifier1;
        public string JointIdentifier1
        {
            get { return _jointIdentifier1; }
            set { _jointIdentifier1 = value; NotifyPropertyChanged("JointIdentifier1"); _isDirty = true; }
        }

        private string _jointIdentifier2;
        public string JointIdentifier2
        {
            get { return _jointIdentifier2; }
            set { _jointIdentifier2 = value; NotifyPropertyChanged("JointIdentifier2"); _isDirty = true; }
        }

        private string _jointIdentifier3;
        public string JointIdentifier3
        {
            get { return _jointIdentifier3; }
            set { _jointIdentifier3 = value; NotifyPropertyChanged("JointIdentifier3"); _isDirty = true; }
        }

        private bool _isJointIdentifierRequired2;
        public bool IsJointIdentifierRequired2
        {
            get { return _isJointIdentifierRequired2; }
            set { _isJointIdentifierRequired2 = value; NotifyPropertyChanged("IsJointIdentifierRequired2"); _isDirty = true; }
        }

        private bool _isJointIdentifierRequired3;
        public bool IsJointIdentifierRequired3
        {
            get { return _isJointIdentifierRequired3; }
            set { _isJointIdentifierRequired3 = value; NotifyPropertyChanged("IsJointIdentifierRequired3"); _isDirty = true; }
        }

        private bool _isTechnicianRequired;
        public bool IsTechnicianRequired
        {
            get { return _isTechnicianRequired; }
            set { _isTechnicianRequired = value; NotifyPropertyChanged("IsTechnicianRequired"); _isDirty = true; }
        }

        private bool _isMaximumPreheatTempRequired;
        public bool IsMaximumPreheatTempRequired
        {
            get { return _isMaximumPreheatTempRequired; }
            set { _isMaximumPreheatTempRequired = value; NotifyPropertyChanged("IsMaximumPreheatTempRequired"); _isDirty = true; }
        }

        private bool _isMinimumPreheatTempRequired;
        public bool IsMinimumPreheatTempRequired
        {
            get { return _isMinimumPreheatTempRequired; }
            set { _isMinimumPreheatTempRequired = value; NotifyPropertyChanged("IsMinimumPreheatTempRequired"); _isDirty = true; }
        }

        private bool _canMergeTemperatureFiles;
        public bool CanMergeTemperatureFiles
        {
            get { return _canMergeTemperatureFiles; }
            set { _canMergeTemperatureFiles = value; NotifyPropertyChanged("CanMergeTemperatureFiles"); _isDirty = true; }
        }

        private bool _canSaveNfcConfiguration;
        public bool CanSaveNfcConfiguration
        {
            get { return _canSaveNfcConfiguration; }
            set { _canSaveNfcConfiguration = value; NotifyPropertyChanged("CanSaveNfcConfiguration"); _isDirty = true; }
        }

        public string VersionNumberPublish
        {
            get
            {
                // Only a ClickOnce network deployment has a CurrentDeployment to read. Any other
                // launch shows a fixed placeholder version instead.
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    return Resources.Settings_Version_Publish + " " + ApplicationDeployment.CurrentDeployment.CurrentVersion;
                }
                else
                {
                    return Resources.Settings_Version_Publish + " 0.0.0.0_debug";
                }
            }
        }
        public string VersionNumberAssembly
        {
            get
            {
                // Reads the file version stamped on the executing assembly's file on disk, so it
                // can differ from the publish version above.
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return Resources.Settings_Version_Assembly + " " + info.FileVersion;
            }
        }
        public string WebServiceUrl { get { return ""; } }

        #endregion

        #region Constructors

        public SettingsViewModel() : base()
        {
            // Assigns the backing field directly instead of the property, so construction does not
            // mark the page dirty.
            _canSaveNfcConfiguration = false;
        }

        #endregion

        #region Base Methods

        public override async Task OnLoaded()
        {
            await base.OnLoaded();

            // The scale list is filled before the settings are copied, and LoadSettings ends with
            // the dirty flag cleared.
            LoadTemperatureUnitsOfMeasure();
            LoadSettings();

            AppContext.Settings.PageToStartOn = "SettingPage";
        }

        public override async Task OnUnloaded()
        {
            await base.OnUnloaded();
            
            // The confirmation box appears only when there are unsaved edits. If the user
            // declines, nothing is written and the edits are dropped with the page.
            if (_isDirty && AppContext.ShowConfirmationBox(Resources.Common_PageModifiedConfirmationMessage))
            {
                try
                {
                    // Busy indicator is shown for the duration of the background save, and the
                    // finally block resets it even if SaveSettings throws.
                    AddBusyWait();
                    await Task.Run(() => SaveSettings());
                }
                finally
                {
                    ResetBusyWait();
                }
            }
        }

        #endregion

        #region Private Methods

        private void LoadTemperatureUnitsOfMeasure()
        {
            // Clearing first keeps exactly two entries no matter how many times the page is
            // loaded.
            TemperatureScales.Clear();
            TemperatureScales.Add(new LookupItemDTO { Code = "C", Description = "Celsius (°C)" });
            TemperatureScales.Add(new LookupItemDTO { Code = "F", Description = "Fahrenheit (°F)" });
        }

        /// <summary>
        /// Goes through the property setters, so each assignment raises its notification and sets
        /// _isDirty. The final reset makes a freshly loaded page count as unmodified.
        /// </summary>
        private void LoadSettings()
        {
            TemperatureScale = AppContext.Settings.TemperatureScale;
            JointIdentifier1 = AppContext.Settings.JointIdentifier1;
            JointIdentifier2 = AppContext.Settings.JointIdentifier2;
            JointIdentifier3 = AppContext.Settings.JointIdentifier3;
            IsJointIdentifierRequired2 = AppContext.Settings.IsJointIdentifierRequired2;
            IsJointIdentifierRequired3 = AppContext.Settings.IsJointIdentifierRequired3;
            IsTechnicianRequired = AppContext.Settings.IsTechnicianRequired;
            IsMaximumPreheatTempRequired = AppContext.Settings.IsMaximumPreheatTempRequired;
            IsMinimumPreheatTempRequired = AppContext.Settings.IsMinimumPreheatTempRequired;
            CanMergeTemperatureFiles = AppContext.Settings.CanMergeTemperatureFiles;
            CanSaveNfcConfiguration = AppContext.Settings.CanSaveNfcConfiguration;
            _isDirty = false;
        }

        private void SaveSettings()
        {
            // When validation fails, nothing is written and _isDirty stays true. The errors have
            // already been shown by IsValid.
            if (IsValid())
            {
                AppContext.Settings.TemperatureScale = TemperatureScale;
                AppContext.Settings.JointIdentifier1 = JointIdentifier1;
                AppContext.Settings.JointIdentifier2 = JointIdentifier2;
                AppContext.Settings.JointIdentifier3 = JointIdentifier3;
                // A required flag is stored as true only when its identifier has non-whitespace
                // text. For example, IsJointIdentifierRequired2 true with JointIdentifier2 set to
                // "  " stores false.
                AppContext.Settings.IsJointIdentifierRequired2 = IsJointIdentifierRequired2 && !string.IsNullOrWhiteSpace(JointIdentifier2);
                AppContext.Settings.IsJointIdentifierRequired3 = IsJointIdentifierRequired3 && !string.IsNullOrWhiteSpace(JointIdentifier3);
                AppContext.Settings.IsTechnicianRequired = IsTechnicianRequired;
                AppContext.Settings.IsMaximumPreheatTempRequired = IsMaximumPreheatTempRequired;
                AppContext.Settings.IsMinimumPreheatTempRequired = IsMinimumPreheatTempRequired;
                AppContext.Settings.CanMergeTemperatureFiles = CanMergeTemperatureFiles;
                AppContext.Settings.CanSaveNfcConfiguration = CanSaveNfcConfiguration;

                // Reloading copies the stored values back, so an adjusted flag such as the one
                // above appears unchecked, and the dirty flag is cleared.
                LoadSettings();
                // Lets other listeners pick up the changed settings after they have been written.
                Messenger.Default.Send(new SettingsRefreshMessage());
                AppContext.ShowMessageBox(Resources.Common_SaveWasSuccessful);
            }
        }
        
        /// <summary>
        /// Collects every error into a list, shows them together, and returns true only when the
        /// list is empty. The single rule checked is that JointIdentifier1 has non-whitespace text.
        /// The message is built by inserting the field's resource name into the shared "is
        /// required" text.
        /// </summary>
        private bool IsValid()
        {
            var errorMessages = new List<string>();
            
            if (string.IsNullOrWhiteSpace(JointIdentifier1))
            {
                errorMessages.Add(string.Format(Resources.Error_Common_IsRequired, Resources.Settings_JointIdentifier1));
            }

            if (errorMessages.Any())
            {
                AppContext.ShowErrorMessages(errorMessages);
            }

            return !errorMessages.Any();
        }

        #endregion

        #region ICommands

        /// <summary>
        /// Each read of the property creates a new command instance. The async lambda keeps the
        /// busy indicator up while SaveSettings runs on a background task, and the finally block
        /// always resets it.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    try
                    {
                        AddBusyWait();
                        await Task.Run(() => SaveSettings());
                    }
                    finally
                    {
                        ResetBusyWait();
                    }
                });
            }
        }

        /// <summary>
        /// Cancelling reloads every value from AppContext.Settings on the calling thread. This
        /// discards edits and clears the dirty flag without saving.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    LoadSettings();
                });
            }
        }

        #endregion
    }
}
