/*
 * Parameterless factory signature that returns a tinter selection view.
 */
namespace Dalmelor.Tinter.TinterSelection
{
    public delegate ITinterSelectionView CreateViewDelegate();
}
