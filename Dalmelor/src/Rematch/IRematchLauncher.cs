/*
 * Starts a rematch given reflectances, a swatch Color and a selected formula item.
 */
using System.Drawing;
using SoldaTix;

namespace Dalmelor.Rematch
{
    public interface IRematchLauncher
    {
        void LaunchRematch(ReflectanceSet reflsToRematch, Color colorSwatch, IFormulaColorItem selectedFormulaColorItem);
    }
}
