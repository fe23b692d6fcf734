using System;

namespace Athena
{
    /// <summary>
    /// One output column of an EC2 command: its name, the flattened property path (or "P=" function)
    /// it is read from, whether an empty value is allowed, and the type its value must convert to.
    /// </summary>
    public class SolderaColumn
    {
        public string Name { get; set; }
        public string Source { get; set; }
        public bool Nullable { get; set; }
        public Type DataType { get; set; }
    }
}
