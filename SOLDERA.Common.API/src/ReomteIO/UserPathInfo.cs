/*
 * Connects to a network path with optional credentials through the business service before file or
 * directory work. ConnectDirectory uses TrySharedFolder and ConnectFile uses TrySharedPath, and
 * both share one Connect routine. That routine treats a non-empty returned string as a failure
 * message. Such a failure is ignored when the Exists callback reports that the path does not
 * exist, and thrown otherwise.
 */
using System;
using System.Linq;
using SOLDERALog;
using System.IO;

namespace SOLDERA.Common.API.ReomteIO
{
    public class UserPathInfo
    {
        private Func<IBDNALog> log;
        private String pathAssignName;

        public String PathAssignedName { get { return pathAssignName; } }

        private UserNetAccess netAccess;

        private IBussinessService bussinessService;

        private Func<bool> getExists;

        public UserPathInfo(string netPath, UserNetAccess netAccess, IBussinessService bussinessService, Func<bool> getExists, Func<IBDNALog> log)
        {
            // log is invoked once here. The "[ReomteIO] " wrapper is captured so that each log()
            // call returns the same instance.
            var _log = new APILog(log()) { PrintLogName = "[ReomteIO] " };
            this.log = () => _log;
            this.pathAssignName = netPath;
            this.netAccess = netAccess;
            this.bussinessService = bussinessService;
            this.getExists = getExists;            
        }

        public void ConnectDirectory()
        {
            Connect(bussinessService.TrySharedFolder);
        }

        public void ConnectFile()
        {
            Connect(bussinessService.TrySharedPath);
        }
        /// <summary>
        /// With no credentials the service is never called and nothing happens. Exceptions from the
        /// service are logged as warnings and swallowed, which leaves the message null, so the
        /// caller goes on with local access. Only a non-empty returned string can lead to a throw.
        /// </summary>
        private void Connect(Func<string, string, string, string> connect)
        {
            String trySharedMessage = null;
            if (netAccess != null)
            {
                try
                {
                    // The path is made absolute first, so a relative path resolves against the
                    // current working directory.
                    trySharedMessage = connect(Path.GetFullPath(pathAssignName), netAccess.NetUserName, netAccess.NetPassword);
                }
                catch (Exception e)
                {
                    log().Warn("network access of the directory is not exists, will use the local access.", e);
                }
            }

            if (!String.IsNullOrEmpty(trySharedMessage))
            {
                log().Debug("the path is not accessible:\r\n" + pathAssignName + "\r\n--->" + trySharedMessage);
                if (!this.Exists)
                {
                    //in case of the path is not exists, trySharedMessage will be an "Implementation limit, net use exists"
                    log().Debug("the message from TrySharedPath will be an error when path not exists, it should not an error but should check the Exists property instead.");
                    return;
                }
                // The outer exception carries the service's message, and the inner one carries the
                // path.
                throw new Exception(trySharedMessage, new Exception("the path is not accessible:\r\n" + pathAssignName));
            }
        }

        public bool Exists
        {
            get
            {
                return getExists();
            }
        }
    }
}
