namespace Jaltavan.Core
{
    /// <summary>
    /// An item that can be in error and tells what the errors are.
    /// </summary>
    public interface Fallible<T>
    {
        /// <summary>
        /// The errors found, for instance a message.
        /// </summary>
        T Errors { get; set; }

        bool HasErrors { get; }
    }
}
