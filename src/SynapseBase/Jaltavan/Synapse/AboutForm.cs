/*
 * Shows a fixed dialog with a zoomed banner picture and a label that the constructor fills with
 * the Synapse version and the running .NET version; OK is both the accept and cancel button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jaltavan.Synapse
{
	/// <summary>
	/// Help/About: the program's name, version and picture.
	/// </summary>
	public class AboutForm : Form
	{
		private PictureBox picture;
		private Label text;
		private Button ok;

		public AboutForm()
		{
			InitializeComponent();
			text.Text = "Jaltavan Synapse\nVersion " + Synapse.SynapseVersion + "\n\nRunning on .NET " + Environment.Version;
		}

		private void InitializeComponent()
		{
			this.picture = new System.Windows.Forms.PictureBox();
			this.text = new System.Windows.Forms.Label();
			this.ok = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.picture.Image = Jaltavan.Properties.Resources.synHead;
			this.picture.Location = new System.Drawing.Point(12, 12);
			this.picture.Size = new System.Drawing.Size(360, 80);
			this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.text.Location = new System.Drawing.Point(12, 100);
			this.text.Size = new System.Drawing.Size(360, 70);
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.Location = new System.Drawing.Point(297, 176);
			this.ok.Size = new System.Drawing.Size(75, 23);
			this.ok.Text = "OK";
			this.AcceptButton = this.ok;
			this.CancelButton = this.ok;
			this.ClientSize = new System.Drawing.Size(384, 211);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.picture, this.text, this.ok });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About Jaltavan Synapse";
			this.ResumeLayout(false);
		}
	}
}
