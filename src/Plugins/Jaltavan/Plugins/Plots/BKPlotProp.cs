using System;

using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.Plots
{
    /// <summary>
    /// The propagator which attaches its buffering
    /// functionality to the BackPlot class.
    /// </summary>
	public class BKPlotProp : BufferingReceiver,
        Propagator,
        SignalReciever,
        SignalEmitter,
        Compatiblesque,
        CompatibleTwo<Jaltavan.Core.Atom, ControlSystem>,
        Attachable<Jaltavan.Core.Atom>,
        IPlugin,
        NamedItem
	{
        /// <summary>
        /// Null until attached and again after Detach.
        /// </summary>
        private BackPlot target;
        public Jaltavan.Core.Atom BaseAtom { get { return target; } }

        public string Name { get { return "Back Plot Prop"; } }

        /// <summary>
        /// This one does nothing, the plot is an end-node.
        /// </summary>
        /// <returns>null</returns>
        public Signal[] GetSignal()
        {
            return null;
        }

        /// <summary>
        /// Answers about the output of the producing atom.
        /// </summary>
        public int[] Outputs
        {
            get
            {
                // BackPlots are end hooks.
                return new int[0];
            }
            // The outputs of an end hook can't be controlled.
            set
            {
            }
        }


        /// <summary>
        /// Does this atom fit?
        /// </summary>
        /// <param name="cand1">An atom to test against.</param>
        /// <param name="cand2">A control system to test against.</param>
        /// <returns>True if this fits.</returns>
        public bool IsCompatible(Jaltavan.Core.Atom cand1, ControlSystem cand2)
        {
            // Only the control system argument is ignored; any BackPlot fits.
            return cand1 is BackPlot;
        }

        /// <summary>
        /// This is where we attach our buffering
        /// functionality to the plot.
        /// </summary>
        /// <param name="host">The target of attachment.</param>
        public void AttachTo(Atom host)
        {
            target = (BackPlot)host;
            // The plot fetches its buffer through this delegate, so it must be cleared again in
            // Detach.
            target.BufferRetreiver = new DataRetreiver(this.GetBuffer);
            target.OutputsChanged += target_OutputsChanged;
            // Takes the plot's current width at once, since the event only reports later changes.
            Inputs = target.Outputs;
        }

        private void target_OutputsChanged(BackPlot sender, int[] e)
        {
            Inputs = e;
        }

        public void Detach()
        {
            // Detaching twice, or before attaching, does nothing.
            if (target == null) return;
            target.BufferRetreiver = null;
            target.OutputsChanged -= target_OutputsChanged;
            target = null;
        }

        /// <summary>
        /// This object requires version 3.0.
        /// </summary>
        public Version RequiredVersion
        {
            get { return new Version(3, 0); }
        }
       
		protected override void OnDirty()
		{
			// Only marks the plot, which fetches the buffer on its next read of Buffer; this
			// assumes it is attached, as target is null otherwise.
			target.Dirty = true;
		}
	}
}
