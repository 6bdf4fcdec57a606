namespace Dalmelor
{
/// <summary>
/// Options for how formulas are searched for and formulated.
/// </summary>
public enum EFormulaSearchOptions
    {
    /// <summary>
    /// This is read through ISettingsWrapper.FormulaSearchOption, and members are numbered by
    /// declaration order.
    /// </summary>
    SearchOnly,
    FormulaOnly,
    SearchUsingFormulaWhenFails,
    SearchAlwaysFormulate
    }
}
