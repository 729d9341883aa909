namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that keeps past signals.
    /// </summary>
    public interface HasMemory
    {
    }
}
