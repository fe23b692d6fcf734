/*
 * Loads the normalize settings from one XML file. Load takes the path from ConfigFile. It either
 * deserializes the file or, when the file is absent, returns a fresh instance. The constructors
 * fill every section, so Normalize.NDBDBA_DBConnection and NormalizeConsole.Items are not null
 * either way. ToItem turns the console items into a DataItem for lookups that ignore case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SOLDERALog;
using torsatra.Common.Model;
using torsatra.Common.Util;

namespace torsatra.Common.Configuration
{
    /// <summary>
    /// The normalize settings file %TORSATRA_HOME%\Conf\NormConfig.xml (the program folder when
    /// TORSATRA_HOME is not set):
    /// &lt;NormConfig&gt;
    ///   &lt;Normalize Normalize_DB_Name="" Publish_DB_Name="" DatabaseType="SQLServer"&gt;
    ///     &lt;NDBDBA_DBConnection ConnectionType="MSSQL"/&gt; &lt;/Normalize&gt;
    ///   &lt;NormalizeConsole&gt;&lt;Item Key="USER_PROXY" Value="0"/&gt;...&lt;/NormalizeConsole&gt;
    /// &lt;/NormConfig&gt;
    /// Without the file every setting is empty.
    /// </summary>
    [XmlRoot("NormConfig")]
    public class NormConfig
    {
        public NormalizeCfg Normalize { get; set; }
        public NormalizeConsoleCfg NormalizeConsole { get; set; }

        [XmlIgnore]
        public NormConfig Instance
        {
            get { return this; }
        }

        public NormConfig()
        {
            Normalize = new NormalizeCfg();
            NormalizeConsole = new NormalizeConsoleCfg();
        }

        public static string ConfigFile
        {
            get
            {
                // An empty TORSATRA_HOME counts as unset; TORSATRA_HOME=D:\T gives
                // D:\T\Conf\NormConfig.xml.
                string home = Environment.GetEnvironmentVariable("TORSATRA_HOME");
                return string.IsNullOrEmpty(home) ? Path.Combine(FileUtil.GetAppHomeBinPath(), "NormConfig.xml") : Path.Combine(home, "Conf", "NormConfig.xml");
            }
        }

        public static NormConfig Load()
        {
            string file = ConfigFile;
            if (!File.Exists(file))
            {
                // A missing file is not an error: the caller gets settings left at their defaults.
                SOLDERALogger.DEFAULT.InfoFormat("No normalize configuration [{0}], using empty settings.", file);
                return new NormConfig();
            }
            using (var reader = new StreamReader(file))
            {
                // Elements absent from the file keep the values the constructors set. Malformed
                // XML, or an enum name that matches no member, makes Deserialize throw to the
                // caller.
                return (NormConfig)new XmlSerializer(typeof(NormConfig)).Deserialize(reader);
            }
        }

        public class NormalizeCfg
        {
            [XmlAttribute]
            public string Normalize_DB_Name { get; set; }
            [XmlAttribute]
            public string Publish_DB_Name { get; set; }
            /// <summary>
            /// A missing attribute leaves SQLServer, the enum's 0 value.
            /// </summary>
            [XmlAttribute]
            public NDBDatabasetype DatabaseType { get; set; }
            public DBConnectionCfg NDBDBA_DBConnection { get; set; }

            public NormalizeCfg()
            {
                NDBDBA_DBConnection = new DBConnectionCfg();
            }
        }

        public class DBConnectionCfg
        {
            /// <summary>
            /// A missing attribute leaves NULL. Names match with case, so MSSQL and Mssql are
            /// different members.
            /// </summary>
            [XmlAttribute]
            public ConnectionType ConnectionType { get; set; }
        }

        public class NormalizeConsoleCfg
        {
            [XmlElement("Item")]
            public List<ConsoleItem> Items { get; set; }

            public NormalizeConsoleCfg()
            {
                Items = new List<ConsoleItem>();
            }

            public DataItem ToItem()
            {
                var item = new DataItem();
                // A repeated key, compared without case, replaces the earlier value in its
                // position: USER_PROXY=0 then user_proxy=1 leaves one entry, USER_PROXY, with "1".
                // Values stay strings.
                Items.ForEach(i => item.SetData(i.Key, i.Value));
                return item;
            }
        }

        public class ConsoleItem
        {
            [XmlAttribute]
            public string Key { get; set; }
            [XmlAttribute]
            public string Value { get; set; }
        }
    }
}
