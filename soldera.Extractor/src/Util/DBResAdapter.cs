/*
 * Implements IResolver by forwarding every call to one of two wrapped resolvers. Because
 * IsDirectTypedConfig returns true, ResolveVisible selects the DirectTypedResolver.
 * InternalSchemaListBind loads config texts from a discovery resource into a map keyed by display
 * name. It orders those keys into a combo-box list with a separator and tells the drawing code
 * which entries are enabled. SOLDERAPackageHelper reads resources from a file beside the
 * application when one exists, and otherwise from the package file, with retries.
 * EmptyEncryptionManager is a FilterManager that passes text through unchanged and reports no
 * tables or fields.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using soldera.Extractor.DAO;
using soldera.Extractor.DBType;
using soldera.Extractor.DBResResolve;
using soldera.Normalize.Encryption.Common;
using torsatra.Common.Configuration;
using torsatra.Common.DTO.Jober.Config;
using SOLDERA.Package;

namespace soldera.Extractor.Util
{
    public class DBResAdapter : IResolver
    {
        private ListBindResolver listResolver;
        private DirectTypedResolver typedResolver;
        private IResolver resolver;

        /// <summary>
        /// Returns true unconditionally, so every branch that tests it takes the typed-resolver
        /// path.
        /// </summary>
        public static bool IsDirectTypedConfig()
        {
            return true;
        }

        /// <summary>
        /// Calls ResolveVisible so that resolver is set before any facade method runs.
        /// </summary>
        public DBResAdapter(ListBindResolver listResolver, DirectTypedResolver typedResolver)
        {
            this.listResolver = listResolver;
            this.typedResolver = typedResolver;

            ResolveVisible();
        }

        public void ResolveVisible()
        {
            // Picks the active resolver. resolverX on the next line is whichever of the two was
            // not picked.
            resolver = IsDirectTypedConfig() ? (IResolver) typedResolver : listResolver;

            var resolverX = resolver != listResolver ? listResolver : (IResolver) typedResolver;

            // If either resolver is null, visibility is left alone, but the resolver field has
            // already been assigned above.
            if (resolverX != null && resolver != null)
            {
                // Hides the inactive resolver first. The active one is then shown only when
                // GeneralResAdapter reports the Regular resource type, so both can end up hidden.
                resolverX.SetVisible(false);
                resolver.SetVisible(GeneralResAdapter.GetResourceType() == GeneralResAdapter.ResourceTypes.Regular);
            }
        }

        #region Private Tools

        /// <summary>
        /// Holds config texts keyed by display name. GetSortedKeyList must run before IsItemEnabled
        /// because it fills nameAsSortedKeys, and SetSelectedKey must run before
        /// FactorSelectedExtractorConfigReader.
        /// </summary>
        public class InternalSchemaListBind
        {

            public static class OriginNameAsKey
            {
                private static readonly Font FixedFont = new Font("Microsoft Sans Serif", 8.25F);
                /// <summary>
                /// These keys head the list and are the only entries IsItemEnabled reports as
                /// enabled. They only match map entries whose upper-cased name is the same text,
                /// e.g. "HPDDMI (MYSQL)".
                /// </summary>
                public static readonly string[] EnabledKeys =
                {
                    "ALTIRIS7.(7.X)"     + " (MSS)",
                    "HPDDMI"             + " (MYSQL)",
                    "CASPER9"            + " (MYSQL)",
                    "LANDESK"            + " (MSS)",
                    "SCCM"
                };

                /// <summary>
                /// Returns the key unchanged. It has the same shape as the padding version in
                /// ColumnarNameAsKey.
                /// </summary>
                public static string FormatNameAsKey(string key)
                {
                    return key;
                }

                /// <summary>
                /// Switches the combo box to owner draw and hooks DrawItem, so each item is painted
                /// by the helper with enabled state decided by listBind. Each call adds another
                /// handler.
                /// </summary>
                public static void BindComboBox(ComboBox comboBox, InternalSchemaListBind listBind)
                {
                    comboBox.DrawMode = DrawMode.OwnerDrawFixed;
                    comboBox.DrawItem += (sender, e) => GeneralResAdapter.WinFormHelper.DrawComboBoxItem((ComboBox)sender, e, e1 => listBind.IsItemEnabled(e1));
                }

                /// <summary>
                /// Numbers the list entries in order. The enabled keys take indexes 0 to 4 and the
                /// dash separator takes 5. The remaining map keys, sorted, follow from 6. For a map
                /// with "SCCM", "ZZ" and "AA", "AA" is 6 and "ZZ" is 7. The enabled keys are listed
                /// even when the map lacks them.
                /// </summary>
                public static IEnumerable<string> GetSortedKeyList(IDictionary<string, string> valueMap, out IDictionary<int, string> nameAsSortedKeys)
                {
                    int runtimeIndex = 0;

                    var prefixKeys = EnabledKeys.Concat(new[] { "-------------------------------------------------------------------------------------" });
                    // Both dictionaries share the runtimeIndex counter. The arguments are
                    // evaluated left to right, so the prefix indexes are assigned before the map
                    // keys are numbered.
                    nameAsSortedKeys = Enumerable.Concat(
                        prefixKeys.ToDictionary(i => runtimeIndex++, i => i),
                        valueMap.Where(i => !EnabledKeys.Contains(i.Key)).OrderBy(i => i.Key).ToDictionary(i => runtimeIndex++, i => i.Key)
                        ).ToDictionary(i => i.Key, i => i.Value);

                    return nameAsSortedKeys.Values;
                }
            }


            /// <summary>
            /// Pads display names to a fixed width so the " (...)" suffixes line up in a monospaced
            /// font. It also prefixes each entry with a three-character enabled or disabled hint.
            /// </summary>
            public static class ColumnarNameAsKey
            {
                private static readonly int itemTextMaxLength = 40;

                private static readonly string disabledItemHint = "** ";
                private static readonly string enabledItemHint = "   ";
                private static readonly Font FixedFont = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
                public static readonly string[] EnabledKeys =
                {
                    FormatNameAsKey("Altiris 7.x   (MSS)",   enabledItemHint),
                    FormatNameAsKey("HP DDMI     (MYSQL)",   enabledItemHint),
                    FormatNameAsKey("Casper 9    (MYSQL)",   enabledItemHint),
                    FormatNameAsKey("LANDesk       (MSS)",   enabledItemHint),
                    FormatNameAsKey("SCCM          (MSS)",   enabledItemHint)
                };

                /// <summary>
                /// Inserts spaces before the last " (" so the whole string is 40 characters long.
                /// For "SCCM (MSS)" (10 characters), 30 spaces follow "SCCM", giving 4 + 30 + 6 =
                /// 40. Keys with no " (" or already 40 characters or longer come back unchanged.
                /// </summary>
                public static string FormatNameAsKey(string key)
                {
                    var index = key.LastIndexOf(" (");
                    if (index < 0)
                    {
                        return key;
                    }

                    var tail = key.Substring(index);
                    var keyWithoutTail = key.Substring(0, index);

                    var exceedLength = itemTextMaxLength - key.Length;
                    keyWithoutTail += exceedLength <= 0 ? "" : string.Join("", new string[exceedLength].Select(n => " "));

                    return keyWithoutTail + tail;
                }

                /// <summary>
                /// Pads to 40 characters, then puts the hint in front and drops as many trailing
                /// padding characters as the hint is long, keeping the width. "SCCM (MSS)" becomes
                /// "** " + "SCCM" + 27 spaces + " (MSS)", which is still 40. Without " (", the hint
                /// is simply prepended.
                /// </summary>
                private static string FormatNameAsKey(string key, string hintText)
                {
                    key = FormatNameAsKey(key);
                    var keyWithHint = key;
                    var index = key.LastIndexOf(" (");
                    if (index < 0)
                    {
                        keyWithHint = hintText + key;
                    }
                    else
                    {
                        var tail = key.Substring(index);
                        var middle = key.Substring(0, index);
                        keyWithHint = hintText + middle.Substring(0, middle.Length - hintText.Length) + tail;
                    }

                    return FormatNameAsKey(keyWithHint);
                }

                /// <summary>
                /// Renames a map entry to its hinted form and keeps its value. The key must exist,
                /// or the indexer throws KeyNotFoundException.
                /// </summary>
                private static void FormatNameAsKey(string key, string hintText, IDictionary<string, string> valueMap)
                {
                    var newKeyWithHint = FormatNameAsKey(key, hintText);
                    valueMap[newKeyWithHint] = valueMap[key];
                    valueMap.Remove(key);
                }

                /// <summary>
                /// Replaces each of the five source entries with an enabled display key. Names with
                /// different inner spacing pad to the same 40-character string, so "Altiris 7.x
                /// (MSS)" here equals the EnabledKeys entry built from "Altiris 7.x   (MSS)". Each
                /// source key must already be in the map, or the lookup throws.
                /// </summary>
                public static IEnumerable<string> GetSortedKeyList(IDictionary<string, string> valueMap, out IDictionary<int, string> nameAsSortedKeys)
                {
                    valueMap[FormatNameAsKey("Altiris 7.x            (MSS)", enabledItemHint)] = valueMap[FormatNameAsKey("ALTIRIS7.(7.X)  (MSS)")];
                    valueMap.Remove(FormatNameAsKey("ALTIRIS7.(7.X)  (MSS)"));

                    valueMap[FormatNameAsKey("HP DDMI              (MYSQL)", enabledItemHint)] = valueMap[FormatNameAsKey("HPDDMI        (MYSQL)")];
                    valueMap.Remove(FormatNameAsKey("HPDDMI        (MYSQL)"));

                    valueMap[FormatNameAsKey("Casper 9             (MYSQL)", enabledItemHint)] = valueMap[FormatNameAsKey("CASPER9       (MYSQL)")];
                    valueMap.Remove(FormatNameAsKey("CASPER9       (MYSQL)"));

                    valueMap[FormatNameAsKey("LANDesk                (MSS)", enabledItemHint)] = valueMap[FormatNameAsKey("LANDESK         (MSS)")];
                    valueMap.Remove(FormatNameAsKey("LANDESK         (MSS)"));

                    valueMap[FormatNameAsKey("SCCM                   (MSS)", enabledItemHint)] = valueMap[FormatNameAsKey("SCCM")];
                    valueMap.Remove(FormatNameAsKey("SCCM"));

                    // Copies the key list into an array before renaming, because changing the
                    // dictionary while enumerating its Keys would throw.
                    foreach (var key in valueMap.Keys.Where(k => !EnabledKeys.Contains(k)).ToArray())
                    {
                        FormatNameAsKey(key, disabledItemHint, valueMap);
                    }

                    var runtimeIndex = 0;
                    var prefixKeys = EnabledKeys.Concat(new[] { "-------------------------------------------------------------------------------------" });
                    nameAsSortedKeys = Enumerable.Concat(
                        prefixKeys.ToDictionary(i => runtimeIndex++, i => i),
                        valueMap.OrderBy(i => i.Key.Substring((EnabledKeys.Contains(i.Key) ? disabledItemHint : disabledItemHint).Length)).ToDictionary(i => runtimeIndex++, i => i.Key)
                        ).ToDictionary(i => i.Key, i => i.Value);

                    return nameAsSortedKeys.Values;
                }
            }

            /// <summary>
            /// A negative index, such as the -1 passed when nothing is selected, is disabled, and
            /// so is the dash separator. Any other entry is enabled only if it is one of
            /// OriginNameAsKey.EnabledKeys. An index that is not in nameAsSortedKeys throws
            /// KeyNotFoundException.
            /// </summary>
            public bool IsItemEnabled(int index)
            {
                if(index < 0)
                {
                    return false;
                }
                var key = nameAsSortedKeys[index];
                if (key.StartsWith("-"))
                {   
                    return false;
                }
                return OriginNameAsKey.EnabledKeys.Contains(key);
            }

            public bool IsItemEnabled(DrawItemEventArgs drawProvider)
            {
                return IsItemEnabled(drawProvider.Index);
            }

            public bool IsItemEnabled(ListControl drawProvider)
            {
                return IsItemEnabled(drawProvider.SelectedIndex);
            }

            private string selectedExtractorConfigKey;
            private IDictionary<int, string> nameAsSortedKeys;

            /// <summary>
            /// Maps the upper-cased display key to the config XML text, with the host limit already
            /// substituted.
            /// </summary>
            private IDictionary<string, string> extractorConfigMap = new Dictionary<string, string>();


            private static readonly int limit_HOST_NUM = 1000;


            /// <summary>
            /// Keeps configs whose type is "trial" in any case and whose display name does not
            /// contain "ncm". For example, "Foo.Trial.extractor.config" becomes "Foo
            /// .extractor.config", then "Foo  .config", then "Foo  ", then "Foo " and finally "FOO"
            /// after trimming and upper-casing. A later config with the same key overwrites an
            /// earlier one.
            /// </summary>
            public InternalSchemaListBind()
            {
                var disc = new SOLDERADiscCfgMgr(SOLDERAPackageHelper.GetResource(SOLDERAPackageHelper.SOLDERA_DISCOVERY_JSON));
                foreach (var config in disc.GetNormalizeConfigList().Where(testConfig => testConfig.ConfigType.ToLower() == "trial" && !testConfig.DisplayName.ToLower().Contains("ncm")))
                {
                    extractorConfigMap[
                        OriginNameAsKey.FormatNameAsKey(
                            config.DisplayName.Replace(".trial", " ").Replace(".Trial", " ").Replace(".extractor", " ").Replace(".config", "").Replace("  ", " ").Trim()).ToUpper()
                    ] = SOLDERAPackageHelper.GetXMLResource(config.FileName).Replace("@TOP_HOST_NUM", limit_HOST_NUM.ToString());
                }
            }

            public void SetSelectedKey(string key)
            {
                this.selectedExtractorConfigKey = key;
            }

            /// <summary>
            /// Throws KeyNotFoundException for a key that is not in the map.
            /// </summary>
            public string GetSchemaStream(string key)
            {
                return extractorConfigMap[key];
            }

            public IEnumerable<string> GetSchemaKeyList()
            {
                return extractorConfigMap.Keys;
            }

            public IEnumerable<string> GetSortedKeyList()
            {
                return OriginNameAsKey.GetSortedKeyList(extractorConfigMap, out nameAsSortedKeys);
            }

            /// <summary>
            /// Encodes the selected config as UTF-8 in memory. A key that was never set throws
            /// ArgumentNullException, and an unknown key throws KeyNotFoundException.
            /// </summary>
            public StreamReader FactorSelectedExtractorConfigReader()
            {
                return new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(extractorConfigMap[selectedExtractorConfigKey])));
            }
        }

        /// <summary>
        /// Implements FilterManager as a no-op. Checks return false, Process returns its input, the
        /// identify methods return null and every list is an empty array.
        /// </summary>
        public class EmptyEncryptionManager : FilterManager
        {
            public void InitFilterChain(string table)
            {
            }

            public bool CheckTable(string table)
            {
                return false;
            }

            public bool CheckField(string field, string table)
            {
                return false;
            }

            public string Process(string source)
            {
                return source;
            }

            public string IdentifyTable(string table)
            {
                return null;
            }

            public string IdentifyField(string field, string table)
            {
                return null;
            }

            public string[] GetAllTables(string id)
            {
                return new string[0];
            }

            public string [] GetPrimaryKeys(string table)
            {
                return new string[0];
            }

            public string[] GetAllFields(string table)
            {
                return new string[0];
            }

            public string[] GetCacheFields(string table)
            {
                return new string[0];
            }

            public void InitFilterChainDefault()
            {
            }
        }

        public static class SOLDERAPackageHelper
        {
            /// <summary>
            /// The package file is expected next to the application's base directory.
            /// </summary>
            static string myPackagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BDNARES.bpk");

            public static readonly FileKey SOLDERA_DISCOVERY_JSON = new FileKey("SOLDERA.Discovery.json");
            public static readonly FileKey SOLDERA_TableCfg_JSON = new FileKey("SOLDERA.TableCfg.json");
            public static readonly FileKey NCM_VALIDATION_EXTRACTOR_CONFIG = new FileKey("ncm.validation.extractor.config");
            public static readonly FileKey NCM_VALIDATION_LOADER_CONFIG = new FileKey("ncm.validation.loader.config");

            public static string GetResource(FileKey key)
            {
                return GetResource(key.Name);
            }

            /// <summary>
            /// A file with this name in the base directory takes priority over the package.
            /// Otherwise the package is opened up to 5 times, with a 1-second sleep after each
            /// failure. After the fifth failure a warning is logged and the original exception is
            /// rethrown.
            /// </summary>
            public static string GetResource(string key)
            {
                var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, key);
                if (File.Exists(file))
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Debug($"Read local File {file}");

                    string str = "";
                    using (StreamReader rd = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read)))
                    {
                        str = rd.ReadToEnd();
                    }
                    return str;
                }

                int retryCount = 5;
                for (int i = 0; i < retryCount;)
                {
                    try
                    {
                        using (Package package = new Package(myPackagePath))
                        {
                            SOLDERALog.SOLDERALogger.DEFAULT.Debug($"Package File {key}");
                            return package.LoadFileString(key);
                        }
                    }
                    catch (System.Exception)
                    {
                        i++;
                        System.Threading.Thread.Sleep(1000);
                        if (i == retryCount)
                        {
                            SOLDERALog.SOLDERALogger.DEFAULT.Warn($"Read Package File failed. Retry[{i.ToString()}]");
                            throw;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Reads the XML resource, package or local, and deserializes it into a
            /// StringDictionary. PropertiesToXml below does the reverse.
            /// </summary>
            public static StringDictionary GetXmlProperties(string key)
            {
                string xml = SOLDERAPackageHelper.GetXMLResource(key);
                return SerializeHelper.DeSerilizeObjectByXMLString<StringDictionary>(xml);
            }

            public static string PropertiesToXml(StringDictionary dictObject)
            {
                return SerializeHelper.SerilizeObject(dictObject);
            }

            /// <summary>
            /// Works like GetResource, except that a local file is read as UTF-8 and package bytes
            /// are decoded by a StreamReader, which defaults to UTF-8 and honours a byte-order
            /// mark. The final failure is logged as an error with the exception before the rethrow.
            /// </summary>
            public static string GetXMLResource(string key)
            {
                var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, key);
                if (File.Exists(file))
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Debug($"Read local File {file}");
                    return File.ReadAllText(file, Encoding.UTF8);
                }

                int retryCount = 5;
                for (int i = 0; i < retryCount;)
                {
                    try
                    {
                        byte[] b;
                        using (Package package = new Package(myPackagePath))
                        {
                            SOLDERALog.SOLDERALogger.DEFAULT.Debug($"Package XML File {key}");
                            b = package.LoadFileBytes(key);
                            using (MemoryStream memoryStream = new MemoryStream(b))
                            {
                                memoryStream.Flush();
                                memoryStream.Position = 0;
                                StreamReader rd = new StreamReader(memoryStream);
                                return rd.ReadToEnd();
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        i++;
                        System.Threading.Thread.Sleep(1000);
                        if (i == retryCount)
                        {
                            SOLDERALog.SOLDERALogger.DEFAULT.Error($"Read Package File failed. Retry[{i.ToString()}]", ex);
                            throw;
                        }
                    }
                }

                return null;
            }
        }
        #endregion
        #region Facade Implementation

        /// <summary>
        /// Each facade method forwards to the resolver chosen in ResolveVisible. If that resolver
        /// is null, they throw NullReferenceException.
        /// </summary>
        public IDatabase FactorIDatabase()
        {
            return resolver.FactorIDatabase();
        }

        public StreamReader FactorSchemaReader()
        {
            return resolver.FactorSchemaReader();
        }

        public FilterManager FactorFilterManager()
        {
            return resolver.FactorFilterManager();
        }

        public void SetVisible(bool value)
        {
            resolver.SetVisible(value);
        }

        public void SetConnTitle(string value)
        {
            resolver.SetConnTitle(value);
        }

        public void SetOutput(string value)
        {
            resolver.SetOutput(value);
        }

        public string GetOutput()
        {
            return resolver.GetOutput();
        }

        public TextBoxBase GetOutputTextBox()
        {
            return resolver.GetOutputTextBox();
        }

        public ButtonBase GetTaskButton()
        {
            return resolver.GetTaskButton();
        }

        public string GetOutputFormat() { return resolver.GetOutputFormat(); }

        #endregion
    }
}
