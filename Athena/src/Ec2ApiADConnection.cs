/*
 * Creates an EC2 client authenticated through Active Directory settings, or through session
 * credentials the caller already holds. Connect builds the client against the inherited region
 * endpoint and wraps this connection in a SolderaEC2Client. GetUniqueName gives the key that the
 * share and copy clients use to match connections with identical settings, while GetDisplayName
 * gives a readable label. Dispose releases the AD credentials once.
 */
using Amazon.EC2;
using Amazon.Runtime;
using SOLDERALog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Athena
{
    public class Ec2ApiADConnection : Ec2ApiConnection, IEc2ApiConnection, IDisposable
    {
        private ADCredentials _ADCredentials;
        private SessionAWSCredentials _SessionAWSCredentials;

        public Ec2ApiADConnection(String url, String name, String pwd, String roleARN, String principalARN)
        {
            // The test constructor passes no TellaRo or LDAP settings and fixes the encryption
            // option.
            ActiveDirectoryConfig configTest = new ActiveDirectoryConfig(url, name, pwd, roleARN, principalARN, null, null, "SSE_KMS");
            _ADCredentials = new ADCredentials(configTest, null, null);
        }

        public Ec2ApiADConnection(ActiveDirectoryConfig adConfig, TellaRoLib.TellaRoConfig tellaRoConfig, CustomSSOLDAPConfig ldapConfig)
        {
            _ADCredentials = new ADCredentials(adConfig, tellaRoConfig, ldapConfig);
        }

        /// <summary>
        /// When session credentials are given, Connect uses them and never calls Connect on the AD
        /// credentials; Dispose still disposes the AD credentials passed here.
        /// </summary>
        public Ec2ApiADConnection(ADCredentials _ADCredentials, SessionAWSCredentials _SessionAWSCredentials)
        {
            this._ADCredentials = _ADCredentials;
            this._SessionAWSCredentials = _SessionAWSCredentials;
        }

        public SolderaEC2Client Connect()
        {
            // The credentials receive the display name before any call to their Connect.
            _ADCredentials.DisplayName = GetDisplayName();
            SOLDERALog.SOLDERALogger.DEFAULT.Info("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Connecting to AWS using Active Directory connection...\r\n"
                    + GetDisplayName());
            // ?? picks the session credentials when present; otherwise the AD credentials are
            // exchanged here, so each such Connect calls the AD Connect again and reassigns
            // AmazonEC2Client.
            AmazonEC2Client = new AmazonEC2Client(_SessionAWSCredentials ?? _ADCredentials.Connect(), BucketRegionEndpoint);
            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], AmazonEC2Client created [HashCode=" + AmazonEC2Client.GetHashCode() + "]");
            return new SolderaEC2Client(this)
            {
                DisplayName = GetDisplayName()
            };
        }

        /// <summary>
        /// Pipe-joined short forms of region, directory URL, user, role and principal; two
        /// connections that agree on all five get the same key and so share one result slot in the
        /// share and copy clients.
        /// </summary>
        public override String GetUniqueName()
        {
            return String.Join("|",
                GetShortName(BucketRegion),
                GetShortName(_ADCredentials.ADSettings.ActiveDirectoryURL),
                GetShortName(_ADCredentials.ADSettings.LoginUserName),
                GetShortName(_ADCredentials.ADSettings.RoleARN),
                GetShortName(_ADCredentials.ADSettings.PrincipalARN));
        }
        public override String GetDisplayName()
        {
            Char split = ',';
            Dictionary<String, String> values = new Dictionary<String, String>
            {
                {"Region", GetShortName(BucketRegion)},
                {"ActiveDirectoryURL", GetShortName(_ADCredentials.ADSettings.ActiveDirectoryURL)},
                {"LoginUserName", GetShortName(_ADCredentials.ADSettings.LoginUserName)},
                {"RoleARN", GetShortName(_ADCredentials.ADSettings.RoleARN)},
                {"PrincipalARN", GetShortName(_ADCredentials.ADSettings.PrincipalARN)}
            };
            // Produces text such as Region:<region>,LoginUserName:<user>, used for log lines and
            // client labels rather than as a key.
            return String.Join(split.ToString(), values.Select(i => i.Key + ":" + i.Value));
        }

        #region IDisposable Support
        private bool disposed = false;

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposed is set even when disposing is false, so a later Dispose(true) will not reach
        /// the credentials.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _ADCredentials.Dispose();
                }
            }
            disposed = true;
        }
        #endregion
    }
}
