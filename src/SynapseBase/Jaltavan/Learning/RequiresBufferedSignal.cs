using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Implementing this interface indicates that the atom is can train itself using
    /// some combination of input and output patterns.
    /// </summary>
    // This is also implemented in higher atoms
    public interface RequiresBufferedSignal
    {
        /// <summary>
        ///  An array where the first element is a reference to the appropriate element in the Zspace buffer 
        ///  and the second if it exists is a reference to the appropriate element in the R3 buffer. 
        ///  The reference assignment will take place during run, where all the
        ///  buffer are allocated all ready.
        /// </summary>
        Signal[] BufferedSignal { set; }
    }
}
