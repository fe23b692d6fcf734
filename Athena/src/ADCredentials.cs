/*
 * Gets AWS session credentials through a SAML sign-in. Connect picks the password, then SignIn
 * fetches the sign-in page, fills and posts its first form, optionally fetches the SSO target, and
 * pulls the SAMLResponse input from the last page. All those requests share one cookie container
 * and the same proxy. Connect then trades the assertion with STS AssumeRoleWithSAML for the role's
 * credentials. One STS client is kept per instance; each Connect replaces it and Dispose releases
 * it.
 */
using Amazon.Runtime;
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;
using SOLDERALog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TellaRoLib;

namespace Athena
{
    /// <summary>
    /// Signs in at the directory (ActiveDirectoryURL) with the user and password, the password taken
    /// from TellaRo when configured, takes the SAML assertion the sign-in returns and exchanges it
    /// through STS AssumeRoleWithSAML for session credentials of the role and principal.
    /// </summary>
    public class ADCredentials : IDisposable
    {
        /// <summary>
        /// Public and also exposed read-only through ADSettings; Connect and SignIn read the URL,
        /// user, password, proxy and ARNs from it on every call.
        /// </summary>
        public ActiveDirectoryConfig activeDirectorySettings;
        /// <summary>
        /// Null is read as the default CustomSSOLDAPConfig value, which supplies the field labels
        /// and an empty TargetURL.
        /// </summary>
        private CustomSSOLDAPConfig? ldapSettings;
        /// <summary>
        /// Lives from one Connect to the next; it is disposed before being replaced, and by
        /// Dispose.
        /// </summary>
        private AmazonSecurityTokenServiceClient stsClient;

        /// <summary>
        /// Nothing is validated here; a null tellaRoConfig makes Connect use
        /// ADSettings.LoginPassword.
        /// </summary>
        public ADCredentials(ActiveDirectoryConfig adConfig, TellaRoConfig? tellaRoConfig, CustomSSOLDAPConfig? ldapConfig)
        {
            activeDirectorySettings = adConfig;
            TellaRoSettings = tellaRoConfig;
            ldapSettings = ldapConfig;
        }

        public ActiveDirectoryConfig ADSettings { get { return activeDirectorySettings; } }

        public TellaRoConfig? TellaRoSettings { get; private set; }

        /// <summary>
        /// Appended to both Connect log lines after a line break, so parallel connections can be
        /// told apart.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Signs in and assumes the role; each call signs in again and returns new session credentials.
        /// </summary>
        public SessionAWSCredentials Connect()
        {
            // Read again on each Connect, so a password changed at the source is picked up on the
            // next call.
            string password = TellaRoSettings.HasValue ? TellaRoPasswordReader.RetrieveTellaRoUserPassword(TellaRoSettings.Value) : ADSettings.LoginPassword;
            SOLDERALogger.DEFAULT.Info("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Signing in at " + ADSettings.ActiveDirectoryURL + " as " + ADSettings.LoginUserName + "\r\n" + DisplayName);
            string assertion = SignIn(password);

            var config = new AmazonSecurityTokenServiceConfig();
            // With no region configured STS is asked at us-east-1, its global region.
            if (config.RegionEndpoint == null)
            {
                config.RegionEndpoint = Amazon.RegionEndpoint.USEast1;
            }
            if (!string.IsNullOrWhiteSpace(ADSettings.HttpProxy))
            {
                // The same HttpProxy is also set on every sign-in request in Send.
                config.SetWebProxy(new WebProxy(ADSettings.HttpProxy));
            }
            if (stsClient != null)
            {
                stsClient.Dispose();
            }
            // Anonymous credentials are enough because STS authorizes AssumeRoleWithSAML by the
            // assertion itself, not by request signing.
            stsClient = new AmazonSecurityTokenServiceClient(new AnonymousAWSCredentials(), config);
            AssumeRoleWithSAMLResponse response = stsClient.AssumeRoleWithSAML(new AssumeRoleWithSAMLRequest
            {
                RoleArn = ADSettings.RoleARN,
                PrincipalArn = ADSettings.PrincipalARN,
                SAMLAssertion = assertion
            });
            SOLDERALogger.DEFAULT.Info("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Role " + ADSettings.RoleARN + " assumed, session expires " + response.Credentials.Expiration + "\r\n" + DisplayName);
            // These credentials are fixed and do not renew; once the Expiration logged above
            // passes, the caller must call Connect again.
            return new SessionAWSCredentials(response.Credentials.AccessKeyId, response.Credentials.SecretAccessKey, response.Credentials.SessionToken);
        }

