namespace Jaltavan.Learning
{
    /// <summary>
    /// Specification of compatibilty test for a single object.
    /// </summary>
    public interface CompatibleTwo<T, S>
    {
        /// <summary>
        /// Invoke this header to determine whether an object is
        /// listed as compatible with the candidate.
        /// </summary>
        bool IsCompatible(T cand1, S cand2);
    }
}
