/*
 * Holds connection settings in static properties and derives SQL Server login and server details
 * from two stored strings by locating '=', '\' and ';' characters in them. ConnectionCredentials
 * supplies the user name and password, and ConnectionString supplies the host and instance, which
 * ConnectionServerInstanceName joins with a backslash. Each derived property reparses the stored
 * strings on every read, so a new value set through a setter takes effect at once. Each derived
 * property falls back to a fixed default when its source string is empty or lacks the expected
 * markers.
 */
using System;
using SoldaTix;

namespace GalsaRio
{
    public static class SettingsHelper
    {
        public static string SqlConnectionTimeout { get; set; }
        public static string SqlMaxRows { get; set; }
        /// <summary>
        /// Expected in the form "User ID=bob;Password=pw": the user name follows the first '=' and
        /// the password follows the last '='. The value is concatenated into connection strings as
        /// is.
        /// </summary>
        public static string ConnectionCredentials { get; set; }        
        public static string ConnectionString { get; set; }
        public static bool EncryptCustomerConnection { get; set; }
        public static bool CustomerFilesPooling { get; set; }

        public static string ConnectionUserName
        {
            get
            {
                // default user sa
                var userName = "sa";
                if (!string.IsNullOrEmpty(ConnectionCredentials))
                {
                    var userStartIndex = ConnectionCredentials.IndexOf("=", StringComparison.Ordinal);
                    var userEndIndex = ConnectionCredentials.LastIndexOf(";", StringComparison.Ordinal);
                    // For "User ID=bob;Password=pw" the first '=' is at 7 and the last ';' at 11,
                    // giving "bob". The last ';' in the credentials must therefore be the one that
                    // ends the user name.
                    if (userStartIndex > 0 && userEndIndex > userStartIndex)
                        userName = ConnectionCredentials.Substring(startIndex: userStartIndex + 1, length: userEndIndex - userStartIndex - 1);
                }
                return userName;
            }
        }

        public static string ConnectionPassword
        {
            get
            {
                var password = "YOUR_PASSWORD";
                if (!string.IsNullOrEmpty(ConnectionCredentials))
                {
                    // Everything after the last '=' is taken, so the example above yields "pw".
                    // The password itself must not contain '='.
                    var passwordStartIndex = ConnectionCredentials.LastIndexOf("=", StringComparison.Ordinal);
                    if (passwordStartIndex > 0)
                        password = ConnectionCredentials.Substring(startIndex: passwordStartIndex + 1);
                }
                return password;
            }
        }

        public static string ConnectionHostServerName
        {
            get
            {
                // default hostServerName is "localhost"
                var hostServerName = "localhost";
                if (!string.IsNullOrEmpty(ConnectionString))
                {
                    // For "Data Source=srv\inst;..." the first '=' is at 11 and the first
                    // backslash at 15, giving "srv". Without a backslash after the '=', the
                    // default host is kept.
                    var hostStartIndex = ConnectionString.IndexOf("=", StringComparison.Ordinal);
                    var hostEndIndex = ConnectionString.IndexOf("\\", StringComparison.Ordinal);
                    if (hostStartIndex > 0 & hostEndIndex > hostStartIndex)
                        hostServerName = ConnectionString.Substring(startIndex: hostStartIndex + 1, length: hostEndIndex - hostStartIndex - 1);
                }
                return hostServerName;
            }
        }

        public static string ConnectionInstanceName
        {
            get
            {
                // default instanceName is "melbeza"
                var instanceName = "melbeza";
                if (!string.IsNullOrEmpty(ConnectionString))
                {
                    // This reads from the first backslash to the first ';', so the same example
                    // yields "inst". If the ';' does not come after the backslash, the default
                    // instance is kept.
                    var instanceStartIndex = ConnectionString.IndexOf("\\", StringComparison.Ordinal);
                    var instanceEndIndex = ConnectionString.IndexOf(";", StringComparison.Ordinal);
                    if (instanceStartIndex > 0 & instanceEndIndex > instanceStartIndex)
                        instanceName = ConnectionString.Substring(startIndex: instanceStartIndex + 1, length: instanceEndIndex - instanceStartIndex - 1);
                }
                return instanceName;
            }
        }

        public static string ConnectionServerInstanceName
        {
            get
            {
                // With nothing configured, this gives "localhost\melbeza".
                return ConnectionHostServerName + ("\\") + ConnectionInstanceName;
            }
        }

        public static string CustomerFilesConnectionStringWithCredentials
        {
            get
            {
                // When encryption is set, the credentials are left out. Otherwise they are
                // appended with no separator, so ConnectionString needs to end with ';' for the
                // result to parse.
                if (EncryptCustomerConnection)
                    return ConnectionString;

                return ConnectionString + ConnectionCredentials;

            }

        }

    }
}
