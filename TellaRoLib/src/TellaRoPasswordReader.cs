using System;
using SOLDERALog;
using TellaRo.AIM.NetPasswordSDK;
using TellaRo.AIM.NetPasswordSDK.Exceptions;

namespace TellaRoLib
{
    public class TellaRoPasswordReader
    {
        /// <summary>
        /// A default(TellaRoConfig) skips the constructor check, so Safe and UserName may be null
        /// here; the overload below re-checks them before any vault call.
        /// </summary>
        public static string RetrieveTellaRoUserPassword(TellaRoConfig config)
        {
            SOLDERALogger.DEFAULT.InfoFormat("TellaRo Cred File: {0}.", config.CredFile);
            SOLDERALogger.DEFAULT.InfoFormat("Extracting username [{0}] from tellaRo safe [{1}]...", config.UserName, config.Safe);
            return RetrieveTellaRoUserPassword(config.Safe, config.UserName, config.CredFile, config.AppID, config.Folder);
        }

        public static string RetrieveTellaRoUserPassword(string tellaRoSafe, string userName, string tellaRoCredFile, string appID, string folder)
        {
            SOLDERALogger.DEFAULT.Debug("TellaRoLib the version is 3:44 PM 10/11/2018.");
            string cyberPasswd = string.Empty;
            try
            {
                // Only Safe and UserName are required; AppID, CredFile and Folder go to the
                // request as given, even null.
                if (string.IsNullOrEmpty(tellaRoSafe) || string.IsNullOrEmpty(userName))
                {
                    throw new Exception("Error: Empty TellaRo settings [Safe][UserName]...");
                }

                PSDKPasswordRequest pwdRequest = new PSDKPasswordRequest();
                pwdRequest.Safe = tellaRoSafe;
                pwdRequest.UserName = userName;
                pwdRequest.AppID = appID;
                pwdRequest.CredFilePath = tellaRoCredFile;
                pwdRequest.Folder = folder;

                PSDKPassword password = PasswordSDK.GetPassword(pwdRequest);
                cyberPasswd = password.Content;
                // An empty password is treated as a failure, so callers never get an empty string
                // back.
                if (string.IsNullOrEmpty(cyberPasswd))
                {
                    throw new Exception("Error: Null TellaRo password found.");
                }
            }
            catch (PSDKException psdkEx)
            {
                // Vault errors are rethrown with the SDK's Reason as the message and the original
                // kept as inner exception. The plain exceptions thrown above are not caught here
                // and pass through unchanged.
                throw new Exception(psdkEx.Reason, psdkEx);
            }

            return cyberPasswd;
        }
    }
}
