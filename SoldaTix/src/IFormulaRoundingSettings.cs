/*
 * Holds one read-write flag that turns formula rounding on or off.
 */
namespace SoldaTix
{
    public interface IFormulaRoundingSettings
    {
        bool FormulaRounding { get; set; }
    }
}
