/*
 * Contract for one string-transforming stage that FilterChain.Process calls in order.
 */
namespace soldera.Normalize.Encryption.Common
{
    public interface Filter
    {
        string Filt(string resource);
        void SetKey(string key);
    }
}
