/*
 * Makes the process-wide default web proxy follow the user's auto-config script for one
 * destination, and is called by NetworkConnVerifier before each request. When no script is
 * configured, or the lookup or parsing fails, it logs and leaves the default proxy unchanged.
 * Otherwise it splits the returned proxy list and switches the default proxy to the first entry,
 * unless the current proxy for that destination already matches an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using log4net;

namespace SoldaTix.Network
{
    public class ProxyServerModel : IProxyServerModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly bool IsLogErrorEnabled = Log.IsErrorEnabled;
        private static readonly bool IsLogInfoEnabled = Log.IsInfoEnabled;
        private static readonly bool IsLogDebugEnabled = Log.IsDebugEnabled;

        private readonly IProxyPacParser _proxyPacParser;
        private readonly IWebProxyWrapper _webProxyWrapper;

        public ProxyServerModel(IProxyPacParser proxyPacParser, IWebProxyWrapper webProxyWrapper)
        {
            _proxyPacParser = proxyPacParser;
            _webProxyWrapper = webProxyWrapper;
        }

        public void CheckProxyConfigurationForUrl(string destinationUrl)
        {
            string pacUri;
            if (!_proxyPacParser.ShouldUseProxyPacFile(out pacUri))
            {
                if (IsLogInfoEnabled)
                {
                    Log.InfoFormat("No proxy pac file found to use, or is not necessary to reach [{0}].", destinationUrl);
                }
                return;
            }

            // Null means the failure was already logged and the default proxy must stay as it is.
            List<string> configuredProxyServerList = GetProxyServerListFromPacFile(destinationUrl, pacUri);
            if (configuredProxyServerList == null)
            {
                return;
            }

            SetDefaultWebProxyFromServerList(destinationUrl, configuredProxyServerList);
        }

        private List<string> GetProxyServerListFromPacFile(string destinationUrl, string pacUri)
        {
            string configuredProxyServerUris = _proxyPacParser.GetProxyListForUrlUsingPac(destinationUrl, pacUri);
            if (configuredProxyServerUris == null)
            {
                if (IsLogErrorEnabled)
                {
                    Log.ErrorFormat("Unable to set default web proxy because could not determine proxy address for [{0}] using pac file [{1}].", destinationUrl, pacUri);
                }
                return null;
            }

            List<string> configuredProxyServerList = GetConfiguredProxyServerList(configuredProxyServerUris);
            // An empty list, for example from a string of only separators, is treated as a parse
            // failure.
            if (configuredProxyServerList.Count == 0)
            {
                if (IsLogErrorEnabled)
                {
                    Log.ErrorFormat("Unable to parse proxy pac list [{0}] from file [{1}].", configuredProxyServerUris, pacUri);
                }
                return null;
            }
            return configuredProxyServerList;
        }

        private static List<string> GetConfiguredProxyServerList(string configuredProxyServerUris)
        {
            // Example: "p1:8080; p2:8080" becomes ["p1:8080", "p2:8080"]; empty pieces between
            // separators are dropped.
            return configuredProxyServerUris.Split(new[] { ';', ' ', '\t'}, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private void SetDefaultWebProxyFromServerList(string destinationUrl, List<string> configuredProxyServerList)
        {
            Uri currentWebProxyUri = _webProxyWrapper.GetProxy(destinationUrl);
            string currentWebProxyAuthority = currentWebProxyUri == null ? null : currentWebProxyUri.Authority;
            // A null authority is not equal to any list entry, so a missing current proxy always
            // leads to a replacement.
            if (!configuredProxyServerList.Contains(currentWebProxyAuthority))
            {
                // Only the first entry is used as the new proxy.
                string newProxyServerUri = configuredProxyServerList[0];
                if (IsLogInfoEnabled)
                {
                    Log.InfoFormat("Setting default web proxy to [{0}] (instead of the current [{1}]).", newProxyServerUri, currentWebProxyAuthority);
                }
                // Passing true copies the current default proxy's credentials onto the new proxy,
                // so credentials entered earlier survive the switch.
                _webProxyWrapper.SetDefaultWebProxy(newProxyServerUri, true);
            }
            else if (IsLogDebugEnabled)
            {
                Log.DebugFormat("Default web proxy is already set correctly to [{0}].", currentWebProxyAuthority);
            }
        }
    }
}
