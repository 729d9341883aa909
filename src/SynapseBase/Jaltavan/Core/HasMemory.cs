namespace Jaltavan.Core
{
    /// <summary>
    /// An atom that keeps past signals.
    /// </summary>
    public interface HasMemory
    {
        /// <summary>
        /// A copy of what the atom remembers, to be given back with SetState.
        /// </summary>
        object GetState();

        void SetState(object state);

        /// <summary>
        /// Forgets what the atom remembers.
        /// </summary>
        void Flush();
    }
}
