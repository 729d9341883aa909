namespace Jaltavan.Learning {
    /// <summary>
    /// Allows readout of the size of a batch. This is used for example by
    /// the terminator.
    /// </summary>
    public interface BatchSizeProvider {
        /// <summary>
        /// Read-only here; whatever sets the batch size lies outside this contract.
        /// </summary>
        int BatchSize { get; }
    }
}