        /// <summary>
        /// Fills the sign-in form (field names from the SSO settings, "UserName"/"Password" by default),
        /// posts it with the form's other fields, follows on to the SSO target when one is set, and
        /// returns the SAMLResponse the resulting page carries.
        /// </summary>
        private string SignIn(string password)
        {
            // On a nullable struct, ?? yields the default struct value when no SSO settings were
            // given.
            CustomSSOLDAPConfig sso = ldapSettings ?? default(CustomSSOLDAPConfig);
            // A single container carries the cookies set by the first page through the post and
            // the target request.
            var cookies = new CookieContainer();
            Uri pageUri;
            // pageUri receives the address after any redirects and is the base for a relative form
            // action.
            string page = Send(new Uri(ADSettings.ActiveDirectoryURL), null, cookies, out pageUri);

            // Every named input on the page, hidden ones included, is posted back; the two lines
            // below add or overwrite the user and password fields.
            Dictionary<string, string> form = ReadInputs(page);
            form[sso.UsernameLabel] = ADSettings.LoginUserName;
            form[sso.PasswordLabel] = password;
            // Only the first form tag on the page is used.
            Match formTag = Regex.Match(page, "<form\\b[^>]*>", RegexOptions.IgnoreCase);
            string action = formTag.Success ? ReadAttribute(formTag.Value, "action") : null;
            // With no action attribute, the post goes back to the page itself. Otherwise the
            // action is HTML-decoded and resolved against the page, so an action of
            // "post?a=1&amp;b=2" becomes "post?a=1&b=2" in the page's folder.
            string result = Send(string.IsNullOrEmpty(action) ? pageUri : new Uri(pageUri, WebUtility.HtmlDecode(action)), form, cookies, out pageUri);

            if (!string.IsNullOrEmpty(sso.TargetURL))
            {
                result = Send(new Uri(sso.TargetURL), null, cookies, out pageUri);
            }

            string assertion;
            // A missing input and an empty value both throw.
            if (!ReadInputs(result).TryGetValue("SAMLResponse", out assertion) || string.IsNullOrEmpty(assertion))
            {
                throw new Exception("No SAML assertion returned by the sign-in at " + ADSettings.ActiveDirectoryURL + " for " + ADSettings.LoginUserName + ".");
            }
            return assertion;
        }

        /// <summary>
        /// Sends a GET when form is null and a URL-encoded POST otherwise; responseUri is the
        /// address the response finally came from.
        /// </summary>
        private string Send(Uri uri, Dictionary<string, string> form, CookieContainer cookies, out Uri responseUri)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.CookieContainer = cookies;
            if (!string.IsNullOrWhiteSpace(ADSettings.HttpProxy))
            {
                request.Proxy = new WebProxy(ADSettings.HttpProxy);
            }
            if (form != null)
            {
                // Keys and values are escaped separately and a null value is sent empty, so ("User
                // Name", "a&b") becomes "User%20Name=a%26b".
                byte[] body = Encoding.UTF8.GetBytes(string.Join("&", form.Select(i => Uri.EscapeDataString(i.Key) + "=" + Uri.EscapeDataString(i.Value ?? ""))));
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            // HttpWebRequest follows redirects by default, and GetResponse throws WebException on
            // an error status, so the sign-in stops there.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                responseUri = response.ResponseUri;
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Inputs without a name are skipped, a repeated name keeps its last value, and a missing
        /// value becomes "".
        /// </summary>
        private static Dictionary<string, string> ReadInputs(string html)
        {
            var inputs = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(html, "<input\\b[^>]*>", RegexOptions.IgnoreCase))
            {
                string name = ReadAttribute(input.Value, "name");
                if (name != null)
                {
                    inputs[name] = WebUtility.HtmlDecode(ReadAttribute(input.Value, "value") ?? "");
                }
            }
            return inputs;
        }

        private static string ReadAttribute(string tag, string attribute)
        {
            // Requiring whitespace before the name keeps "name" from matching inside "data-name".
            // The attribute is put into the pattern unescaped, so it must be a plain word.
            Match m = Regex.Match(tag, "\\s" + attribute + "\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+))", RegexOptions.IgnoreCase);
            // At most one alternative matches, so the concatenation is that value: for
            // name='SAMLResponse' it is group 2. Null means the attribute is absent, while ""
            // means it is present but empty.
            return m.Success ? m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value : null;
        }

        public void Dispose()
        {
            if (stsClient != null)
            {
                stsClient.Dispose();
                // Clearing the field makes a second Dispose do nothing and lets a later Connect
                // build a new client.
                stsClient = null;
            }
        }
    }
}
