namespace torsatra.Common.DTO.Jober.Config
{
    // Configuration entries handed out by IConfigurationService implementations. The extractor's
    // service supports none of them, so they carry no members.

    public class ITDiscoverySource
    {
    }

    public class NormalizeConfig
    {
    }

    public class NormalizeBICfg
    {
    }

    public class TableCfg
    {
    }

    public class TaskConfig
    {
    }

    public class SCCMServer
    {
    }

    public class SSRSCfg
    {
    }
}
