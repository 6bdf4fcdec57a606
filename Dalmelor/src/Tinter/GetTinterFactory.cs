/*
 * Parameterless signature that returns a TinterFactory instance.
 */
namespace Dalmelor.Tinter
{
    public delegate TinterFactory GetTinterFactory();
}
