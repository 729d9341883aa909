using Jaltavan.Core;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Backpropagating layers implement this interface.
    /// </summary>
    public interface RequiresForwardInputBuffer
    {
        /// <summary>
        /// matrix (num samples, Xspace size) to be assigned the input into the current sample (capacitated)
        /// </summary>
        Signal InputBuffer
        {
            // The getter exposes the stored buffer as a Signal and can be read back after
            // assignment.
            get;
            // Assigned from outside, so the buffer is supplied to the atom rather than built by
            // it.
            set;
        }
    }
}
