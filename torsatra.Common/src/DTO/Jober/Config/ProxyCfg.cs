namespace torsatra.Common.DTO.Jober.Config
{
    /// <summary>
    /// Web proxy settings; the Is* flags are 1 for on and 0 for off.
    /// </summary>
    public class ProxyCfg
    {
        public int IsProxyServer { get; set; }
        public string ServerAddress { get; set; }
        public int Port { get; set; }
        public int IsScriptProxy { get; set; }
        public string ScriptFilePath { get; set; }
        public int IsCredential { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
    }
}
