/*
 * Provides a panel for sensitivity analysis: the user picks a source box, a terminator box and a
 * dither level, presses Refresh, and the result is plotted for a chosen output feature. The
 * analyzer raises Activated with the candidate source and terminator boxes, and sa_Activated
 * refills both selectors from their names and keeps earlier choices where it can. It then resolves
 * the chosen boxes and rebuilds the output feature names. Refresh replays that activation with the
 * stored lists and runs MakeAnalyzerWork, which checks the selection and the structure, asks the
 * analyzer to perform the analysis, and then calls DoThePlotting. The fields source, terminator,
 * sourceList, termList, nameNumber and ditherlevel carry this state between the event handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltavan.Core;

namespace Jaltavan.Plugins
{
	public partial class SAControl: UserControl
	{
        /// <summary>
        /// Analyzer that raises Activated, receives error reports and performs the analysis; it is
        /// set only by the constructor that takes it.
        /// </summary>
        private SensibleAnalyzer sa;
        /// <summary>
        /// Currently chosen boxes. They are reset to null on each activation and then set by
        /// SetSourcesTerms or the selector handlers when a box name matches the combo text.
        /// </summary>
        protected GPlugBox source;
        protected GPlugBox terminator;

        /// <summary>
        /// Lists from the last Activated call. They stay null until the first activation, so before
        /// that the selector handlers do nothing and Refresh skips the re-sync.
        /// </summary>
        private List<GPlugBox> sourceList;
        private List<GPlugBox> termList;
        /// <summary>
        /// When set, the next time the panel is shown it asks the analyzer to activate again.
        /// </summary>
        internal bool dirty = false;

        private bool runrunrun = false;
        
        /// <summary>
        /// Output feature name to column index, rebuilt from scratch by each SetOutFeatureNames
        /// call that gets past its null check.
        /// </summary>
        protected Dictionary<String, int> nameNumber =
            new Dictionary<string, int>();

        /// <summary>
        /// Matches the initial "0.1" text of ditherBox.
        /// </summary>
        protected double ditherlevel = 0.1;
		
		/// <summary>
		/// With this constructor sa stays null, so InitSA subscribes to nothing and no visibility
		/// handler is attached.
		/// </summary>
		public SAControl()
		{
			InitSA();
		}

        /// <summary>
        /// sa is assigned before InitSA because InitSA subscribes to Activated only when sa is
        /// non-null.
        /// </summary>
        public SAControl(SensibleAnalyzer sa)
        {
            this.sa = sa;

            InitSA();

            this.VisibleChanged += new EventHandler(SAControl_VisibleChanged);
        }

        void SAControl_VisibleChanged(object sender, EventArgs e)
        {
            // Re-activation happens only when the panel becomes visible and has been marked dirty.
            // The flag is cleared before Activate so the same mark is not acted on twice.
            if (Visible && dirty)
            {
                dirty = false;
                sa.Activate(this);
            }
        }

        /// <summary>
        /// The designer controls are built first so the selectors exist before any Activated event
        /// tries to fill them.
        /// </summary>
        protected void InitSA()
        {
			InitializeComponent();

            if (sa != null)
                sa.Activated += new SomeEventHandler<List<GPlugBox>, List<GPlugBox>>(sa_Activated);
        }

        /// <summary>
        /// Example: sources named "B" and "A" with previous text "C" give items A, B and selected
        /// text A. If the previous text was "B", B stays selected.
        /// </summary>
        void sa_Activated(List<GPlugBox> sources, List<GPlugBox> terminators)
        {
            runrunrun = false;

            // Cleared so that SetSourcesTerms leaves them null when no listed name matches the
            // combo text.
            source = null;
            terminator = null;

            List<String> sourceNames = new List<string>();
            foreach (GPlugBox s in sources)
                sourceNames.Add(s.Name);

            List<String> terminatorNames = new List<string>();
            foreach (GPlugBox t in terminators)
                terminatorNames.Add(t.Name);

            // Read the current choices before the lists are cleared, since a DropDownList loses
            // its selected text when its items are removed. They are restored below if the name
            // still exists.
            string currentSource = sourceSelect.Text;
            string currentTerminator = terminatorSelect.Text;

                // Update source
                
                sourceSelect.Items.Clear();
                if (sourceNames.Count > 0)
                {
                    sourceNames.Sort();
                    sourceSelect.Items.AddRange(sourceNames.ToArray());

                    if (sourceNames.Contains(currentSource))
                        sourceSelect.Text = currentSource;
                    else
                        sourceSelect.Text = sourceNames[0];
                }
                else
                {
                    // With an empty list this text matches no box, so source stays null and
                    // MakeAnalyzerWork reports that no source was found.
                    sourceSelect.Text = "No Source";
                }



                // Update Terminator
                
                terminatorSelect.Items.Clear();
                if (terminatorNames.Count > 0)
                {
                    terminatorNames.Sort();

                    terminatorSelect.Items.AddRange(terminatorNames.ToArray());

                    if (terminatorNames.Contains(currentTerminator))
                        terminatorSelect.Text = currentTerminator;
                    else
                        terminatorSelect.Text = terminatorNames[0];
                }
                else
                {
                    terminatorSelect.Text = "No terminator";
                }



            // Must be stored before SetSourcesTerms, which searches these lists.
            sourceList = sources;
            termList = terminators;
            // The order matters: SetOutFeatureNames returns at once unless both boxes were
            // resolved.
            SetSourcesTerms();
            SetOutFeatureNames();
        }

        /// <summary>
        /// Picks boxes by name. With duplicate names the last match wins. With no match the field
        /// keeps its previous value.
        /// </summary>
        protected void SetSourcesTerms()
        {
            // Matching is by exact, case-sensitive comparison of the combo text with each box
            // name.
            foreach (GPlugBox b in sourceList)
            {
                if (sourceSelect.Text == b.Name)
                    source = b;
            }

            foreach (GPlugBox b in termList)
            {
                if (terminatorSelect.Text == b.Name)
                    terminator = b;
            }
        }

        /// <summary>
        /// Maps each column name to its index within its own signal, so names from different
        /// signals can share an index. Later signals overwrite duplicate names. Only the first
        /// signal's names are offered in the selector.
        /// </summary>
        protected void SetOutFeatureNames()
        {
            if (source == null || terminator == null)
				return;

            Atom sourceComp = ((Box)source).Component;
            // The terminator component is used below only when no named columns are found, as the
            // source of the placeholder count.
            InputBufferContaier buffCont = ((Box)terminator).Component as InputBufferContaier;

            
            nameNumber = new Dictionary<string, int>();

            // Each box connected to the terminator is expected to hold a SignalEmitter; its
            // signals supply the column names.
            GPlugBox[] connectedBoxes = StructureProcessor.ConnectedTo(terminator);
            List<String[]> names = new List<String[]>();
            foreach (GPlugBox cb in connectedBoxes)
            {
				SignalEmitter se = ((Box)cb).Component as SignalEmitter;
				Signal[] s = se.GetSignal();

                // A null signal from any connected emitter stops here, leaving nameNumber empty
                // and the selector unchanged.
                if (s == null) return;

				foreach (Signal name in s)
                {

                    // Signals that are not NamedSignal add no names.
                    if (name is NamedSignal)
                        names.Add(((NamedSignal)name).ColumnDescriptors);
                }
            }

            // With no named columns, placeholder names come from the terminator's first input
            // count. For example, 3 gives Feature0..Feature2 mapped to 0..2.
            if (names.Count == 0)
            {
                
                List<String> tempNames = new List<string>();
                for(int i = 0; i < (buffCont as SignalReciever).Inputs[0]; i++)
                    tempNames.Add("Feature" + i);
                
                names.Add(tempNames.ToArray());
            }

            // Example: name lists [a, b] and [b, c] give a→0, c→1, and b→0, because the second
            // list overwrites b's earlier index 1. The selector shows a and b.
            for (int i = 0; i < names.Count; i++)
                for (int k = 0; k < names[i].Length; k++)
                    nameNumber[names[i][k]] = k;

            // The text is saved before Clear, because clearing the items drops the selection.
            string tempSelect = outputSelector.Text;
            outputSelector.Items.Clear();

            outputSelector.Items.AddRange(names[0]);

            // The previous choice is kept only while its name is still known. Otherwise the first
            // item is used.
            if (tempSelect == "" || !nameNumber.ContainsKey(tempSelect))
            {
                outputSelector.Text = (string)outputSelector.Items[0];
            }
            else
            {
                outputSelector.Text = tempSelect;
            }
        }

        /// <summary>
        /// Replaying the activation picks up renamed or newly chosen boxes before the checks in
        /// MakeAnalyzerWork run.
        /// </summary>
        private void refreshBtn_Click(object sender, EventArgs e)
        {
            // Re-syncs the selections with the last known lists before analysing.
            if (sourceList != null && termList != null)
                sa_Activated(sourceList, termList);

            MakeAnalyzerWork();
        }

        /// <summary>
        /// The checks run in a fixed order. The two null checks come first because LeadsTo and the
        /// link lookup need both boxes, and the silent checks follow the reported ones.
        /// </summary>
        private void MakeAnalyzerWork()
        {
            if (source == null)
            {
                sa.OnErrorDetected("Sensitivity", "No source found. There must be at least one source for Sensitivity to work.", ErrorAlert.Fatal, ErrorReportStyle.AlertOnMinimized);
                return;
            }

            if (terminator == null)
            {
                sa.OnErrorDetected("Sensitivity", "No terminator found. There must be at least one terminator for Sensitivity to work.", ErrorAlert.Fatal, ErrorReportStyle.AlertOnMinimized);
				return;
            }

            // Without an active structure there is nothing to analyse, so it returns without a
            // message.
            if (sa.activestruct == null)
                return;

            //Check if terminator/metric is connected to source.
            bool connected = StructureProcessor.LeadsTo(source, terminator);

            // The error is reported here, but the return is deferred until the link count has also
            // been checked.
            if (false == connected)
            {
                sa.OnErrorDetected("Disconnected metric", "The error metric is not connected to the source.", ErrorAlert.Fatal, ErrorReportStyle.AlertOnMinimized);
            }

            Structure s = sa.activestruct;
            // The terminator must have exactly 2 links. Otherwise the analysis is skipped without
            // a message.
            bool onlyOneLinkForMetric = s.GetAllLinksTo(new Group[] { terminator }).Length == 2;

            if (false == onlyOneLinkForMetric || false == connected)
            {
                return;
            }

            // Names are refreshed before the analysis so the selector matches the current
            // structure.
            SetOutFeatureNames();
            
            // The components are cast with as, so a box holding another component type passes
            // null. ditherlevel is the last value that parsed.
            bool success = sa.PerformAnalysis(((Box)source).Component as Ditherer, ((Box)terminator).Component as InputBufferContaier, ditherlevel);

            if (!success)
            {
                return;
            }

            // Cleared on every activation and set only here, after a successful analysis.
            runrunrun = true;

            // Any exception from plotting is discarded here.
            try
            {
                DoThePlotting();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Wired to SelectedIndexChanged in the designer. It also fires when SetOutFeatureNames
        /// changes the selection.
        /// </summary>
        private void outputSelector_TextChanged(object sender, EventArgs e)
        {
            // This runs without the try/catch that MakeAnalyzerWork wraps around the same call.
            DoThePlotting();
        }

        /// <summary>
        /// Only the chosen box changes. Output names and the plot are updated the next time Refresh
        /// is pressed.
        /// </summary>
        private void sourceSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
			if (sourceList != null)
            {
                foreach (GPlugBox b in sourceList)
                {
                    if (b.Name == sourceSelect.Text)
                        source = b;
                }
            }
        }

        /// <summary>
        /// Mirrors the source handler for the terminator list. A name that matches no box leaves
        /// the previous terminator in place.
        /// </summary>
        private void terminatorSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
			if (termList != null)
            {
				foreach (GPlugBox b in termList)
                {
                    if (b.Name == terminatorSelect.Text)
                        terminator = b;
                }
            }
        }

        private void ditherBox_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Parsed with the current culture. Invalid text turns red, disables Refresh and keeps the
        /// last valid ditherlevel.
        /// </summary>
        private void ditherBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                double temp = double.Parse(ditherBox.Text);
                ditherBox.ForeColor = System.Drawing.Color.Black;
                
                // Refresh is enabled again as soon as the text parses, so one valid edit undoes an
                // earlier failure.
                refreshBtn.Enabled = true;

                ditherlevel = temp;
            }
            catch (Exception )
            {
                ditherBox.ForeColor = System.Drawing.Color.Red;
                
                refreshBtn.Enabled = false;
            }
        }

		#region Component Designer generated code
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// InitializeComponent never assigns components, so the null check is what guards this
			// Dispose call.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SAControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.outputSelector = new System.Windows.Forms.ToolStripComboBox();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.ditherBox = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel5 = new System.Windows.Forms.ToolStripLabel();
            this.sourceSelect = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.terminatorSelect = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
            this.refreshBtn = new System.Windows.Forms.ToolStripButton();
            this.plotSurface = new NPlot.Windows.PlotSurface2D();
            this.toolStrip1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.outputSelector});
            this.toolStrip1.Location = new System.Drawing.Point(0, 608);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(840, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Text = "Selected Output Feature:";
            // 
            // outputSelector
            // 
            this.outputSelector.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this.outputSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.outputSelector.Name = "outputSelector";
            this.outputSelector.Size = new System.Drawing.Size(181, 25);
            this.outputSelector.SelectedIndexChanged += new System.EventHandler(this.outputSelector_TextChanged);
            // 
            // toolStrip2
            // 
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this.ditherBox,
            this.toolStripSeparator1,
            this.toolStripLabel5,
            this.sourceSelect,
            this.toolStripLabel3,
            this.terminatorSelect,
            this.toolStripSeparator2,
            this.toolStripLabel4,
            this.refreshBtn});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(840, 25);
            this.toolStrip2.TabIndex = 1;
            this.toolStrip2.Text = "Dither:";
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Text = "Dither: ";
            // 
            // ditherBox
            // 
            this.ditherBox.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this.ditherBox.Name = "ditherBox";
            this.ditherBox.Size = new System.Drawing.Size(30, 25);
            this.ditherBox.Text = "0.1";
            this.ditherBox.Click += new System.EventHandler(this.ditherBox_Click);
            this.ditherBox.TextChanged += new System.EventHandler(this.ditherBox_TextChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // toolStripLabel5
            // 
            this.toolStripLabel5.Name = "toolStripLabel5";
            this.toolStripLabel5.Text = " Source: ";
            // 
            // sourceSelect
            // 
            this.sourceSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this.sourceSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sourceSelect.Name = "sourceSelect";
            this.sourceSelect.Size = new System.Drawing.Size(121, 25);
            this.sourceSelect.SelectedIndexChanged += new System.EventHandler(this.sourceSelect_SelectedIndexChanged);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Text = " Terminator: ";
            // 
            // terminatorSelect
            // 
            this.terminatorSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this.terminatorSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.terminatorSelect.Name = "terminatorSelect";
            this.terminatorSelect.Size = new System.Drawing.Size(121, 25);
            this.terminatorSelect.SelectedIndexChanged += new System.EventHandler(this.terminatorSelect_SelectedIndexChanged);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Text = "    ";
            // 
            // refreshBtn
            // 
            this.refreshBtn.Image = ((System.Drawing.Image)(resources.GetObject("refreshBtn.Image")));
            this.refreshBtn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.refreshBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.refreshBtn.Name = "refreshBtn";
            this.refreshBtn.Text = "Refresh";
            this.refreshBtn.Click += new System.EventHandler(this.refreshBtn_Click);
            // 
            // plotSurface
            // 
            this.plotSurface.AutoScaleAutoGeneratedAxes = false;
            this.plotSurface.AutoScaleTitle = false;
            this.plotSurface.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.plotSurface.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plotSurface.Legend = null;
            this.plotSurface.Location = new System.Drawing.Point(0, 25);
            this.plotSurface.Name = "plotSurface";
            this.plotSurface.RightMenu = null;
            this.plotSurface.ShowCoordinates = true;
            this.plotSurface.Size = new System.Drawing.Size(840, 583);
            this.plotSurface.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            this.plotSurface.TabIndex = 2;
            this.plotSurface.Title = "";
            this.plotSurface.TitleFont = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.plotSurface.XAxis1 = null;
            this.plotSurface.XAxis2 = null;
            this.plotSurface.YAxis1 = null;
            this.plotSurface.YAxis2 = null;
            // 
            // SAControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.plotSurface);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.toolStrip2);
            this.Name = "SAControl";
            this.Size = new System.Drawing.Size(840, 633);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStrip toolStrip2;
        /// <summary>
        /// Shows the first signal's column names; changing the selection re-plots through
        /// outputSelector_TextChanged.
        /// </summary>
        private System.Windows.Forms.ToolStripComboBox outputSelector;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        /// <summary>
        /// Its text feeds ditherlevel through ditherBox_TextChanged, and the designer sets it to
        /// 0.1.
        /// </summary>
        private System.Windows.Forms.ToolStripTextBox ditherBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton refreshBtn;
        /// <summary>
        /// Fills the space between the two tool strips, where DoThePlotting draws its results.
        /// </summary>
        private NPlot.Windows.PlotSurface2D plotSurface;
        private System.Windows.Forms.ToolStripLabel toolStripLabel3;
        private System.Windows.Forms.ToolStripComboBox terminatorSelect;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripLabel toolStripLabel4;
        private System.Windows.Forms.ToolStripLabel toolStripLabel5;
        /// <summary>
        /// Filled by sa_Activated with sorted source names, or showing "No Source" when the
        /// analyzer offers none.
        /// </summary>
        private System.Windows.Forms.ToolStripComboBox sourceSelect;

		#endregion

    }
}
