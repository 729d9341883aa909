using Jaltavan.Core;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Propagator atoms (i.e. those that implement this interface) are simple. There is little
    /// restruction on their input output and even their topology of connection within the molecule,
    /// however learning rules are usually not associated with them. They may, of course, be learning
    /// atoms in some instances but not in others.
    /// </summary>
    public interface Propagator : NamedItem, SignalReciever, SignalEmitter, Compatiblesque, CompatibleTwo<Atom,ControlSystem>, Attachable<Atom>
    {
        /// <summary>
        /// The underlying atom, that this propagator is mapping.
        /// </summary>
        Atom BaseAtom { get; }
    }
}
