/*
 * Validates local and network paths for the caller and builds an outgoing web proxy from the
 * normalize-console configuration. TrySharedPath and TrySharedFolder decode the given password and
 * run CheckSharedPath, which first checks path syntax with CheckValidPath and then, for shared
 * paths with a user name, opens a connection through NetworkUtil.NetUseConnect. If both steps
 * pass, they check that the file or folder exists. All path checks report failure as a message
 * string, and an empty string means success. GetCustomProxy loads settings through GetProxyConfig
 * and prefers a PAC-script proxy over a fixed server proxy; it returns null for a direct
 * connection or when any step throws.
 */
using System;
using SOLDERA.Common.API;
using System.IO;
using SOLDERA.Common;
using SOLDERALog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Text.RegularExpressions;

using System.Configuration;
using System.Data.SqlClient;
using torsatra.Common.Util;
using static soldera.Extractor.Util.DBResAdapter;
namespace soldera.Extractor.RESTfulAPITask
{
    public class BussinessService : IBussinessService
    {
        /// <summary>
        /// obsoleted
        /// </summary>
        /// <returns></returns>
        public string GetDefaultWorkFolder()
        {
            return "";
        }

        /// <summary>
        /// DOBSOLETED
        /// </summary>
        /// <param name="processId"></param>
        /// <returns></returns>
        [Obsolete]
        public int GetInventoryIdByProcessId(int processId)
        {
            return 0;
        }

        /// <summary>
        /// DOBSOLETED
        /// </summary>
        /// <param name="processId"></param>
        /// <returns></returns>
        public int GetTaskIdByProcessId(int processId)
        {
            return 0;
        }

        public string GetResource(string resourceKey)
        {
            return SOLDERAPackageHelper.GetXMLResource(resourceKey);
        }

        /// <summary>
        /// Check if folder exists at server. 
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public bool IfExistsFolderAtServer(string folderPath)
        {
            return Directory.Exists(folderPath);
        }

        /// <summary>
        /// Check if file exists in Server
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool IfExistsFileAtServer(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// Check if file is telnet-able
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="userName"></param>
        /// <param name="userPwd"></param>
        /// <returns></returns>
        public string TrySharedPath(string filePath, string userName, string userPwd)
        {
            // The password arrives encoded and is decoded before the connection attempt. The
            // existence test runs only when the path check returned no message, so a syntax or
            // credential error is reported instead of "does not exist".
            string error = CheckSharedPath(filePath, userName, EncryptUtil.SafeRSADecode(userPwd));
            if (string.IsNullOrEmpty(error) && !this.IfExistsFileAtServer(filePath))
            {
                error = "Specified file does not exist.";
            }

            return error;
        }

        /// <summary>
        /// Check if folder is telnet-able
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="userName"></param>
        /// <param name="userPwd"></param>
        /// <returns></returns>
        public string TrySharedFolder(string folderPath, string userName, string userPwd)
        {
            // Same flow as TrySharedPath, but the final test is Directory.Exists, so a path naming
            // a file fails here.
            string error = CheckSharedPath(folderPath, userName, EncryptUtil.SafeRSADecode(userPwd));
            if (string.IsNullOrEmpty(error) && !this.IfExistsFolderAtServer(folderPath))
            {
                error = "Specified folder does not exist.";
            }
            return error;
        }

        /// <summary>
        /// Check if the path is UNC path or driver path
        /// </summary>
        private static bool IsSharedPath(string filePath)
        {
            // Accepts a drive root such as C:\ or a UNC prefix \\, then backslash-separated
            // segments, and needs at least one character after the prefix; segments may not
            // contain ^ / : * ? " < > |. For example "\\host\share\a.csv" matches, while
            // "/tmp/a.csv" (no prefix) and "C:\" (nothing after the root) do not.
            string reg = @"^\s*([a-zA-Z]:\\|\\\\)([^\^\/:*?""<>|]+\\)*([^\^\/:*?""<>|]+)$";
            Regex reg_shp = new System.Text.RegularExpressions.Regex(reg);
            return reg_shp.IsMatch(filePath);
        }

        private string CheckValidPath(string path)
        {
            if (!IsSharedPath(path))
            {
                return "Specified file is invalid.";
            }
            else if (HasSpecialCodeInPath(path))
            {
                return "The path contain special symbols.";
            }
            return "";
        }

        private static bool HasSpecialCodeInPath(string path)
        {
            string reg = @"[\&\|\<\>\""\?\*]";
            Regex reg_shp = new System.Text.RegularExpressions.Regex(reg);
            return reg_shp.IsMatch(path);
        }

        private string CheckSharedPath(string path, string userName, string userPwd)
        {
            string rts_msg = "";
            rts_msg = CheckValidPath(path);
            if (!string.IsNullOrEmpty(rts_msg)) return rts_msg;

            // FileUtil.IsSharedPath decides whether a network connection is tried; local paths, or
            // an empty user name, return "" once the syntax check has passed.
            bool is_shared = FileUtil.IsSharedPath(path);
            if (is_shared && !string.IsNullOrEmpty(userName))
            {
                SOLDERALogger.DEFAULT.Debug(string.Format("Checking the share path=[{0}], user=[{1}]", path, userName));
                string host_name = NetworkUtil.GetHostFromNetpath(path);

                string error = "";
                // A message from NetUseConnect takes precedence; the generic message is used only
                // when the call reports false without text.
                bool check = NetworkUtil.NetUseConnect(host_name, userName, userPwd, out error);
                if (!string.IsNullOrEmpty(error))
                {
                    rts_msg = error;
                }
                else if (!check)
                {
                    rts_msg = "The remote path specified is not accessible. Please enter the credential and try again.";
                }
            }

            return rts_msg;
        }

