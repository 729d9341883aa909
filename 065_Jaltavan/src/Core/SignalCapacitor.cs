namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that holds the signals it took for a later step, such as learning.
    /// </summary>
    public interface SignalCapacitor
    {
        /// <summary>
        /// What it holds, such as the weights of a layer.
        /// </summary>
        Jaltavan.Maths.Matrix DataMatrix { get; set; }
    }
}
