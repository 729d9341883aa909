namespace Jaltavan.Core
{
    /// <summary>
    /// An attachable that can be activated by something
    /// </summary>
    public interface Activatable<T> {
        /// <summary>
        /// Activates this.
        /// </summary>
        /// <param name="activator">The object activating</param>
        void Activate(T activator);
    }
}
