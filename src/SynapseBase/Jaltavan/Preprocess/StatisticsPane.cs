/*
 * Shows per-column maximum, minimum, mean, standard deviation and row count for a data unit's
 * training or validation signal, next to the same figures for the unit's current row selection.
 * Change and selection events only set a dirty flag, and the table is rebuilt when SyncGui runs,
 * when a set is picked or when a radio is clicked. ActiveDataUnit manages the subscription to the
 * unit's change event and chooses the set. Two radio buttons held in code record which signal
 * ReCalcStats reads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltavan.Data;
using Jaltavan.Core;
using System.Drawing;
using Jaltavan.Maths;

namespace Jaltavan.Preprocess
{
	public class StatisticsPane : UserControl, DeSynced
	{
		public StatisticsPane()
		{
            InitializeComponent();
            // These eleven row captions must stay in the same order as the items ReCalcStats adds
            // to statsView, because the two lists are read side by side.
            labelList.Items.AddRange(new ListViewItem[] { new ListViewItem("Max"), new ListViewItem("Sel Max"),
                    new ListViewItem("Min"), new ListViewItem("Sel Min"), new ListViewItem("Mean"),
                    new ListViewItem("Sel Mean"), new ListViewItem("Stdev"), new ListViewItem("Sel Stdev"),
                    new ListViewItem("Count"), new ListViewItem("Sel Count"), new ListViewItem("Sel Part")});
            
            modeCombo.Text = "Training";
		}

        /// <summary>
        /// When the event names a different unit, the pane switches to it through ActiveDataUnit.
        /// When it names the same unit, only a redraw is scheduled, and nothing happens if both are
        /// null.
        /// </summary>
        public void HandleSelectionChange(object sender, DataUnitChangedEventArgs e)
        {
            if (adu != e.SelectedDataUnit)
                ActiveDataUnit = e.SelectedDataUnit;
            else if (adu != null)
                this.dirty = true;
        }

        /// <summary>
        /// These buttons only carry state: which set is shown and which sets exist. Their Checked
        /// values are always written in pairs by the code below.
        /// </summary>
        RadioButton trainRadio = new RadioButton();
        RadioButton valRadio = new RadioButton();

        public DataUnit ActiveDataUnit
        {
            get { return adu; }
            // Returning early on the same unit keeps the change handler from being attached twice.
            set
            {
                if (adu == value)
                    return;

                if (adu != null)
                    adu.DataUnitChangedEvent -= adu_DataUnitChangedEvent;
                
                adu = value;

                if (adu != null)
                {
                    // The unit's preferred set is applied first, and the checks that follow then
                    // override it if that set is missing.
                    if (adu is IndexedDataUnit)
                    {
                        if (((IndexedDataUnit)adu).PreferedSet == SetType.Training)
                        {
                            trainRadio.Checked = true;
                            valRadio.Checked = false;
                        }
                        else
                        {
                            valRadio.Checked = true;
                            trainRadio.Checked = false;
                        }
                    }
                    
                    adu.DataUnitChangedEvent += adu_DataUnitChangedEvent;
                    trainRadio.Enabled = (adu.TrainingSet != null);
                    valRadio.Enabled = (adu.ValidationSet != null);

                    // Falls back to whichever set exists. For example, with PreferedSet Validation
                    // but no ValidationSet, valRadio ends up checked yet disabled. trainRadio is
                    // enabled and unchecked, so this branch moves the choice to training.
                    if (trainRadio.Enabled && (!valRadio.Enabled || !valRadio.Checked) && !trainRadio.Checked)
                    {
                        trainRadio.Checked = true;
                        valRadio.Checked = false;
                    }
                    else if (valRadio.Enabled && (!trainRadio.Enabled || !trainRadio.Checked) && !valRadio.Checked)
                    {
                        valRadio.Checked = true;
                        trainRadio.Checked = false;
                    }
                    
                    this.dirty = true;
                }
                else
                {
                    // With no unit, both sets are disabled and the old figures are removed from
                    // the rows, so stale numbers are not left on screen.
                    trainRadio.Enabled = false;
                    valRadio.Enabled = false;
                    
                    foreach (ListViewItem lvi in statsView.Items)
                        lvi.SubItems.Clear();
                }
            }
        }

        /// <summary>
        /// Events from a unit that is no longer active are ignored, since handlers are only
        /// detached when the unit is replaced.
        /// </summary>
        void adu_DataUnitChangedEvent(DataUnit sender, DataUnitChangedEventArgs e)
        {
            if (sender != adu)
                return;

            this.dirty = true;
        }

        /// <summary>
        /// A manual selection may switch the pane to a different unit. Other selection changes
        /// matter only for the active unit.
        /// </summary>
        public void w_PreprocessIndexedSelectionChanged(IndexedDataUnit unit, bool changed, bool man)
        {
            if (man || unit == adu)
                HandleSelectionChange(this, new DataUnitChangedEventArgs(unit, false));
        }

        public void w_PreprocessSelectionChanged(IndexedDataUnit unit, bool changed)
        {
            if (unit == adu)
                HandleSelectionChange(this, new DataUnitChangedEventArgs(unit, false));
        }

        /// <summary>
        /// Row indices from all ranges are concatenated in order, so overlapping ranges repeat
        /// rows. The true flag selects rows, as it does in ReCalcStats.
        /// </summary>
        private Matrix SelectFromMatrix(Matrix m, RowRange[] selected)
        {
            List<int> indexes = new List<int>();
            for (int i = 0; i < selected.Length; i++)
                indexes.AddRange(selected[i].ToIntArray());

            return m[true, indexes.ToArray()];
        }

        /// <summary>
        /// Clear removes both columns and items, so every call rebuilds the table from scratch. The
        /// signal is chosen by trainRadio alone, so a state where neither radio is checked reads
        /// the validation set.
        /// </summary>
        private void ReCalcStats(bool full)
        {
            if (adu == null)
                return;
            
            SetType stype = (trainRadio.Checked ? SetType.Training : SetType.Validation);
            Signal sig = adu[stype];

            this.statsView.Clear();
            statsView.GridLines = true;

            // These exits leave dirty set, so each later SyncGui tries again until the signal has
            // data.
            if (sig == null)
                return;
            if (sig.Columns <= 0 || sig.Rows <= 0)
                return;

            this.dirty = false;

            labelList.Columns[0].Text = adu.Name;


            Selection sel = adu is IndexedDataUnit ? ((IndexedDataUnit)adu).GetSelection(stype) : null;

            // Without a non-empty selection, the Sel rows are added but stay blank.
            if (sel == null || sel.IsEmpty)
                full = false;

            // Wide signals are cut short: 201 columns show only the first 50, while 200 columns
            // show all 200.
            int lim = sig.Columns > 200 ? 50 : sig.Columns;
            for (int i = 0; i < lim; i++)
            {
                string label = "Col" + (i + 1);
                if (sig is NamedSignal)
                    label = (sig as NamedSignal).ColumnDescriptors[i];
                this.statsView.Columns.Add(label);
            }


            // Mean and Stdev return one row with one value per column, read as [0,i] below. They
            // cover every column, not just the displayed ones.
            Matrix mean = Stats.Mean(sig.Data);
            Matrix std = Stats.Stdev(sig.Data);

            int rows = sig.Rows;
            int sRows = 0;
            double part = 0;

            Matrix sm = new Matrix();
            Matrix ss = new Matrix();

            Matrix sss = new Matrix();


            if (full)
            {
                Matrix tmp = sig.Data;
                sm = tmp[true, sel.GetIndexes()];
                ss = Stats.Mean(sm);
                sss = Stats.Stdev(sm);

                sRows = sm.Rows;
                // Part is the selected fraction of rows. For example, 25 selected of 100 rows
                // gives 0.25.
                part = ((double)sm.Rows)/rows;
            }

            Matrix col = sig.Data[false,0];
            Matrix scol = new Matrix();
            if (full)
            {
                Matrix ccol = sm[false,0];
                scol = ccol;
            }

            // Column 0's value becomes the item text, which is sub-item 0. The loop below appends
            // columns 1 onward, so SubItems[i] lines up with statsView column i.
            ListViewItem liMax = new ListViewItem("" + (float)col.Max());
            ListViewItem liSMax = new ListViewItem("");
            if (full)
                liSMax = new ListViewItem("" + (float)scol.Max());
            ListViewItem liMin = new ListViewItem("" + (float)col.Min());
            ListViewItem liSMin = new ListViewItem("");
            if (full)
                liSMin = new ListViewItem("" + (float)scol.Min());
            ListViewItem liMean = new ListViewItem("" + (float)mean[0,0]);
            ListViewItem liSMean = new ListViewItem("");
            if (full)
                liSMean = new ListViewItem("" + (float)ss[0,0]);
            ListViewItem liStd = new ListViewItem("" + (float)std[0,0]);
            ListViewItem liSStd = new ListViewItem("");
            if (full)
                liSStd = new ListViewItem("" + (float)sss[0,0]);
            ListViewItem liCount = new ListViewItem("" + rows);
            ListViewItem liSCount = new ListViewItem("");
            if (full)
                liSCount = new ListViewItem("" + sRows);
            ListViewItem liSPart = new ListViewItem("");
            if (full)
                liSPart = new ListViewItem("" + (float)part);

            Color lightgrey = Color.FromArgb(231, 231, 231);
            liMin.BackColor = lightgrey;
            liSMin.BackColor = lightgrey;
            liStd.BackColor = lightgrey;
            liSStd.BackColor = lightgrey;
            liSPart.BackColor = lightgrey;

            // Empty placeholders are added first so that SubItems[i] exists to be overwritten when
            // the selection figures are filled in.
            for (int i = 1; i < lim; i++)
            {
                Matrix m = sig.Data[false, new int[] { i }];
                liMax.SubItems.Add("" + (float)m.Max());
                liSMax.SubItems.Add("");
                liMin.SubItems.Add("" + (float)m.Min());
                liSMin.SubItems.Add("");
                liMean.SubItems.Add("" + (float)mean[0,i]);
                liSMean.SubItems.Add("");
                liStd.SubItems.Add("" + (float)std[0,i]);
                liSStd.SubItems.Add("");
                liCount.SubItems.Add("" + rows);
                liSCount.SubItems.Add("");
                liSPart.SubItems.Add("");

                if (full)
                {
                    Matrix tmp2 = sm[false, new int[] { i }];
                    m = tmp2;
                    liSMax.SubItems[i].Text = "" + (float)m.Max();
                    liSMax.ForeColor = Color.DarkRed;
                    liSMin.SubItems[i].Text = "" + (float)m.Min();
                    liSMin.ForeColor = Color.DarkRed;
                    liSMean.SubItems[i].Text = "" + (float)ss[0,i];
                    liSMean.ForeColor = Color.DarkRed;
                    liSStd.SubItems[i].Text = "" + (float)sss[0,i];
                    liSStd.ForeColor = Color.DarkRed;
                    liSCount.SubItems[i].Text = "" + sRows;
                    liSCount.ForeColor = Color.DarkRed;
                    liSPart.SubItems[i].Text = "" + (float)part;
                    liSPart.ForeColor = Color.Blue;
                }
            }

            // The order must match the captions in labelList.
            statsView.Items.AddRange( new ListViewItem[] { liMax, liSMax, liMin, liSMin, liMean, liSMean, liStd, liSStd,
                    liCount, liSCount, liSPart } );

        }

        private void trainRadio_CheckedChanged(object sender, EventArgs e)
        {
            this.dirty = true;
        }

        /// <summary>
        /// Checking one set unchecks the other by hand, since these buttons have no shared
        /// container to do it.
        /// </summary>
        private void trainRadio_Click(object sender, EventArgs e)
        {
            valRadio.Checked = !trainRadio.Checked;
            ReCalcStats(true);
        }

        private void valRadio_Click(object sender, EventArgs e)
        {
            trainRadio.Checked = !valRadio.Checked;
            ReCalcStats(true);
        }

        /// <summary>
        /// Always asks for selection figures. ReCalcStats drops them itself when there is no
        /// selection.
        /// </summary>
        public void ReDraw()
        {
            ReCalcStats(true);
        }

        /// <summary>
        /// Set by every event handler and cleared only after ReCalcStats finds usable data. This
        /// lets bursts of events cost one recomputation.
        /// </summary>
        private bool dirty = false;
        public void SyncGui()
        {
            if (dirty)
                ReDraw();
        }

        /// <summary>
        /// Text other than the two listed items leaves both radios unchecked, which ReCalcStats
        /// treats as validation.
        /// </summary>
        private void modeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            trainRadio.Checked = (this.modeCombo.Text == "Training");
            valRadio.Checked = (this.modeCombo.Text == "Validation");
            ReCalcStats(true);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is only disposed on an explicit Dispose call, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.statsView = new System.Windows.Forms.ListView();
            this.labelList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.modeCombo = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.tableLayoutPanel1);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(257, 213);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(257, 238);
            this.toolStripContainer1.TabIndex = 0;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 90F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.statsView, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelList, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(257, 213);
            this.tableLayoutPanel1.TabIndex = 7;
            // 
            // statsView
            // 
            this.statsView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statsView.Location = new System.Drawing.Point(93, 3);
            this.statsView.Name = "statsView";
            this.statsView.Size = new System.Drawing.Size(161, 207);
            this.statsView.TabIndex = 6;
            this.statsView.UseCompatibleStateImageBehavior = false;
            this.statsView.View = System.Windows.Forms.View.Details;
            // 
            // labelList
            // 
            this.labelList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.labelList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelList.Location = new System.Drawing.Point(3, 3);
            this.labelList.Name = "labelList";
            this.labelList.Size = new System.Drawing.Size(84, 207);
            this.labelList.TabIndex = 5;
            this.labelList.UseCompatibleStateImageBehavior = false;
            this.labelList.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Statistics";
            this.columnHeader1.Width = 74;
            // 
            // toolStrip1
            // 
            this.toolStrip1.AllowMerge = false;
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Left;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.modeCombo});
            this.toolStrip1.Location = new System.Drawing.Point(3, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(187, 25);
            this.toolStrip1.TabIndex = 0;
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(30, 22);
            this.toolStripLabel1.Text = "Set: ";
            // 
            // modeCombo
            // 
            this.modeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.modeCombo.Items.AddRange(new object[] {
            "Training",
            "Validation"});
            this.modeCombo.Name = "modeCombo";
            this.modeCombo.Size = new System.Drawing.Size(121, 25);
            this.modeCombo.SelectedIndexChanged += new System.EventHandler(this.modeCombo_SelectedIndexChanged);
            // 
            // StatisticsPane
            // 
            this.Controls.Add(this.toolStripContainer1);
            this.Name = "StatisticsPane";
            this.Size = new System.Drawing.Size(257, 238);
            this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ToolStripContainer toolStripContainer1;
        /// <summary>
        /// One column per displayed signal column, with rows in labelList's caption order.
        /// </summary>
        private ListView statsView;
        private ListView labelList;
        private ColumnHeader columnHeader1;
        private TableLayoutPanel tableLayoutPanel1;
        private ToolStrip toolStrip1;
        private ToolStripLabel toolStripLabel1;
        private ToolStripComboBox modeCombo;
        /// <summary>
        /// The unit being shown. Its DataUnitChangedEvent stays subscribed until ActiveDataUnit
        /// replaces it.
        /// </summary>
        private DataUnit adu;
    }
}
