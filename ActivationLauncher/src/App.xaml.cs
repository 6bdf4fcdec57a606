/*
 * Starts the launcher. It sets the thread culture from the fourth command-line argument,
 * configures log4net and builds the main window. One ActivationModel is shared by the
 * manual-activation and activation view models, and the RequestClose events of both shut the
 * application down. Arguments are positional, each optional from the end: product code, product
 * name with underscores for spaces, CBO number and culture name. Any exception during startup is
 * logged, shown in a message box and ends the application.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using log4net;
using SoldaTix;
using SoldaTix.MessageBox;
using SoldaTix.Network;
using ActivationLauncher.ManualActivation;
using ActivationLauncher.Properties;
using ActivationLauncher.RegistrationWindow;
using SoldaTix.Utility;
using SoldaTix.Utility.SingleInstance;
using System.Windows.Threading;
using InstrumentDrivers;
using System.Security.AccessControl;

namespace ActivationLauncher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : WpfApplication
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(App));

        static App()
        {
            // Sets WPF's default element language from the culture current when the App type is
            // first initialised, which is before InitializeCulture applies the culture argument.
            FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(FrameworkElement),
            new FrameworkPropertyMetadata(
                System.Windows.Markup.XmlLanguage.GetLanguage(
                    System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
        }

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            try
            {
                // Runs first so objects created below see the requested culture; an unknown
                // culture name throws and ends in the catch block.
                InitializeCulture(e.Args);
                log4net.Config.XmlConfigurator.Configure();
                MainWindow mainWindow = new MainWindow();
                IMessageShower shower = new MessageBoxShower(mainWindow);
                INetworkConnVerifier networkConnVerifier = CreateNetworkVerifier();
                string productCode = GetApplicationProductCode(e);
                string cboNumber = GetCBONumber(e);
                string productName = GetApplicationProductName(e);
                EApplicationType applicationType = GetApplicationType(e);
                var model = new ActivationModel(productCode, productName, cboNumber, applicationType);
                var manualActivationVm = new ManualActivationViewModel(model, shower);
                manualActivationVm.RequestClose += ExitApplication;

                // The manual-activation panel binds to its own view model, while the window as a
                // whole binds to the activation view model set below.
                mainWindow.ManualActivationView.DataContext = manualActivationVm;
                IInstrumentDriverManager manager =
                    new InstrumentDriverManager(new CalibrationWaitTimer(), new SettingsWrapper());
                // Built here on the UI thread, which the view model's captured dispatcher relies
                // on.
                var vm = new ActivationViewModel(model, shower, networkConnVerifier, manager);
                vm.RequestClose += ExitApplication;
                mainWindow.DataContext = vm;
                mainWindow.Topmost = true;
                mainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                mainWindow.Show();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                MessageBox.Show(ex.Message);
                ExitApplication();
            }
        }

        private static EApplicationType GetApplicationType(StartupEventArgs e)
        {
            // With no arguments the default type is used; otherwise the first argument is compared
            // with two ActivationStatus product-code constants, and a match selects the other
            // type.
            return e.Args.Length == 0 ? EApplicationType.Wombat : GetApplicationType(e.Args[0]);
        }

        private static EApplicationType GetApplicationType(string productCode)
        {
            return productCode.EqualsIgnoreCase(Activation.ActivationStatus.WombatLabProductCodeNoVersion) || productCode.EqualsIgnoreCase(Activation.ActivationStatus.WombatLabProductCode) ? EApplicationType.WombatLab : EApplicationType.Wombat;
        }

        private static string GetApplicationProductName(StartupEventArgs e)
        {
            // For example, "My_Product" becomes "My Product".
            return e.Args.Length > 1 ? e.Args[1].Replace('_', ' ') : Strings.DefaultProductName;
        }

        private static string GetApplicationProductCode(StartupEventArgs e)
        {
            return e.Args.Length == 0 ? Activation.ActivationStatus.WombatProductCode : e.Args[0];
        }


        private static string GetCBONumber(StartupEventArgs e)
        {
            // A missing third argument gives an empty CBO number, not null.
            return e.Args.Length > 2 ? e.Args[2] : "";

        }

        private static INetworkConnVerifier CreateNetworkVerifier()
        {
            INetworkFactory factory = new NetworkFactory();
            INetworkCredentialsModel cm = new NetworkCredentialsModel(new WebProxyWrapper());
            ICredentialsDialogShower cdiag = new CredentialsDialogShower();
            IProxyServerModel psm = new ProxyServerModel(new ProxyPacParser(), new WebProxyWrapper());
            NetworkConnVerifier verifier = new NetworkConnVerifier(factory, cm, cdiag, psm);
            Log.Debug("CreateNetworkVerifier created");
            return verifier;
        }

        /// <summary>
        /// Errors from Shutdown are logged and swallowed, so callers in the startup catch and the
        /// RequestClose handlers are never thrown at from here.
        /// </summary>
        private static void ExitApplication()
        {
            try
            {
                Current.Shutdown();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        private static void InitializeCulture(IList<string> args)
        {
            // With fewer than four arguments the current culture is rebuilt from its name, and the
            // UI culture is set to match it.
            CultureInfo cultureInfo = new CultureInfo(args.Count > 3 ? args[3] : Thread.CurrentThread.CurrentCulture.Name);
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        private void WombatAppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Error("DispatcherUnhandledException", e.Exception);
            MessageBox.Show(e.Exception.Message + "\n" + e.Exception.StackTrace);
            // Marking the exception handled keeps the application running after the message box.
            e.Handled = true;
        }
    }
}
