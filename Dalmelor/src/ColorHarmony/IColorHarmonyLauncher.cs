/*
 * Starts color harmony using a given color collection item as its source.
 */
using SoldaTix;

namespace Dalmelor.ColorHarmony
{
public interface IColorHarmonyLauncher
    {
    void LaunchColorHarmony(IColorCollectionItem colorCollectionItem);
    }
}
