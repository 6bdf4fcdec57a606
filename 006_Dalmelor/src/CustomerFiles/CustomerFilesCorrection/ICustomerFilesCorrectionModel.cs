using Dalmelor.Formula;
using SoldaTix;
using InstrumentDrivers.Measurement;
using Dalmelor.Measurement;
using Wombat.Notification;

namespace Dalmelor.CustomerFiles.CustomerFilesCorrection
{
    /// <summary>
    /// Receives the generated formula picked during a correction.
    /// </summary>
    public delegate void SelectedFormulaItemHandler(IGeneratedFormulaItem generatedFormulaItem);
}
