/*
 * Callback signature that passes along the changed formula color item.
 */
using SoldaTix;

namespace Dalmelor.CustomerFiles
{
public delegate void FormulaChangedHandler(IFormulaColorItem formulaColorItem);
}
