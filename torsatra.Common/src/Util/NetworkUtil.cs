using System;
using SOLDERALog;

namespace torsatra.Common.Util
{
    public static class NetworkUtil
    {
        /// <summary>
        /// The server name of a network path: \\server\share\folder gives "server".
        /// </summary>
        public static string GetHostFromNetpath(string netPath)
        {
            return netPath.Replace('/', '\\').TrimStart('\\').Split('\\')[0];
        }

        /// <summary>
        /// Opens a connection to the server's IPC$ share with "net use", so later file access
        /// to its shares uses the given credentials. error holds the command's error text. Where
        /// there is no "net use" (not Windows) nothing is connected and the call succeeds.
        /// </summary>
        public static bool NetUseConnect(string host, string userName, string password, out string error)
        {
            error = "";
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                SOLDERALogger.DEFAULT.InfoFormat("No net use on this platform, [{0}] is not connected.", host);
                return true;
            }
            string output = "", input = "";
            string arguments = string.Format("use \\\\{0}\\IPC$ \"{1}\" /user:\"{2}\"", host, password, userName);
            return CommandUtil.ExecuteCmd("net", arguments, ref output, ref input, ref error, true, false, true, userName, password) == 0;
        }
    }
}
