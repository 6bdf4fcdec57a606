/*
 * Contract exposing a single read-write current category index as an int.
 */
namespace Dalmelor.PaletteSearch
{
    public interface IOptions
    {
        int CurrentCategoryIndex { get; set; }
    }
}
