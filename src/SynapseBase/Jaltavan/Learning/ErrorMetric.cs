using Jaltavan.Core;

namespace Jaltavan.Learning
{
    /// <summary>
    /// This interface defines the optimization criterion, how to measure
    /// the trainability of the network.
    /// </summary>
    public interface ErrorMetric : IPlugin, NamedItem
    {
        /// <summary>
        /// Returns the distance measured between the signals.
        /// </summary>
        Signal GetError(Signal s1, Signal s2);

        /// <summary>
        /// Returns the partial derivatives of the distance.
        /// </summary>
        Signal[] GetDeltaError(Signal s1, Signal s2);
    }
}
