using Jaltavan.Core;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Atoms which serve as sources of output error data, which may be propagated
    /// in the back-propagating direction.
    /// </summary>
    public interface Terminator : UniqueItem 
    {
        /// <summary>
        /// A term may have multiple channels, with it's own error signal.
        /// </summary>
        Signal[] ErrorDifferential
        {
            // One error signal per channel; the array length equals the number of channels the
            // terminator has.
            get;
        }
    }
}
