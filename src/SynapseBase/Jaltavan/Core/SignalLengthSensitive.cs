namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that needs signals of a given length.
    /// </summary>
    public interface SignalLengthSensitive
    {
        /// <summary>
        /// The number of samples the atom needs in one signal, or 0 or less when any will do.
        /// </summary>
        int RequiredSignalLength { get; }
    }
}
