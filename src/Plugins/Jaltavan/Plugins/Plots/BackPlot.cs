using System;

using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Plots
{
    /// <summary>
    /// A plot of the buffered values of its input.
    /// </summary>
    public class BackPlot : Jaltavan.Core.Atom,
        SignalEmitter,
        FeatureAdaptive,
        IPlugin,
        NamedItem,
        DirtyBastard,
        Enforcer
    {
        /// <summary>
        /// Holds the single output width; the constructor sets it to 1.
        /// </summary>
        private int[] feat = new int[1];
        // Set when the buffered data has to be fetched again.
        private bool dirty;
        private BKPlotGui gui;

        /// <summary>
        /// Creates a new BackPlot.
        /// </summary>
        public BackPlot()
        {
            // Goes through the setter so Ots is built; feat starts at 0, so 1 counts as a change.
            this.Outputs = new int[] { 1 };
        }

        /// <summary>
        /// The lucky data source.
        /// </summary>
        private Matrix buffy;

        /// <summary>
        /// Returns the buffered data, fetching it anew
        /// if it is dirty and a retrieval method is set.
        /// </summary>
        public Matrix Buffer
        {
            get
            {
                // The flag is cleared only when the delegate exists, so a plot without one stays
                // dirty until a delegate is set.
                if (dirty && bufferMethod != null)
                {
                    dirty = false;
                    // Only the first matrix returned by the retriever is kept and cached.
                    return buffy = bufferMethod.Invoke()[0];
                }
                else
                {
                    return buffy;
                }
            }
        }

        private DataRetreiver bufferMethod;
        /// <summary>
        /// The buffer retreival method. May be null.
        /// </summary>
        public DataRetreiver BufferRetreiver { set { bufferMethod = value; } }

        /// <summary>
        /// The sample limit.
        /// </summary>
        private int limit;

        protected void OnOutputsChanged()
        {
            if (OutputsChanged != null)
            {
                // A failing subscriber is swallowed so that setting Outputs still completes.
                try
                {
                    OutputsChanged(this, this.Outputs);
                }
                catch
                {
                    
                }
            }
        }

        /// <summary>
        /// Maximum number of samples shown.
        /// </summary>
        public int Limit
        {
            get { return limit; }
            set
            {
                // The old value is read before assignment, so the redraw fires only when the limit
                // really changes.
                if (limit != (limit = value)) OnForceRedraw();
            }
        }

        private void OnForceRedraw()
        {
            if (ForceRedraw != null) 
            {
                try
                {
                    ForceRedraw();
                }
                catch
                {
                    
                }
            }
        }

        public event EmptyEventHandler ForceRedraw;

        public event SomeEventHandler<BackPlot, int[]> OutputsChanged;

        /// <summary>
        /// Our required version.
        /// </summary>
        public Version RequiredVersion
        {
            get { return new Version(3, 0); }
        }

        /// <summary>
        /// The name which we are known by.
        /// </summary>
        public string Name
        {
            get { return "Back Plot"; }
        }

        /// <summary>
        /// The control showing the plot.
        /// </summary>
        public IControl Control
        {
            get
            {
                return gui ?? (gui = new BKPlotGui(this));
            }
        }

        /// <summary>
        /// What category is it in?
        /// </summary>
        public string[] Category
        {
            get { return new String[] { "Debug" }; }
        }

        /// <summary>
        /// The output signal.
        /// </summary>
        /// <returns>The signal, or null if none has been set up.</returns>
        public Signal[] GetSignal()
        {
            return Ots;
        }

        private Signal[] Ots;

        /// <summary>
        /// We need one input.
        /// </summary>
        public int[] Outputs
        {
            // Returns a copy so callers cannot change the width without the setter's checks and
            // event.
            get { return (int[])feat.Clone(); }
            set
            {
                // Exactly one element, at least 1; for example { 0 } or { 1, 2 } throw.
                if (value == null || value.Length == 0
                    || value.Length > 1 || value[0] < 1)
                {
                    throw new ArgumentException("Outputs must be a positiv int[] of length 1");
                }
                
                // Setting the same width again does not rebuild the signal or raise the event.
                if (feat[0] == value[0]) return;
                
                feat[0] = value[0];

                Ots = new Signal[] { 
                    new Signal(1, feat[0]) 
                };

                OnOutputsChanged();
            }
        }

        /// <summary>
        /// Controls if we can have several inputs.
        /// </summary>
        public FeatureDynamics FeatureDynamics
        {
            get { return FeatureDynamics.Plastic | FeatureDynamics.DependantOutputs; }
        }


        /// <summary>
        /// Whether the buffered data has to be fetched again.
        /// </summary>
        public bool Dirty
        {
            get
            {
                return dirty;
            }
            set { dirty = value; }
        }
    }
}
