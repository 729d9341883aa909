namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that gives signals on its output ports.
    /// </summary>
    public interface SignalEmitter
    {
        /// <summary>
        /// The signals on the output ports.
        /// </summary>
        Signal[] GetSignal();

        /// <summary>
        /// The number of features on each output port.
        /// </summary>
        int[] Outputs { get; set; }
    }
}
