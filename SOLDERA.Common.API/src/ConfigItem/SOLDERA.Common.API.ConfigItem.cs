/*
 * Base for endpoint settings objects whose public properties are filled by reflection from app
 * settings named "<prefix>EndPoints_<PropertyName>". Both session hooks of SessionManager ask the
 * subclass factory for a fresh instance. A null argument returns it unfilled, and an
 * AppSettingsSection fills it using the prefix saved when this instance was built. Any other
 * argument throws NotSupportedException. The values themselves are held through the inherited
 * GetValue and SetValue accessors.
 */
using System;
using System.Linq;
using SOLDERALog;
using System.Configuration;
using System.Reflection;
using Newtonsoft.Json;
using HtmlAgilityPack;
using SharpCompress.Readers;
using SharpCompress.Archives;
using SharpCompress.Writers;
using SharpCompress.Common;
namespace SOLDERA.Common.API.ConfigItem
{
    public abstract class EndPointsBase : SessionManager
    {
        protected Func<IBDNALog> log;

        /// <summary>
        /// log is invoked once here, so it must not be null. The resulting wrapper, which prefixes
        /// output with "[EndPoints] ", is captured so that every later log() call returns the same
        /// object.
        /// </summary>
        private EndPointsBase(Func<IBDNALog> log)
        {
            var _log = new APILog(log()) { PrintLogName = "[EndPoints] " };
            this.log = () => _log;
        }

        protected string configPrefix;
        public EndPointsBase(AppSettingsSection appSettingsSection, string configPrefix, string configFile, Func<IBDNALog> log)
            : this(log)
        {
            this.configPrefix = configPrefix;
            if (appSettingsSection != null)
            {
                ReadConfig(appSettingsSection, configPrefix);
            }
        }

        /// <summary>
        /// GetType() is the runtime type, so properties declared by subclasses are included. Each
        /// matching property receives the raw setting string, so it must be writable and
        /// string-typed or SetValue throws. Example: prefix "Prod" and property QueryOauthToken
        /// look up the key "ProdEndPoints_QueryOauthToken", and properties with no matching key
        /// keep their values.
        /// </summary>
        private void ReadConfig(AppSettingsSection appSettingsSection, string configPrefix)
        {
            foreach (var propertyInfo in this.GetType().GetProperties())
            {
                var name = configPrefix + "EndPoints_" + propertyInfo.Name;
                var names = appSettingsSection.Settings.AllKeys;
                if (names.Contains(name))
                {
                    propertyInfo.SetValue(this, appSettingsSection.Settings[name].Value);
                }
            }
        }

        protected abstract EndPointsBase CreateEndPointsSession();

        /// <summary>
        /// The prefix comes from this instance, not from the new one, because the factory-created
        /// session gets its prefix only from whatever constructor the subclass uses.
        /// </summary>
        protected override SessionManager CreateOpenSession(object value)
        {
            var session = CreateEndPointsSession();
            if (value == null)
            {
                AttachUnmanagedItems(session);
                return session;
            }
            if (value is AppSettingsSection)
            {
                var appSettingsSection = (AppSettingsSection)value;
                session.ReadConfig(appSettingsSection, this.configPrefix);
                AttachUnmanagedItems(session);
                return session;
            }
            // value is non-null at this point, so the message is the ToString text of the
            // unsupported argument.
            throw new NotSupportedException((value ?? "").ToString());
        }

        protected override SessionManager CreateNewSession(object value)
        {
            var session = CreateEndPointsSession();
            if (value == null)
            {
                AttachUnmanagedItems(session);
                return session;
            }
            if (value is AppSettingsSection)
            {
                var appSettingsSection = (AppSettingsSection)value;
                session.ReadConfig(appSettingsSection, this.configPrefix);
                AttachUnmanagedItems(session);
                return session;
            }
            throw new NotSupportedException((value ?? "").ToString());
        }

        private void AttachUnmanagedItems(EndPointsBase config)
        {
        }

        public override void CloseSession()
        {
            base.CloseSession();
        }

        private string queryOauthToken;

        /// <summary>
        /// The lambdas cast their argument to EndPointsBase, so the object the inherited accessors
        /// pass in must be of that type.
        /// </summary>
        public string QueryOauthToken { get { return GetValue<string>(obj => ((EndPointsBase)obj).queryOauthToken); } set { SetValue(obj => ((EndPointsBase)obj).queryOauthToken = value); } }
    }
}
