/*
 * Builds a fixed-size 560x420 dialog with a filling content panel above a bottom strip of five
 * buttons. The fields are public so the wizard can wire the buttons and fill the panel for each
 * stage.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jaltavan.ProtoWizard
{
	/// <summary>
	/// The window of the BasicWizard: the current stage shows itself in contentPanel, and the
	/// wizard ties the stage's handlers to the buttons below it.
	/// </summary>
	public class WizardForm : Form
	{
		public Panel contentPanel;
		public Button cancelButton;
		public Button previousButton;
		public Button nextButton;
		public Button finishButton;
		public Button helpButton;
		private Panel buttonPanel;

		public WizardForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.contentPanel = new System.Windows.Forms.Panel();
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.helpButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.previousButton = new System.Windows.Forms.Button();
			this.nextButton = new System.Windows.Forms.Button();
			this.finishButton = new System.Windows.Forms.Button();
			this.buttonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// contentPanel
			// 
			this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.contentPanel.Name = "contentPanel";
			// 
			// buttonPanel
			// 
			this.buttonPanel.Controls.AddRange(new System.Windows.Forms.Control[] { this.helpButton, this.cancelButton, this.previousButton, this.nextButton, this.finishButton });
			this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonPanel.Name = "buttonPanel";
			this.buttonPanel.Size = new System.Drawing.Size(560, 40);
			// 
			// buttons
			// 
			this.helpButton.Location = new System.Drawing.Point(8, 8);
			this.helpButton.Size = new System.Drawing.Size(75, 23);
			this.helpButton.Text = "&Help";
			this.cancelButton.Location = new System.Drawing.Point(236, 8);
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.Text = "Cancel";
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.previousButton.Location = new System.Drawing.Point(317, 8);
			this.previousButton.Size = new System.Drawing.Size(75, 23);
			this.previousButton.Text = "< &Back";
			this.nextButton.Location = new System.Drawing.Point(398, 8);
			this.nextButton.Size = new System.Drawing.Size(75, 23);
			this.nextButton.Text = "&Next >";
			this.finishButton.Location = new System.Drawing.Point(479, 8);
			this.finishButton.Size = new System.Drawing.Size(75, 23);
			this.finishButton.Text = "&Finish";
			// 
			// WizardForm
			// 
			this.ClientSize = new System.Drawing.Size(560, 420);
			this.Controls.Add(this.contentPanel);
			this.Controls.Add(this.buttonPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WizardForm";
			this.ShowInTaskbar = false;
			this.Text = "Wizard";
			this.buttonPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
