using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
using Jaltavan.Learning;
using Jaltavan.Plugins;
using Sensible.Properties;

namespace Jaltavan.Plugins
{
    public class SensibleAnalyzer : Atom, PostProcessor, UniqueItem, DescribedItem, Attachable<Structure>, IconProvider, IPlugin, NamedItem, Activatable<object>
    {
        protected const String desc = "Sensitivity Analysis Plugin";
        protected SAControl sac;
        internal Structure activestruct;

        /// <summary>
        /// A new id is generated for every instance, so GUID is not stable across instances.
        /// </summary>
        protected Guid gid = Guid.NewGuid();

        //needed by Activatable
        //activation can also be seen as 'attaching to eg. plug boxes in design'
        //for this to be possible during deserialization, the replugging would need to be made before the 
        //activation, therefore BEFORE the plug box has looked for closest match of nested typename, configparams etc
        #region Actvtble
        private List<GPlugBox> sources = new List<GPlugBox>();
        private List<GPlugBox> terminators = new List<GPlugBox>();

        internal event SomeEventHandler<List<GPlugBox>, List<GPlugBox>> Activated;
        #endregion


        public SensibleAnalyzer()
        {
        }

        #region Postprocessor

        public Control Control
        {
            get
            {
                // The panel is created lazily on first access and reused afterwards.
                if (sac == null)
                {
                    sac = new SAControl(this);
                }
                return sac;
            }
        }

        public string GUID
        {
            get
            {
                return gid.ToString();
            }
        }

        public string Description
        {
            get
            {
                return desc;
            }
        }

        #endregion

        #region Attach, Detach
        public void AttachTo(Structure host)
        {
            activestruct = host;
            host.ChangedEvent += new SomeEventHandler<Structure, StructureChangedEventArgs>(host_ChangedEvent);
            // Activation needs activestruct, so it runs after the host has been stored.
            Activate(this);  //automatically 
        }

        void host_ChangedEvent(Structure sender, StructureChangedEventArgs e)
        {
            // Only permanent structure changes mark the panel dirty, and only once the panel has
            // been created.
            if (StructureProcessor.PermanentChange(e))
                if (sac != null)
                    sac.dirty = true;
        }

        public void Detach()
        {
        }
        #endregion

        #region Algo
        protected bool pass;

        internal List<Matrix> result;

        //returns true if analysis went ok
        internal bool PerformAnalysis(Ditherer dith, InputBufferContaier ibc, double dlevel)
        {
          
            // This returns without an error dialog, unlike the failures handled below.
            if (ibc == null)
            {
                return false;
            }

            // If validation fails, the method returns before any network state is changed, so
            // nothing needs restoring.
            if (!activestruct.ControlSystem.Validate())
            {
                return false;
            }

            bool old_buffering = ibc.InputBufferingEnabled;
            bool noupdate = activestruct.ControlSystem.NoUpdate;

            try
            {
                // dith.Outputs[0] is also the loop count below, so this cap bounds both the number
                // of epochs stepped and the number of plotted features. The default limit is 200.
                if (dith.Outputs[0] > ConfigManager.GetParam("Sensitivity_MaxInFeatures", 200))
                {
                    OnErrorDetected("Sensitivity", "Too many input features to plot.", ErrorAlert.Low, ErrorReportStyle.ToDialog);
                    return false;
                }

                //pin network until end of procedure
                //turn off learn thread
                activestruct.ControlSystem.NoUpdate = true;

                //step to re-generate output
                activestruct.ControlSystem.StepEpoch();

                //now step again to generate second input, discard output!
                activestruct.ControlSystem.PinnNextEpochAs(SetType.Test);
                // Buffering must be on before this epoch runs, because GetBufferedInputs is read
                // afterwards and outputs[0] and outputs[1] are compared.
                ibc.InputBufferingEnabled = true;

                //generate!
                activestruct.ControlSystem.StepEpoch();

                //get buffered
                Signal[] outputs = ibc.GetBufferedInputs();

                //calculate baselevel
                Matrix diff2 = outputs[0].Data - outputs[1].Data;
                // Baseline is the mean absolute difference between two undithered test epochs, so
                // noise the network produces without any dithering is not credited to an input.
                Matrix baselevel = Stats.Mean(diff2.Abs());

                int n = dith.Outputs[0];
                List<Matrix> temp = new List<Matrix>();
                //for each input
                for (int i = 0; i < n; i++)
                {
                    //add noise to one at a time (this resulting in two different sets of each vector) 
                    dith.Dither(dlevel, i);

                    // Each epoch is pinned as a test epoch, in the same way as the baseline, so
                    // that the dithered run and the baseline run are comparable.
                    activestruct.ControlSystem.PinnNextEpochAs(SetType.Test);
                    //generate!
                    activestruct.ControlSystem.StepEpoch();
                    // The buffer is read again after each step. The indices 0 and 1 assume it
                    // holds two signals.
                    outputs = ibc.GetBufferedInputs();

                    //calculate current level
                    Matrix diff = outputs[0].Data - outputs[1].Data;
                    // Same measure as the baseline, taken with only input i dithered, so the two
                    // levels differ only by the effect of that input.
                    Matrix curlevel = Stats.Mean(diff.Abs());
                    //subtract pairwise, taking absolute
                    Matrix m2 = Matrix.Sum(true, (baselevel - curlevel).Abs());
                    // One entry per input feature, in input order; result[i] belongs to feature i.
                    // Summing the absolute differences over outputs gives one sensitivity figure
                    // per input.
                    temp.Add(m2);
                }
                result = temp;

                // Dithering is reset once every input has been processed. If an exception is
                // thrown first, the catch block performs this reset and the restores below.
                dith.ResetDither();

                //release! 
                ibc.InputBufferingEnabled = old_buffering;
                activestruct.ControlSystem.NoUpdate = noupdate;
            }
            catch
            {
                ibc.InputBufferingEnabled = old_buffering;
                activestruct.ControlSystem.NoUpdate = noupdate;
                dith.ResetDither();
                OnErrorDetected("Could not execute", "Sensitivity analysis could not be executed. Check system", ErrorAlert.Low, ErrorReportStyle.ToDialog);
                return false;
            }
            return true;
        }
        #endregion

        protected static Random rr = new Random();

        #region IconProvider

        public string Name
        {
            get { return "Sensitivity"; }
        }

        public Image GetSmallIcon()
        {
            return Resources.sens16;
        }

        public Image GetMediumIcon()
        {
            return Resources.sens32;
        }

        public Image GetLargeIcon()
        {
            return Resources.sens64;
        }


        #endregion

        #region IPlugin
        public Version RequiredVersion
        {
            get { return new Version(2, 3); }
        }
        #endregion
       
        #region Activatable
        public void Activate(object activator)
        {
            // Activation is a no-op until AttachTo has supplied a structure.
            if (activestruct == null)
                return;
            GPlugBox[] ginds = StructureProcessor.Search(activestruct, typeof(Ditherer));
            GPlugBox[] tinds = StructureProcessor.Search(activestruct, typeof(InputBufferContaier));

            // New lists are created on each activation, so handlers receive fresh lists rather
            // than ones they were given earlier.
            sources = new List<GPlugBox>();
            terminators = new List<GPlugBox>();

            sources.AddRange(ginds);
            terminators.AddRange(tinds);

            OnActivated();
        }

        public void OnActivated()
        {
            if (Activated != null)
            {
                try
                {
                    Activated(sources, terminators);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        #endregion
    }
}
