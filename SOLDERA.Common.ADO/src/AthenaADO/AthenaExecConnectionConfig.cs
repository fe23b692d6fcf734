/*
 * Holds the AthenaConnection that owns an exec connection.
 */
namespace SOLDERA.Common.ADO.AthenaADO
{
    public class AthenaExecConnectionConfig
    {
        public AthenaConnection AthenaConnection { get; set; }
    }
}
