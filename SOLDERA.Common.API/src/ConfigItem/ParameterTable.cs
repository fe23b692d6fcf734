/*
 * Holds named string parameters for query text and rewrites that text with them. Keys are
 * upper-cased on every read and write, and each read or write is routed through the inherited
 * SessionManager helpers GetValue, SetValue and ReadTraverse, which can span several
 * ParameterTable sessions. AttachQueryVariables fills task variables, filling in blank task fields
 * first. The Escape, EscapeConfig and EscapeVersion methods then rewrite the query: they
 * substitute placeholders built by the chosen key formatter, resolve ${key} tokens repeatedly, and
 * strip version markers that the given version satisfies. New sessions get an empty table that
 * shares the log and the formatter.
 */
using SOLDERALog;
using torsatra.Common.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Xml.Linq;

namespace SOLDERA.Common.API.ConfigItem
{
    /// <summary>
    /// Holds a user name and a password. Inside this namespace, this type takes precedence over
    /// System.Net.NetworkCredential even though System.Net is imported.
    /// </summary>
    public class NetworkCredential
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class ParameterTable : SessionManager, IDictionary<string, string>
    {
        /// <summary>
        /// For the key "TASK_ID", FormatKeyDefault gives "${TASK_ID}" and FormatKeyOldStyle gives
        /// "${TASK_ID}$". The constructor stores one of them, and Escape uses it to build the text
        /// to search for.
        /// </summary>
        public static readonly Func<string, string> FormatKeyDefault = key => "${" + key + "}";
        public static readonly Func<string, string> FormatKeyOldStyle = key => "${" + key + "}$";

        /// <summary>
        /// The getter first checks ContainsKey and throws a plain Exception naming a missing key.
        /// In the read lambda, a session whose data lacks the upper-cased key yields null unless
        /// end is set. The second lambda is true for a session that lacks the key.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (!ContainsKey(key))
                {
                    throw new Exception("key is not found. " + key);
                }
                return GetValue(
                    (obj, end) =>
                    {
                        if (!end && !((ParameterTable)obj).data.ContainsKey(key.ToUpper()))
                            return null;
                        return ((ParameterTable)obj).data[key.ToUpper()];
                    },
                    (obj, value) => !((ParameterTable)obj).data.ContainsKey(key.ToUpper()));
            }
            // The setter upper-cases the key and overwrites any existing value, so "task_id" and
            // "TASK_ID" name one entry.
            set
            {
                SetValue(
                    obj =>
                        ((ParameterTable)obj).data [key.ToUpper()] = value
                );
            }
        }

        /// <summary>
        /// Per-session storage. Every member that writes here upper-cases the key first.
        /// </summary>
        private IDictionary<string, string> data = new Dictionary<string, string>();

        private Func<IBDNALog> log;


        /// <summary>
        /// The given factory is invoked once, and its result is wrapped in an APILog that prefixes
        /// "[Parameter] ". The stored closure hands back that same wrapper on every call.
        /// </summary>
        public ParameterTable(Func<IBDNALog> log, Func<string, string> formatKey)
        {
            APILog _log = new APILog ( log.Invoke() );
            _log.PrintLogName = "[Parameter] ";
            this.log = () => _log;
            this.formatKey = formatKey;
        }

        /// <summary>
        /// Walks only this instance's own keys, but reads each value through the indexer. The clone
        /// may use a different formatter, for example to switch old-style placeholders to the
        /// default form.
        /// </summary>
        public ParameterTable Clone(Func<string, string> formatKey)
        {
            var clone = new ParameterTable(this.log, formatKey);
            foreach (var key in data.Keys)
            {
                clone[key] = this[key];
            }
            return clone;
        }

        /// <summary>
        /// int.Parse throws FormatException for a non-numeric part; "*" is checked before parsing.
        /// Trace "4.3" against "4.*.1": part 0 is equal, so the loop goes on; part 1 is "*", so it
        /// continues; at part 2 the server side has run out while "1" remains, so the result is
        /// false.
        /// </summary>
        public bool IsVersionGreaterOrEqual(string serveVersion, string applyVersion)
        {
            string[] serveVersionArray = serveVersion.Split('.');
            string[] applyVersionArray = applyVersion.Split('.');

            // Compares dot-separated parts from the left. When both run out together they are
            // equal, so the result is true. Extra parts on the server side count as greater, so
            // "4.2.1" against "4.2" gives true, while "4.2" against "4.2.1" gives false. A
            // "*" part counts as equal to any part at the same position.
            for (int i=0; ;i++)
            {
                if (serveVersionArray.Length <= i && applyVersionArray.Length <= i)
                {
                    return true;
                }
                else if (serveVersionArray.Length <= i && applyVersionArray.Length > i)
                {
                    return false;
                }
                else if (applyVersionArray.Length <= i && serveVersionArray.Length > i)
                {
                    return true;
                }
                else if (serveVersionArray[i] == "*" || applyVersionArray[i] == "*")
                {
                    continue;
                }
                else if (int.Parse(serveVersionArray[i]) > int.Parse(applyVersionArray[i]))
                {
                    return true;
                }
                else if (int.Parse(serveVersionArray[i]) < int.Parse(applyVersionArray[i]))
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// InitAPITaskDTO runs first and may change the DTO. The resolved values are then written
        /// under seven upper-case keys, and null names become empty strings.
        /// </summary>
        public void AttachQueryVariables(APITaskDTO apiTaskDTO, IBussinessService bussinessService)
        {
            InitAPITaskDTO(apiTaskDTO, bussinessService);
            this["INVENTORY_ID"] = apiTaskDTO.InventoryId.ToString();
            this["TASK_ID"] = apiTaskDTO.TaskId.ToString();
            this["TORSATRA_DBO_NAME"] = (apiTaskDTO.NormalizeDBOName ?? "").ToString();
            this["PUB_DBO_NAME"] = (apiTaskDTO.PublishDBOName ?? "").ToString();
            this["COMPANY_NAME"] = (apiTaskDTO.CompanyName ?? "").ToString();
            // Seconds since 1970-01-01, measured from local DateTime.Now and rounded to a whole
            // number by Convert.ToInt64.
            this["DATA_TOKEN"] = Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
            this["DISCSOURCELIST"] = (apiTaskDTO.DiscSourceList ?? "").ToString();
        }

        /// <summary>
        /// An id is looked up only when ProcessId is positive and that id is not. A failed lookup
        /// is logged with the ProcessId and then rethrown unchanged. Null or empty DBO names are
        /// taken from NormConfig.
        /// </summary>
        private void InitAPITaskDTO(APITaskDTO apiTaskDTO, IBussinessService bussinessService)
        {
            if (0 < apiTaskDTO.ProcessId && apiTaskDTO.InventoryId <= 0)
            {
                try
                {
                    apiTaskDTO.InventoryId = bussinessService.GetInventoryIdByProcessId(apiTaskDTO.ProcessId);
                }
                catch (Exception e)
                {
                    this.log().Error(string.Format("get InventoryId failed with ProcessId:{0}.", apiTaskDTO.ProcessId), e);
                    throw;
                }
            }
            if (0 < apiTaskDTO.ProcessId && apiTaskDTO.TaskId <= 0)
            {
                try
                {
                    apiTaskDTO.TaskId = bussinessService.GetTaskIdByProcessId(apiTaskDTO.ProcessId);
                }
                catch (Exception e)
                {
                    this.log().Error(string.Format("get TaskId failed with ProcessId:{0}.", apiTaskDTO.ProcessId), e);
                    throw;
                }
            }
            if (string.IsNullOrEmpty(apiTaskDTO.NormalizeDBOName))
            {
                apiTaskDTO.NormalizeDBOName = torsatra.Common.Configuration.NormConfig.Load().Instance.Normalize.Normalize_DB_Name;
            }
            if (string.IsNullOrEmpty(apiTaskDTO.PublishDBOName))
            {
                apiTaskDTO.PublishDBOName = NormConfig.Load().Instance.Normalize.Publish_DB_Name;
            }
        }

        /// <summary>
        /// Every public property becomes a key, using its name and the ToString of its value; a
        /// null value becomes "". The names are not upper-cased, but matching ignores case anyway.
        /// </summary>
        public string EscapeObject(object @object, string query)
        {
            return Escape(query, @object.GetType().GetProperties().ToDictionary(i => i.Name, i => (i.GetValue(@object) ?? "").ToString()));
        }

        public string Escape(string query)
        {
            return Escape(query, this);
        }

        /// <summary>
        /// Ignores case when replacing. After each insertion the search resumes past the inserted
        /// text, so a replacement that contains the pattern is not expanded again. Replacing "${A}"
        /// with "x${A}" in "${A}" gives "x${A}" after one pass.
        /// </summary>
        private static string Replace(string thisString, string oldValue, string newValue, StringComparison stringComparison)
        {
            var start = thisString;
            var pos = start.IndexOf(oldValue, stringComparison);
            while (pos != -1)
            {
                start = start.Remove(pos, oldValue.Length);
                start = start.Insert(pos, newValue);
                pos = pos + newValue.Length;
                pos = start.IndexOf(oldValue, pos, stringComparison);
            }
            return start;
        }

        /// <summary>
        /// Makes one pass per key, in the context's key order. A substituted value that contains a
        /// placeholder is expanded only if its key comes later in that order. When the context is
        /// this table, the keys come from TraverseKeys.
        /// </summary>
        public string Escape(string query, IDictionary<string, string> context)
        {
            foreach (var key in context.Keys)
            {
                query = Replace(query, formatKey(key), context[key], StringComparison.OrdinalIgnoreCase);
            }
            return query;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        private Func<string, string> formatKey
        {
            get; set;
        }


        #region implement IDictionary<string,string>

        public ICollection<string> Keys
        {
            get { return TraverseKeys().ToList(); }
        }

        /// <summary>
        /// Lazily yields each key once, in the order ReadTraverse visits the sessions. Because
        /// stored keys are upper-case, removing duplicates ignores case in effect.
        /// </summary>
        private IEnumerable<string> TraverseKeys()
        {
            var keys = new List<string>();
            foreach (var context in ReadTraverse())
                foreach (string key in ((ParameterTable)context).data.Keys)
                    if (!keys.Contains(key))
                    {
                        keys.Add(key);
                        yield return key;
                    }
        }

        /// <summary>
        /// Reads each value through the indexer, in the order of Keys.
        /// </summary>
        public ICollection<string> Values
        {
            get
            {
                var keys = Keys;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (var key in keys)
                {
                    dic[key] = this[key];
                }
                return dic.Values;
            }
        }

        /// <summary>
        /// Counts the distinct keys across every traversed session, not only this instance's data.
        /// </summary>
        public int Count
        {
            get
            {
                var keys = Keys;
                return keys.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return GetValue(obj => ((ParameterTable)obj).data.IsReadOnly);
            }
        }

        /// <summary>
        /// Collects distinct markers such as "--V=4.2" or "--V=4.*". Each marker that versionInfo
        /// equals or exceeds is deleted, along with every other occurrence of the same text. With
        /// versionInfo "4.3", "--V=4.2 AND x=1" becomes " AND x=1", while "--V=5.0" stays in place.
        /// </summary>
        public string EscapeVersion(string query, string versionInfo)
        {
            foreach (var version in Regex.Matches(query, @"--V=(?<V>(\d+\.)?(\d+\.)?(\*|\d+))",RegexOptions.IgnoreCase).Cast<Match>().Select(i=>i.Groups["V"].Value).Distinct().ToArray())
            {
                if (IsVersionGreaterOrEqual(versionInfo, version))
                {
                    query = Replace(query, "--V=" + version, "", StringComparison.OrdinalIgnoreCase);
                    log().Debug("\"--V=" + version + "\" in query is escaped. version=[" + versionInfo + "]");
                }
            }
            return query;
        }

        public string EscapeConfig(string query, AppSettingsSection appSettingsSection)
        {
            return EscapeConfig(query, appSettingsSection.Settings.Cast<KeyValueConfigurationElement>().ToDictionary(i => i.Key, i => i.Value));
        }

        /// <summary>
        /// Substitutes repeatedly, so values that contain further ${key} tokens get resolved too.
        /// The loop ends when no tokens remain or a pass changes nothing. A token with no entry
        /// throws from the dictionary indexer. With the old-style formatter, "${K}" never matches
        /// "${K}$", so the loop stops after one unchanged pass.
        /// </summary>
        public string EscapeConfig(string query, IDictionary<string, string> appSettingsSection)
        {
            string previousQuery = "";
            var tokens = GetEscapeConfigTokens(query);
            while (tokens.Length > 0)
            {
                previousQuery = query;
                query = Escape(query, tokens.ToDictionary(i => i, i => appSettingsSection[i]));
                tokens = GetEscapeConfigTokens(query);
                if (query == previousQuery)
                {
                    break;
                }
            }
            return query;
        }

        public string EscapeConfig(string query)
        {
            return EscapeConfig(query, this);
        }

        /// <summary>
        /// Keys may contain only letters, digits and underscores. Duplicates are removed
        /// case-sensitively, so "${a}" and "${A}" are both returned.
        /// </summary>
        private static string[] GetEscapeConfigTokens(string query)
        {
            return (from i in Regex.Matches(query, @"\$\{(?<key>\w+)\}", RegexOptions.IgnoreCase).Cast<Match>() select i.Groups["key"].Value).Distinct().ToArray();
        }

        /// <summary>
        /// A null key throws NullReferenceException at ToUpper.
        /// </summary>
        public bool ContainsKey(string key)
        {
            return GetValue(obj => ((ParameterTable)obj).data.ContainsKey(key.ToUpper()));
        }

        /// <summary>
        /// Unlike the indexer, Add throws ArgumentException when the upper-cased key is already
        /// present.
        /// </summary>
        public void Add(string key, string value)
        {
            SetValue(
                obj =>
                    ((ParameterTable)obj).data.Add(key.ToUpper(), value)
            );
        }

        public bool Remove(string key)
        {
            return SetValue(
                obj =>
                    ((ParameterTable)obj).data.Remove(key.ToUpper())
            );
        }

        /// <summary>
        /// A lambda cannot assign an out parameter, so the found value goes through the captured
        /// v2. The value returned is whatever the last lambda call stored.
        /// </summary>
        public bool TryGetValue(string key, out string value)
        {
            string v2 = null;
            var v = GetValue(
                obj =>
                {
                    string v1;
                    var result = ((ParameterTable)obj).data.TryGetValue(key.ToUpper(), out v1);
                    v2 = v1;
                    return result;
                }
            );
            value = v2;
            return v;
        }

        public void Add(KeyValuePair<string, string> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            SetValue(
                obj =>
                    ((ParameterTable)obj).data.Clear()
            );
        }

        /// <summary>
        /// The key is upper-cased, but the value must match exactly, including case.
        /// </summary>
        public bool Contains(KeyValuePair<string, string> item)
        {
            return GetValue(
                obj =>
                    ((ParameterTable)obj).data.Contains(new KeyValuePair<string, string>(item.Key.ToUpper(), item.Value))
            );
        }

        /// <summary>
        /// Writes every traversed key from arrayIndex onward. If the array is too short, it throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            var keys = Keys.ToArray();
            int j = 0;
            for (int i = arrayIndex; j < keys.Length; i++)
            {
                array[i] = new KeyValuePair<string, string>(keys[j], this[keys[j]]);
                j++;
            }
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            return SetValue(
                obj =>
                    ((ParameterTable)obj).data.Remove(new KeyValuePair<string, string>(item.Key.ToUpper(), item.Value))
            );
        }

        /// <summary>
        /// Lazy: each value is read through the indexer as the enumeration reaches its key.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            foreach (var key in TraverseKeys()) {
                yield return new KeyValuePair<string, string>(key, this[key]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion


        /// <summary>
        /// The argument is ignored. The new table's constructor wraps the shared log in a further
        /// APILog.
        /// </summary>
        protected override SessionManager CreateOpenSession(object value)
        {
            return new ParameterTable(log, formatKey);
        }

        protected override SessionManager CreateNewSession(object value)
        {
            return new ParameterTable(log, formatKey);
        }
    }
}
