/*
 * Parameterless void delegate type used by the ViewClose event of the tinter selection view model.
 */
namespace Dalmelor.Tinter.TinterSelection
{
    public delegate void NoArgs();
}
