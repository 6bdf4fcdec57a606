/*
 * Factory signature producing an IDatabases from a ColorCollectionFactory and a linker.
 */
namespace Dalmelor.PaletteSearch
{
    public delegate IDatabases DatabasesDelegate(ColorCollectionFactory colorCollectionFactory,
                                                 SoldaTix.Linking.ILinker linker);
}
