using System.Threading;

namespace torsatra.Common
{
    /// <summary>
    /// Hands out the keys 1, 2, 3, ... as text; safe to call from several threads.
    /// </summary>
    public class Int32KeyGenerator
    {
        private int lastKey;

        public string GenNextThreadSafety()
        {
            return Interlocked.Increment(ref lastKey).ToString();
        }
    }
}
