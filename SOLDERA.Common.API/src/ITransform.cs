namespace SOLDERA.Common.API
{
    /// <summary>
    /// Interface for transforms
    /// </summary>
    public interface ITransform
    {
        /// <summary>
        /// Apply the data change to the specified args
        /// </summary>
        void Transform(object args);
    }
}
