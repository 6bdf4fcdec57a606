/*
 * Lists resin units across mass and volume measures, from grams to milliliters.
 */
namespace SoldaTix.Paint
{
    public enum EResinUnit
    {
        Grams,

        Kilograms,

        Oz,

        Lbs,

        Tons,

        Liter,

        ImperialGallons,

        Gallons,

        Quarts,

        FlOz,

        Pints,

        Milliliters
    }
}
