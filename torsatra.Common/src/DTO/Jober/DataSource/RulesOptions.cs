namespace torsatra.Common.DTO.Jober.DataSource
{
    /// <summary>
    /// What a stream task does with its input; sources carry the name as text.
    /// </summary>
    public enum RulesOptions
    {
        None,
        Move,
        Delete,
        Simple,
        Normalize,
        update,
        delete
    }
}
