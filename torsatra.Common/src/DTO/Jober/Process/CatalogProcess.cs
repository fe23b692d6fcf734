namespace torsatra.Common.DTO.Jober.Process
{
    /// <summary>
    /// A catalog job's settings, passed through IConfigurationService; the extractor's service
    /// supports no catalog jobs, so it carries no members.
    /// </summary>
    public class CatalogProcess
    {
    }
}
