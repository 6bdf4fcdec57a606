/*
 * Holds a tinter program's executable path and process name, set in the constructor and not
 * settable from outside the class.
 */
namespace Dalmelor.Tinter
{
    public class TinterSoftwareInfo : ITinterSoftwareInfo
    {
        public string TinterExecutablePath { get; private set; }
        public string SoftwareProcessName { get; private set; }

        public TinterSoftwareInfo(string executablePath, string processName)
        {
            TinterExecutablePath = executablePath;
            SoftwareProcessName = processName;
        }
    }
}
