/*
 * Wraps a FileInfo so that, when built with network details, MoveTo and CopyTo first connect to
 * the shared path through UserPathInfo. The connect and the operation share one try block, so a
 * failure in either becomes a FrontException. The credentialed constructor connects once
 * immediately, and a failure there is not wrapped.
 */
using System;
using System.IO;
namespace SOLDERA.Common.API.ReomteIO
{
    public class UserFileInfo
    {
        private FileInfo remote;

        private UserPathInfo pathInfo;
        public UserFileInfo(String netPath, UserNetAccess netAccess, IBussinessService bussinessService, Func<SOLDERALog.IBDNALog> log)
            : this(netPath)
        {
            // The Exists callback reads remote live. Because the chained constructor has already
            // created remote, the callback works during the Connect call below.
            pathInfo = new UserPathInfo(netPath, netAccess, bussinessService, () => this.Exists == true, log);
            Connect();
        }

        private void Connect()
        {
            if (pathInfo != null)
                pathInfo.ConnectFile();
        }

        /// <summary>
        /// pathInfo stays null here, so MoveTo and CopyTo skip connecting and act on the local
        /// path directly.
        /// </summary>
        public UserFileInfo(string fileName)
        {
            remote = new FileInfo(fileName);

        }
        public String Name { get { return remote.Name; } }

        public String FullName { get { return remote.FullName; } }

        public String DirectoryName { get { return remote.DirectoryName; } }

        public bool Exists
        {
            get { return remote.Exists; }
        }

        public void MoveTo(String destFileName)
        {
            try
            {
                Connect();
                remote.MoveTo(destFileName);
            }
            catch (Exception e)
            {
                // The message lists both the source and the destination path, since either side
                // can be the one that failed.
                throw new FrontException("the path is not accessible:\r\n" + FullName + "\r\n" + destFileName, e);
            }
        }

        public void CopyTo(String destFileName)
        {
            try
            {
                Connect();
                // Uses the non-overwriting CopyTo, so an existing destination file fails and is
                // reported here as an inaccessible path.
                remote.CopyTo(destFileName);
            }
            catch (Exception e)
            {
                throw new FrontException("the path is not accessible:\r\n" + FullName + "\r\n" + destFileName, e);
            }
        }


    }
}
