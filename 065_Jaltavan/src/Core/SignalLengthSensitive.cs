namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that needs signals of a given length.
    /// </summary>
    public interface SignalLengthSensitive
    {
    }
}
