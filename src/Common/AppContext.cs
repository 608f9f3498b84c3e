/*
 * Keeps the main window as a static reference and routes error, information and yes/no messages
 * through it, so view models can report to the user without holding the window. Initialize must
 * run first: it stores the window, reads a startup file name from the activation data and then
 * picks the first page to show. The page comes from the PageToStartOn setting or, if that names no
 * known page, from the startup file's extension. The static Settings object is shared across the
 * app and exists before Initialize.
 */
using Insight.ArcReachHeaterData.UI.Properties;
using Insight.ArcReachHeaterData.UI.ViewModels.Common;
using Insight.ArcReachHeaterData.UI.Views.Common;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace Insight.ArcReachHeaterData.UI.Common
{
    public static class AppContext
    {
        private static MainWindow RootPage { get; set; }
        /// <summary>
        /// Null until Initialize has stored the window.
        /// </summary>
        public static Dispatcher Dispatcher => RootPage?.Dispatcher;
        public static string StartupFileName { get; set; }

        /// <summary>
        /// Call once at startup, before any other member that uses RootPage, since those
        /// dereference it without a null check.
        /// </summary>
        public static void Initialize(MainWindow rootPage)
        {
            RootPage = rootPage;

            // When the process was activated with activation data, such as a ClickOnce file
            // association, the first entry is taken as the file to open.
            if (System.AppDomain.CurrentDomain.SetupInformation?.ActivationArguments?.ActivationData != null)
                StartupFileName = System.AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData[0];

            // Runs last because it reads both RootPage and StartupFileName.
            OpenDefaultScreen();
        }

        public static void ShowErrorMessage(string error)
        {
            RootPage.ShowErrorMessageBox(error, "");
        }

        public static void ShowErrorMessages(List<string> errors)
        {
            // A null or empty list shows no box at all.
            if (errors is null || !errors.Any()) return;

            var message = Resources.Error_Common_ErrorHeading + System.Environment.NewLine;
            var joinText = System.Environment.NewLine + "    • ";
            // For errors ["A", "B"] the text becomes the heading, a newline, then "\n    • A\n
            // • B", giving one bulleted line per error.
            message += string.Join("", errors.Select(x => joinText + x).ToArray());

            RootPage.ShowErrorMessageBox(message, Resources.Error_Common_ErrorsParen);
        }

        public static void ShowBakeOutOnlyErrorMessages(List<string> errors)
        {
            if (errors is null || !errors.Any()) return;

            var message = Resources.Error_Bakeout_Errors + System.Environment.NewLine;
            var joinText = System.Environment.NewLine + "    • ";
            message += string.Join("", errors.Select(x => joinText + x).ToArray());

            RootPage.ShowErrorMessageBox(message, Resources.Error_Common_ErrorsParen);
        }

        public static void ShowMessageBox(string message)
        {
            ShowMessageBox(message, "");
        }

        public static void ShowMessageBox(string message, string caption)
        {
            RootPage.ShowMessageBox(message, caption);
        }

        public static bool ShowConfirmationBox(string message)
        {
            return ShowConfirmationBox(message, "");
        }

        public static bool ShowConfirmationBox(string message, string caption)
        {
            return RootPage.ShowConfirmationBox(message, caption);
        }

        private static void OpenDefaultScreen()
        {            
            // An explicit PageToStartOn value takes precedence over any startup file.
            if (Settings.PageToStartOn == "SettingPage")
                ((MainViewModel)RootPage.DataContext).DisplayPageSettings = true;
            else if (Settings.PageToStartOn == "TempChart")
                ((MainViewModel)RootPage.DataContext).DisplayPageTemperatureChart = true;
            else if (Settings.PageToStartOn == "JointSetup")
                ((MainViewModel)RootPage.DataContext).DisplayPageJointSetup = true;
            else
            {
                if (string.IsNullOrWhiteSpace(StartupFileName))
                    ((MainViewModel)RootPage.DataContext).DisplayPageJointSetup = true;
                else
                {
                    // This is a substring match anywhere in the name, so "run.mlrdat.bak" still
                    // opens the temperature chart.
                    if (StartupFileName.IndexOf(".mlrdat") >= 0)
                        ((MainViewModel)RootPage.DataContext).DisplayPageTemperatureChart = true;
                    else if (StartupFileName.IndexOf(".mlrset") >= 0)
                        ((MainViewModel)RootPage.DataContext).DisplayPageJointSetup = true;
                    else
                    {
                        ShowErrorMessage(Resources.Main_UnknownFileExtensionMessage + System.Environment.NewLine + System.Environment.NewLine + "    • *.mlrset" + System.Environment.NewLine + "    • *.mlrdat");
                        // Cleared so later code treats the unsupported file as if no startup file
                        // was given.
                        StartupFileName = "";
                    }
                }
            }
        }

        /// <summary>
        /// Created by the static initializer, so it can be read before Initialize runs.
        /// </summary>
        public static SettingsContext Settings { get; set; } = new SettingsContext();
    }
}
