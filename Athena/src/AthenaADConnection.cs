/*
 * Connects to Athena through directory federation credentials held in an ADCredentials object. The
 * constructors build or receive those credentials, may overwrite the login password from TellaRo,
 * and copy KMS settings into the inherited KMSKeyID and KMSEncryptionOption. Connect then creates
 * the inherited AWSAthenaClient, using preset session credentials when there are any and otherwise
 * a fresh ADCredentials.Connect() call, and adds a web proxy when one is configured. GetUniqueName
 * and GetDisplayName render the same seven settings, and Dispose releases the credentials once.
 */
using System;
using System.Collections.Generic;
using Amazon.Runtime;
using Amazon.Athena;
using Amazon.EC2;
using TellaRoLib;

namespace Athena
{
    using SOLDERALog;
    using torsatra.Common.Util;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Athena connection that signs in through directory federation, taking the password from
    /// TellaRo when configured.
    /// </summary>
    public class AthenaADConnection : AthenaConnection
        , IAthenaConnection, IDisposable
    {
        /// <summary>
        /// Built by the first two constructors or passed into the third; every getter below reads
        /// it, and Dispose(bool) disposes it even when it came from outside.
        /// </summary>
        private ADCredentials _ADCredentials;
        /// <summary>
        /// Set only by the third constructor; when it is non-null, Connect uses it instead of
        /// running ADCredentials.Connect().
        /// </summary>
        private SessionAWSCredentials _SessionAWSCredentials;

        // Flag: Has Dispose already been called? 
        bool disposed;

        /// <summary>
        /// This overload does not set the base KMSKeyID or KMSEncryptionOption, even though the
        /// settings carry SSE_KMS.
        /// </summary>
        public AthenaADConnection(string url, string name, string pwd, string roleARN, string principalARN)
            : base()
        {
            // This overload always uses "SSE_KMS" as the encryption option and passes no TellaRo
            // or LDAP settings.
            ActiveDirectoryConfig ad = new ActiveDirectoryConfig(url, name, pwd, roleARN, principalARN, null, null, "SSE_KMS");
            _ADCredentials = new ADCredentials(ad, null, null);
        }

        /// <summary>
        /// The TellaRo password is read once here, and GetLoginPassword fetches it again rather
        /// than returning this copy.
        /// </summary>
        public AthenaADConnection(ActiveDirectoryConfig adConfig, TellaRoConfig? tellaRoConfig, CustomSSOLDAPConfig? ldapConfig)
            : base()
        {
            string tellaRoPwd = string.Empty;
            // A TellaRo password overwrites whatever LoginPassword adConfig held before it
            // reaches the credentials.
            if (tellaRoConfig.HasValue)
            {
                tellaRoPwd = TellaRoPasswordReader.RetrieveTellaRoUserPassword(tellaRoConfig.Value);
                adConfig.LoginPassword = tellaRoPwd;
                // The password goes through EncryptUtil.SafeEncode before it reaches the debug
                // log.
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], AthenaADConnection constractor, set [LoginPassword:" + EncryptUtil.SafeEncode(adConfig.LoginPassword) + "]");
            }
            _ADCredentials = new ADCredentials(adConfig, tellaRoConfig, ldapConfig);
            // KMS values are copied to the base only when UseKMSKeyEncryption is set; otherwise
            // the inherited fields keep what the base constructor gave them.
            if (adConfig.UseKMSKeyEncryption)
            {
                KMSKeyID = adConfig.KMSKeyID;
                KMSEncryptionOption = adConfig.KMSEncryptionOption;
                SOLDERALogger.DEFAULT.InfoFormat("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Athena encryption is configured: {0}", KMSEncryptionOption);
            }
        }

        /// <summary>
        /// Reuses ready-made credentials. KMS values come from _AWSAthenaConfig here, while
        /// GetUniqueName and GetDisplayName still read them from the AD settings, so the two can
        /// differ.
        /// </summary>
        public AthenaADConnection(ADCredentials _ADCredentials, SessionAWSCredentials _SessionAWSCredentials, AWSAthenaConfig _AWSAthenaConfig)
        {
            if (_AWSAthenaConfig.UseKMSKeyEncryption)
            {
                KMSKeyID = _AWSAthenaConfig.KMSKeyID;
                KMSEncryptionOption = _AWSAthenaConfig.KMSEncryptionOption;
                SOLDERALogger.DEFAULT.InfoFormat("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Athena encryption is configured: {0}", KMSEncryptionOption);
            }
            // The parameters share the field names, so the this. prefix is required; without it
            // each parameter would be assigned to itself and the fields would stay null.
            this._ADCredentials = _ADCredentials;
            this._SessionAWSCredentials = _SessionAWSCredentials;
        }

