/*
 * Contract giving a tinter executable path and a software process name as strings.
 */
namespace Dalmelor.Tinter
{
    public interface ITinterSoftwareInfo
    {
        string TinterExecutablePath { get; }

        string SoftwareProcessName { get; }
    }
}
