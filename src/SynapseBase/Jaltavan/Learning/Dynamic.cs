namespace Jaltavan.Learning
{
    /// <summary>
    /// Provides readout of the dynamical order of an atom.
    /// </summary>
    public interface Dynamic {
        /// <summary>
        /// Read-only integer order, so a consumer can size how many past steps it must keep.
        /// </summary>
        int Order { get; }
    }
}
