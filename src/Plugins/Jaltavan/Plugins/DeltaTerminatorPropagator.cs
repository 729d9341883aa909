/*
 * Exposes a DeltaTerminator's backward-mode output as a separate propagator atom. After AttachTo,
 * it returns the terminator's difference signals and mirrors its channel counts with inputs and
 * outputs swapped. Its own setters and SetSignal do nothing, so all state lives in the attached
 * terminator.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{
    public class DeltaTerminatorPropagator : Atom, Propagator, IPlugin
    {
        DeltaTerminator target;

        #region Compatiblesque Members

        public bool IsCompatible(Atom atom, ControlSystem cs)
        {
            return atom is DeltaTerminator;
        }

        #endregion

        #region Attachable<Atom> Members

        public void AttachTo(Atom atom)
        {
            // The cast throws InvalidCastException for any atom that IsCompatible would reject.
            target = (DeltaTerminator)atom;
        }

        public void Detach()
        {
        }

        public Atom BaseAtom
        {
            get { return target; }
        }

        #endregion

        #region IPlugin Members

        public string Name
        {
            get { return "Delta Terminator Propagator"; }
        }

        public void SetSignal(params Signal[] signal)
        {
        }

        public int[] Inputs
        {
            get
            {
                return target.Outputs;
            }
            set
            {
            }
        }

        public Signal[] GetSignal()
        {
            // Returns the terminator's delta array, which is replaced on each terminator SetSignal
            // call and is null before the first one.
            return target.ErrorDifferential;
        }

        #endregion

        #region SignalEmitter Members

        public int[] Outputs
        {
            get
            {
                // Yields {channels, channels}, the terminator's two input ports.
                return target.Inputs;
            }
            set
            {
            }
        }

        public System.Version RequiredVersion
        {
            get { return new Version(3, 1); }
        }

        #endregion

        #region Converter Members

        public override System.Xml.XmlDocument ToXml()
        {
            XMLProducer root = new XMLProducer(guid, typeof(DeltaTerminatorPropagator), true);
            return root.Close();
        }

        #endregion

    }
}
