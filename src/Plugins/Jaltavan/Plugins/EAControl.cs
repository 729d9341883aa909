/*
 * Hosts the two error-analysis plots and loads the data they draw. The analyzer's Activated event
 * hands over the list of input-buffer containers and the current one, which fill the source combo,
 * and picking an entry makes it the analyzer's active container. Refresh reads training and
 * validation signals for that container, strips the staging layer, works out feature names, then
 * raises DataChange so both plots enable or disable themselves and rebuild. If the dirty flag is
 * set when the control becomes visible, the control clears it and asks the analyzer to activate it
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// Contains all subcontrols of the plugin.
    /// </summary>
    public partial class EAControl : UserControl, DeSynced
    {
        static Random rgen = new Random();
        private ErrorAnalyzer era;
        /// <summary>
        /// When true, the next time the control becomes visible it clears this flag and calls
        /// era.Activate(this).
        /// </summary>
        internal bool dirty;

        public ErrorAnalyzer ERA { get { return era; } set { era = value; } }

        /// <summary>
        /// Raised by OnDataChange with whether the reloaded data is usable; both plots subscribe to
        /// it in the constructor.
        /// </summary>
        internal event SingleEventHandler<bool> DataChange;
        ConfPlot confidencePlot;
        EDistributionPlot edPlot;
        internal PostProcessLink pLink;

        /// <summary>
        /// Filled by ReloadData; elements 0 and 1 are used as a pair, checked for rows here and
        /// passed to the error metric by the plots.
        /// </summary>
        Signal[] trainingData;
        Signal[] validationData;

        /// <summary>
        /// Stays null until SetOutFeatureNames runs, so reading FeatureNames before a good reload
        /// throws.
        /// </summary>
        List<string> featureNames;
        List<InputBufferContaier> ibcs;
        /// <summary>
        /// Set by dad_Activated and replaced when the user picks another entry in the source combo.
        /// </summary>
        InputBufferContaier term;

        /// <summary>
        /// A dictionary for storing names (the key) and the 
        /// number of times they have been user (the value)
        ///</summary>
        protected Dictionary<string, int> nameNumber = new Dictionary<string, int>();

        /// <summary>
        /// Standard contstructor of the EAControl class.
        /// </summary>
        public EAControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructs an EAControl.
        /// </summary>
        /// <param name="dad"></param>
        public EAControl(ErrorAnalyzer dad)
            : this()
        {
            // Only this constructor creates the plots; with the parameterless one, ReDraw and
            // SyncGui have no plot to call.
            era = dad;
            confidencePlot = new ConfPlot(this);
            edPlot = new EDistributionPlot(this);
            edTab.Controls.Add(edPlot);
            cTab.Controls.Add(confidencePlot);
            edPlot.Dock = DockStyle.Fill;
            confidencePlot.Dock = DockStyle.Fill;
            DataChange += edPlot.HandleNewData;
            DataChange += confidencePlot.HandleNewData;
            // Both plots stay disabled until a reload reports good data.
            edPlot.Enabled = false;
            confidencePlot.Enabled = false;
            pLink = edPlot;
            dad.Activated += new SomeEventHandler<List<InputBufferContaier>, InputBufferContaier>(dad_Activated);
            VisibleChanged += new EventHandler(ControlVisibleChanged);
        }

        private void OnDataChange(bool goodData)
        {
            // Enabled states are set before raising the event, so handlers already see them; any
            // exception thrown by a handler is swallowed.
            if (DataChange != null)
            {
                try
                {
                    if (goodData)
                    {
                        edPlot.Enabled = true;
                        confidencePlot.Enabled = true;
                    }
                    else
                    {
                        edPlot.Enabled = false;
                        confidencePlot.Enabled = false;
                    }
                    DataChange(goodData);
                }
                catch { }
            }
        }

        internal Signal[] ValidationData
        {
            get { return validationData; }
        }

        internal Signal[] TrainingData
        {
            get { return trainingData; }
        }

        internal string[] FeatureNames
        {
            // Returns a copy, so callers cannot change the stored list.
            get { return featureNames.ToArray(); }
        }

        void ControlVisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible && dirty)
            {
                dirty = false;
                era.Activate(this);
            }
        }

        private void PopulateAvailableList(List<InputBufferContaier> ibcs, InputBufferContaier aibcs)
        {
            // Each item is a container's IDTag; the given container's tag is selected, or the
            // first entry's tag when none is given.
            terminatorCombo.Items.Clear();

            for (int i = 0; i < ibcs.Count; i++)
            {
                terminatorCombo.Items.Add((ibcs[i] as Atom).IDTag);
            }
            if (aibcs != null)
                terminatorCombo.Text = (aibcs as Atom).IDTag;

            if (aibcs == null && ibcs.Count > 0)
                terminatorCombo.Text = (ibcs[0] as Atom).IDTag;
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            ReloadData();
        }
        void ReloadData()
        {
            try
            {
                bool goodData = true;

                //Read data and remove staging layer
                if (!era.ReadData(era.ActiveContainer, out trainingData, out validationData))
                {
                    OnDataChange(false);
                    return;
                }
                // Called on the active container before either set is unstaged.
                era.FindOutputStage(era.ActiveContainer);
                trainingData = era.UnStage(trainingData);
                validationData = era.UnStage(validationData);

                // A set is unusable if it is null or both its first two signals have zero rows;
                // for example, training rows 0 and 0 give false even if validation has data.
                if (trainingData == null) goodData = false;
                else if (trainingData[0].Rows == 0 && trainingData[1].Rows == 0) goodData = false;
                if (validationData == null) goodData = false;
                else if (validationData[0].Rows == 0 && validationData[1].Rows == 0) goodData = false;
                if (!goodData)
                {
                    OnDataChange(goodData);
                    return;
                }
                // Names are set before the event is raised because the plots read FeatureNames in
                // their handlers.
                SetOutFeatureNames();
                OnDataChange(goodData);
            }
            catch
            {
                // Any exception, including indexing an array with fewer than two signals, is
                // reported as no usable data.
                OnDataChange(false);
            }
        }

        /// <summary>
        /// Finds out the feature names for the selected output structure.
        /// This is done by finding StructureComponents that are Sources.
        /// </summary>
        protected void SetOutFeatureNames()
        {
            // Returns early and leaves any earlier feature names unchanged.
            if(ibcs.Count<1 || !(term is Atom))
                return; // no label data at all, we hope we know the prediction dimensionality
                
            Structure bn =era.ActiveStruct;
            
            // Collects the components connected to the terminator's entry in the active structure.
            GPlugBox[] inSubStruct = StructureProcessor.ConnectedTo(bn[(term as Atom).GUID]);
            List<string[]> columnDescriptors = new List<string[]>();
            foreach (GPlugBox bx in inSubStruct)
            {
                // Only Source components count, and only their NamedSignal outputs add column
                // descriptors.
                if (bx.Component is Source)
                {
                    SignalEmitter  xsrc = bx.Component as SignalEmitter;
                    Signal[] sigs = xsrc.GetSignal();
                    foreach (Signal sig in sigs)
                    {
                        if (sig is NamedSignal)
                            columnDescriptors.Add((sig as NamedSignal).ColumnDescriptors);
                    }
                }
            }
            // Fallback names come from the terminator's first input count; a count of 3 gives
            // Feature0, Feature1, Feature2.
            if (columnDescriptors.Count == 0)
            {
                List<String> tmp = new List<string>();
                for (int i = 0; i < (term as SignalReciever).Inputs[0]; i++)
                {
                    tmp.Add("Feature" + i);
                }
                columnDescriptors.Add(tmp.ToArray());
            }

            // Only the first descriptor set found is used.
            featureNames = new List<string>(columnDescriptors[0]);

        }


        void dad_Activated(List<InputBufferContaier> sender, InputBufferContaier e)
        {
            ibcs = sender;
            term = e;
            PopulateAvailableList(sender, e);
        }

        #region DeSynced Members

        /// <summary>
        /// Redraw the graphs if control is visible.
        /// </summary>
        public void ReDraw()
        {
            // Both members pass the call only to the distribution plot.
            edPlot.ReDraw();
        }

        /// <summary>
        /// Syncronize the graphical user interface with the state of the db subsystem.
        /// </summary>
        public void SyncGui()
        {
            edPlot.SyncGui();
        }
        #endregion


        private void terminatorCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The first component whose IDTag matches the selected text becomes the active
                // container; a failed lookup or no selection is ignored.
                Atom[] all = era.ActiveStruct.Components;
                Atom[] acs = SetLogic<Atom>.Subset<string>(all, delegate(Atom a, string name) { return a.IDTag == name; }, terminatorCombo.Items[terminatorCombo.SelectedIndex].ToString());
                era.ActiveContainer = acs[0] as InputBufferContaier;
                term = era.ActiveContainer;
            }
            catch 
            {
            }
        }
    }
}
