using System;

namespace torsatra.Common.DTO.Jober.DataSource
{
    /// <summary>
    /// An ILMT REST server (Url, Username, Pwd or ApiInKey) and the REST configuration file.
    /// </summary>
    [Serializable]
    public class APISourceILMT : DataSourceAPI
    {
        public string ConfigFileNameRestAuth_Path { get; set; }
    }
}
