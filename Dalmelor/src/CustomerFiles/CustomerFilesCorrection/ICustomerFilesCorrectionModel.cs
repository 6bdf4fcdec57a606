using System.Collections.Generic;
using Dalmelor.Formula;
using SoldaTix;
using InstrumentDrivers.Measurement;
using Dalmelor.Measurement;

namespace Dalmelor.CustomerFiles.CustomerFilesCorrection
{
    /// <summary>
    /// Receives the generated formula picked during a correction.
    /// </summary>
    public delegate void SelectedFormulaItemHandler(IGeneratedFormulaItem generatedFormulaItem);

    /// <summary>
    /// Corrects the loaded customer formula from a measurement and adds the chosen result to the customer.
    /// </summary>
    public interface ICustomerFilesCorrectionModel
    {
        List<IGeneratedFormulaItem> Correct(IMeasurement measurement, string selectedPriceBandUnit);

        void AddSelectedFormula(IGeneratedFormulaItem generatedFormulaItem);
    }
}
