namespace torsatra.Common.DTO.Jober.DataSource
{
    /// <summary>
    /// How a source signs in; sources carry the name as text (ApiInAuthType).
    /// </summary>
    public enum APIAuthTypeOptions
    {
        AuthCode,
        UPP,
        AccessKey,
        AD
    }
}
