using Jaltavan.Core;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Layers with this header back-propagate error.
    /// </summary>
    // This is also implemented in higher atoms
    public interface RequiresBufferedOutput
    {
        /// <summary>
        /// The ouput to this atom in a specified sample. A reference to the
        /// appropriate element in the output buffer must be placed in the array.
        /// </summary>
        Signal[] BufferedOutput { set; }
    }
}
