/*
 * Starts the WPF application behind a splash screen and keeps it running. Main shows the splash,
 * then builds and runs the App. The static constructor runs before Main's body and sets up
 * logging, migrates settings and fixes the thread culture. ApplicationStartup either runs a
 * command-line maintenance task and exits, or has ApplicationLoader build the main window, closes
 * the splash and shows that window. Any exception the dispatcher doesn't handle is logged and
 * shown to the user, and the application then shuts down with exit code -1.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using log4net;
using SoldaTix;
using SoldaTix.DynamicSplashScreen;
using SoldaTix.Utility;
using SoldaTix.Utility.SingleInstance;
using log4net.Config;
using Mutex = System.Threading.Mutex;

namespace Dalmelor
{
    public partial class App : WpfApplication
    {
        #region Private Read-Only Fields

        /// <summary>
        /// Assigned once in the static constructor and shared by all the static helpers and
        /// handlers below.
        /// </summary>
        private static readonly ILog Log;

        #endregion

        #region Public Methods

        /// <summary>
        /// WPF needs an STA thread. The splash is shown before the App object exists, so it stays
        /// up through InitializeComponent and ApplicationStartup, which closes it. Run blocks until
        /// shutdown.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Splasher.ProgressModel = new SplashScreenModel();
            Splasher.SplashWindow = new SplashScreenProgress();
            Splasher.ShowSplash();

            App wombatApp = new App();
            wombatApp.InitializeComponent();
            wombatApp.Run();
        }

        #endregion

        #region Static Constructor

        /// <summary>
        /// Because Main is a static member of App, this runs before Main's body, so culture and
        /// settings are already set when the splash and the first window are created.
        /// </summary>
        static App()
        {
            Log = LogManager.GetLogger(typeof(App));
            Log.Info("Starting ColorDesigner PLUS");
            XmlConfigurator.Configure();
            // Upgrade brings user settings forward from an earlier installed version. Setting
            // IsUpgraded keeps later startups from repeating the upgrade for as long as the flag
            // is persisted.
            if (!Dalmelor.Properties.Settings.Default.IsUpgraded)
            {
                Dalmelor.Properties.Settings.Default.Upgrade();
                Dalmelor.Properties.Settings.Default.IsUpgraded = true;
            }
            // Must come before the override below, which reads CultureInfo.CurrentCulture. Without
            // the override, WPF elements format bound values as en-US whatever the thread culture
            // is.
            InitializeCulture();

            // Force all pages to use the current selected culture
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
        }

        #endregion

        #region WpfApplication Implementation

        /// <summary>
        /// Each command-line maintenance task calls Environment.Exit(0) and never reaches the
        /// loader. "restoredb" is checked first, so if both are given only the restore runs.
        /// </summary>
        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            WpfApplicationErrorHandlingWindow.Initialize();

            ApplicationLoader loader = new ApplicationLoader();
            Arguments args = new Arguments(Environment.GetCommandLineArgs());

            if (args["restoredb"] != null)
            {
                loader.RestoreSchema1FormulaBook(args["restoredb"]);
                Environment.Exit(0);
            }

            if (Environment.GetCommandLineArgs().Contains("/update"))
            {
                loader.UpdateRaimaFormulaBooks();
                Environment.Exit(0);
            }

            // Handed to the loader together with a shutdown callback; it is set once the main
            // window is shown.
            ManualResetEvent loadComplete = new ManualResetEvent(false);
            // The loader reports progress to the splash model and can shut the app down through
            // the callback with its own exit code. A null result means loading failed.
            var mainWindow = loader.LoadWombatApplication(Splasher.ProgressModel, exitCode => Application.Current.Shutdown(exitCode), loadComplete, Current);

            WpfApplicationErrorHandlingWindow.Close();
            Splasher.CloseSplash();

            // loadComplete is set only after Show returns, so anything waiting on it sees a
            // visible main window.
            if (mainWindow != null)
            {
                mainWindow.Show();
                loadComplete.Set();
            }
            else
                Application.Current.Shutdown(-1);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// The saved culture wins. When it is empty, the parent of the OS culture is used instead.
        /// For example, OS culture en-US has parent en, which is stored. OS culture zh-TW has
        /// parent zh-Hant, which maps back to zh-TW because resources are looked up under the
        /// region-specific Chinese names.
        /// </summary>
        private static void InitializeCulture()
        {
            Log.Info("Initializing Culture");
            string nativeCulture = Thread.CurrentThread.CurrentCulture.Parent.Name;
            Log.Info("Native Culture is: " + nativeCulture);
            if (String.IsNullOrEmpty(Dalmelor.Properties.Settings.Default.CURRENT_CULTURE))
            {
                if (IsChineseSimplifiedCulture(nativeCulture))
                {
                    Log.Info("Native culture of Chinese Simplified detected.  Setting application culture to 'zh-CN'");
                    nativeCulture = "zh-CN";
                }
                // This test runs after the simplified mapping. zh-CN is not in the traditional
                // list, so at most one mapping applies.
                if (IsChineseTraditionalCulture(nativeCulture))
                {
                    Log.Info("Native culture of Chinese Traditional detected.  Setting application culture to 'zh-TW'");
                    nativeCulture = "zh-TW";
                }

                Dalmelor.Properties.Settings.Default.CURRENT_CULTURE = nativeCulture;
            }

            var appCulture = new CultureInfo(Dalmelor.Properties.Settings.Default.CURRENT_CULTURE);
            Log.Info("Setting Culture to:  " + appCulture.Name);
            // Failure here is logged and swallowed, so the thread cultures below are still set.
            UpdateMRConfigLanguage(appCulture);
            Thread.CurrentThread.CurrentCulture = appCulture;
            Thread.CurrentThread.CurrentUICulture = appCulture;
        }

        private static void UpdateMRConfigLanguage(CultureInfo ci)
        {
            try
            {
                MRConfigLanguages mRConfigLanguages = new MRConfigLanguages();
                mRConfigLanguages.UpdateMRConfigLanguage(ci.Name);
            }
            catch (Exception e)
            {
                Log.Warn(String.Format("Failed to set MR Config Language for Culture {0} with error {1}", ci.Name, e.Message), e);
            }
        }

        private static bool IsChineseSimplifiedCulture(string nativeCulture)
        {
            return nativeCulture.EqualsIgnoreCase("zh-CN") ||
                nativeCulture.EqualsIgnoreCase("zh-CHS") ||
                nativeCulture.EqualsIgnoreCase("zh-Hans") ||
                nativeCulture.EqualsIgnoreCase("zh-SG");

        }

        private static bool IsChineseTraditionalCulture(string nativeCulture)
        {
            return nativeCulture.EqualsIgnoreCase("zh-TW") ||
                nativeCulture.EqualsIgnoreCase("zh-HK") ||
                nativeCulture.EqualsIgnoreCase("zh-Hant") ||
                nativeCulture.EqualsIgnoreCase("zh-MO") ||
                nativeCulture.EqualsIgnoreCase("zh-CHT");
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Setting Handled stops WPF's default crash handling. Shutdown(-1) then ends the app in an
        /// orderly way. A null exception is only logged, with an empty message.
        /// </summary>
        private void WombatAppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string exceptionMsg = e.Exception == null ? "" : e.Exception.Message;
            Log.Error(string.Format("There was an unhandled exception: {0}", exceptionMsg), e.Exception);
            if (e.Exception != null)
            {
                // The type is compared exactly, so a subclass of XamlParseException takes the
                // generic path and does not reset the culture.
                if (e.Exception.GetType() == typeof(XamlParseException))
                {
                    DisplayUnhandledResourceExceptionError(exceptionMsg);
                }
                else
                {
                    DisplayUnhandledExceptionError(exceptionMsg);
                }
            }

            WpfApplicationErrorHandlingWindow.Close();
            e.Handled = true;
            Log.Warn("Shutting down application with exit code -1 due to unhandled exception");
            Application.Current.Shutdown(-1);
        }

        /// <summary>
        /// The localized format string may itself fail to load, for example when the resources are
        /// broken. In that case a hard-coded English message is shown instead.
        /// </summary>
        private static void DisplayUnhandledExceptionError(string msg)
        {
            try
            {
                MessageBox.Show(string.Format(Dalmelor.Properties.Strings.NonRecoverableError, msg));
            }
            catch (Exception e)
            {
                Log.Error(string.Format("There was an exception trying to display the unhandled exception: {0}", msg), e);
                MessageBox.Show(string.Format("There was a non-recoverable error while launching this application.  If this problem continues, please contact your dealer.  Error:  {0}", msg));
            }
        }

        /// <summary>
        /// Treats a XAML parse failure as a broken culture resource set. The finally block resets
        /// the culture to "en" and saves it even if showing the message fails, so the next launch
        /// uses English.
        /// </summary>
        private static void DisplayUnhandledResourceExceptionError(string msg)
        {
            string currentCulture = Thread.CurrentThread.CurrentCulture.Name;
            Log.Error(string.Format("There was an error loading resource files while using Culture {0}.  Setting culture back to English", currentCulture));
            try
            {
                MessageBox.Show(string.Format(Dalmelor.Properties.Strings.NonRecoverableCultureError, currentCulture));
            }
            catch (Exception e)
            {
                Log.Error(string.Format("There was an exception trying to display the unhandled exception: {0}", msg), e);
                MessageBox.Show(string.Format("There was a non-recoverable error while launching this application.  If this problem continues, please contact your dealer.  Error:  {0}", msg));
            }
            finally
            {
                Dalmelor.Properties.Settings.Default.CURRENT_CULTURE = "en";
                Dalmelor.Properties.Settings.Default.Save();
            }
        }

        #endregion
    }
}
