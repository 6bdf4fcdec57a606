using System.Diagnostics;

namespace ActivationLauncher {
    /// <summary>
    /// Opens a web page in the user's default browser.
    /// </summary>
    public class BrowserLauncher {
        public virtual void LaunchUrlInDefaultBrowser(string url) {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
