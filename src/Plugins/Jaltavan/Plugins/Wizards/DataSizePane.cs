/*
 * Lets the user view and edit the static wizard's data size and feature space size on two 0–100
 * track bars, writing each change straight into the wizard's fields. The constructor loads the
 * wizard's values only after InitializeComponent builds the controls, and the override check box
 * sets the wizard's flag and enables the bars.
 */
using System;
using System.Windows.Forms;

namespace Jaltavan.Plugins.Wizards
{
	/// <summary>
	/// The first pane of the static wizard: the data size and the feature space size it detected
	/// from the chosen data, on a scale of 0 to 100. They can be changed only once the user
	/// overrides the detection.
	/// </summary>
	public class DataSizePane : UserControl
	{
		private StaticWizard wizard;
		private GroupBox mainBox;
		private Label infoLabel;
		private Label dataSizeLabel;
		private TrackBar dataSizeBar;
		private Label featureLabel;
		private TrackBar featureBar;
		private CheckBox overrideCheck;

		/// <summary>
		/// Shows the wizard's values; each change is written back to the wizard at once.
		/// </summary>
		public DataSizePane(StaticWizard wizard)
		{
			this.wizard = wizard;
			InitializeComponent();
			// A wizard value outside 0–100 makes this throw, and a nonzero value fires the
			// ValueChanged handler, which writes the same value back unchanged.
			dataSizeBar.Value = wizard.datasize;
			featureBar.Value = wizard.featurespacesize;
			overrideCheck.Checked = wizard.overrider;
			dataSizeBar.Enabled = featureBar.Enabled = wizard.overrider;
		}

		private void overrideCheck_CheckedChanged(object sender, EventArgs e)
		{
			wizard.overrider = overrideCheck.Checked;
			dataSizeBar.Enabled = featureBar.Enabled = overrideCheck.Checked;
		}

		private void dataSizeBar_ValueChanged(object sender, EventArgs e)
		{
			wizard.datasize = dataSizeBar.Value;
		}

		private void featureBar_ValueChanged(object sender, EventArgs e)
		{
			wizard.featurespacesize = featureBar.Value;
		}

		private void InitializeComponent()
		{
			this.mainBox = new System.Windows.Forms.GroupBox();
			this.infoLabel = new System.Windows.Forms.Label();
			this.dataSizeLabel = new System.Windows.Forms.Label();
			this.dataSizeBar = new System.Windows.Forms.TrackBar();
			this.featureLabel = new System.Windows.Forms.Label();
			this.featureBar = new System.Windows.Forms.TrackBar();
			this.overrideCheck = new System.Windows.Forms.CheckBox();
			this.mainBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainBox
			// 
			this.mainBox.Controls.Add(this.infoLabel);
			this.mainBox.Controls.Add(this.dataSizeLabel);
			this.mainBox.Controls.Add(this.dataSizeBar);
			this.mainBox.Controls.Add(this.featureLabel);
			this.mainBox.Controls.Add(this.featureBar);
			this.mainBox.Controls.Add(this.overrideCheck);
			this.mainBox.Location = new System.Drawing.Point(4, 4);
			this.mainBox.Name = "mainBox";
			this.mainBox.Size = new System.Drawing.Size(451, 250);
			this.mainBox.Text = "Data Size";
			// 
			// infoLabel
			// 
			this.infoLabel.Location = new System.Drawing.Point(12, 20);
			this.infoLabel.Name = "infoLabel";
			this.infoLabel.Size = new System.Drawing.Size(420, 30);
			this.infoLabel.Text = "The size of the data and of the feature space were detected from the selected data.";
			// 
			// dataSizeLabel
			// 
			this.dataSizeLabel.AutoSize = true;
			this.dataSizeLabel.Location = new System.Drawing.Point(12, 60);
			this.dataSizeLabel.Name = "dataSizeLabel";
			this.dataSizeLabel.Text = "Data size (small to large):";
			// 
			// dataSizeBar
			// 
			this.dataSizeBar.Location = new System.Drawing.Point(12, 78);
			this.dataSizeBar.Maximum = 100;
			this.dataSizeBar.Name = "dataSizeBar";
			this.dataSizeBar.Size = new System.Drawing.Size(420, 45);
			this.dataSizeBar.TickFrequency = 10;
			this.dataSizeBar.ValueChanged += new System.EventHandler(this.dataSizeBar_ValueChanged);
			// 
			// featureLabel
			// 
			this.featureLabel.AutoSize = true;
			this.featureLabel.Location = new System.Drawing.Point(12, 128);
			this.featureLabel.Name = "featureLabel";
			this.featureLabel.Text = "Feature space size (few to many features):";
			// 
			// featureBar
			// 
			this.featureBar.Location = new System.Drawing.Point(12, 146);
			this.featureBar.Maximum = 100;
			this.featureBar.Name = "featureBar";
			this.featureBar.Size = new System.Drawing.Size(420, 45);
			this.featureBar.TickFrequency = 10;
			this.featureBar.ValueChanged += new System.EventHandler(this.featureBar_ValueChanged);
			// 
			// overrideCheck
			// 
			this.overrideCheck.AutoSize = true;
			this.overrideCheck.Location = new System.Drawing.Point(12, 200);
			this.overrideCheck.Name = "overrideCheck";
			this.overrideCheck.Text = "Override the detected values";
			this.overrideCheck.CheckedChanged += new System.EventHandler(this.overrideCheck_CheckedChanged);
			// 
			// DataSizePane
			// 
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.mainBox);
			this.Name = "DataSizePane";
			this.Size = new System.Drawing.Size(458, 260);
			this.mainBox.ResumeLayout(false);
			this.mainBox.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
