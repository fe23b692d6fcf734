/*
 * Wraps a DirectoryInfo so that, when built with network details, each operation first connects to
 * the shared folder through UserPathInfo. The connect and the operation share one try block, so a
 * failure in either is rethrown as a FrontException naming the full path. The credentialed
 * constructor also connects once right away. It gives UserPathInfo a callback on the live Exists
 * value, so a failed share connection to a directory that does not exist can be ignored there.
 */
using System;
using System.IO;
namespace SOLDERA.Common.API.ReomteIO
{
    public class UserDirectoryInfo
    {
        private DirectoryInfo remote;
        private UserPathInfo pathInfo;

        /// <summary>
        /// The chained constructor runs first, so remote is set before Connect can invoke the
        /// Exists callback.
        /// </summary>
        public UserDirectoryInfo(String netPath, UserNetAccess netAccess, IBussinessService bussinessService, Func<SOLDERALog.IBDNALog> log)
            : this(netPath)
        {
            // The lambda reads remote.Exists at each call, so UserPathInfo sees the current state
            // rather than a snapshot.
            pathInfo = new UserPathInfo(netPath, netAccess, bussinessService, () => this.Exists == true, log);
            // Unlike the operations below, a failure here is not wrapped in FrontException and
            // reaches the caller as thrown.
            Connect();
        }

        private void Connect()
        {
            if (pathInfo != null)
                pathInfo.ConnectDirectory();
        }

        /// <summary>
        /// With this constructor alone pathInfo stays null, so PathAssignedName throws a
        /// NullReferenceException and Connect does nothing.
        /// </summary>
        public UserDirectoryInfo(string directoryName)
        {
            remote = new DirectoryInfo(directoryName);

        }

        public string PathAssignedName
        {
            get { return pathInfo.PathAssignedName; }

        }
        public String Name
        {
            get { return remote.Name; }

        }
        public String FullName
        {
            get { return remote.FullName; }

        }

        public bool Exists
        {
            get { return remote.Exists; }
        }
        /// <summary>
        /// A non-recursive delete of a non-empty directory fails in DirectoryInfo.Delete, and that
        /// failure is also reported as an inaccessible path.
        /// </summary>
        public void Delete()
        {
            try
            {
                Connect();
                remote.Delete();
            }
            catch (Exception e)
            {
                throw new FrontException("the path is not accessible:\r\n" + FullName, e);
            }
        }

        public void Delete(Boolean recursive)
        {
            try
            {
                Connect();
                remote.Delete(recursive);
            }
            catch (Exception e)
            {
                throw new FrontException("the path is not accessible:\r\n" + FullName, e);
            }
        }

        public FileInfo[] GetFiles()
        {
            try
            {
                Connect();
                return remote.GetFiles();
            }
            catch (Exception e)
            {
                throw new FrontException("the path is not accessible:\r\n" + FullName, e);
            }
        }

        /// <summary>
        /// searchPattern is passed to DirectoryInfo.GetFiles unchanged, with that method's wildcard
        /// rules.
        /// </summary>
        public FileInfo[] GetFiles(String searchPattern)
        {
            try
            {
                Connect();
                return remote.GetFiles(searchPattern);
            }
            catch (Exception e)
            {
                throw new FrontException("the path is not accessible:\r\n" + FullName, e);
            }
        }
    }
}
