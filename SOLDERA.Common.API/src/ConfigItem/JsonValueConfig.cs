/*
 * Holds a value of type T, deserialized from the JSON text stored under the setting whose key
 * equals configPrefix exactly. When there is no section or no such key, the supplied default is
 * kept.
 */
using System;
using System.Linq;
using System.Configuration;
using Newtonsoft.Json;
using SOLDERALog;

namespace SOLDERA.Common.API.ConfigItem
{
    public class JsonValueConfig<T>
    {
        private Func<IBDNALog> log;

        public JsonValueConfig(AppSettingsSection appSettingsSection, string configPrefix, string configFile, Func<IBDNALog> log, T @default)
        {
            this.Value = @default;
            if (appSettingsSection != null)
            {
                var name = configPrefix;
                var names = appSettingsSection.Settings.AllKeys;
                if (names.Contains(name))
                {
                    // Json.NET deserializes the stored text, so malformed JSON throws out of this
                    // constructor instead of falling back to the default.
                    this.Value = JsonConvert.DeserializeObject<T>(appSettingsSection.Settings[name].Value);
                }
            }
        }

        public T Value { get; set; }
    }
}
