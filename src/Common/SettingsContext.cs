/*
 * Keeps the user's preferences as user-scoped entries of ApplicationSettingsBase, so each Windows
 * user has a separate set of values that survives between runs. Every property reads and writes
 * the entry of its own name through the base class indexer and casts the stored object back to the
 * property's type. An entry that was never saved reads as its DefaultSettingValue, converted from
 * text to the property's type.
 */
using System.Configuration;

namespace Insight.ArcReachHeaterData.UI.Common
{
    /// <summary>
    /// The user's settings, kept between runs in the user's own settings file. Changes are held
    /// in memory until Save, which the main window calls when it closes.
    /// </summary>
    public class SettingsContext : ApplicationSettingsBase
    {
        /// <summary>
        /// The page to show at the next start: "SettingPage", "TempChart" or "JointSetup".
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string PageToStartOn
        {
            // The indexer key must match the property name exactly, because the base class
            // registers each setting under that name; any other key throws when read or written.
            get { return (string)this["PageToStartOn"]; }
            set { this["PageToStartOn"] = value; }
        }

        /// <summary>
        /// Stays empty until something stores a path.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string LastSetupFilePath
        {
            get { return (string)this["LastSetupFilePath"]; }
            set { this["LastSetupFilePath"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastExportFilePath
        {
            get { return (string)this["LastExportFilePath"]; }
            set { this["LastExportFilePath"] = value; }
        }

        /// <summary>
        /// The default "C" is one of the two scales TemperatureHelpers converts between; any other
        /// stored text makes those conversions return values unchanged.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("C")]
        public string TemperatureScale
        {
            get { return (string)this["TemperatureScale"]; }
            set { this["TemperatureScale"] = value; }
        }

        /// <summary>
        /// Of the three identifier labels only the first starts non-empty; the second and third
        /// start empty, and the two flags below pair with them.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Joint ID")]
        public string JointIdentifier1
        {
            get { return (string)this["JointIdentifier1"]; }
            set { this["JointIdentifier1"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string JointIdentifier2
        {
            get { return (string)this["JointIdentifier2"]; }
            set { this["JointIdentifier2"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string JointIdentifier3
        {
            get { return (string)this["JointIdentifier3"]; }
            set { this["JointIdentifier3"] = value; }
        }

        /// <summary>
        /// The text "False" is converted to bool false, so each requirement and each Can permission
        /// starts off until the user turns it on and the window saves.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsJointIdentifierRequired2
        {
            get { return (bool)this["IsJointIdentifierRequired2"]; }
            set { this["IsJointIdentifierRequired2"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsJointIdentifierRequired3
        {
            get { return (bool)this["IsJointIdentifierRequired3"]; }
            set { this["IsJointIdentifierRequired3"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsTechnicianRequired
        {
            get { return (bool)this["IsTechnicianRequired"]; }
            set { this["IsTechnicianRequired"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsMaximumPreheatTempRequired
        {
            get { return (bool)this["IsMaximumPreheatTempRequired"]; }
            set { this["IsMaximumPreheatTempRequired"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsMinimumPreheatTempRequired
        {
            get { return (bool)this["IsMinimumPreheatTempRequired"]; }
            set { this["IsMinimumPreheatTempRequired"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CanMergeTemperatureFiles
        {
            get { return (bool)this["CanMergeTemperatureFiles"]; }
            set { this["CanMergeTemperatureFiles"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CanSaveNfcConfiguration
        {
            get { return (bool)this["CanSaveNfcConfiguration"]; }
            set { this["CanSaveNfcConfiguration"] = value; }
        }
    }
}
