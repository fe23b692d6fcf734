using SOLDERALog;

namespace SOLDERA.API.TORLENO.StatementUp
{
    /// <summary>
    /// represent a reference which can change value reallocate to
    /// 
    /// </summary>
    public class Changeable
    {
        /// <summary>
        /// Holders share this instance, so assigning Value is seen by every one of them.
        /// </summary>
        public object Value;
    }
}
