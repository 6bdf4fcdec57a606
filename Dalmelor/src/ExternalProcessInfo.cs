namespace Dalmelor
{
    /// <summary>
    /// An external program as configured for one of the custom buttons: the executable's path and
    /// the process name it runs under.
    /// </summary>
    public class ExternalProcessInfo : IExternalProcessInfo
    {
        public ExternalProcessInfo(string externalProcessPath, string externalProcessName)
        {
            ExternalProcessPath = externalProcessPath;
            ExternalProcessName = externalProcessName;
        }

        public string ExternalProcessPath { get; private set; }
        public string ExternalProcessName { get; private set; }
    }
}
