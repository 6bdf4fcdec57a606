// Stand-in for the licence library's launcher of the activation program: starts ActivationLauncher.exe
// (part 001), taken from the appSettings key "ActivationLauncherPath" or else from beside the calling
// assembly, with its four positional arguments, and waits for it to close.
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Activation
{
    public class ActivationLauncherModel
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void LaunchActivationLauncher(string productCode, string productName, string cboNumber, string culture)
        {
            var path = ConfigurationManager.AppSettings["ActivationLauncherPath"];
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "ActivationLauncher.exe");
            }

            // The activation program reads an underscore in the product name as a space.
            var arguments = string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\"", productCode, (productName ?? "").Replace(' ', '_'), cboNumber, culture);
            using (var process = Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }
    }
}
