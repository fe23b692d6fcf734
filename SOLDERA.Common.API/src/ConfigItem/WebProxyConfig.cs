/*
 * Holds web proxy settings for outgoing HTTP calls and turns them into an HttpClientHandler.
 * Values come from appSettings keys prefixed WebProxyConfig_ through ReadConfig, either at
 * construction or when the base SessionManager asks for a new or open session. Every property
 * reads and writes through the base GetValue and SetValue, passing a lambda that picks the field.
 * FactorHttpClientHandler chooses the proxy in a fixed order: the configured Address first, then
 * no proxy when BypassSettingsFromDataPlatform is set, then whatever the supplied delegate
 * returns. After its first call it sets a flag, so later calls log at Debug instead of Info.
 */
using SOLDERA.Common.API;
using SOLDERALog;
using System;
using System.Configuration;
using System.Linq;

namespace SOLDERA.Common.API.ConfigItem
{
    /// <summary>
    /// Proxy settings read from appSettings. Nullable backing fields let the getters report false
    /// until a key is actually set, and NetworkCredential is copied by reference into a session
    /// made from this one without a config section, and by value otherwise.
    /// </summary>
    public class WebProxyConfig : SessionManager
    {
        string configPrefix;
        /// <summary>
        /// Used only to name the settings source in FactorHttpClientHandler's log messages.
        /// Sessions created by this class get an empty string here, so their messages name no file.
        /// </summary>
        string configFile;
        Nullable<bool> bypassSettingsFromDataPlatform;
        string address;
        string bypassList;
        Nullable<bool> bypassProxyOnLocal;
        Nullable<bool> isLogInfoForFactorHttpClient;
        Nullable<bool> isEverLogForFactorHttpClient;
        /// <summary>
        /// Returns the APILog wrapper built once in the constructor, so every message from this
        /// instance carries the "[WebProxy] " prefix.
        /// </summary>
        Func<IBDNALog> log;

        public NetworkCredential NetworkCredential { get; set; }

        public Boolean BypassSettingsFromDataPlatform
        {
            get { return this.GetValue((WebProxyConfig obj) => obj.bypassSettingsFromDataPlatform) ?? false; }
            set { this.SetValue((WebProxyConfig obj) => obj.bypassSettingsFromDataPlatform = value); }
        }

        public String Address
        {
            get { return this.GetValue((WebProxyConfig obj) => obj.address); }
            set { this.SetValue((WebProxyConfig obj) => obj.address = value); }
        }

        public String BypassList
        {
            get { return this.GetValue((WebProxyConfig obj) => obj.bypassList); }
            set { this.SetValue((WebProxyConfig obj) => obj.bypassList = value); }
        }

        public Boolean BypassProxyOnLocal
        {
            get { return this.GetValue((WebProxyConfig obj) => obj.bypassProxyOnLocal) ?? false; }
            set { this.SetValue((WebProxyConfig obj) => obj.bypassProxyOnLocal = value); }
        }

        public Boolean IsLogInfoForFactorHttpClient
        {
            get { return this.GetValue((WebProxyConfig obj) => obj.isLogInfoForFactorHttpClient) ?? false; }
            set { this.SetValue((WebProxyConfig obj) => obj.isLogInfoForFactorHttpClient = value); }
        }

        public Boolean IsEverLogForFactorHttpClient
        {
            get { return this.GetValue((WebProxyConfig obj) => obj.isEverLogForFactorHttpClient) ?? false; }
            set { this.SetValue((WebProxyConfig obj) => obj.isEverLogForFactorHttpClient = value); }
        }

        /// <summary>
        /// Layered read and write of this config's own fields.
        /// </summary>
        T GetValue<T>(Func<WebProxyConfig, T> read)
        {
            // Casts the SessionManager the base hands back to WebProxyConfig so the lambda can
            // reach private fields. If the base ever passes another type, the cast throws
            // InvalidCastException.
            return base.GetValue(obj => read((WebProxyConfig)obj));
        }