        /// <summary>
        /// Get connection LoginPassword
        /// </summary>
        /// <returns></returns>
        public string GetLoginPassword()
        {
            // With TellaRo settings the password is fetched again on every call, so a rotated
            // password is picked up.
            if (this._ADCredentials.TellaRoSettings!=null)
            {
                string pwd = TellaRoPasswordReader.RetrieveTellaRoUserPassword(this._ADCredentials.TellaRoSettings.Value);
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], GetLoginPassword method, return [pwd:" + EncryptUtil.SafeEncode(pwd) + "]");
                return pwd;
            }
            else
            {
                // Without TellaRo, the password stored in the AD settings is returned as it is.
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], GetLoginPassword method, return [LoginPassword:" + EncryptUtil.SafeEncode(this._ADCredentials.ADSettings.LoginPassword) + "]");
                return this._ADCredentials.ADSettings.LoginPassword;
            }
        }

        /// <summary>
        /// Set connection LoginPassword
        /// </summary>
        public void SetLoginPassword(string value)
        {
            // When TellaRo settings exist, GetLoginPassword ignores this value and fetches the
            // password again.
            this._ADCredentials.activeDirectorySettings.LoginPassword=value;
        }

        /// <summary>
        /// Get Connect method
        /// </summary>
        /// <returns></returns>
        public SolderaAthenaClient Connect()
        {
            this._ADCredentials.DisplayName = GetDisplayName();
            SOLDERALogger.DEFAULT.InfoFormat("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Connecting to AWS using Active Directory connection...\r\n{0}\r\nBucketRegionEndPoint:{1}", GetDisplayName(), this.BucketRegionEndpoint);
            ActiveDirectoryConfig ad = this._ADCredentials.ADSettings;
            // A proxy counts only when it is not null, empty or whitespace. In that case an
            // AmazonAthenaConfig carries both the region and the proxy; otherwise the client takes
            // the region endpoint directly.
            if (!string.IsNullOrWhiteSpace(ad.HttpProxy))
            {
                AmazonAthenaConfig config = new AmazonAthenaConfig();
                config.RegionEndpoint = BucketRegionEndpoint;
                config.SetWebProxy(new System.Net.WebProxy(this._ADCredentials.ADSettings.HttpProxy));

                // Each Connect call replaces AWSAthenaClient, and without session credentials
                // ADCredentials.Connect() runs again every time.
                AWSAthenaClient = new AmazonAthenaClient(_SessionAWSCredentials == null ? this._ADCredentials.Connect() : _SessionAWSCredentials, config);
            }
            else
            {
                AWSAthenaClient = new AmazonAthenaClient(_SessionAWSCredentials == null ? this._ADCredentials.Connect() : _SessionAWSCredentials, this.BucketRegionEndpoint);
                SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], AmazonAthenaClient created [HashCode=" + AWSAthenaClient.GetHashCode() + "]," );
            }


            // Every call returns a new SolderaAthenaClient, built from this connection after
            // AWSAthenaClient has been set.
            return new SolderaAthenaClient(this) { DisplayName = GetDisplayName() };
        }

        public override string GetUniqueName()
        {
            // Seven fields are joined by | in a fixed order; for example, shortened values a to g
            // give a|b|c|d|e|f|g. The key ID is encoded before it is shortened.
            return string.Join("|", new[] {
                SolderaDescribeConnection.GetShortName(BucketRegion),
                SolderaDescribeConnection.GetShortName(this._ADCredentials.ADSettings.ActiveDirectoryURL),
                SolderaDescribeConnection.GetShortName(this._ADCredentials.ADSettings.LoginUserName),
                SolderaDescribeConnection.GetShortName(this._ADCredentials.ADSettings.RoleARN),
                SolderaDescribeConnection.GetShortName(this._ADCredentials.ADSettings.PrincipalARN),
                SolderaDescribeConnection.GetShortName(this._ADCredentials.ADSettings.KMSEncryptionOption),
                SolderaDescribeConnection.GetShortName(EncryptUtil.SafeEncode(this._ADCredentials.ADSettings.KMSKeyID)) });
        }

        public override string GetDisplayName()
        {
            var by = ",";
            var dict = new Dictionary<string, string>() {
                {"Region", SolderaDescribeConnection.GetShortName(BucketRegion)},
                {"ActiveDirectoryURL", SolderaDescribeConnection.GetShortName(this._ADCredentials.ADSettings.ActiveDirectoryURL) },
                {"LoginUserName", SolderaDescribeConnection.GetShortName(this._ADCredentials.ADSettings.LoginUserName) },
                {"RoleARN", SolderaDescribeConnection.GetShortName(this._ADCredentials.ADSettings.RoleARN) },
                {"PrincipalARN", SolderaDescribeConnection.GetShortName(this._ADCredentials.ADSettings.PrincipalARN) },
                {"KMSEncryptionOption", SolderaDescribeConnection.GetShortName(this._ADCredentials.ADSettings.KMSEncryptionOption) },
                {"KMSKeyID", SolderaDescribeConnection.GetShortName(EncryptUtil.SafeEncode(this._ADCredentials.ADSettings.KMSKeyID)) }
            };

            // Pairs are joined as Key:Value with commas, for example Region:a,ActiveDirectoryURL:b
            // and so on.
            return string.Join(by, dict.Select(i => i.Key + ":" + i.Value));
        }

        //Implement IDisposable. 
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool disposing)
        {
            // This guard stops a second Dispose from disposing the credentials again.
            if (!disposed)
            {
                if (disposing)
                {
                    _ADCredentials.Dispose();
                }
            }
            // The flag is set outside the check, so Dispose(false) marks the object disposed
            // without releasing the credentials.
            disposed = true;
        }
    }
}
