namespace Jaltavan.Learning
{
    /// <summary>
    /// Used by atoms to track how long a presentation has been in existance.
    /// </summary>
    public interface RequireSetType
    {
        /// <summary>
        /// The sample (absolute index in the input set) of the input now being processed.
        /// </summary>
        int SampleNumber { set; }
    }
}