        public WebProxy GetCustomProxy(string requestUrl)
        {
            WebProxy proxy = null;

            try
            {
                // If loading the configuration or building the proxy throws, the exception is
                // logged and null is returned. Because the script flag is tested first, a PAC
                // proxy wins when both flags are 1.
                torsatra.Common.DTO.Jober.Config.ProxyCfg config = this.GetProxyConfig();

                if (config.IsScriptProxy == 1)
                {
                    proxy = CreateScriptProxy(config, requestUrl);
                }
                else if (config.IsProxyServer == 1)
                {
                    proxy = CreateServerProxy(config);
                }
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error(ex);
            }

            return proxy;
        }

        /// <summary>
        /// GET PROXY CONFIG FROM SOLDERA CONFIGURATION FILE
        /// </summary>
        /// <returns></returns>
        public torsatra.Common.DTO.Jober.Config.ProxyCfg GetProxyConfig()
        {
            torsatra.Common.DTO.Jober.Config.ProxyCfg proxyCfg = new torsatra.Common.DTO.Jober.Config.ProxyCfg();

            // Reads the NormalizeConsole section and turns each boolean setting into a 1/0 flag;
            // key names such as "USER_PROXY", "PROT" and "PROXY_CRET" must match the stored
            // configuration exactly.
            torsatra.Common.Model.DataItem itm = torsatra.Common.Configuration.NormConfig.Load().Instance.NormalizeConsole.ToItem();

            if (itm.GetValByKey<bool>("USER_PROXY"))
            {
                proxyCfg.IsProxyServer = 1;
            }
            else
            {
                proxyCfg.IsProxyServer = 0;
            }

            if (itm.GetValByKey<bool>("IS_SCRIPT_PROXY"))
            {
                proxyCfg.IsScriptProxy = 1;
            }
            else
            {
                proxyCfg.IsScriptProxy = 0;
            }

            proxyCfg.ScriptFilePath = itm.GetValByKey<string>("SCRIPT_FILE_PATH");
            proxyCfg.ServerAddress = itm.GetValByKey<string>("SERVER_ADDRESS");
            proxyCfg.Port = itm.GetValByKey<int>("PROT");

            if (itm.GetValByKey<bool>("PROXY_CRET"))
            {
                proxyCfg.IsCredential = 1;
            }
            else
            {
                proxyCfg.IsCredential = 0;
            }

            proxyCfg.Username = itm.GetValByKey<string>("PROXY_USER");
            // The password is kept encoded here and is decoded only in CreateServerProxy.
            proxyCfg.Password = itm.GetValByKey<string>("PROXY_PASSWORD");
            proxyCfg.Domain = itm.GetValByKey<string>("PROXY_DOMAIN");
            return proxyCfg;
        }

        /// <summary>
        /// creates proxy by ProxyConfigEnity containing Script File Path
        /// </summary>
        /// <param name="requestUrl"></param>
        /// <returns></returns>
        private WebProxy CreateScriptProxy(torsatra.Common.DTO.Jober.Config.ProxyCfg proxyCfg, string requestUrl)
        {
            WebProxy proxy = null;

            // The PAC script chooses a proxy for this URL; null means no proxy applies, so null is
            // returned and the request goes direct.
            string proxyStr = torsatra.Common.Util.Proxy.GetProxyForUrlUsingPac(requestUrl, proxyCfg.ScriptFilePath);

            if (proxyStr != null)
            {
                proxy = new WebProxy(proxyStr);
            }
            else
            {
                SOLDERALogger.DEFAULT.Error("Script Proxy Not Found. Send request directly." + requestUrl);
            }

            return proxy;
        }

        /// <summary>
        /// creates proxy by ProxyConfigEntity containing Server Address
        /// </summary>
        /// <param name="proxyCfg"></param>
        /// <returns></returns>
        private WebProxy CreateServerProxy(torsatra.Common.DTO.Jober.Config.ProxyCfg proxyCfg)
        {
            WebProxy proxy = null;

            // Without a server address no proxy is built, and the caller gets null.
            if (!string.IsNullOrEmpty(proxyCfg.ServerAddress))
            {
                proxy = new WebProxy(proxyCfg.ServerAddress, proxyCfg.Port);

                if (string.IsNullOrEmpty(proxyCfg.Username))
                {
                    // With no configured user, the proxy authenticates with the process's default
                    // credentials.
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                else
                {
                    NetworkCredential credential = new NetworkCredential();
                    credential.UserName = proxyCfg.Username;
                    credential.Password = EncryptUtil.SafeRSADecode(proxyCfg.Password);

                    // The domain is set only when something other than whitespace remains after
                    // trimming, and it is stored trimmed.
                    if (!string.IsNullOrEmpty(proxyCfg.Domain) && proxyCfg.Domain.Trim().Length > 0)
                    {
                        credential.Domain = proxyCfg.Domain.Trim();
                    }

                    proxy.Credentials = credential;
                }
            }
            return proxy;
        }
    }
}
