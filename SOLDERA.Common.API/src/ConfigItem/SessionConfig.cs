/*
 * Holds per-session settings such as session timeout, access-token expiry and several on/off
 * switches, each a nullable field whose property returns a fixed default while unset. ReadConfig
 * reads two timing keys under configPrefix, then copies every key of the AppSettingsSection into
 * CustomConfigs, renaming the "process" key to a ConfigBase name. Sessions from CreateOpenSession
 * or CreateNewSession take a CustomConfigs table derived from the parent's, reread the section
 * when one is given, and share the parent's SessionHandlers list. CloseSession closes
 * CustomConfigs before the base session.
 */
using SOLDERA.Common.API.ConfigItem;
using SOLDERALog;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace SOLDERA.Common.API.ConfigItem
{
    public class SessionConfig : SessionManager
    {
        private TimeSpan? sessionTimeout;
        private TimeSpan? accessTokenExpireTimeSpan;
        private bool? pubishDatabase_CreateSqlSession_FromNormConfig;
        /// <summary>
        /// Keys are stored upper-cased, so lookups must upper-case first.
        /// </summary>
        private static readonly Dictionary<string, string> _inlineConfigKeys = new Dictionary<string, string>
        {
            {
                "process".ToUpper(),
                ConfigBase.CONTEXT_TABLE_READER_CalculateField_ProcessFlow
            }
        };
        private bool? oAuthClient_SkipRefreshAccessToken;
        private bool? oAuthClient_AlwaysRefreshAccessToken;
        private bool? keepUsingScanFilesLastTime;

        /// <summary>
        /// Half a day, i.e. 12 hours, while unset.
        /// </summary>
        public TimeSpan SessionTimeout
        {
            get { return GetValue(_ => ((SessionConfig)_).sessionTimeout) ?? TimeSpan.FromDays(0.5); }
            set { SetValue(_ => ((SessionConfig)_).sessionTimeout = value); }
        }

        public TimeSpan AccessTokenExpireTimeSpan
        {
            get { return GetValue(_ => ((SessionConfig)_).accessTokenExpireTimeSpan) ?? TimeSpan.Zero; }
            set { SetValue(_ => ((SessionConfig)_).accessTokenExpireTimeSpan = value); }
        }

        /// <summary>
        /// Defaults to true, unlike the other switches here.
        /// </summary>
        public bool PubishDatabase_CreateSqlSession_FromNormConfig
        {
            get { return GetValue(_ => ((SessionConfig)_).pubishDatabase_CreateSqlSession_FromNormConfig) ?? true; }
            set { SetValue(_ => ((SessionConfig)_).pubishDatabase_CreateSqlSession_FromNormConfig = value); }
        }

        public bool OAuthClient_SkipRefreshAccessToken
        {
            get { return GetValue(_ => ((SessionConfig)_).oAuthClient_SkipRefreshAccessToken) ?? false; }
            set { SetValue(_ => ((SessionConfig)_).oAuthClient_SkipRefreshAccessToken = value); }
        }

        public bool OAuthClient_AlwaysRefreshAccessToken
        {
            get { return GetValue(_ => ((SessionConfig)_).oAuthClient_AlwaysRefreshAccessToken) ?? false; }
            set { SetValue(_ => ((SessionConfig)_).oAuthClient_AlwaysRefreshAccessToken = value); }
        }

        public bool KeepUsingScanFilesLastTime
        {
            get { return GetValue(_ => ((SessionConfig)_).keepUsingScanFilesLastTime) ?? false; }
            set { SetValue(_ => ((SessionConfig)_).keepUsingScanFilesLastTime = value); }
        }

        public ParameterTable CustomConfigs { get; set; }

        public List<ISessionHandler> SessionHandlers { get; set; }

        private Func<IBDNALog> log;
        private string configPrefix;
        private string configFile;

        public SessionConfig(AppSettingsSection appSettingsSection, string configPrefix, string configFile, Func<IBDNALog> log)
        {
            {
                // log is invoked only here; this.log returns the same prefixed wrapper afterwards.
                var _log = new APILog(log()) {PrintLogName = "[SessionConfig] "}; 
                this.log = () => _log;
            }
            SessionHandlers = new List<ISessionHandler>();
            this.configPrefix = configPrefix;
            this.configFile = configFile;
            
            // Built with the caller's log rather than the prefixed wrapper; sessions replace it
            // with a table derived from the parent's.
            CustomConfigs = new ParameterTable(log, ParameterTable.FormatKeyDefault);

            if (appSettingsSection != null)
            {
                ReadConfig(appSettingsSection);
            }
        }

        private void ReadConfig(AppSettingsSection appSettingsSection)
        {
            var strTimeoutDays = configPrefix + "Session_TimeoutFromDays";
            if (appSettingsSection.Settings.AllKeys.Contains(strTimeoutDays))
            {
                // The value is days as a double, e.g. 0.25 gives 6 hours; double.Parse throws on
                // bad text instead of warning.
                SessionTimeout = TimeSpan.FromDays(
                    double.Parse(appSettingsSection.Settings[strTimeoutDays].Value));
            }


            var strAccessTokenExpireFromMinutes = configPrefix + "Session_AccessTokenExpireFromMinutes";
            if (appSettingsSection.Settings.AllKeys.Contains(strAccessTokenExpireFromMinutes))
            {
                double accessTokenExpireFromMinutes;
                // Minutes as a double; bad text keeps the current value and logs a warning.
                if (double.TryParse(appSettingsSection.Settings[strAccessTokenExpireFromMinutes].Value,
                    out accessTokenExpireFromMinutes))
                {
                    AccessTokenExpireTimeSpan = TimeSpan.FromMinutes(accessTokenExpireFromMinutes);
                }
                else
                {
                    log().Warn($"can not parse double value {appSettingsSection.Settings[strAccessTokenExpireFromMinutes].Value} for {strAccessTokenExpireFromMinutes}. please check the {configFile}. using the default for now: {AccessTokenExpireTimeSpan.TotalMinutes}");
                }
            }



            // Every key is copied with its value as given, including the two timing keys just
            // read.
            foreach (var key in appSettingsSection.Settings.AllKeys)
            {
                CustomConfigs[ConvertInlineKeyToPublicKey(key)] = appSettingsSection.Settings[key].Value;
            }
        }

        /// <summary>
        /// Matching ignores case, so "Process" maps to the ConfigBase name; any other key comes
        /// back with its original casing.
        /// </summary>
        private static string ConvertInlineKeyToPublicKey(string key)
        {
            var kc1 = key.ToUpper();
            if(_inlineConfigKeys.ContainsKey(kc1)) return _inlineConfigKeys[kc1];
            return key;
        }



        /// <summary>
        /// A null value opens the parent's table without a section; an AppSettingsSection opens it
        /// with the section and then rereads the section into the new session; other types throw
        /// NotSupportedException.
        /// </summary>
        protected override SessionManager CreateOpenSession(object value)
        {
            var newOne = new SessionConfig(null, configPrefix, "", log);
            if (value == null)
            {
                newOne.CustomConfigs = (ParameterTable)CustomConfigs.OpenSession(null);
                AttachUnmanagedItems(newOne);
                return newOne;
            }
            else if (value is AppSettingsSection)
            {
                var appSettingsSection = (AppSettingsSection) value;
                newOne.CustomConfigs = (ParameterTable)CustomConfigs.OpenSession(value);
                // Runs after the table is replaced, so copied keys land in the session's table
                // rather than the one built by the constructor.
                newOne.ReadConfig(appSettingsSection);
                AttachUnmanagedItems(newOne);
                return newOne;
            }
            throw new NotSupportedException((value??"").ToString());
        }

        /// <summary>
        /// Same as CreateOpenSession except that CustomConfigs is derived through NewSession.
        /// </summary>
        protected override SessionManager CreateNewSession(object value)
        {
            var newOne = new SessionConfig(null, configPrefix, "", log);

            if (value == null)
            {
                newOne.CustomConfigs = (ParameterTable)CustomConfigs.NewSession(null);
                AttachUnmanagedItems(newOne);
                return newOne;
            }
            else if (value is AppSettingsSection)
            {
                var appSettingsSection = (AppSettingsSection) value;
                newOne.CustomConfigs = (ParameterTable)CustomConfigs.NewSession(value);
                newOne.ReadConfig(appSettingsSection);
                AttachUnmanagedItems(newOne);
                return newOne;
            }
            throw new NotSupportedException((value ?? "").ToString());
        }

        private void AttachUnmanagedItems(SessionConfig config)
        {
            // Shares the list instance, so handlers added through a session also reach the parent.
            config.SessionHandlers = SessionHandlers;
        }

        public override void CloseSession()
        {
            // The session's table is closed before the base session closes.
            CustomConfigs.CloseSession();

            base.CloseSession();
        }
    }
}
