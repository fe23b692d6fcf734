namespace torsatra.Common.Configuration
{
    /// <summary>
    /// Edition of the normalize database server.
    /// </summary>
    public enum NDBDatabasetype
    {
        SQLServer = 0,
        SQLExpress
    }
}
