using System.Reflection;
using System.Windows;

namespace SoldaTix.Utility.SingleInstance
{
    /// <summary>
    /// A WPF application of which only one instance runs: a second start shuts down before its
    /// Startup handlers run.
    /// </summary>
    public class WpfApplication : Application
    {
        private SingleInstanceLock _instanceLock;

        protected override void OnStartup(StartupEventArgs e)
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            _instanceLock = new SingleInstanceLock(entryAssembly != null ? entryAssembly.GetName().Name : GetType().FullName);
            if (!_instanceLock.IsFirstInstance)
            {
                Shutdown();
                return;
            }
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_instanceLock != null)
            {
                _instanceLock.Dispose();
            }
            base.OnExit(e);
        }
    }

    /// <summary>
    /// A window created (not shown) at start-up, to own the error boxes shown while the
    /// application fails; closed when the error has been reported.
    /// </summary>
    public static class WpfApplicationErrorHandlingWindow
    {
        private static Window _window;

        public static Window Window => _window;

        public static void Initialize()
        {
            if (_window != null)
            {
                return;
            }
            _window = new Window
            {
                Width = 0,
                Height = 0,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                ShowActivated = false
            };
        }

        public static void Close()
        {
            if (_window != null)
            {
                _window.Close();
                _window = null;
            }
        }
    }
}
