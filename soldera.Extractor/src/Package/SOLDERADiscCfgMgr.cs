using System.Collections.Generic;
using Newtonsoft.Json;

namespace SOLDERA.Package
{
    /// <summary>
    /// Reads the discovery list (SOLDERA.Discovery.json): the extractor configs known to the
    /// program, as {"NormalizeConfigList": [{"FileName", "DisplayName", "ConfigType"}, ...]}.
    /// </summary>
    public class SOLDERADiscCfgMgr
    {
        public class NormalizeConfigItem
        {
            public string FileName { get; set; }
            public string DisplayName { get; set; }
            /// <summary>
            /// For example "trial".
            /// </summary>
            public string ConfigType { get; set; }
        }

        public List<NormalizeConfigItem> NormalizeConfigList { get; set; }

        public SOLDERADiscCfgMgr(string json)
        {
            JsonConvert.PopulateObject(json, this);
        }

        public IEnumerable<NormalizeConfigItem> GetNormalizeConfigList()
        {
            return NormalizeConfigList ?? new List<NormalizeConfigItem>();
        }
    }
}
