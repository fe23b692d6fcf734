namespace torsatra.Common.DTO.Jober.DataSource
{
    public static class ConstString
    {
        public const string SplitSimicolon = ";";
    }
}
