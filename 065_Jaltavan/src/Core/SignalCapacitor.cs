namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that holds the signals it took for a later step, such as learning.
    /// </summary>
    public interface SignalCapacitor
    {
    }
}
