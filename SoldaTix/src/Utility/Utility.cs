using System;
using System.Linq;

namespace SoldaTix.Utility
{
    public static class Utility
    {
        /// <summary>
        /// The folder the running program was started from.
        /// </summary>
        public static string AppPath => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// True for the part numbers of sphere (specular included) paint databases, CFH...
        /// </summary>
        public static bool IsSphereDatabase(string partNumber)
        {
            return partNumber.StartsWithIgnoreCase("CFH");
        }

        /// <summary>
        /// True when the SQL server name (optionally with \instance or ,port) names this machine.
        /// </summary>
        public static bool IsLocalHost(string serverName)
        {
            string host = serverName.Split('\\', ',').First().Trim();
            return host == "." || host == "127.0.0.1" || host.EqualsIgnoreCase("(local)") ||
                   host.EqualsIgnoreCase(WombatConstants.LocalHostString) || host.EqualsIgnoreCase(Environment.MachineName);
        }
    }
}
