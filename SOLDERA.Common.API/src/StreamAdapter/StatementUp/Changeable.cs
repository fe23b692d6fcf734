/*
 * A mutable holder whose public Value field callers can read and reassign.
 */
namespace SOLDERA.Common.API.StreamAdapter.StatementUp
{
    public class Changeable
    {
        public object Value;
    }
}
