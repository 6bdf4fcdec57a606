/*
 * Factory signature returning an IFormulaBookFormulation for a formula color item.
 */
using SoldaTix;
using EvreRo.Formulation;

namespace Dalmelor.Tinter
{
    public delegate IFormulaBookFormulation GetFormulaBookFormulationDelegate(IFormulaColorItem formulaColorItem);
}
