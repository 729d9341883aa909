namespace Jaltavan.Learning
{
    /// <summary>
    /// A propagator the designer offers for its boxes.
    /// </summary>
    public interface GPropagator : Propagator
    {
    }
}
