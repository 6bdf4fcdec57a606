namespace Dalmelor.Housekeeping.Instruments.Diagnostics
{
    /// <summary>
    /// The instrument diagnostics dialog; bindings come from the InstrumentDiagnosticsViewModel
    /// that InstrumentDiagnosticsLauncher assigns.
    /// </summary>
    public partial class InstrumentDiagnostics
    {
        public InstrumentDiagnostics()
        {
            InitializeComponent();
        }
    }
}
