/*
 * Factory signature that builds an ICategories from an ILookupColorModelHelper instance.
 */
using Dalmelor.LookupColor;
namespace Dalmelor.PaletteSearch
{
    public delegate ICategories CategoriesDelegate(ILookupColorModelHelper formulaBookModelHelper);
}
