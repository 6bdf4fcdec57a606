using System;
using System.Windows;

namespace SoldaTix.DynamicSplashScreen
{
    /// <summary>
    /// Simple static class to handle namespace level instances of the splash screen window and the ViewModel class
    /// </summary>
    public static class Splasher
    {
        public static Window SplashWindow { get; set; }
        public static SplashScreenModel ProgressModel { get; set; }

        /// <summary>
        /// Show the splash screen.  Just calls SplashWindow.Show;
        /// </summary>
        public static void ShowSplash()
        {
            // Does nothing if no window has been assigned.
            if(SplashWindow != null)
                SplashWindow.Show();
        }

        /// <summary>
        /// close the splash screen window.
        /// </summary>
        public static void CloseSplash()
        {
            if (SplashWindow == null) return;
            SplashWindow.Close();
            // The window is closed first and then disposed only if it implements IDisposable; the
            // property still holds the closed window afterwards.
            if (SplashWindow as IDisposable != null)
                (SplashWindow as IDisposable).Dispose();
        }
    }
}
