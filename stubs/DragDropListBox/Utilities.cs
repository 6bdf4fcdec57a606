// Stand-in for the helper class of the DragDropListBox library (no NuGet package): brings another
// program's main window to the front through the Windows API. Compiled into Dalmelor (linked from
// its project).
using System;
using System.Runtime.InteropServices;

namespace DragDropListBox
{
    public static class Utilities
    {
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        public static void BringToForeground(IntPtr windowHandle)
        {
            if (IsIconic(windowHandle))
            {
                ShowWindow(windowHandle, SW_RESTORE);
            }
            SetForegroundWindow(windowHandle);
        }
    }
}
