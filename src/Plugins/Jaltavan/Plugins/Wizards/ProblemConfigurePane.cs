/*
 * Three sliders let the user rate how noisy, difficult and complete the problem is, and each
 * slider mirrors its value straight into the matching field of the StaticWizard passed in. The
 * constructor must call InitializeComponent before copying the wizard's values, because the bars
 * do not exist earlier. Setting a bar's Value there raises ValueChanged, which only writes the
 * same number back to the wizard.
 */
using System;
using System.Windows.Forms;

namespace Jaltavan.Plugins.Wizards
{
	/// <summary>
	/// The second pane of the static wizard: how noisy, how difficult and how complete the user
	/// judges the problem, each on a scale of 0 to 100 with 50 as neutral.
	/// </summary>
	public class ProblemConfigurePane : UserControl
	{
		private StaticWizard wizard;
		private GroupBox mainBox;
		private Label noiseLabel;
		private TrackBar noiseBar;
		private Label difficultyLabel;
		private TrackBar difficultyBar;
		private Label completenessLabel;
		private TrackBar completenessBar;

		/// <summary>
		/// Shows the wizard's values; each change is written back to the wizard at once.
		/// </summary>
		public ProblemConfigurePane(StaticWizard wizard)
		{
			this.wizard = wizard;
			InitializeComponent();
			// TrackBar throws when Value falls outside Minimum..Maximum, so the wizard's fields
			// must already hold 0..100 here.
			noiseBar.Value = wizard.noisiness;
			difficultyBar.Value = wizard.difficulty;
			completenessBar.Value = wizard.completeness;
		}

		private void noiseBar_ValueChanged(object sender, EventArgs e)
		{
			wizard.noisiness = noiseBar.Value;
		}

		private void difficultyBar_ValueChanged(object sender, EventArgs e)
		{
			wizard.difficulty = difficultyBar.Value;
		}

		private void completenessBar_ValueChanged(object sender, EventArgs e)
		{
			wizard.completeness = completenessBar.Value;
		}

		/// <summary>
		/// All three bars share this geometry; Minimum keeps its default of 0, so each runs 0..100
		/// with a tick every 10.
		/// </summary>
		private static TrackBar Bar(int y)
		{
			TrackBar bar = new TrackBar();
			bar.Location = new System.Drawing.Point(12, y);
			bar.Maximum = 100;
			bar.Size = new System.Drawing.Size(420, 45);
			bar.TickFrequency = 10;
			return bar;
		}

		private static Label Caption(int y, string text)
		{
			Label label = new Label();
			label.AutoSize = true;
			label.Location = new System.Drawing.Point(12, y);
			label.Text = text;
			return label;
		}

		private void InitializeComponent()
		{
			this.mainBox = new System.Windows.Forms.GroupBox();
			this.noiseLabel = Caption(22, "How noisy is the data (clean to noisy)?");
			this.noiseBar = Bar(40);
			this.difficultyLabel = Caption(90, "How difficult is the problem (easy to hard)?");
			this.difficultyBar = Bar(108);
			this.completenessLabel = Caption(158, "How completely does the data cover the problem (sparse to complete)?");
			this.completenessBar = Bar(176);
			this.mainBox.SuspendLayout();
			this.SuspendLayout();
			this.noiseBar.ValueChanged += new System.EventHandler(this.noiseBar_ValueChanged);
			this.difficultyBar.ValueChanged += new System.EventHandler(this.difficultyBar_ValueChanged);
			this.completenessBar.ValueChanged += new System.EventHandler(this.completenessBar_ValueChanged);
			// 
			// mainBox
			// 
			this.mainBox.Controls.AddRange(new System.Windows.Forms.Control[] { this.noiseLabel, this.noiseBar,
				this.difficultyLabel, this.difficultyBar, this.completenessLabel, this.completenessBar });
			this.mainBox.Location = new System.Drawing.Point(4, 4);
			this.mainBox.Name = "mainBox";
			this.mainBox.Size = new System.Drawing.Size(451, 250);
			this.mainBox.Text = "The Problem";
			// 
			// ProblemConfigurePane
			// 
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.mainBox);
			this.Name = "ProblemConfigurePane";
			this.Size = new System.Drawing.Size(458, 260);
			this.mainBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
