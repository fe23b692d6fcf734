using System;
using soldera.Normalize.Encryption.Common;
using System.Reflection;
using System.IO;

namespace soldera.Normalize.Encryption
{
    public class EncryptionManager : FilterManager
    {
        /// <summary>
        /// Replaced by the value AddFilter returns, and cleared by RefreshList whenever a different
        /// event's filters are loaded.
        /// </summary>
        private FilterChain chain = new FilterChain();
        private FilterConfigurationReader reader;
        /// <summary>
        /// Table names of the event whose filters are in the chain now; InitFilterChain uses it to
        /// decide whether to rebuild.
        /// </summary>
        private string[] tables;
        /// <summary>
        /// Set only by InitFilterChainDefault, so that method does its work once per instance.
        /// </summary>
        private bool inited = false;
        /// <summary>
        /// Set when no configuration file is found; the guarded methods then skip the reader.
        /// </summary>
        private bool stop = false;
        private string configurationDirectory;
        private string configurationPath;
        /// <summary>
        /// Uses the assembly that defines the runtime type of this object.
        /// </summary>
        private string GetConfigurationDirectory()
        {
            Assembly executingAssembly = GetType().Assembly;
            string codeLocation = executingAssembly.Location;
            string packageRootDirectory = Path.GetDirectoryName(codeLocation);
            return packageRootDirectory;
        }

        /// <summary>
        /// Clears the chain and loads the filters of the event with id "default". There is no stop
        /// check here, so it relies on a reader having been created.
        /// </summary>
        public void InitFilterChainDefault()
        {
            if (inited)
            {
                return;
            }
            chain.RefreshList();
            string[] filters = reader.GetFiltersById("default");
            InitFilters("default", filters);
            inited = true;
        }
        
        /// <summary>
        /// Same search as the parameterless constructor, but for a caller-given file name.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        public EncryptionManager(string fileName)
        {
            configurationDirectory = GetConfigurationDirectory();
            string filePath = configurationDirectory + Path.DirectorySeparatorChar + fileName;
            try
            {
                if (!File.Exists(filePath))
                {
                    configurationDirectory = Directory.GetParent(configurationDirectory).FullName 
                                                + Path.DirectorySeparatorChar + "Conf";
                    filePath = configurationDirectory + Path.DirectorySeparatorChar + fileName;
                }
                if (!File.Exists(filePath))
                {
                    this.stop = true;
                    return;
                }
                SOLDERALog.SOLDERALogger.DEFAULT.Log("eeeell!" + filePath);
                reader = new EncryptionConfigurationReader(filePath);
            }
            catch (Exception ex)
            {
                Common.Log.Logger.Log(ex);
            }
        }

        /// <summary>
        /// Searches for the fixed file name and also records the full path in configurationPath.
        /// </summary>
        public EncryptionManager()
        {
            try
            {
                configurationDirectory = GetConfigurationDirectory();
                configurationPath = configurationDirectory + Path.DirectorySeparatorChar + "torsatra.encryption.config";
                if (!File.Exists(configurationPath))
                {
                    configurationDirectory = Directory.GetParent(configurationDirectory).FullName
                                                + Path.DirectorySeparatorChar + "Conf";
                    configurationPath = configurationDirectory + Path.DirectorySeparatorChar
                                                + "torsatra.encryption.config";
                }
                if (!File.Exists(configurationPath))
                {
                    this.stop = true;
                    return;
                }
                reader = new EncryptionConfigurationReader(configurationPath);
            }
            catch (Exception ex)
            {
                Common.Log.Logger.Log(ex);
            }
        }

        public bool CheckField(string field, string table)
        {
            if (stop)
            {
                return false;
            }
            return reader.CheckField(field, table);
        }

        /// <summary>
        /// Keeps the current chain when the table is among the cached tables, and otherwise clears
        /// it and rebuilds it from the event that owns the table. The comparison is exact, so reuse
        /// needs the configured spelling, letter case included.
        /// </summary>
        public void InitFilterChain(string table)
        {
            if (stop)
            {
                return;
            }
            // Used as a flag: 1 once the table is found among the cached names.
            int isCachedTable = 0;
            if (tables != null)
            {
                for (int i = 0; i < tables.Length; i++)
                {
                    if (table == tables[i])
                    {
                        isCachedTable = 1;
                    }
                }
                if (isCachedTable == 0)
                {
                    chain.RefreshList();
                    string id = reader.GetEventID(table);
                    // The cache is replaced with every table of the newly chosen event, so any of
                    // them can later reuse this chain.
                    tables = reader.GetAllTables(id);
                    string[] filters = reader.GetFilters(table);
                    InitFilters(id, filters);
                }
            }
            else
            {
                chain.RefreshList();
                string id = reader.GetEventID(table);
                tables = reader.GetAllTables(id);
                string[] filters = reader.GetFilters(table);
                InitFilters(id, filters);
            }
        }

        public bool CheckTable(string table)
        {
            if (stop)
            {
                return false;
            }
            return reader.CheckTable(table);
        }

        /// <summary>
        /// Each class name must resolve through Type.GetType, have a public parameterless
        /// constructor and implement Common.Filter. Its key is the text of the embedded resource in
        /// this assembly whose name equals the filter's first key path. Filters are appended in
        /// configuration order.
        /// </summary>
        private void InitFilters(string id, string[] filters)
        {
            if (filters != null && filters.Length != 0)
            {
                for (int j = 0; j < filters.Length; j++)
                {
                    Common.Filter filter = (Common.Filter)Activator.CreateInstance(Type.GetType(filters[j]));
                    // Each filter needs at least one key of type 'encryption' in the configuration
                    // for element 0 to exist.
                    string path = reader.GetKeyPaths(id, filters[j])[0];
                    string key = "";
                    Assembly asm = Assembly.GetExecutingAssembly();
                    string[] fileNames = asm.GetManifestResourceNames();
                    // If no resource name equals the path, the key stays as initialized.
                    foreach (string fileName in fileNames)
                    {
                        if (path.Equals(fileName))
                        {
                            using (Stream stream = asm.GetManifestResourceStream(fileName))
                            using (StreamReader streamObj = new StreamReader(stream))
                            {
                                key = streamObj.ReadToEnd();
                            }
                        }
                    }
                    filter.SetKey(key);
                    this.chain = chain.AddFilter(filter);
                }
            }
        }

        /// <summary>
        /// With stop set, the input comes back unchanged.
        /// </summary>
        public string Process(string source)
        {
            if (stop)
            {
                return source;
            }
            return chain.Process(source);
        }

        public string IdentifyTable(string table)
        {
            if (stop)
            {
                return null;
            }
            return reader.IdentifyTable(table);
        }

        public string IdentifyField(string field, string table)
        {
            if (stop)
            {
                return null;
            }
            return reader.IdentifyField(field, table);
        }

        public string[] GetAllTables(string id)
        {
            if (stop)
            {
                return null;
            }
            return reader.GetAllTables(id);
        }

        public string[] GetPrimaryKeys(string table)
        {
            if (stop)
            {
                return null;
            }
            return reader.GetPrimaryKeys(table);
        }

        public string[] GetAllFields(string table)
        {
            if (stop)
            {
                return null;
            }
            return reader.GetAllFields(table);
        }

        public string[] GetCacheFields(string table)
        {
            if (stop)
            {
                return null;
            }
            return reader.GetCacheFields(table);
        }
    }
}
