/*
 * Turns the Athena settings into one connection string and gives SqlSession a factory that builds
 * an AthenaConnection from it. GetConnectionString runs inside that factory, so the string
 * reflects Settings and the properties as they stand whenever the factory is invoked, not when the
 * session object was created. Settings go in first, and any property holding text replaces the key
 * of its own name.
 */
using System.Data.Common;
using SOLDERA.Common.ADO.AthenaADO;
using SOLDERA.DAC.DAO;

namespace soldera.Extractor.DAO
{
    /// <summary>
    /// AWS Athena and EC2 through SOLDERA.Common.ADO's AthenaConnection. Each property is the
    /// connection-string key of the same name that AthenaConnection reads; settings from the
    /// config's Connection node come first and the properties set here overwrite them.
    /// </summary>
    public class AWSDatabase : AbstractDatabase
    {
        public string Database { get; set; }
        public string Region { get; set; }
        public string OutputS3BucketName { get; set; }
        public string ApiInAuthType { get; set; }
        public string AccessKeyID { get; set; }
        public string SecretAccessKey { get; set; }
        public string AD_Url { get; set; }
        public string AD_Username { get; set; }
        public string AD_Password { get; set; }
        public string AD_RoleARN { get; set; }
        public string AD_PrincipalARN { get; set; }
        public string AD_HttpProxy { get; set; }
        public string EC2Connection { get; set; }
        public string TellaRo_UseTellaRoPassword { get; set; }
        public string TellaRo_UseCustomLDAPServer { get; set; }
        public string SSO_SettingsOn { get; set; }
        public string SSO_UserName { get; set; }
        public string SSO_Password { get; set; }
        public string SSO_Target { get; set; }
        public string KMS_KeyID { get; set; }
        public string KMS_EncryptionOption { get; set; }
        public string TellaRo_SettingsOn { get; set; }
        public string TellaRo_Safe { get; set; }
        public string TellaRo_AppID { get; set; }
        public string TellaRo_Folder { get; set; }
        public string TellaRo_CredFilePath { get; set; }

        string GetConnectionString()
        {
            // DbConnectionStringBuilder matches keys ignoring case, so a property overwrites a
            // setting however the config spelled it: Settings holding region=a with Region set to
            // b yields a single Region key with value b.
            var builder = new DbConnectionStringBuilder();
            foreach (var setting in Settings)
                builder[setting.Key] = setting.Value;
            foreach (var property in typeof(AWSDatabase).GetProperties())
            {
                // Every property of this class is a string; the as-cast would turn a property of
                // any other type into null and skip it.
                var value = property.GetValue(this) as string;
                // A null or empty property keeps the config's value, so a property cannot blank
                // out a setting.
                if (!string.IsNullOrEmpty(value))
                    builder[property.Name] = value;
            }
            return builder.ConnectionString;
        }

        protected override SqlSession CreateSqlSession()
        {
            return new SqlSession(() => new AthenaConnection { ConnectionString = GetConnectionString() });
        }
    }
}
