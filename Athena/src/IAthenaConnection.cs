using System;

namespace Athena
{
    /// <summary>
    /// A connection that can be disposed and produces a SolderaAthenaClient bound to itself.
    /// </summary>
    public interface IAthenaConnection : IDisposable
    {
        SolderaAthenaClient Connect();
    }
}
