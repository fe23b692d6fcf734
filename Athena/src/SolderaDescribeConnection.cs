/*
 * Reads named connection settings from a dictionary whose keys are stored in lower case, and
 * builds readable error messages for settings that are missing or empty. Every lookup lowercases
 * the caller's key, while the display-name table is matched against the key exactly as given. The
 * Try variants log a warning and return the stored value or an empty string. The Require variants
 * log an error and throw. The class also holds a bucket region, requires subclasses to supply a
 * unique name, and offers a shared helper that shortens very long names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon;
using Amazon.Athena.Model;
using System.Web;
using TellaRoLib;

namespace Athena
{
    /// <summary>
    /// Abstract base whose static helpers work without an instance, while the region and unique
    /// name belong to each concrete connection.
    /// </summary>
    public abstract class SolderaDescribeConnection
    {

        /// <summary>
        /// Replace file share-based names with external source-based names
        /// </summary>
        private static Dictionary<string, string> describedNames = new Dictionary<string, string>()
        {
            { "ApiInAuthType", "Authorization Type" },
            { "AccessKeyID", "Access Key Id" },
            { "SecretAccessKey", "Secret Access Key" },
            { "Database",  "Athena Database" },
            { "OutputS3BucketName", "Athena Query Result Location" },
            { "Region", "Athena Region" },
            { "EC2Connection", "EC2 Connection" },
            { "AD_Url", "Active Directory URL" },
            { "AD_Username", "Active Directory User Name" },
            { "AD_Password", "Active Directory Password" },
            { "AD_RoleARN", "Active Directory Role ARN" },
            { "AD_PrincipalARN", "Active Directory Principal ARN" },
            { "AD_HttpProxy", "Http Proxy for Active Directory Connection" },
            { "KMS_KeyID", "KMS KeyID" },
            { "KMS_EncryptionOption", "KMS Encryption Option" },
            { "SSO_SettingsOn", "SSO_Settings On"},
            { "SSO_UserName", "SSO User Name" },
            { "SSO_Password", "SSO Password" },
            { "SSO_Target", "SSO Target" },
            { "TellaRo_SettingsOn", "TellaRo SettingsOn"},
            {"TellaRo_Safe","TellaRo Safe" },
            { "TellaRo_CredFilePath", "TellaRo Credential File Path" },
            {"TellaRo_AppID", "TellaRo AppID" },
            {"TellaRo_Folder","TellaRo Folder" },
        };

        /// <summary>
        /// At most one reason is appended, so the message reads, for example, "Athena Region is not
        /// provided. key: Region is not present." when "region" is absent from the settings.
        /// </summary>
        private static string GetErrorMessage(Dictionary<string, string> settings, string key)
        {
            List<string> errorMessages = new List<string>();
            if (!settings.ContainsKey(key.ToLower()))
            {
                errorMessages.Add($"key: {key} is not present.");
            }
            else if (string.IsNullOrEmpty(settings[key.ToLower()]))
            {
                errorMessages.Add($"value of {key} is empty.");
            }
            string info = string.Join(" ", errorMessages);
            return ((describedNames.ContainsKey(key)) ? describedNames[key] : key) + " is not provided. " + info;
        }

        /// <summary>
        /// Only logs and never throws; an absent key returns "", and a present but empty key
        /// returns the stored value itself.
        /// </summary>
        public static string TryGetConnSetting(Dictionary<string, string> settings, string key)
        {
            if (!settings.ContainsKey(key.ToLower()) || string.IsNullOrEmpty(settings[key.ToLower()]))
            {
                string errorMessage = GetErrorMessage(settings, key);
                SOLDERALog.SOLDERALogger.DEFAULT.Warn($"[Thread id={System.Threading.Thread.CurrentThread.ManagedThreadId}], {errorMessage}");
            }
            if (!settings.ContainsKey(key.ToLower()))
            {
                return "";
            }
            return settings[key.ToLower()];
        }
        /// <summary>
        /// The thrown exception carries the same text as the logged error, so callers can show it
        /// directly.
        /// </summary>
        public static string RequireConnSetting(Dictionary<string, string> settings, string key)
        {
            if (!settings.ContainsKey(key.ToLower()) || string.IsNullOrEmpty(settings[key.ToLower()]))
            {
                string errorMessage = GetErrorMessage(settings, key);
                SOLDERALog.SOLDERALogger.DEFAULT.Error($"[Thread id={System.Threading.Thread.CurrentThread.ManagedThreadId}], {errorMessage}");
                throw new Exception(errorMessage);
            }
            return settings[key.ToLower()];
        }
        /// <summary>
        /// Picks the last key in the array that has a non-empty value, falling back to the last
        /// key. For keys {"A","B"} with both set, "B" wins; with only "A" set, "A" wins; with
        /// neither set, "B" is used and its warning is logged. An empty array makes Last() throw
        /// InvalidOperationException.
        /// </summary>
        public static string TryGetConnSetting(Dictionary<string, string> settings, string[] keys)
        {
            string key = ((keys.Where(i => settings.ContainsKey(i.ToLower()) && !string.IsNullOrEmpty(settings[i.ToLower()]))).LastOrDefault()) ?? keys.Last();
            SOLDERALog.SOLDERALogger.DEFAULT.Debug($"[Thread id={System.Threading.Thread.CurrentThread.ManagedThreadId}], [TryGetConnSetting={key}]");
            return TryGetConnSetting(settings, key);
        }
        public static string RequireConnSetting(Dictionary<string, string> settings, string[] keys)
        {
            string key = ((keys.Where(i => settings.ContainsKey(i.ToLower()) && !string.IsNullOrEmpty(settings[i.ToLower()]))).LastOrDefault()) ?? keys.Last();
            SOLDERALog.SOLDERALogger.DEFAULT.Debug($"[Thread id={System.Threading.Thread.CurrentThread.ManagedThreadId}], [RequireConnSetting={key}]");
            return RequireConnSetting(settings, key);
        }

        /// <summary>
        /// Yields text such as "Region:us-east-1" and reads BucketRegion, so the endpoint must
        /// already be set.
        /// </summary>
        public virtual string GetDisplayName()
        {
            return "Region:" + this.BucketRegion;
        }

        /// <summary>
        /// String view of BucketRegionEndpoint: the setter resolves the system name through
        /// RegionEndpoint.GetBySystemName, and the getter returns SystemName, which throws
        /// NullReferenceException while no endpoint is set.
        /// </summary>
        public string BucketRegion
        {
            get { return BucketRegionEndpoint.SystemName; }
            set { BucketRegionEndpoint = RegionEndpoint.GetBySystemName(value); }
        }
        public RegionEndpoint BucketRegionEndpoint { get; set; }


        public abstract string GetUniqueName();
        /// <summary>
        /// Process-wide map shared by all subclasses; it only grows, and its count numbers the next
        /// placeholder.
        /// </summary>
        private static readonly Dictionary<string, string> shortNameMap = new Dictionary<string, string>();
        /// <summary>
        /// For deep hierarchical structures (e.g. Ec2ApiConnection), we need to reduce a potentially long
        /// file share name to a name that can be used.  
        /// </summary>
        protected static string GetShortName(string name)
        {
            // Null or empty input gives "" and names shorter than 128 characters pass through
            // unchanged.
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }
            if (name.Length < 128)
            {
                return name;
            }
            lock (shortNameMap)
            {
                if (!shortNameMap.ContainsKey(name))
                {
                    // Placeholders are numbered in first-seen order ("FOR_SHORT_0", "FOR_SHORT_1",
                    // ...), and the same long name keeps its placeholder for the life of the
                    // process.
                    shortNameMap.Add(name, "FOR_SHORT_" + shortNameMap.Count);
                }
            }
            return shortNameMap[name];
        }
    }
}
