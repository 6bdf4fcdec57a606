/*
 * Navigation-initialized search that raises ColorCollectionItemSelected with the chosen color
 * item.
 */
using System;
using SoldaTix;
using Dalmelor.Navigation;

namespace Dalmelor.ColorHarmony
{
public interface ISearchColorHarmonyColor : INavigationModeInitializer
    {
    event Action<IColorCollectionItem> ColorCollectionItemSelected;
    }
}
