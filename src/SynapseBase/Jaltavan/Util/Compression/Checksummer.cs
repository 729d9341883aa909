using Jaltavan.Core;

namespace Jaltavan.Util.Compression
{
    /// <summary>
    /// Implements a cyclic redundancy check. A checksum should be updated
    /// incrementally for a sequence of data (perhaps comming from a file or
    /// stream), and then tested periodically on the run-time system for correctness.
    /// </summary>
    public interface Checksummer
    {
        /// <summary>
        /// Reset must come before a new sequence, since each update accumulates onto the current
        /// value.
        /// </summary>
        void Reset();

        /// <summary>
        /// Update with the entire content of a buffer.
        /// </summary>
        void UpdateCrc(byte[] buffer);

        /// <summary>
        /// Update with part of a byte array.
        /// </summary>
        void UpdateCrc(byte[] buf, int off, int len);

        /// <summary>
        /// Update for a single byte.
        /// </summary>
        void UpdateCrd(int bval);

        /// <summary>
        /// Get the current value of the checksum.
        /// </summary>
        long Value { get; }
    }
}
