/*
 * Enumerates six sort keys, from Name through ProductLineDeltaE, with underlying values zero to
 * five.
 */
namespace Dalmelor.Sorting
{
    public enum ESortOption
    {
        Name,
        Number,
        ColorCollection,
        ProductLine,
        DeltaE,
        ProductLineDeltaE
    }
}
