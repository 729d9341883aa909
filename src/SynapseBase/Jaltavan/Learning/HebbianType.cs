using Jaltavan.Core;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Atoms which implement this interface iface have concept of forward input and
    /// output, in addition to the normal forward propagation. Such an atom is also
    /// a signal capacitor - it has a buffer which stores its inputs/outputs from the most
    /// recent forward pass through the network.
    /// </summary>
    public interface HebbianType : SignalCapacitor
    {
        /// <summary>
        /// Returns stored fetLastInput between forward propagation steps.
        /// </summary>
        Signal ForwardInput{get;}

        /// <summary>
        /// Returns stored fetLastOutput between forward propagation steps.
        /// </summary>
        Signal ForwardOutput { get; }
    }
}
