using Jaltavan.Core;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Atoms which implement this header should work correctly with most
    /// combinations of atoms.
    /// </summary>
    public interface UpdateRule : NamedItem, Compatiblesque, CompatibleTwo<Atom, ControlSystem>, Attachable<Atom>
    {
        /// <summary>
        /// Sets whether to update or not (not influenced by update).
        /// </summary>
        bool LearningOn { get; set; }

        /// <summary>
        /// Tell the learning atom to immediately update weights (mostly useful for 
        /// stochastic systems). The argument has no direct influecne on whether 
        /// or not the atom will update its weights.
        /// </summary>
        object Update(bool update);

        /// <summary>
        /// Update weights using a provided vector correction. The provided array
        /// must be of the same length as the number of entries in the weight array.
        /// </summary>
        void Update(object[] updates);
    }
}
