namespace Dalmelor
{
/// <summary>
/// This enum descibes how the view formats the components of a formula.
/// </summary>
public enum EFormulaViewFormat
    {
    /// <summary>
    /// Columns for each set of information for a pigment in the formula.
    /// </summary>
    Columns,
    /// <summary>
    /// One long string for the full formula.
    /// </summary>
    Strings
    }
}
