using System;

namespace torsatra.Common.DTO
{
    /// <summary>
    /// Data scope levels, from narrow to wide: Value 1, Row 2, Page 3, PageNavigation 4, Table 5,
    /// TableBundles 6 (0 = none). A retry configuration's own level enum is compared with them
    /// by number, e.g. level &lt; DropDataOnErrorScopeLevels.Normalized.Row.
    /// </summary>
    public static class DropDataOnErrorScopeLevels
    {
        public static class Normalized
        {
            public static readonly ScopeLevel Value = new ScopeLevel(1);
            public static readonly ScopeLevel Row = new ScopeLevel(2);
            public static readonly ScopeLevel Page = new ScopeLevel(3);
        }
    }

    public static class RetryHandlingConfigNode
    {
        public static readonly ScopeLevel SCOPE_Table = new ScopeLevel(5);
    }

    public sealed class ScopeLevel
    {
        public int Level { get; private set; }

        public ScopeLevel(int level)
        {
            Level = level;
        }

        public static bool operator <(Enum level, ScopeLevel scope)
        {
            return Convert.ToInt32(level) < scope.Level;
        }

        public static bool operator >(Enum level, ScopeLevel scope)
        {
            return Convert.ToInt32(level) > scope.Level;
        }
    }
}
