/*
 * Edits a UnitGenerationFormatGUI's settings for generating a data set: sample and feature counts,
 * validation share, seed, and optionally each feature's name, bounds and fill mode. The
 * constructor copies the target's values into fields and boxes. Each box's TextChanged handler
 * parses it and colours it red when invalid, and UpdateValidState then gates Customize and Finish
 * on those colours. Per-feature bounds and modes live in dictionaries keyed by list index and get
 * defaults lazily. Finish copies everything back to the target, calls OnFinishedLoading and closes
 * the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaltavan.Plugins
{
	#region "Form for Unit Gen Format"

	/// <summary>
	/// Provides a UI for the user to generate any data set within limits.
	/// </summary>
	public class UnitGenerationControl : UserControl
	{
		#region Private members
		private IContainer components;
		
		private GroupBox groupBox1;
		private Label label5;
		private Label label4;
		private TextBox vPercent;
		private Button button2;
		private Button finnishButton;
		private Button cancelButton;
		private Button nextButton;
		private GroupBox generalGrp;
		private TextBox sampleTB;
		private TextBox featureTB;
		private Label label6;
		private Label label3;
		private RadioButton zDataR;
		private RadioButton rDataR;
		private CheckBox customSwitch;
		private GroupBox customGrp;
		private Label label7;
		private Label label2;
		private Label label1;
		private ListBox featureList;
		private TextBox minValBox;
		private TextBox maxValBox;
		private TextBox fNameBox;
		private RadioButton zerosFill;
		private RadioButton flatRandom;
		private RadioButton gaussRandom;
		private Label label8;
		private CheckBox seedUseBox;
		private TextBox seedText;

		/// <summary>
		/// Settings owner read in the constructor and written on Finish; the seed handlers also
		/// write to it while editing.
		/// </summary>
		UnitGenerationFormatGUI target;

		int rows, cols;
		double valperc;
		bool custom;
		bool random = true;

		/// <summary>
		/// Keyed by position in featureList, not by name, so renaming a feature keeps its bounds
		/// and mode.
		/// </summary>
		Dictionary<int, double> maxval = new Dictionary<int, double>();
        Dictionary<int, double> minval = new Dictionary<int, double>();
        Dictionary<int, RandomMode> rmodes = new Dictionary<int, RandomMode>();
        #endregion

        #region Init and Dispose

		/// <summary>
		/// Only builds the controls; target stays null, so the seed handlers and Finish rely on the
		/// other constructor.
		/// </summary>
		internal UnitGenerationControl()
		{
			InitializeComponent();
		}

        internal UnitGenerationControl(UnitGenerationFormatGUI target)
			: this()
		{
			this.target = target;
			// Give it some initial values
			valperc = target.ValPerc;
			rows = target.Rows;
			cols = target.Cols;
			custom = target.Custom;
			random = !target.ZeroAll;
			rDataR.Checked = random;
			zDataR.Checked = !random;
			
			// Assigning these texts fires the parse handlers, which recolour the boxes and refresh
			// UpdateValidState; seedText's handler writes the same seed back into target.
			featureTB.Text = "" + cols;
			sampleTB.Text = "" + rows;
			// Truncates toward zero, so 0.285 shows as 28 and is read back as 0.28; 0.29
			// (28.999... in doubles) shows as 29.
			vPercent.Text = "" + (int)Math.Round(100 * valperc, 9);
			customGrp.Enabled = custom;
            seedUseBox.Checked = target.UseSeed;
            seedText.Text = "" + target.Seed;
            seedText.Enabled = target.UseSeed;
			
			// custom must already be set here, because PopulateFeatureList does nothing while it
			// is false.
			if (custom) // If there are custom settings to populate stuff with
            {
                PopulateFeatureList(cols);
				for (int i = 0; i < featureList.Items.Count; i++)
                {
					// Assumes the target holds at least cols feature capsules, one per list entry.
					featureList.Items[i] = target.FeatureCapsules[i].Name;
					maxval[i] = target.FeatureCapsules[i].Max;
					minval[i] = target.FeatureCapsules[i].Min;
					rmodes[i] = target.FeatureCapsules[i].RandomMode;
				}
			}
			// Set last: when this changes Checked, customSwitch_CheckedChanged selects the first
			// feature and loads its boxes from the dictionaries filled above.
			customSwitch.Checked = custom;
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.vPercent = new System.Windows.Forms.TextBox();
            this.button2 = new System.Windows.Forms.Button();
            this.finnishButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.nextButton = new System.Windows.Forms.Button();
            this.generalGrp = new System.Windows.Forms.GroupBox();
            this.zDataR = new System.Windows.Forms.RadioButton();
            this.rDataR = new System.Windows.Forms.RadioButton();
            this.sampleTB = new System.Windows.Forms.TextBox();
            this.featureTB = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.customSwitch = new System.Windows.Forms.CheckBox();
            this.customGrp = new System.Windows.Forms.GroupBox();
            this.zerosFill = new System.Windows.Forms.RadioButton();
            this.flatRandom = new System.Windows.Forms.RadioButton();
            this.gaussRandom = new System.Windows.Forms.RadioButton();
            this.label8 = new System.Windows.Forms.Label();
            this.minValBox = new System.Windows.Forms.TextBox();
            this.maxValBox = new System.Windows.Forms.TextBox();
            this.fNameBox = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.featureList = new System.Windows.Forms.ListBox();
            this.seedUseBox = new System.Windows.Forms.CheckBox();
            this.seedText = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.generalGrp.SuspendLayout();
            this.customGrp.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.vPercent);
            this.groupBox1.Location = new System.Drawing.Point(10, 243);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(455, 35);
            this.groupBox1.TabIndex = 32;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Validation";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(72, 15);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(26, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Use";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(143, 15);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(117, 13);
            this.label4.TabIndex = 1;
            this.label4.Text = "% of data for validation.";
            // 
            // vPercent
            // 
            this.vPercent.Location = new System.Drawing.Point(103, 12);
            this.vPercent.Name = "vPercent";
            this.vPercent.Size = new System.Drawing.Size(33, 20);
            this.vPercent.TabIndex = 0;
            this.vPercent.TextChanged += new System.EventHandler(this.vPercent_TextChanged);
            // 
            // button2
            // 
            this.button2.Enabled = false;
            this.button2.Location = new System.Drawing.Point(208, 296);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 30;
            this.button2.Text = "< &Back";
            // 
            // finnishButton
            // 
            this.finnishButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.finnishButton.Location = new System.Drawing.Point(384, 296);
            this.finnishButton.Name = "finnishButton";
            this.finnishButton.Size = new System.Drawing.Size(75, 23);
            this.finnishButton.TabIndex = 0;
            this.finnishButton.Text = "&Finish";
            this.finnishButton.Click += new System.EventHandler(this.finnishButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(120, 296);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 28;
            this.cancelButton.Text = "Can&cel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // nextButton
            // 
            this.nextButton.Enabled = false;
            this.nextButton.Location = new System.Drawing.Point(296, 296);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(75, 23);
            this.nextButton.TabIndex = 27;
            this.nextButton.Text = "&Next >";
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // generalGrp
            // 
            this.generalGrp.Controls.Add(this.zDataR);
            this.generalGrp.Controls.Add(this.rDataR);
            this.generalGrp.Controls.Add(this.sampleTB);
            this.generalGrp.Controls.Add(this.featureTB);
            this.generalGrp.Controls.Add(this.label6);
            this.generalGrp.Controls.Add(this.label3);
            this.generalGrp.Location = new System.Drawing.Point(10, 3);
            this.generalGrp.Name = "generalGrp";
            this.generalGrp.Size = new System.Drawing.Size(475, 80);
            this.generalGrp.TabIndex = 34;
            this.generalGrp.TabStop = false;
            this.generalGrp.Text = "General Settings";
            // 
            // zDataR
            // 
            this.zDataR.AutoSize = true;
            this.zDataR.Location = new System.Drawing.Point(131, 57);
            this.zDataR.Name = "zDataR";
            this.zDataR.Size = new System.Drawing.Size(73, 17);
            this.zDataR.TabIndex = 5;
            this.zDataR.Text = "Zero Data";
            this.zDataR.UseVisualStyleBackColor = true;
            // 
            // rDataR
            // 
            this.rDataR.AutoSize = true;
            this.rDataR.Checked = true;
            this.rDataR.Location = new System.Drawing.Point(19, 57);
            this.rDataR.Name = "rDataR";
            this.rDataR.Size = new System.Drawing.Size(91, 17);
            this.rDataR.TabIndex = 4;
            this.rDataR.TabStop = true;
            this.rDataR.Text = "Random Data";
            this.rDataR.UseVisualStyleBackColor = true;
            this.rDataR.CheckedChanged += new System.EventHandler(this.rDataR_CheckedChanged);
            // 
            // sampleTB
            // 
            this.sampleTB.Location = new System.Drawing.Point(367, 25);
            this.sampleTB.Name = "sampleTB";
            this.sampleTB.Size = new System.Drawing.Size(45, 20);
            this.sampleTB.TabIndex = 3;
            this.sampleTB.TextChanged += new System.EventHandler(this.sampleTB_TextChanged);
            // 
            // featureTB
            // 
            this.featureTB.Location = new System.Drawing.Point(171, 25);
            this.featureTB.Name = "featureTB";
            this.featureTB.Size = new System.Drawing.Size(43, 20);
            this.featureTB.TabIndex = 2;
            this.featureTB.TextChanged += new System.EventHandler(this.featureTB_TextChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(230, 28);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(131, 13);
            this.label6.TabIndex = 1;
            this.label6.Text = "Number of samples (rows):";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 25);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(148, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Number of features (columns):";
            // 
            // customSwitch
            // 
            this.customSwitch.AutoSize = true;
            this.customSwitch.Location = new System.Drawing.Point(10, 90);
            this.customSwitch.Name = "customSwitch";
            this.customSwitch.Size = new System.Drawing.Size(74, 17);
            this.customSwitch.TabIndex = 35;
            this.customSwitch.Text = "Customize";
            this.customSwitch.UseVisualStyleBackColor = true;
            this.customSwitch.CheckedChanged += new System.EventHandler(this.customSwitch_CheckedChanged);
            // 
            // customGrp
            // 
            this.customGrp.Controls.Add(this.zerosFill);
            this.customGrp.Controls.Add(this.flatRandom);
            this.customGrp.Controls.Add(this.gaussRandom);
            this.customGrp.Controls.Add(this.label8);
            this.customGrp.Controls.Add(this.minValBox);
            this.customGrp.Controls.Add(this.maxValBox);
            this.customGrp.Controls.Add(this.fNameBox);
            this.customGrp.Controls.Add(this.label7);
            this.customGrp.Controls.Add(this.label2);
            this.customGrp.Controls.Add(this.label1);
            this.customGrp.Controls.Add(this.featureList);
            this.customGrp.Location = new System.Drawing.Point(10, 113);
            this.customGrp.Name = "customGrp";
            this.customGrp.Size = new System.Drawing.Size(475, 124);
            this.customGrp.TabIndex = 36;
            this.customGrp.TabStop = false;
            this.customGrp.Text = "Custom Settings";
            // 
            // zerosFill
            // 
            this.zerosFill.AutoSize = true;
            this.zerosFill.Location = new System.Drawing.Point(374, 77);
            this.zerosFill.Name = "zerosFill";
            this.zerosFill.Size = new System.Drawing.Size(52, 17);
            this.zerosFill.TabIndex = 10;
            this.zerosFill.Text = "Zeros";
            this.zerosFill.UseVisualStyleBackColor = true;
            this.zerosFill.CheckedChanged += new System.EventHandler(this.randomMode_CheckedChanged);
            // 
            // flatRandom
            // 
            this.flatRandom.AutoSize = true;
            this.flatRandom.Location = new System.Drawing.Point(374, 54);
            this.flatRandom.Name = "flatRandom";
            this.flatRandom.Size = new System.Drawing.Size(85, 17);
            this.flatRandom.TabIndex = 9;
            this.flatRandom.Text = "Flat Random";
            this.flatRandom.UseVisualStyleBackColor = true;
            this.flatRandom.CheckedChanged += new System.EventHandler(this.randomMode_CheckedChanged);
            // 
            // gaussRandom
            // 
            this.gaussRandom.AutoSize = true;
            this.gaussRandom.Checked = true;
            this.gaussRandom.Location = new System.Drawing.Point(374, 30);
            this.gaussRandom.Name = "gaussRandom";
            this.gaussRandom.Size = new System.Drawing.Size(98, 17);
            this.gaussRandom.TabIndex = 8;
            this.gaussRandom.TabStop = true;
            this.gaussRandom.Text = "Gauss Random";
            this.gaussRandom.UseVisualStyleBackColor = true;
            this.gaussRandom.CheckedChanged += new System.EventHandler(this.randomMode_CheckedChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(371, 14);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(22, 13);
            this.label8.TabIndex = 7;
            this.label8.Text = "Fill:";
            // 
            // minValBox
            // 
            this.minValBox.Location = new System.Drawing.Point(261, 78);
            this.minValBox.Name = "minValBox";
            this.minValBox.Size = new System.Drawing.Size(100, 20);
            this.minValBox.TabIndex = 6;
            this.minValBox.TextChanged += new System.EventHandler(this.minValBox_TextChanged);
            // 
            // maxValBox
            // 
            this.maxValBox.Location = new System.Drawing.Point(261, 55);
            this.maxValBox.Name = "maxValBox";
            this.maxValBox.Size = new System.Drawing.Size(100, 20);
            this.maxValBox.TabIndex = 5;
            this.maxValBox.TextChanged += new System.EventHandler(this.maxValBox_TextChanged);
            // 
            // fNameBox
            // 
            this.fNameBox.Location = new System.Drawing.Point(261, 32);
            this.fNameBox.Name = "fNameBox";
            this.fNameBox.Size = new System.Drawing.Size(100, 20);
            this.fNameBox.TabIndex = 4;
            this.fNameBox.TextChanged += new System.EventHandler(this.fNameBox_TextChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(180, 81);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(57, 13);
            this.label7.TabIndex = 3;
            this.label7.Text = "Min Value:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(180, 58);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Max Value:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(177, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Feature Name:";
            // 
            // featureList
            // 
            this.featureList.FormattingEnabled = true;
            this.featureList.Location = new System.Drawing.Point(7, 20);
            this.featureList.Name = "featureList";
            this.featureList.Size = new System.Drawing.Size(157, 95);
            this.featureList.TabIndex = 0;
            this.featureList.SelectedIndexChanged += new System.EventHandler(this.featureList_SelectedIndexChanged);
            // 
            // seedUseBox
            // 
            this.seedUseBox.AutoSize = true;
            this.seedUseBox.Location = new System.Drawing.Point(120, 90);
            this.seedUseBox.Name = "seedUseBox";
            this.seedUseBox.Size = new System.Drawing.Size(76, 17);
            this.seedUseBox.TabIndex = 37;
            this.seedUseBox.Text = "Use Seed:";
            this.seedUseBox.UseVisualStyleBackColor = true;
            this.seedUseBox.CheckedChanged += new System.EventHandler(this.seedUseBox_CheckedChanged);
            // 
            // seedText
            // 
            this.seedText.Location = new System.Drawing.Point(199, 87);
            this.seedText.Name = "seedText";
            this.seedText.Size = new System.Drawing.Size(132, 20);
            this.seedText.TabIndex = 38;
            this.seedText.TextChanged += new System.EventHandler(this.seedTb_TextChanged);
            // 
            // UnitGenerationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.seedText);
            this.Controls.Add(this.seedUseBox);
            this.Controls.Add(this.customGrp);
            this.Controls.Add(this.customSwitch);
            this.Controls.Add(this.generalGrp);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.finnishButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.nextButton);
            this.Name = "UnitGenerationControl";
            this.Size = new System.Drawing.Size(488, 336);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.generalGrp.ResumeLayout(false);
            this.generalGrp.PerformLayout();
            this.customGrp.ResumeLayout(false);
            this.customGrp.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Event Handlers


        /// <summary>
        /// If operation is cancelled, close dialog [--> Parent]
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // The control lives inside a host form, so cancelling hides and disposes that parent
            // rather than this control.
            Parent.Hide();
            Parent.Dispose();
        }

        /// <summary>
        /// Uses the information in this control to set the information of stuff in the outside world
        /// before closing 
        /// </summary>
        private void finnishButton_Click(object sender, EventArgs e)
        {
			// rows, cols and valperc hold the last parsed values; Finish is enabled only while
			// their boxes are valid.
			target.Rows = rows;
			target.Cols = cols;
			target.ValPerc = valperc;
            // target.Seed is already written on each edit; it is parsed again here from the final
            // text.
            target.Seed = ParseIntTextBox(seedText, (int check) => check >= 0);
			target.UseSeed = seedUseBox.Checked;

			List<FeatureCapsule> aux = new List<FeatureCapsule>();
			// Features never edited get the defaults from the Get methods: min -1.0, max 1.0,
			// gauss.
			for (int i = 0; i < featureList.Items.Count; i++)
			{
				FeatureCapsule fc = new FeatureCapsule();
				// Names come from the list, so renames made in fNameBox are kept.
				fc.Name = (string)featureList.Items[i];
				fc.Min = GetMinVal(i);
				fc.Max = GetMaxVal(i);
				fc.RandomMode = GetRandomMode(i);
				aux.Add(fc);
			}
			// ZeroAll is stored as the inverse of the Random Data radio.
			target.ZeroAll = !random;
			target.Custom = custom;
			target.FeatureCapsules = aux.ToArray();
			// Every target property is written before the owner is notified.
			target.OnFinishedLoading();

			// Parent is the host form; hiding and disposing it ends the dialog after the target is
			// notified.
			Parent.Hide();
			Parent.Dispose();
		}
		
		
		private void PopulateFeatureList(int cols)
		{
			if (!custom) 
				return;
			// Trims or pads the list to cols entries; three items and cols 5 add "Feature3" and
			// "Feature4". The dictionaries keyed by index are not trimmed.
			while (featureList.Items.Count > cols)
				featureList.Items.RemoveAt(featureList.Items.Count - 1);
			while (featureList.Items.Count < cols)
				featureList.Items.Add("Feature" + featureList.Items.Count);
		}



		#region TextBox Parsing

		private void featureTB_TextChanged(object sender, EventArgs e)
		{
			// cols follows every edit; a failed parse stores 0, but the red box then keeps Finish
			// and Customize disabled.
			cols = ParseIntTextBox(featureTB, check => check >= 1);
		}

        private void seedTb_TextChanged(object sender, EventArgs e)
        {
            target.Seed = ParseIntTextBox(seedText, check => check >= 0);
        }
				
		private void sampleTB_TextChanged(object sender, EventArgs e)
		{
			// rows follows every edit as cols does; samples must be at least 1.
			rows = ParseIntTextBox(sampleTB, check => check >= 1);
		}
        
		private void vPercent_TextChanged(object sender, EventArgs e)
		{
			int n = ParseIntTextBox(vPercent, check => (check >= 0) && (check <= 100));
			// 25 becomes 0.25.
			valperc = n / 100.0;
		}
		
		
		private void maxValBox_TextChanged(object sender, EventArgs e)
		{
			double v = ParseDoubleTextBox(maxValBox, delegate(double check)
			{
				// Max must stay above the feature's current min, and min below max, so equal
				// bounds show red.
				return check > GetMinVal(featureList.SelectedIndex);
			});
			// The colour set by ParseDoubleTextBox is the validation result, so an invalid max is
			// shown but never stored and the min check keeps using the last valid max.
			if (maxValBox.ForeColor != Color.Red)
				maxval[featureList.SelectedIndex] = v;
		}

		private void minValBox_TextChanged(object sender, EventArgs e)
		{
			double v = ParseDoubleTextBox(minValBox, delegate(double check)
			{
				// Looking up the max may itself store the default 1.0 for this feature.
				return check < GetMaxVal(featureList.SelectedIndex);
			});
			if (minValBox.ForeColor != Color.Red)
				minval[featureList.SelectedIndex] = v;
		}



		/// <summary>
		/// Every parse refreshes UpdateValidState, so a box's colour change immediately updates
		/// Customize and Finish.
		/// </summary>
		private int ParseIntTextBox(TextBox t, UnitGenerationControl.IntCondition condition)
		{
			// TryParse leaves n at 0 on failure, so 0 is returned; a parsed value that fails the
			// condition is returned as is. Either way Finish is disabled.
			int n;
			if (Int32.TryParse(t.Text, out n) && condition(n))
			{
				t.ForeColor = Color.Black;
			}
			else
			{
				t.ForeColor = Color.Red;
			}
			UpdateValidState();

			return n;
        }


        private double ParseDoubleTextBox(TextBox t, UnitGenerationControl.DoubleCondition condition)
		{
            double n;
			// double.TryParse follows the current culture, so the decimal separator depends on the
			// user's settings.
			if (double.TryParse(t.Text, out n) && condition(n))
			{
				t.ForeColor = Color.Black;
			}
			else
			{
				t.ForeColor = Color.Red;
			}
			UpdateValidState();

			return n;
        }

		private void UpdateValidState()
		{
			// Customize needs only the four integer boxes; Finish also needs the min and max
			// boxes.
			bool intsOk = featureTB.ForeColor != Color.Red && sampleTB.ForeColor != Color.Red
				&& vPercent.ForeColor != Color.Red && seedText.ForeColor != Color.Red;
			customSwitch.Enabled = intsOk;
			finnishButton.Enabled = intsOk && maxValBox.ForeColor != Color.Red
				&& minValBox.ForeColor != Color.Red;
		}
		#endregion
		
		private void customSwitch_CheckedChanged(object sender, EventArgs e)
		{
			custom = customSwitch.Checked;
			customGrp.Enabled = custom;
			// General settings are locked while customizing so the feature count cannot change
			// under the per-feature list.
			generalGrp.Enabled = !custom;
			if (custom)
			{
				PopulateFeatureList(cols);
				// The list has cols entries here, at least one while featureTB is valid.
				featureList.SelectedIndex = 0;
				// Called directly because setting SelectedIndex to an index that is already
				// selected raises no event.
				featureList_SelectedIndexChanged(sender, e);
			}
		}
		
		private void featureList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Min and max are editable and reloaded only in random mode.
			random = rDataR.Checked;
			if (featureList.SelectedItems.Count == 0)
				return;
			// Tag keeps the name before editing, so the rename handler can find the item and does
			// not flag the name as a duplicate of itself. It is set before Text because that
			// assignment fires the handler.
			fNameBox.Tag = (string)featureList.SelectedItem;
			fNameBox.Text = (string)featureList.SelectedItem;
			
			minValBox.Enabled = maxValBox.Enabled = random;
			
			if (random)
			{
				// The Get calls store the defaults -1.0 and 1.0 for a feature seen for the first
				// time, so Finish later reads the same values.
				maxValBox.Text = "" + GetMaxVal(featureList.SelectedIndex);
				minValBox.Text = "" + GetMinVal(featureList.SelectedIndex);
				RandomMode rm = GetRandomMode(featureList.SelectedIndex);
				// Checking a radio unchecks the others and fires randomMode_CheckedChanged, which
				// writes the same mode back to rmodes.
				SetRModeRadios(rm);
			}
		}
		
		private void SetRModeRadios(RandomMode rm)
		{
			switch (rm)
			{
				case RandomMode.gauss: gaussRandom.Checked = true;
					break;
				case RandomMode.flat_distribution:
					flatRandom.Checked = true;
					break;
				case RandomMode.zero: 
					zerosFill.Checked = true;
					break;
				default: break;
			}
		}
		
		
		private void fNameBox_TextChanged(object sender, EventArgs e)
		{
			// A name already used by another feature turns red and is not written to the list.
			if (featureList.Items.Contains(fNameBox.Text) && (string)fNameBox.Tag != fNameBox.Text)
			{
				fNameBox.ForeColor = Color.Red;
				return;
			}
			else
				fNameBox.ForeColor = Color.Black;
			
			// Tag holds the old name, so IndexOf finds the entry being renamed; updating Tag
			// afterwards lets the next keystroke find it again. Renaming Feature0 to X: typing X
			// replaces index 0 and Tag becomes X.
			int index = featureList.Items.IndexOf(fNameBox.Tag);
			featureList.Items[index] = fNameBox.Text;
			fNameBox.Tag = fNameBox.Text;
		}
		
		/// <summary>
		/// A missing entry is stored with its default on first read, so later reads return the same
		/// value.
		/// </summary>
		private double GetMaxVal(int index)
		{
			if (maxval.ContainsKey(index))
				return maxval[index];
			else 
				maxval[index] = 1.0;
			return 1.0;
		}
		
		private RandomMode GetRandomMode(int index)
		{
			// Same lazy default as GetMaxVal, with gauss.
			if (rmodes.ContainsKey(index))
				return rmodes[index];
			else
				rmodes[index] = RandomMode.gauss;
			return RandomMode.gauss;
		}
		
		private double GetMinVal(int index)
		{
			// Same lazy default, with -1.0.
			if (minval.ContainsKey(index))
				return minval[index];
			else
				minval[index] = -1.0;
			return -1.0;
        }

        private void rDataR_CheckedChanged(object sender, EventArgs e)
        {
            // Only random is updated; the min and max boxes keep their enabled state until
            // featureList_SelectedIndexChanged runs again.
            random = rDataR.Checked;
        }

        private void randomMode_CheckedChanged(object sender, EventArgs e)
        {
            // This fires for the radio losing its check as well; only the checked one writes a
            // mode.
            if (gaussRandom.Checked)
            {
                // Modes are stored for featureList.SelectedIndex, the feature shown in the boxes.
                rmodes[featureList.SelectedIndex] = RandomMode.gauss;
            }
            if (flatRandom.Checked)
            {
                rmodes[featureList.SelectedIndex] = RandomMode.flat_distribution;
            }
            if (zerosFill.Checked)
            {
                rmodes[featureList.SelectedIndex] = RandomMode.zero;
            }
        }

        private void seedUseBox_CheckedChanged(object sender, EventArgs e)
        {
            seedText.Enabled = seedUseBox.Checked;
            // UseSeed reaches the target at once, before Finish, and Finish writes it again.
            target.UseSeed = seedUseBox.Checked;
        }

        private void nextButton_Click(object sender, EventArgs e)
        {

        }
        #endregion

        #region Boolean Condition Delegates

        /// <summary>
        /// Conditions passed to the parse helpers; a value that fails one marks its box red.
        /// </summary>
        private delegate bool IntCondition(int value);
        private delegate bool DoubleCondition(double value);

        #endregion
    }
	#endregion
}
