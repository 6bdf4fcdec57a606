/*
 * Contract with one call, SelectTinter, returning the chosen tinter as an int.
 */
namespace Dalmelor.Tinter.TinterSelection
{
    public interface ITinterSelection
    {
        int SelectTinter();
    }
}
