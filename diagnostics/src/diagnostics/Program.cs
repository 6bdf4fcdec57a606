using System;
using System.Windows.Forms;

namespace diagnostics
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any control is created, so it comes before the form is constructed.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DiagsFrm());
        }
    }
}
