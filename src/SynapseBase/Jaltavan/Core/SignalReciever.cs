namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that takes signals on its input ports.
    /// </summary>
    public interface SignalReciever
    {
        /// <summary>
        /// Gives the signals to the input ports.
        /// </summary>
        void SetSignal(params Signal[] signal);

        /// <summary>
        /// The number of features on each input port.
        /// </summary>
        int[] Inputs { get; set; }
    }
}
