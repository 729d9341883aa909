namespace Jaltavan.Core
{
    /// <summary>
    /// An item that works on a target it is attached to.
    /// </summary>
    public interface Attachable<T>
    {
        void AttachTo(T target);

        void Detach();
    }
}
