namespace torsatra.Common.Model
{
    /// <summary>
    /// Kind of data source behind a Connection. NULL (0) means not set.
    /// </summary>
    public enum ConnectionType
    {
        NULL = 0,
        Sql_Server,
        Mssql,
        MSSQL,
        Oracle,
        Mysql,
        DB2,
        POSTGRES,
        CSV,
        AWS,
        DissABCD,
        DisS_CSV
    }
}
