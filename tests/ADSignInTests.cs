/*
 * Checks the AD sign-in path of the Athena database. In the first test, a password fetched from
 * the password provider signs in and a queued Athena result is read back through AWSDatabase. In
 * the second, the password SDK returns the stored password and refuses an unknown user. In the
 * third, a wrong password given directly gets no SAML assertion. The first test queues its Athena
 * results through AthenaTests.ResetMoto, which also points the AWS clients at moto.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Athena;
using soldera.Extractor.DAO;
using TellaRo.AIM.NetPasswordSDK;
using TellaRo.AIM.NetPasswordSDK.Exceptions;
using Xunit;

namespace Extractor.Tests
{
    /// <summary>
    /// Sign-in against moto (STS, Athena), the password provider stand-in on 127.0.0.1:18900
    /// (stubs/password-provider/vault.json) and the sign-in page stand-in on 127.0.0.1:18910
    /// (stubs/adfs-signin/users.json), which .ci/run starts.
    /// </summary>
    public class ADSignInTests
    {
        /// <summary>
        /// User and VaultPassword have to match what the password provider serves, since the second
        /// test asserts that the vault returns exactly VaultPassword for User.
        /// </summary>
        internal const string SignInUrl = "http://127.0.0.1:18910/adfs/ls/", User = "svc-athena", VaultPassword = "Stand-in-Pwd-1";
        internal const string Role = "arn:aws:iam::123456789012:role/athena-reader", Principal = "arn:aws:iam::123456789012:saml-provider/stand-in-adfs";

        [Fact]
        public void VaultPasswordSignsInAndTheAthenaQueryIsRead()
        {
            // The first result answers Open's check query, the second the table query.
            AthenaTests.ResetMoto(new[] { new[] { "instanceid" } }, new[] { new[] { "id", "name" }, new[] { "7", "gamma" } });
            // The credential file holds only the AppID line, and its path reaches the password
            // lookup through TellaRo_CredFilePath.
            var credFile = Path.GetTempFileName();
            File.WriteAllText(credFile, "AppID=Extractor\n");
            var database = new AWSDatabase
            {
                Database = "sales", Region = "us-east-1", OutputS3BucketName = "s3://results/", ApiInAuthType = "AD",
                AD_Url = SignInUrl, AD_Username = User, AD_RoleARN = Role, AD_PrincipalARN = Principal, SSO_SettingsOn = "false",
                TellaRo_SettingsOn = "true", TellaRo_Safe = "AthenaSafe", TellaRo_Folder = "Root", TellaRo_AppID = "Extractor", TellaRo_CredFilePath = credFile
            };

            var rows = new List<string>();
            using (var session = database.GetSqlSession())
            {
                session.Open();
                using (var reader = database.ExecuteReader("SELECT id, name FROM orders"))
                {
                    while (reader.Read()) rows.Add(reader.GetString(0) + "," + reader.GetString(1));
                }
            }

            // Only the data row comes back: the queued result's first row, which names the
            // columns, is not returned as a row.
            Assert.Equal(new[] { "7,gamma" }, rows);
        }

        [Fact]
        public void PasswordSdkGetsTheVaultPasswordAndIsRefusedAnUnknownObject()
        {
            var request = new PSDKPasswordRequest { AppID = "Extractor", Safe = "AthenaSafe", Folder = "Root", UserName = User };
            Assert.Equal(VaultPassword, PasswordSDK.GetPassword(request).Content);

            request.UserName = "nobody";
            var error = Assert.Throws<PSDKException>(() => PasswordSDK.GetPassword(request));
            Assert.Contains("not found", error.Reason);
        }

        [Fact]
        public void WrongPasswordGetsNoSamlAssertion()
        {
            // The password goes in directly rather than through the password provider, so the
            // sign-in page itself is what refuses it.
            var credentials = new ADCredentials(new ActiveDirectoryConfig(SignInUrl, User, "wrong-pwd", Role, Principal), null, null);

            // ThrowsAny accepts any exception type, so only the message prefix ties the failure to
            // the missing SAML assertion.
            var error = Assert.ThrowsAny<Exception>(() => credentials.Connect());

            Assert.StartsWith("No SAML assertion returned by the sign-in", error.Message);
        }
    }
}
