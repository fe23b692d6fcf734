using System;

namespace torsatra.Common.DTO.Jober.DataSource
{
    /// <summary>
    /// Base of every task source: where the API or database is and how to sign in to it.
    /// </summary>
    [Serializable]
    public class DataSourceAPI
    {
        public int IsEnableApi { get; set; }
        public string Url { get; set; }
        public string Username { get; set; }
        public string Pwd { get; set; }
        /// <summary>
        /// Name of an APIAuthTypeOptions value.
        /// </summary>
        public string ApiInAuthType { get; set; }
        public string ApiInKey { get; set; }
        public string DataBaseType { get; set; }
        /// <summary>
        /// The stack configuration entry the source was made from (set by the API stack).
        /// </summary>
        public dynamic DataSourceConfig { get; set; }

        public static DataSourceAPI CreateEmpty()
        {
            return new DataSourceAPI()
            {
                IsEnableApi = 1,
                Url = "",
                Username = "",
                Pwd = ""
            };
        }
    }
}
