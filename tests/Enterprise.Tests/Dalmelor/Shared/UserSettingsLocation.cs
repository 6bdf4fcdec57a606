using System;
using System.IO;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// Mono keeps user settings (user.config) under $XDG_DATA_HOME (~/.local/share) and fixes that
    /// path at the first use of any settings class; before any test runs, it is pointed at a
    /// temporary folder of this test run, deleted at the end, so that no test writes settings into
    /// the user's home. The main program's settings are then read once, here: Mono's first read is
    /// not safe from two threads, and test collections run side by side.
    /// </summary>
    internal static class UserSettingsLocation
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTemporaryFolder()
        {
            var prefix = Path.Combine(Path.GetTempPath(), "enterprise-tests-settings-");
            var folder = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // A later domain of the same test run (Shared/FreshDomain) keeps the run's folder.
            if (folder == null || !folder.StartsWith(prefix))
            {
                folder = prefix + Guid.NewGuid().ToString("N");
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
                AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                };
            }
            _ = global::Dalmelor.Properties.Settings.Default.ConnectionCredentials;
        }
    }
}
