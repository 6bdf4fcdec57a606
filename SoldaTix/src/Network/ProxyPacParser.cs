/*
 * Reads the current user's Internet Explorer proxy settings through WinHTTP and, when an
 * auto-config script address is set, asks WinHTTP to evaluate that script for a destination.
 * ShouldUseProxyPacFile reports whether such an address exists and returns it;
 * GetProxyListForUrlUsingPac opens a WinHTTP session, asks for the proxy of one URL, closes the
 * session and returns the proxy string or null. The nested Win32Api class holds the P/Invoke
 * declarations and structs these calls need.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

using log4net;

namespace SoldaTix.Network
{
    public class ProxyPacParser : IProxyPacParser
    {
        /// <summary>
        /// The structs below must keep their field order and types, because sequential layout maps
        /// them field by field onto the native structures.
        /// </summary>
        private static class Win32Api
        {
            public const int WinhttpAccessTypeDefaultProxy = 0;
            public const int WinhttpAccessTypeNoProxy = 1;
            public const int WinhttpAccessTypeNamedProxy = 3;

            public const int WinhttpAutoproxyAutoDetect = 1;
            public const int WinhttpAutoproxyConfigUrl = 2;
            public const int WinhttpAutoproxyRunInprocess = 65536;
            public const int WinhttpAutoproxyRunOutprocessOnly = 131072;

            public const int WinhttpAutoDetectTypeDhcp = 1;
            public const int WinhttpAutoDetectTypeDnsA = 2;

            /// <summary>
            /// Unicode charset makes the string fields marshal as wide-character pointers, matching
            /// the wide-string WinHTTP functions.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct WINHTTP_AUTOPROXY_OPTIONS
            {
                [MarshalAs(UnmanagedType.U4)]
                public int dwFlags;
                [MarshalAs(UnmanagedType.U4)]
                public int dwAutoDetectFlags;
                public string lpszAutoConfigUrl;
                public IntPtr lpvReserved;
                [MarshalAs(UnmanagedType.U4)]
                public int dwReserved;
                /// <summary>
                /// A bool field marshals as a four-byte Win32 BOOL by default.
                /// </summary>
                public bool fAutoLoginIfChallenged;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct WINHTTP_CURRENT_USER_IE_PROXY_CONFIG
            {
                public bool fAutoDetect;
                public string lpszAutoConfigUrl;
                public string lpszProxy;
                public string lpszProxyBypass;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct WINHTTP_PROXY_INFO
            {
                [MarshalAs(UnmanagedType.U4)]
                public int dwAccessType;
                public string lpszProxy;
                public string lpszProxyBypass;
            }

            [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool WinHttpGetProxyForUrl(IntPtr hSession, string lpcwszUrl, ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions, ref WINHTTP_PROXY_INFO pProxyInfo);

            [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr WinHttpOpen(string pwszUserAgent, int dwAccessType, IntPtr pwszProxyName, IntPtr pwszProxyBypass, int dwFlags);

            [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool WinHttpCloseHandle(IntPtr hInternet);

            [DllImport("winhttp.dll", SetLastError = true)]
            public static extern bool WinHttpGetIEProxyConfigForCurrentUser(ref WINHTTP_CURRENT_USER_IE_PROXY_CONFIG pProxyConfig);

            [DllImport("kernel32.dll")]
            public static extern int GetLastError();
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly bool IsLogErrorEnabled = Log.IsErrorEnabled;

        /// <summary>
        /// pacUri is assigned in every case; a null or empty address yields false.
        /// </summary>
        public bool ShouldUseProxyPacFile(out string pacUri)
        {
            Win32Api.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG proxyConfig = GetIEProxySettings();
            pacUri = proxyConfig.lpszAutoConfigUrl;
            return !string.IsNullOrEmpty(pacUri);
        }

        private static Win32Api.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG GetIEProxySettings()
        {
            Win32Api.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG proxyConfig = new Win32Api.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG();
            // The return value is ignored; if the call fails, the struct keeps its default null
            // strings and ShouldUseProxyPacFile returns false.
            Win32Api.WinHttpGetIEProxyConfigForCurrentUser(ref proxyConfig);
            return proxyConfig;
        }

        /// <summary>
        ///  http://stackoverflow.com/questions/10080224/resolve-a-proxy-auto-configuration-pac-url-with-net-classes
        ///  https://msdn.microsoft.com/en-us/library/windows/desktop/aa383153(v=vs.85).aspx
        /// </summary>
        public string GetProxyListForUrlUsingPac(string destinationUrl, string pacUri)
        {
            try
            {
                IntPtr hInternet = Win32Api.WinHttpOpen("User", Win32Api.WinhttpAccessTypeDefaultProxy, IntPtr.Zero, IntPtr.Zero, 0);
                Win32Api.WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions = new Win32Api.WINHTTP_AUTOPROXY_OPTIONS();
                Win32Api.WINHTTP_PROXY_INFO pProxyInfo = new Win32Api.WINHTTP_PROXY_INFO();
                // Only WinhttpAutoproxyConfigUrl is set, so WinHTTP evaluates the script at the
                // given address.
                pAutoProxyOptions.dwFlags = Win32Api.WinhttpAutoproxyConfigUrl;
                pAutoProxyOptions.dwAutoDetectFlags = Win32Api.WinhttpAutoDetectTypeDhcp | Win32Api.WinhttpAutoDetectTypeDnsA;
                pAutoProxyOptions.lpszAutoConfigUrl = pacUri;

                bool result = Win32Api.WinHttpGetProxyForUrl(hInternet, destinationUrl, ref pAutoProxyOptions, ref pProxyInfo);
                // The session is closed before the result is examined; the proxy strings have
                // already been marshalled into the managed struct.
                Win32Api.WinHttpCloseHandle(hInternet);

                if (result)
                {
                    // The string can list several proxies separated by semicolons or whitespace,
                    // which ProxyServerModel splits; if it is null, that caller handles it like a
                    // lookup failure.
                    return pProxyInfo.lpszProxy;
                }

                if (IsLogErrorEnabled)
                {
                    Log.ErrorFormat("Got error code [{0}] getting proxy address for URL [{1}] using pac file {2}.", Win32Api.GetLastError(), destinationUrl, pacUri);
                }
            }
            catch (Exception e)
            {
                // Exceptions, such as a failure to load the native library, are logged and
                // swallowed, so callers see only a null result.
                if (IsLogErrorEnabled)
                {
                    Log.ErrorFormat("Got an error getting proxy address for URL [{0}] using pac file {1}{2}{3}", destinationUrl, pacUri, Environment.NewLine, e);
                }
            }
            return null;
        }
    }
}
