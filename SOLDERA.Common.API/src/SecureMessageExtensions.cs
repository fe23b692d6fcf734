namespace SOLDERA.Common.API
{
    /// <summary>
    /// Masked text of any object (response wrappers, bodies) for messages, as Log.SecureMessage.
    /// </summary>
    public static class SecureMessageExtensions
    {
        public static string SecureMessage(this object @object)
        {
            return Log.SecureMessage(@object);
        }
    }
}
