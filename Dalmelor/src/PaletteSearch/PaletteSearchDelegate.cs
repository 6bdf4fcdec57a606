/*
 * Factory signature building an IPaletteSearch from a DAO factory, a linker, two color math
 * libraries (ColorLib and IColorMath), a settings wrapper and a palette search helper.
 */
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;

namespace Dalmelor.PaletteSearch
{
    public delegate IPaletteSearch PaletteSearchDelegate(GalsaRio.IDaoFactory daoFactory, SoldaTix.Linking.ILinker linker,
                                        ColorLib colorLib, IColorMath colorLib16,
                                        ISettingsWrapper settingsWrapper,
                                        IPaletteSearchHelper paletteSearchHelper);
}
