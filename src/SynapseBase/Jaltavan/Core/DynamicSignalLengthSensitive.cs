namespace Jaltavan.Core
{
    /// <summary>
    /// An atom whose required signal length may change while a network runs.
    /// </summary>
    public interface DynamicSignalLengthSensitive : SignalLengthSensitive
    {
        /// <summary>
        /// Called after each batch; true when the required signal length has changed.
        /// </summary>
        bool ChangeRequiredLength();
    }
}
