namespace Jaltavan.Learning
{
    /// <summary>
    /// Specification of compatibilty test for a single object.
    /// </summary>
    public interface CompatibleOne<T>
    {
        /// <summary>
        /// Invoke this header to determine whether an object is 
        /// compatiblesque.
        /// </summary>
        bool IsCompatible(T candidate);
    }
}