        void SetValue(Action<WebProxyConfig> write)
        {
            base.SetValue(obj => write((WebProxyConfig)obj));
        }

        protected override SessionManager CreateOpenSession(Object value)
        {
            // Built with no section, so the constructor reads nothing and only creates an empty
            // credential. The configFile is empty, so the handler log messages from the session
            // name no file.
            WebProxyConfig wp = new WebProxyConfig(null, this.configPrefix, "", this.log);
            if (value == null)
            {
                this.AttachUnmanagedItems(wp);
                return wp;
            }

            if (value is AppSettingsSection)
            {
                AppSettingsSection appSettingsSection = (AppSettingsSection)value;
                // Values are copied into the new instance's own credential object. ReadConfig then
                // overrides a field only if its key is present; for example, a section with only a
                // UserName key keeps this instance's password.
                wp.NetworkCredential.UserName = this.NetworkCredential?.UserName;
                wp.NetworkCredential.Password = this.NetworkCredential?.Password;
                wp.ReadConfig(appSettingsSection);
                return wp;
            }

            // Any value other than null or an AppSettingsSection is rejected, with the value's
            // ToString as the message.
            throw new NotSupportedException((value ?? "").ToString());
        }
        /// <summary>
        /// Same body as CreateOpenSession; keep the two in step when changing either.
        /// </summary>
        protected override SessionManager CreateNewSession(Object value)
        {
            WebProxyConfig wp = new WebProxyConfig(null, this.configPrefix, "", this.log);

            if (value == null)
            {
                this.AttachUnmanagedItems(wp);
                return wp;
            }

            if (value is AppSettingsSection)
            {
                AppSettingsSection appSettingsSection = (AppSettingsSection)value;
                wp.NetworkCredential.UserName = this.NetworkCredential?.UserName;
                wp.NetworkCredential.Password = this.NetworkCredential?.Password;
                wp.ReadConfig(appSettingsSection);
                return wp;
            }

            throw new NotSupportedException((value ?? "").ToString());
        }
        void AttachUnmanagedItems(WebProxyConfig config)
        {
            // Both configs now hold one credential object, so a later UserName or Password change
            // through either is seen by the other.
            config.NetworkCredential = this.NetworkCredential;
        }
        public WebProxyConfig(AppSettingsSection appSettingsSection, String configPrefix, String configFile, Func<IBDNALog> log)
        {
            // The log delegate is invoked once here, so it must be non-null, and its result is
            // fixed for this instance's lifetime.
            var _log = new APILog(log()) { PrintLogName = "[WebProxy] " };
            this.log = () => { return _log; };
            

            this.configPrefix = configPrefix;
            this.configFile = configFile;

            // Created before ReadConfig so the credential keys have an object to write into.
            // ReadConfig, the session factories and FactorHttpClientHandler all dereference it
            // without a null check.
            this.NetworkCredential = new NetworkCredential();
            if (appSettingsSection != null)
            {
                this.ReadConfig(appSettingsSection);
            }
        }

