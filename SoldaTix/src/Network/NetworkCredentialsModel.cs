/*
 * Supplies the user-facing details for proxy authentication and stores credentials on the
 * process-wide default proxy. The proposed user name comes from the default proxy's
 * NetworkCredential, falling back to the bare Windows account name when there is no such
 * credential or its name is empty. GetRealm extracts the realm from the Proxy-Authenticate header
 * by splitting on double quotes and, when the header is absent, logs every header at debug level.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Text;

using log4net;

namespace SoldaTix.Network
{
    public class NetworkCredentialsModel : INetworkCredentialsModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly bool IsLogDebugEnabled = Log.IsDebugEnabled;

        private readonly IWebProxyWrapper _webProxyWrapper;
        private const string RealmHeaderName = "Proxy-Authenticate";

        public NetworkCredentialsModel(IWebProxyWrapper webProxyWrapper)
        {
            _webProxyWrapper = webProxyWrapper;
        }

        public string WindowsIdentityUserName
        {
            get
            {
                return GetWindowsIdentityUserName(WindowsIdentity.GetCurrent().Name);
            }
        }

        public string GetWindowsIdentityUserName(string windowsIdentityName)
        {
            string[] usernameDomain = windowsIdentityName.Split('\\');
            if (usernameDomain.Length > 1)
            {
                return usernameDomain[1];
            }
            return usernameDomain[0];
        }

        public string DefaultProxyCredentialsUserName
        {
            get
            {
                // The as-cast yields null for any ICredentials that is not a NetworkCredential,
                // which then also falls back to the Windows name.
                NetworkCredential networkCredential = _webProxyWrapper.DefaultWebProxyCredentials as NetworkCredential;
                if (networkCredential == null)
                {
                    return WindowsIdentityUserName;
                }
                string username = networkCredential.UserName;
                if (string.IsNullOrEmpty(username))
                {
                    return WindowsIdentityUserName;
                }
                return username;
            }
        }

        public void SetDefaultWebProxyCredentials(string userName, string password)
        {
            // Replaces the credentials on whatever proxy is the default now; SetDefaultWebProxy
            // with its flag set carries them onto a replacement proxy.
            NetworkCredential networkCredential = new NetworkCredential(userName, password);
            _webProxyWrapper.DefaultWebProxyCredentials = networkCredential;
        }

        public string GetRealm(WebHeaderCollection headers)
        {
            // The check compares the returned key names exactly against the constant.
            if (!headers.AllKeys.Contains(RealmHeaderName))
            {
                LogHeaders(headers);
                return null;
            }
            
            // Example: Basic realm="Proxy" splits into "Basic realm=", "Proxy" and "", three
            // parts, so "Proxy" is returned; no quotes or more than one quoted value give another
            // count and null.
            string[] split = headers[RealmHeaderName].Split('\"');
            if (split.Length != 3)
            {
                return null;
            }
            return split[1];
        }
        
        private static void LogHeaders(NameValueCollection headers)
        {
            // The whole multi-line message is built only when debug logging is on, so the loop
            // costs nothing otherwise.
            if (IsLogDebugEnabled)
            {
                StringBuilder message = new StringBuilder();
                message.AppendFormat("Header [{0}] was not found, but the following keys/values were:{1}", RealmHeaderName, Environment.NewLine);
                for (int i = 0; i < headers.Count; i++)
                {
                    message.AppendFormat("{0}: {1}", headers.AllKeys[i], headers[i]);
                    // Separates entries with a newline but adds none after the last one.
                    if (i < headers.Count - 1)
                    {
                        message.Append(Environment.NewLine);
                    }
                }
                Log.Debug(message.ToString());                
            }
        }
    }
}
