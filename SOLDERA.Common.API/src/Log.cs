/*
 * Module logger that masks secrets before text is written. Strings pass straight through, while
 * other objects are first serialized to JSON. Regexes then replace token, secret, password, PWD
 * and client_id JSON values and Bearer tokens with five asterisks. The overridden EncryptPassword
 * applies the same masking and prefixes PrintLogName to every message. DEFAULT resyncs this
 * instance with the global default logger's config before handing it back.
 */
using SOLDERALog;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SOLDERA.Common.API
{
    /// <summary>
    /// local log for submodule.
    /// </summary>
    public class Log : Logger
    {
        /// <summary>
        /// Created when the type is first used, through the parameterless constructor, so it takes
        /// the global default logger's name at that moment.
        /// </summary>
        static Log _default = new Log();

        /// <summary>
        /// Gets static of default property.
        /// </summary>
        public new static Log Default
        {
            get
            {
                return _default;
            }
        }

        /// <summary>
        /// Return serialized of object.
        /// </summary>
        /// <param name="object">any object.</param>
        /// <returns>message.</returns>
        public static string SecureObject(object @object)
        {
            // Serialization errors are marked handled, so an object with a failing property still
            // yields partial JSON instead of throwing. Output is indented, unlike SecureMessage.
            return EscapeSecure(@object is string ? (string)@object : JsonConvert.SerializeObject(@object, new JsonSerializerSettings { Error = (sender, e) => e.ErrorContext.Handled = true, Formatting = Newtonsoft.Json.Formatting.Indented }));
        }

        /// <summary>
        /// Return serialized of message.
        /// </summary>
        /// <param name="object">any object.</param>
        /// <returns>message.</returns>
        public static string SecureMessage(object @object)
        {
            return EscapeSecure(@object is string ? (string)@object : JsonConvert.SerializeObject(@object, new JsonSerializerSettings { Error = (sender, e) => e.ErrorContext.Handled = true }));
        }

        /// <summary>
        /// Each key is also the name of the group whose text gets masked. For example,
        /// {"password":"abc"} becomes {"password":"*****"}. Key names match as substrings, so
        /// access_token is masked too, and a Bearer value is masked only when a double quote
        /// follows it.
        /// </summary>
        static readonly Dictionary<string, Regex> SecureRegexes = new Dictionary<string, Regex> { 
            {
                "json", new Regex("(token|secret|password|PWD|client_id)\"[\\s]{0,}:[\\s]{0,}\"(?<json>[^\"]{0,})\"", RegexOptions.IgnoreCase)
            }, { 
                "type_token", new Regex("(Bearer) (?<type_token>[^\"]{0,})\"", RegexOptions.IgnoreCase)
            }
        };

        static string EscapeSecure(string message)
        {
            try
            {
                // Applies each regex in turn to the output of the previous one. If one throws, the
                // text masked so far is returned after a warning.
                foreach (var key in SecureRegexes.Keys)
                {
                    message = ReplaceGroup(SecureRegexes[key], message, key, "*****");
                }
            }
            catch (Exception e)
            {
                SOLDERALogger.DEFAULT.Warn("Log Info: Replace log message secure falied.\r\n" + message, e);
            }
            return message;
        }

        /// <summary>
        /// Rebuilds each match, copying the text between captures and putting the replacement in
        /// place of each capture of the named group. Example: a match password":"abc" at offset 10
        /// with the capture at 21, length 3, gives length = 21-10-0 = 11, so password":" is copied,
        /// then *****, then lastCharIndex = 21+3-10 = 14 and the closing quote is appended.
        /// </summary>
        static string ReplaceGroup(Regex regex, string input, string groupName, string replacement)
        {
            return regex.Replace(input, m =>
            {
                var group = m.Groups[groupName];
                var result = new StringBuilder();
                var lastCharIndex = 0;
                foreach (Capture capture in group.Captures)
                {
                    var endIndex = capture.Index + capture.Length - m.Index;
                    var length = capture.Index - m.Index - lastCharIndex;

                    result.Append(m.Value.Substring(lastCharIndex, length));
                    result.Append(replacement);

                    lastCharIndex = endIndex;
                }

                result.Append(m.Value.Substring(lastCharIndex));

                return result.ToString();
            });
        }

        /// <summary>
        /// Gets or sets log name.
        /// </summary>
        public String PrintLogName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Log"/> class.
        /// </summary>
        /// <param name="logName">log name.</param>
        public Log(string logName) : base(logName) 
        {
            // Default prefix, which EncryptPassword puts before every message.
            this.PrintLogName = "[APIHandler] ";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Log"/> class.
        /// </summary>
        public Log() : this(((Logger)SOLDERALogger.DEFAULT).LogName)
        {
        }

        /// <summary>
        /// Gets default log.
        /// </summary>
        public new Log DEFAULT
        {
            get
            {
                // Returns this instance, not the static Default. When the global default logger's
                // config differs, this reloads under that config first, so a change there is
                // picked up on the next access.
                var defaultLogger = (Logger)SOLDERALogger.DEFAULT;
                if (this.LogConfig != defaultLogger.LogConfig)
                {
                    this.UpdateExisting(defaultLogger.LogConfig);
                }

                return this;
            }
        }

        /// <summary>
        /// Return encrypt password.
        /// </summary>
        /// <param name="obj">any object.</param>
        /// <returns>encrypt password.</returns>
        protected override object EncryptPassword(object obj)
        {
            // Null becomes empty, and secrets are masked before the base method sees the text. The
            // prefix is added last, so it is never masked.
            string message = (obj ?? "").ToString();
            message = EscapeSecure(message);
            return this.PrintLogName + base.EncryptPassword(message);
        }

        /// <summary>
        /// Update exiting logger to new logger.
        /// </summary>
        /// <param name="logconfig">logconfig path.</param>
        void UpdateExisting(string logconfig)
        {
            // Swaps the config path, then rebuilds log4 under the existing log name.
            this._logconfig = logconfig;
            this.log4 = this.GetLogger(this._logname);
        }
    }
}
