using Jaltavan.Maths;

namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that holds the signals it took for a later step, such as learning.
    /// </summary>
    public interface SignalCapacitor : SignalReciever, SignalEmitter
    {
        /// <summary>
        /// The matrix the atom holds, such as its weights.
        /// </summary>
        Matrix DataMatrix { get; set; }
    }
}
