using System;
using System.Management;

namespace torsatra.Common.WMI
{
    /// <summary>
    /// WMI connection settings for one host; the credentials are used only for a remote host,
    /// since WMI refuses them for the local one.
    /// </summary>
    public class WMIConnection : IDisposable
    {
        private string host;
        private ConnectionOptions options = new ConnectionOptions();
        private ManagementPath path;

        public WMIConnection(string host, string userName, string password, bool enablePrivileges)
        {
            this.host = string.IsNullOrEmpty(host) ? "localhost" : host;
            options.EnablePrivileges = enablePrivileges;
            options.Impersonation = ImpersonationLevel.Impersonate;
            if (!IsLocal(this.host) && !string.IsNullOrEmpty(userName))
            {
                options.Username = userName;
                options.Password = password;
            }
        }

        private static bool IsLocal(string host)
        {
            return host == "." || host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets the namespace to connect to, for example \root\cimv2.
        /// </summary>
        public ManagementPath CreateWMIPath(string wmiNamespace)
        {
            path = new ManagementPath(string.Format(@"\\{0}{1}", host, wmiNamespace));
            return path;
        }

        /// <summary>
        /// Connects to the namespace set by CreateWMIPath (\root\cimv2 when none was set).
        /// </summary>
        public ManagementScope CreateWMIScope()
        {
            ManagementScope scope = new ManagementScope(path ?? CreateWMIPath(@"\root\cimv2"), options);
            scope.Connect();
            return scope;
        }

        public void Dispose()
        {
            path = null;
        }
    }
}
