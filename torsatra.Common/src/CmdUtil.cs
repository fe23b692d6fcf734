/*
 * Runs the SQLPlus executable and other programs as hidden child processes and reports their exit
 * codes. ExecuteSQLPlus builds a connection string with GetSqlPlusConnectString and finds the
 * install directory in the registry through WMI. It then hands the assembled command line to
 * ExecuteCmd.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Management;
using SOLDERALog;
using System.Diagnostics;
using System.Security.Permissions;
using torsatra.Common.Helper;
namespace torsatra.Common.Util
{
    public class CmdUtil
    {
        private StringBuilder m_error = new StringBuilder();
        private StringBuilder m_output = new StringBuilder();
        public CmdUtil() { }

        public string ErrorMessage { get { return m_error.ToString(); } }
        public string OutputMessage { get { return m_output.ToString(); } }

        /// <summary>
        /// Wraps the password in double quotes until each side has three, and wraps the user in
        /// one. For example, abc, "abc" and ""abc"" all become """abc""". A password that already
        /// starts with three quotes is left unchanged, and so is a user that already starts with
        /// one.
        /// </summary>
        public static string  GetSqlPlusConnectString(string user, string password, string host, string port, string connect_Data)
        {
            if (!password.StartsWith("\"\"\""))
            {
                if (password.StartsWith("\"\""))
                {
                    password = "\"" + password + "\"";
                }
                else if (password.StartsWith("\""))
                {
                    password = "\"\"" + password + "\"\"";
                }
                else
                {
                    password = "\"\"\"" + password + "\"\"\"";
                }
            }
            if (!user.StartsWith("\""))
            {
                user = string.Format("\"{0}\"", user);
            }
            // connect_Data is placed unchanged inside CONNECT_DATA=(...). The whole descriptor is
            // wrapped in single quotes after user/password@.
            string cmd = string.Format("{0}/{1}@'(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={2})(PORT={3}))(CONNECT_DATA=({4})))'", user, password, host, port, connect_Data);
            return cmd;
        }

        public int ExecuteSQLPlus(string user, string password, string host, string port, string connect_Data, string sql_script)
        {
            string connectStr = GetSqlPlusConnectString(user, password, host, port, connect_Data);
            // The script path gets an @ prefix and is wrapped in double quotes, so a path with
            // spaces stays one argument.
            string cmd = $"{connectStr} @\"{sql_script}\"";
            string oracle_home = "";
            try
            {
                ManagementScope scope = WMIHelper.Connect(null, null, "localhost", true);
                oracle_home = WMIHelper.GetValue(scope, WMIHelper.BaseKey.HKEY_LOCAL_MACHINE, "SOFTWARE\\ORACLE\\KEY_BDNAODAC", "ORACLE_HOME", WMIHelper.ValueType.STRING);

                SOLDERALogger.DEFAULT.Info("Oracle_home:" + oracle_home);
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Warn("Read register error:", ex);
                oracle_home = "";
            }
            // An empty first registry value, or a failed read, falls back to a second registry
            // value. If both fail, oracle_home stays empty.
            if (string.IsNullOrWhiteSpace(oracle_home))
            {
                try
                {
                    ManagementScope scope = WMIHelper.Connect(null, null, "localhost", true);
                    oracle_home = WMIHelper.GetValue(scope, WMIHelper.BaseKey.HKEY_LOCAL_MACHINE, "SOFTWARE\\ORACLE\\ODP.NET\\4.121.1.0", "DllPath", WMIHelper.ValueType.STRING);
                    SOLDERALogger.SETUP.InfoFormat("Oracle home:{0}", oracle_home);
                }
                catch (Exception ex)
                {
                    SOLDERALogger.SETUP.Warn("Read register error:", ex);
                }
            }
            // oracle_home is joined to SQLPlus by plain concatenation, so it must end with a path
            // separator. When it is empty, the bare name SQLPlus is started. Standard output is
            // redirected and read, then discarded.
            return ExecuteCmd(oracle_home+"SQLPlus", cmd, true, false, false);

        }

        [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
        public static int ExecuteCmd(string fileName, string paras, bool standardOutput, bool standardInput, bool StandardError)
        {
            int sysValue;
            using (Process process = new Process())
            {
                var startInfo = new ProcessStartInfo();
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.Arguments = paras;
                startInfo.FileName = fileName;
                startInfo.RedirectStandardOutput = standardOutput;
                startInfo.RedirectStandardInput = standardInput;
                startInfo.RedirectStandardError = StandardError;
                process.StartInfo = startInfo;
                process.Start();
                if (standardOutput)
                {
                    string outputStr = process.StandardOutput.ReadToEnd();
                }
                if (StandardError)
                {
                    string errorStr = process.StandardError.ReadToEnd();
                    if (!String.IsNullOrEmpty(errorStr))
                    {
                        throw new Exception(errorStr);
                    }
                }
                process.WaitForExit();
                sysValue = process.ExitCode;
            }
            return sysValue;
        }
        /// <summary>
        /// Encode the path
        /// If the path contains containing spaces, enclose the path in double signs. C:\Program Files\Test.exe
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string EncodePath(string path)
        {
            // Always wraps the path in double quotes, whether or not it has spaces or is already
            // quoted, so C:\Program Files\Test.exe becomes "C:\Program Files\Test.exe".
            return "\"" + path + "\"";
        }
        private string GetTimestamp()
        {
            return DateTime.Now.ToString("yyMMddHHmm");
        }
    }

}
