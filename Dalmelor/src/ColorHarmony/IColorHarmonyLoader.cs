/*
 * Loads the source color for harmony from a collection item together with its LCh value.
 */
using ColorLibWrapper.ColorSpace;
using SoldaTix;

namespace Dalmelor.ColorHarmony
{
public interface IColorHarmonyLoader
    {
    void LoadSourceHarmonyColor(IColorCollectionItem colorCollectionItem, LCh colorLCh);
    }
}
