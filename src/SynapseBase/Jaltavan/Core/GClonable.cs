namespace Jaltavan.Core
{
    /// <summary>
    /// An item that makes a copy of itself of its own type.
    /// </summary>
    public interface GClonable<T>
    {
        T GClone();
    }
}
