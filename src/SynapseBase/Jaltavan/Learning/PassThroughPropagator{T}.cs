using Jaltavan.Core;

namespace Jaltavan.Learning
{
    /// <summary>
    /// A simple Propagator class. Its purpose is just to pass the input signal.
    /// ie. Traverse Input - Output Learning - Forward Propagation 
    /// without anything but a passing of the value.
    /// 
    /// It remains here only for legacy reasons.
    /// </summary>
    public class PassThroughPropagator<T> :
        BasicPropagator
    {
        private Atom ba = null;
        private Signal[] pass = null;

        /// <summary>
        /// Compatible with any atom whose runtime type is or derives from T.
        /// </summary>
        public override bool IsCompatible(Atom atom, ControlSystem cs)
        {
            if (atom is T)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the atom this atom is attached to.
        /// </summary>
        /// <returns>the base Nan atom of this atom</returns>
        public override Atom BaseAtom
        {
            get { return ba; }
        }

        /// <summary>
        /// Sets the signal to the current propagator.
        /// </summary>
        /// <param name="signal"></param>
        public override void SetSignal(params Signal[] signal)
        {
            // Stores the caller's array itself, not a copy.
            pass = signal;
        }

        /// <summary>
        /// Gets the signal of this propagator.
        /// </summary>
        /// <returns>the current atom's signal</returns>
        public override Signal[] GetSignal()
        {
            return pass;
        }

        /// <summary>
        /// Attaches the current propagator to the given atom.
        /// </summary>
        /// <param name="atom">atom to attach to</param>
        public override void AttachTo(Atom atom)
        {
            // Detach does not clear this, so BaseAtom still returns the last attached atom after
            // detaching.
            ba = atom;            
        }

        /// <summary>
        /// Gets the name of the current atom.
        /// </summary>
        public override string Name
        {
            get { return "Passthrough"; }
        }

        /// <summary>
        /// Detaches the current propagator from its atom.
        /// </summary>
        public override void Detach()
        {

        }
    }
}
