namespace Jaltavan.Core
{
    /// <summary>
    /// An item that can be put back into its starting state.
    /// </summary>
    public interface Resettable
    {
        void Reset();
    }
}
