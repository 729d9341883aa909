/*
 * Draws a model's output for one feature as a line with a constant-width confidence band around
 * it, next to the desired values, for either the training or the validation data. The host passes
 * itself to the internal constructor and calls HandleNewData when data changes. That call fills
 * the feature list and runs PlotConfidence, which reads the output and desired columns, reorders
 * them through SortData when a sort mode is active, and shades output ± a half-width built from
 * the root mean squared error and the level chosen in confCombo. Toolbar changes replot only after
 * initialized is set. Each plot also stores its columns in bufferSignal, which the plot's
 * copy-to-clipboard event writes out as CSV.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using NPlot;
using System.Windows.Forms;
using Jaltavan.Maths;
using Jaltavan.Core;
using Jaltavan.Extras;
using NPlot.Windows;
using System.Drawing.Drawing2D;
using Matrix = Jaltavan.Maths.Matrix;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// A simple Confidence Interval plotter
    /// </summary>
    public class ConfPlot : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStripContainer confContainer;
        private System.Windows.Forms.ToolStrip confStrip;
        private System.Windows.Forms.ToolStripLabel toolStripLabel3;
        private System.Windows.Forms.ToolStripComboBox confCombo;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private NPlot.Windows.PlotSurface2D confidencePlot;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripComboBox setBox;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripComboBox featureBox;
        private System.Windows.Forms.ToolStripButton sampleSort;
        private System.Windows.Forms.ToolStripButton targetSort;
        private System.Windows.Forms.ToolStripButton errorSort;
        private System.Windows.Forms.ToolStripButton outputSort;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;

        /// <summary>
        /// Maps each confidence-level label shown in confCombo to the multiplier applied to the
        /// root mean squared error; filled by InitTTable.
        /// </summary>
        private Dictionary<string, double> ttable;
        /// <summary>
        /// Supplies FeatureNames and the TrainingData and ValidationData signal pairs; left null by
        /// the parameterless constructor.
        /// </summary>
        EAControl dad;
        /// <summary>
        /// False until HandleNewData receives good data; every handler checks it before replotting.
        /// </summary>
        bool initialized;
        /// <summary>
        /// Read by SortData on every plot; set only by sortButtonClick.
        /// </summary>
        SortMode sortMode;

        /// <summary>
        /// Sample is the first member, so a new control starts in Sample mode, matching sampleSort
        /// being checked in InitializeComponent.
        /// </summary>
        enum SortMode
        {
            Sample,
            Target,
            Error,
            Output
        }

        /// <summary>
        /// The columns of the last plot, rebuilt by each PlotConfidence call and read by the
        /// clipboard handler; null until the first plot.
        /// </summary>
        private NamedSignal bufferSignal;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null here and only
            // base.Dispose runs, which disposes the child controls in Controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the plot in the content panel of a container whose top panel stacks confStrip
        /// (level and sort buttons) above toolStrip1 (set and feature). Layout is suspended while
        /// items are added and resumed at the end. The plot's axes, legend and menu start null, and
        /// PlotConfidence supplies them; InitTTable later replaces the confCombo items added here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfPlot));
            this.confContainer = new System.Windows.Forms.ToolStripContainer();
            this.confidencePlot = new NPlot.Windows.PlotSurface2D();
            this.confStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.confCombo = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.sampleSort = new System.Windows.Forms.ToolStripButton();
            this.targetSort = new System.Windows.Forms.ToolStripButton();
            this.errorSort = new System.Windows.Forms.ToolStripButton();
            this.outputSort = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.setBox = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.featureBox = new System.Windows.Forms.ToolStripComboBox();
            this.confContainer.ContentPanel.SuspendLayout();
            this.confContainer.TopToolStripPanel.SuspendLayout();
            this.confContainer.SuspendLayout();
            this.confStrip.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // confContainer
            // 
            this.confContainer.BottomToolStripPanelVisible = false;
            this.confContainer.ContentPanel.Controls.Add(this.confidencePlot);
            this.confContainer.ContentPanel.Size = new System.Drawing.Size(531, 459);
            this.confContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.confContainer.LeftToolStripPanelVisible = false;
            this.confContainer.Location = new System.Drawing.Point(0, 0);
            this.confContainer.Name = "confContainer";
            this.confContainer.RightToolStripPanelVisible = false;
            this.confContainer.Size = new System.Drawing.Size(531, 509);
            this.confContainer.TabIndex = 4;
            this.confContainer.Text = "toolStripContainer1";
            this.confContainer.TopToolStripPanel.Controls.Add(this.confStrip);
            this.confContainer.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // confidencePlot
            // 
            this.confidencePlot.AutoScaleAutoGeneratedAxes = false;
            this.confidencePlot.AutoScaleTitle = false;
            this.confidencePlot.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.confidencePlot.DateTimeToolTip = false;
            this.confidencePlot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.confidencePlot.Legend = null;
            this.confidencePlot.LegendZOrder = -1;
            this.confidencePlot.Location = new System.Drawing.Point(0, 0);
            this.confidencePlot.Name = "confidencePlot";
            this.confidencePlot.RightMenu = null;
            this.confidencePlot.ShowCoordinates = false;
            this.confidencePlot.Size = new System.Drawing.Size(531, 459);
            this.confidencePlot.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            this.confidencePlot.TabIndex = 3;
            this.confidencePlot.Title = "";
            this.confidencePlot.TitleFont = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.confidencePlot.XAxis1 = null;
            this.confidencePlot.XAxis2 = null;
            this.confidencePlot.YAxis1 = null;
            this.confidencePlot.YAxis2 = null;
            // 
            // confStrip
            // 
            this.confStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.confStrip.GripMargin = new System.Windows.Forms.Padding(0);
            this.confStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.confStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel3,
            this.confCombo,
            this.toolStripSeparator5,
            this.sampleSort,
            this.targetSort,
            this.errorSort,
            this.outputSort});
            this.confStrip.Location = new System.Drawing.Point(3, 0);
            this.confStrip.Name = "confStrip";
            this.confStrip.Size = new System.Drawing.Size(325, 25);
            this.confStrip.TabIndex = 2;
            this.confStrip.Text = "toolStrip3";
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(99, 22);
            this.toolStripLabel3.Text = "Confidence Level:  ";
            // 
            // confCombo
            // 
            this.confCombo.AutoCompleteCustomSource.AddRange(new string[] {
            "99%",
            "95%",
            "90%",
            "75%"});
            this.confCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.confCombo.Items.AddRange(new object[] {
            "99%",
            "95%",
            "90%",
            "75%"});
            this.confCombo.Name = "confCombo";
            this.confCombo.Size = new System.Drawing.Size(92, 25);
            this.confCombo.SelectedIndexChanged += new System.EventHandler(this.confCombo_SelectedIndexChanged);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // sampleSort
            // 
            this.sampleSort.Checked = true;
            this.sampleSort.CheckOnClick = true;
            this.sampleSort.CheckState = System.Windows.Forms.CheckState.Checked;
            this.sampleSort.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.sampleSort.Image = ((System.Drawing.Image)(resources.GetObject("sampleSort.Image")));
            this.sampleSort.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.sampleSort.Name = "sampleSort";
            this.sampleSort.Size = new System.Drawing.Size(23, 22);
            this.sampleSort.Text = "Sort By Sample";
            this.sampleSort.Click += new System.EventHandler(this.sortButtonClick);
            // 
            // targetSort
            // 
            this.targetSort.CheckOnClick = true;
            this.targetSort.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.targetSort.Image = ((System.Drawing.Image)(resources.GetObject("targetSort.Image")));
            this.targetSort.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.targetSort.Name = "targetSort";
            this.targetSort.Size = new System.Drawing.Size(23, 22);
            this.targetSort.Text = "Sort By Target";
            this.targetSort.Click += new System.EventHandler(this.sortButtonClick);
            // 
            // errorSort
            // 
            this.errorSort.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.errorSort.Image = ((System.Drawing.Image)(resources.GetObject("errorSort.Image")));
            this.errorSort.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.errorSort.Name = "errorSort";
            this.errorSort.Size = new System.Drawing.Size(23, 22);
            this.errorSort.Text = "Sort By Error";
            this.errorSort.Click += new System.EventHandler(this.sortButtonClick);
            // 
            // outputSort
            // 
            this.outputSort.CheckOnClick = true;
            this.outputSort.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.outputSort.Image = ((System.Drawing.Image)(resources.GetObject("outputSort.Image")));
            this.outputSort.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.outputSort.Name = "outputSort";
            this.outputSort.Size = new System.Drawing.Size(23, 22);
            this.outputSort.Text = "Sort By Output";
            this.outputSort.Click += new System.EventHandler(this.sortButtonClick);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.setBox,
            this.toolStripSeparator1,
            this.toolStripLabel2,
            this.featureBox});
            this.toolStrip1.Location = new System.Drawing.Point(3, 25);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(332, 25);
            this.toolStrip1.TabIndex = 3;
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(23, 22);
            this.toolStripLabel1.Text = "Set";
            // 
            // setBox
            // 
            this.setBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.setBox.Items.AddRange(new object[] {
            "Training",
            "Validation"});
            this.setBox.Name = "setBox";
            this.setBox.Size = new System.Drawing.Size(121, 25);
            this.setBox.SelectedIndexChanged += new System.EventHandler(this.setBox_SelectedIndexChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(45, 22);
            this.toolStripLabel2.Text = "Feature";
            // 
            // featureBox
            // 
            this.featureBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.featureBox.Name = "featureBox";
            this.featureBox.Size = new System.Drawing.Size(121, 25);
            this.featureBox.SelectedIndexChanged += new System.EventHandler(this.featureBox_SelectedIndexChanged);
            // 
            // ConfPlot
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.confContainer);
            this.Name = "ConfPlot";
            this.Size = new System.Drawing.Size(531, 509);
            this.confContainer.ContentPanel.ResumeLayout(false);
            this.confContainer.TopToolStripPanel.ResumeLayout(false);
            this.confContainer.TopToolStripPanel.PerformLayout();
            this.confContainer.ResumeLayout(false);
            this.confContainer.PerformLayout();
            this.confStrip.ResumeLayout(false);
            this.confStrip.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Constructor for the designer
        /// </summary>
        public ConfPlot()
        {
            // Must run before InitTTable, which fills the confCombo created here.
            InitializeComponent();
            InitTTable();
            confidencePlot.CopyDataToClipboardEvent += new MethodInvoker(confidencePlot_CopyDataToClipboardEvent);
        }

        void confidencePlot_CopyDataToClipboardEvent()
        {
            // Nothing is copied until PlotConfidence has run at least once.
            if (bufferSignal != null)
            {
                string[] headers = bufferSignal.ColumnDescriptors;
                Jaltavan.Maths.Matrix[] data = {bufferSignal.Data};
                // The CSV has one column each for Desired, Output, and High and Low with the level
                // text appended.
                Clipboard.SetText(SimpleCsv.ToCSVString(headers,data));
            }
        }

        internal ConfPlot(EAControl dad)
            : this()
        {
            // Not read until HandleNewData turns plotting on.
            this.dad = dad;
            // This fires setBox_SelectedIndexChanged, but initialized is still false, so nothing
            // is plotted yet.
            setBox.Text = "Validation";
        }

        internal void HandleNewData(bool goodData)
        {
            // Set before RefreshFeatures so that the SelectedIndexChanged handlers fired by
            // changing featureBox.Text can already replot. When false, every handler skips
            // plotting.
            initialized = goodData;
            if (!initialized)
                return;
            // Setting featureBox.Text inside RefreshFeatures can already replot through
            // featureBox_SelectedIndexChanged; the explicit call below makes sure the plot is
            // redrawn whether or not that event fired.
            RefreshFeatures();
            PlotConfidence();
            
        }

        private void InitTTable()
        {
            ttable = new Dictionary<string, double>();
            // The designer's items are replaced here, so the drop-down always lists exactly the
            // keys of ttable and TValue can find any selected item.
            confCombo.Items.Clear();
            // Keys must match the confCombo item text exactly, because TValue looks the multiplier
            // up by that text.
            ttable["99%"] = 2.33008267476d;
            ttable["95%"] = 1.64637881729d;
            ttable["90%"] = 1.28239872146d;
            ttable["85%"] = 1.03697111083d;
            ttable["75%"] = 0.674735164607d;

            // The "85%" key is listed too, so the drop-down offers five levels.
            foreach (string key in ttable.Keys)
            {
                confCombo.Items.Add(key);
            }
            // Raises confCombo_SelectedIndexChanged during construction, which does nothing while
            // initialized is false.
            confCombo.Text = "95%";
        }

        private void RefreshFeatures()
        {
            // Saved before Clear, because clearing the items drops the current selection.
            string text = featureBox.Text;
            featureBox.Items.Clear();
            featureBox.Items.AddRange(dad.FeatureNames);
            // Keeps the previous feature if the new data still has it; otherwise falls back to the
            // first name. Assumes FeatureNames is not empty.
            if (text == "" || !new List<string>(dad.FeatureNames).Contains(text))
            { featureBox.Text = (string)featureBox.Items[0]; }
            else
            { featureBox.Text = text; }
        }

        /// <summary>
        /// Returns the first position whose name equals featureName exactly (case-sensitive), or -1
        /// when none does. featureBox is filled from the same FeatureNames, so a selected name is
        /// normally found.
        /// </summary>
        private int GetFeatureIndex(string featureName)
        {
            string[] features = dad.FeatureNames;
            for (int i = 0; i < features.Length; i++)
            {
                if (featureName == features[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private void PlotConfidence()
        {
            // The same index picks the column from both signals and the descriptor used for the
            // labels.
            int featureIndex = GetFeatureIndex(featureBox.Text);
            // Any text other than "Training" selects the validation set.
            bool training = (setBox.Text == "Training") ? true : false;
            Signal eDat;
            Signal rDat;

            if (training)
            {
                eDat = dad.TrainingData[0];
                rDat = dad.TrainingData[1];
            }
            else
            {
                eDat = dad.ValidationData[0];
                rDat = dad.ValidationData[1];
            }

            // Column featureIndex of the first signal is the model output and of the second the
            // desired value.
            Matrix output = eDat.Data[false, featureIndex];
            Matrix reference = rDat.Data[false, featureIndex];

            confidencePlot.Clear();
            confidencePlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.RubberBandSelection());

            // Let's attempt sorting
            Matrix sqdError = Matrix.Pow(output - reference, 2);
            // sqdError serves only as a sort key and is not reordered.
            SortData(out output, out reference, output, reference, sqdError);


            // Mean of the squared errors over all rows. Summing does not depend on order, so the
            // unsorted sqdError still gives the right value after SortData reorders the other two
            // columns. Example: outputs {3, 5} against desired {1, 5} give errors {4, 0}, a mean
            // of 2 and a root of about 1.414.
            Matrix variance = sqdError.Sum(true) / (double)output.Rows;
            // One half-width for every sample: the chosen multiplier times the root mean squared
            // error. At "95%" the example above gives 1.64637881729 × 1.414 ≈ 2.33, so the band is
            // output ± 2.33.
            double ci = TValue * Math.Sqrt(variance[0, 0]);

            // high and low start as copies of the output values, so shifting them by ±ci leaves
            // output unchanged. Copying Rows values assumes output is a single column. In Sample
            // mode the earlier example, output {3, 5} with ci ≈ 2.33, gives high {5.33, 7.33} and
            // low {0.67, 2.67}.
            double[] high = new double[output.Rows];
            double[] low = new double[output.Rows];
            output.Data.CopyTo(high, 0);
            output.Data.CopyTo(low, 0);
            for (int i = 0; i < output.Rows; i++)
            {
                high[i] = high[i] + ci;
                low[i] = low[i] - ci;
            }
            // Only values are given, so each point sits at its index. After sorting, the
            // horizontal position is the rank in the chosen order, not the original sample number.
            LinePlot oPlot = new LinePlot();
            oPlot.DataSource = output.Data;
            oPlot.Label = "Output";
            if (rDat is NamedSignal)
            {
                oPlot.Label += ": "+(rDat as NamedSignal).ColumnDescriptors[featureIndex];
            }
            Pen lineColorA = new Pen(Color.Indigo, 2);
            oPlot.Pen = lineColorA;

            LinePlot hPlot = new LinePlot();
            hPlot.DataSource = high;
            hPlot.Label = "High";
            Pen highCol = new Pen(Color.Salmon, 1F);
            hPlot.Pen = highCol;

            LinePlot lPlot = new LinePlot();
            lPlot.DataSource = low;
            lPlot.Label = "Low";
            Pen lowCol = new Pen(Color.LightSteelBlue, 1F);
            lPlot.Pen = lowCol;

            LinePlot rPlot = new LinePlot();
            rPlot.DataSource = reference.Data;
            rPlot.Label = "Desired";
            if (rDat is NamedSignal)
            {
                rPlot.Label += ": " + (rDat as NamedSignal).ColumnDescriptors[featureIndex];
            }

            Pen trainCol = new Pen(Color.LightGray, 1F);

            // Shades the area between the high and low curves.
            FilledRegion region = new FilledRegion(hPlot, lPlot);
            region.RectangleBrush = new RectangleBrushes.Solid(Color.WhiteSmoke);


            confidencePlot.SmoothingMode = SmoothingMode.AntiAlias;

            // Holds the plotted columns in display order, after any sorting, for the clipboard
            // copy.
            Matrix buffer = new Matrix(reference.Rows, 4);
            buffer[false, 0] = reference;
            buffer[false, 1] = output;
            buffer[false, 2] = new Matrix(output.Rows, 1, high, false);
            buffer[false, 3] = new Matrix(output.Rows, 1, low, false);

            string[] descriptors = { "Desired", "Output", "High", "Low" };
            // Appends the level, so the header reads, for example, "High95%".
            descriptors[2] += confCombo.Text;
            descriptors[3] += confCombo.Text;
            bufferSignal = new NamedSignal(buffer,descriptors);

            // The region is added first so that the grid and lines added after it are drawn over
            // the shading.
            confidencePlot.Add(region);
            confidencePlot.Add(new Grid());
            confidencePlot.Add(oPlot);
            confidencePlot.Add(hPlot);
            confidencePlot.Add(lPlot);
            confidencePlot.Add(rPlot);

            // A new legend is created on every redraw and lists the labelled plots.
            confidencePlot.Legend = new NPlot.Legend();

            // The designer sets XAxis1 and YAxis1 to null, so axis labels are assigned only after
            // the plots are added.
            if (rDat is NamedSignal)
            {
                confidencePlot.YAxis1.Label = (rDat as NamedSignal).ColumnDescriptors[featureIndex];
            }
            confidencePlot.XAxis1.Label = "Sample";
            string title = "Confidence Plot: ";
            // Shows ci at float precision.
            title += "Output +-" + (float)ci + " is within desired with " + confCombo.Text + " confidence";
            confidencePlot.Title = title;
            // The designer leaves RightMenu null, so the context menu is set only once a plot has
            // been drawn.
            confidencePlot.RightMenu = NPlot.Windows.PlotSurface2D.DefaultContextMenu;
            confidencePlot.Refresh();
        }

        /// <summary>
        /// Returns the output and desired columns reordered together by the key that sortMode
        /// names, with od and rd left as they are. Example in Error mode: outputs {3, 5}, desired
        /// {1, 5} and errors {4, 0} give rows (5, 5, 0) and (3, 1, 4), so output becomes {5, 3} and
        /// reference {5, 1}.
        /// </summary>
        private void SortData(out Matrix output, out Matrix reference, Matrix od, Matrix rd, Matrix dde)
        {
            // Columns are added in the order Output, Reference, MSE, so after AssembleFromRows
            // column 0 is output and column 1 is reference.
            if (sortMode != SortMode.Sample)
            {
                DataTable buffer = new DataTable();
                buffer.Columns.Add("Output",typeof(double));
                buffer.Columns.Add("Reference", typeof(double));
                buffer.Columns.Add("MSE", typeof(double));
                for (int i = 0; i < od.Rows; i++)
                {
                    DataRow row = buffer.NewRow();
                    row[0] = od[i, 0];
                    row[1] = rd[i, 0];
                    row[2] = dde[i, 0];
                    buffer.Rows.Add(row);
                }

                Matrix sortedBuffer = default(Matrix);
                
                if (sortMode == SortMode.Error)
                {
                    // Every sort is ascending. Sample mode skips the table and returns the inputs
                    // unchanged.
                    sortedBuffer = AssembleFromRows(buffer.Select("", "MSE ASC"));
                }
                if (sortMode == SortMode.Output)
                {
                    sortedBuffer = AssembleFromRows(buffer.Select("", "Output ASC"));
                }
                if(sortMode == SortMode.Target)
                {
                    sortedBuffer = AssembleFromRows(buffer.Select("", "Reference ASC"));
                }

                // Each mode other than Sample has a branch above, so sortedBuffer has been
                // assigned when these lines run.
                output = sortedBuffer[false,0];
                reference = sortedBuffer[false, 1];
                return;
            }

            output = od;
            reference = rd;
            

        }

        /// <summary>
        /// Copies the DataRows into a matrix row by row, in the order given, which carries the
        /// Select sort order into the result.
        /// </summary>
        private Matrix AssembleFromRows(DataRow[] rows)
        {
            // No rows gives a 0×0 matrix.
            if (rows.Length < 1)
                return new Matrix(0, 0);
            // Width comes from the first row. Every column must hold a double for the cast below.
            int dim = rows[0].ItemArray.Length;
            Matrix buffer = new Matrix(rows.Length, dim);
            for (int i = 0; i < rows.Length; i++)
            {
                for (int j = 0; j < dim; j++)
                {
                    buffer[i, j] = (double)rows[i][j];
                }
            }
            return buffer;
        }

        private void sortButtonClick(object sender, EventArgs e)
        {
            List<ToolStripButton> buttons = new List<ToolStripButton>(new ToolStripButton[] { sampleSort, errorSort, targetSort, outputSort });
            // sender is compared by reference with each of the four buttons, so at most one branch
            // sets sortMode.
            if (sender == sampleSort)
            {
                sortMode = SortMode.Sample;
            }
            if (sender == errorSort)
            {
                sortMode = SortMode.Error;
            }
            if (sender == targetSort)
            {
                sortMode = SortMode.Target;
            }
            if (sender == outputSort)
            {
                sortMode = SortMode.Output;
            }
            // Makes the sort buttons mutually exclusive: the clicked one stays checked even if
            // CheckOnClick had just unchecked it, and all the others are cleared.
            foreach (ToolStripButton button in buttons)
            {
                if (sender == button)
                    button.Checked = true;
                else
                    button.Checked = false;
            }
            // The mode and check states are kept even before data arrives, so the chosen order
            // applies to the first plot after HandleNewData.
            if (initialized)
                PlotConfidence();
        }

        /// <summary>
        /// Also raised when RefreshFeatures sets featureBox.Text.
        /// </summary>
        private void featureBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (initialized)
                PlotConfidence();
        }

        /// <summary>
        /// Also raised by the internal constructor; the guard stops a plot before any data exists.
        /// </summary>
        private void setBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (initialized)
                PlotConfidence();
        }

        /// <summary>
        /// Also raised by InitTTable during construction, while initialized is still false.
        /// </summary>
        private void confCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (initialized)
                PlotConfidence();
        }

        /// <summary>
        /// Returns the current t-value
        /// </summary>
        public double TValue
        {
            // Read again on every PlotConfidence call, so a new level takes effect at the next
            // redraw.
            get
            {
                // Throws KeyNotFoundException if the combo text is not one of the ttable keys.
                return ttable[confCombo.Text];
            }
        }
    }
}