        /// <summary>
        /// Applies only keys that exist, so absent keys leave current values untouched. Boolean
        /// keys count as true only for the exact string "1"; "true" or " 1" sets false.
        /// </summary>
        void ReadConfig(AppSettingsSection appSettingsSection)
        {
            var appConfigKey = "WebProxyConfig_BypassSettingsFromDataPlatform";
            if (appSettingsSection.Settings.AllKeys.Contains(appConfigKey))
            {
                this.BypassSettingsFromDataPlatform = appSettingsSection.Settings[appConfigKey].Value == "1";
            }

            appConfigKey = "WebProxyConfig_Address";
            if (appSettingsSection.Settings.AllKeys.Contains(appConfigKey))
            {
                this.Address = appSettingsSection.Settings[appConfigKey].Value;
            }
            appConfigKey = "WebProxyConfig_BypassProxyOnLocal";
            if (appSettingsSection.Settings.AllKeys.Contains(appConfigKey))
            {
                this.BypassProxyOnLocal = appSettingsSection.Settings[appConfigKey].Value == "1";
            }
            appConfigKey = "WebProxyConfig_BypassList";
            if (appSettingsSection.Settings.AllKeys.Contains(appConfigKey))
            {
                this.BypassList = appSettingsSection.Settings[appConfigKey].Value;
            }

            appConfigKey = "WebProxyConfig_NetworkCredential_UserName";
            if (appSettingsSection.Settings.AllKeys.Contains(appConfigKey))
            {
                this.NetworkCredential.UserName = appSettingsSection.Settings[appConfigKey].Value;
            }
            appConfigKey = "WebProxyConfig_NetworkCredential_Password";
            if (appSettingsSection.Settings.AllKeys.Contains(appConfigKey))
            {
                this.NetworkCredential.Password = appSettingsSection.Settings[appConfigKey].Value;
            }
        }

        /// <summary>
        /// Always returns a new handler. If Address is non-empty it wins and getDPWebProxy is never
        /// called. If Address is empty and BypassSettingsFromDataPlatform is true, Proxy stays null
        /// and the delegate is skipped. Only when both are off does the delegate decide.
        /// </summary>
        public System.Net.Http.HttpClientHandler FactorHttpClientHandler(Func<System.Net.WebProxy> getDPWebProxy)
        {
            System.Net.WebProxy wp = null;
            // Logs at Info only while IsLogInfoForFactorHttpClient is on and no call has finished
            // yet. For example, with the flag on, the first call's messages are Info and every
            // later call's are Debug; with it off, all are Debug.
            Action<String> loginfoFunc = (msg) =>
            {
                if (this.IsLogInfoForFactorHttpClient && !this.IsEverLogForFactorHttpClient)
                {
                    this.log().Info(msg);
                }
                else
                {
                    this.log().Debug(msg);
                }
            };
            if (!string.IsNullOrEmpty(this.Address))
            {
                loginfoFunc("Web Proxy is apply from " + this.configFile);
                wp = new System.Net.WebProxy();

                // new Uri throws UriFormatException for a relative or malformed Address, before
                // any handler is created.
                wp.Address = new System.Uri(this.Address);
                if (!string.IsNullOrEmpty(this.NetworkCredential.UserName))
                {
                    // Credentials are attached only when UserName is non-empty, built fresh from
                    // the two strings; a null Password is passed as is.
                    wp.Credentials = new System.Net.NetworkCredential(this.NetworkCredential.UserName, this.NetworkCredential.Password);
                }
                wp.BypassProxyOnLocal = this.BypassProxyOnLocal;
                // Splits on commas, dropping empty entries but not trimming them: "a,,b" yields
                // "a" and "b", "a, b" yields "a" and " b", and a null list yields an empty array.
                wp.BypassList = (this.BypassList ?? "").Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else if (this.BypassSettingsFromDataPlatform)
            {
                loginfoFunc("Web Proxy is not apply from DataPlatform settings, please see BypassSettingsFromDataPlatform in " + this.configFile);
            }
            else
            {
                loginfoFunc("Web Proxy is start reading from DataPlatform settings.");
                // The delegate may return null; then the handler is returned with Proxy left null.
                wp = getDPWebProxy();
                if (wp == null)
                {
                    loginfoFunc("Web Proxy is not set from DataPlatform settings.");
                }
            }
            var result = new System.Net.Http.HttpClientHandler();

            if (wp != null)
            {
                loginfoFunc("Web Proxy is being set.");
            }
            else
            {
                loginfoFunc("Web Proxy is set to null.");
            }
            result.Proxy = wp;

            // Set after this call's messages, so the current call can still log at Info. It goes
            // through the base SetValue like every other property.
            this.IsEverLogForFactorHttpClient = true;
            return result;
        }
    }
}
