using System;
using System.Windows;

namespace VALNEVIK_AutoDBUpdater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Runs once before any App member is used, so CommandLineFlags.FedInCulture and
        /// IncludeVALNEVIKUpdates are set before MainWindow reads them.
        /// </summary>
        static App()
        {
            CommandLineFlags.ReadFlags(Environment.GetCommandLineArgs());
        }
    }
}
