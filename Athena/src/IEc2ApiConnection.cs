using System;

namespace Athena
{
    /// <summary>
    /// A connection that can be disposed and produces a SolderaEC2Client.
    /// </summary>
    public interface IEc2ApiConnection : IDisposable
    {
        SolderaEC2Client Connect();
    }
}
