/*
 * Finds the proxy for one URL by letting WinHTTP run a PAC script. A WinHTTP session is opened and
 * the script location goes into the auto-proxy options. The proxy string WinHTTP returns is copied
 * out, its native buffers are freed and its first entry is kept. Each failure is logged and gives
 * null.
 */
using System;
using System.Runtime.InteropServices;
using SOLDERALog;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Proxy lookup through a proxy auto-config (PAC) script, done by Windows' WinHTTP.
    /// </summary>
    public static class Proxy
    {
        private const int WINHTTP_ACCESS_TYPE_NO_PROXY = 1;
        private const int WINHTTP_AUTOPROXY_CONFIG_URL = 2;

        /// <summary>
        /// Field order and types follow the native WinHTTP structure, which is passed by reference
        /// and must keep this sequential layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINHTTP_AUTOPROXY_OPTIONS
        {
            public int dwFlags;
            public int dwAutoDetectFlags;
            public string lpszAutoConfigUrl;
            public IntPtr lpvReserved;
            public int dwReserved;
            public bool fAutoLogonIfChallenged;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINHTTP_PROXY_INFO
        {
            public int dwAccessType;
            /// <summary>
            /// These are kept as pointers, not strings, because WinHTTP allocates them and the
            /// caller must free them with GlobalFree after copying.
            /// </summary>
            public IntPtr lpszProxy;
            public IntPtr lpszProxyBypass;
        }

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr WinHttpOpen(string userAgent, int accessType, string proxyName, string proxyBypass, int flags);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WinHttpGetProxyForUrl(IntPtr session, string url, ref WINHTTP_AUTOPROXY_OPTIONS options, out WINHTTP_PROXY_INFO proxyInfo);

        [DllImport("winhttp.dll")]
        private static extern bool WinHttpCloseHandle(IntPtr handle);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalFree(IntPtr memory);

        /// <summary>
        /// The proxy the PAC script at pacUrl (a URL or file path) names for url, for example
        /// "proxy1:8080"; null when the script gives none (DIRECT) or cannot be run.
        /// </summary>
        public static string GetProxyForUrlUsingPac(string url, string pacUrl)
        {
            IntPtr session = IntPtr.Zero;
            try
            {
                // The session itself uses no proxy, so fetching the PAC script goes direct.
                session = WinHttpOpen("torsatra", WINHTTP_ACCESS_TYPE_NO_PROXY, null, null, 0);
                WINHTTP_AUTOPROXY_OPTIONS options = new WINHTTP_AUTOPROXY_OPTIONS
                {
                    dwFlags = WINHTTP_AUTOPROXY_CONFIG_URL,
                    lpszAutoConfigUrl = Uri.IsWellFormedUriString(pacUrl, UriKind.Absolute) ? pacUrl : new Uri(pacUrl).AbsoluteUri,
                    fAutoLogonIfChallenged = true
                };
                WINHTTP_PROXY_INFO info;
                if (!WinHttpGetProxyForUrl(session, url, ref options, out info))
                {
                    // GetLastWin32Error gives the WinHTTP error here because the import sets
                    // SetLastError.
                    SOLDERALogger.DEFAULT.WarnFormat("PAC lookup for [{0}] failed, error {1}.", url, Marshal.GetLastWin32Error());
                    return null;
                }
                string proxy = info.lpszProxy == IntPtr.Zero ? null : Marshal.PtrToStringUni(info.lpszProxy);
                if (info.lpszProxy != IntPtr.Zero) GlobalFree(info.lpszProxy);
                if (info.lpszProxyBypass != IntPtr.Zero) GlobalFree(info.lpszProxyBypass);
                // WinHTTP may return a list and only its first entry is used, so "proxy1:8080;
                // proxy2:8080" gives "proxy1:8080".
                return string.IsNullOrEmpty(proxy) ? null : proxy.Split(';')[0].Trim();
            }
            catch (Exception ex)
            {
                // This catch is also reached where winhttp.dll cannot be loaded, as off Windows.
                SOLDERALogger.DEFAULT.Warn("PAC lookup needs WinHTTP.", ex);
                return null;
            }
            finally
            {
                if (session != IntPtr.Zero) WinHttpCloseHandle(session);
            }
        }
    }
}
