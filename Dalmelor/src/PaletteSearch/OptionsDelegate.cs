/*
 * Factory signature that builds an IOptions from an ILookupColorModelHelper instance.
 */
using Dalmelor.LookupColor;
namespace Dalmelor.PaletteSearch
{
    public delegate IOptions OptionsDelegate(ILookupColorModelHelper formulaBookModelHelper);
}
