/*
 * Prompts for a project key in a masked box; OK and Cancel set DialogResult, which Key and Cancel
 * both read, so read them only after the dialog has closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jaltavan.Synapse
{
	/// <summary>
	/// Asks for the key a solution is encrypted with. Cancel tells whether the user gave up.
	/// </summary>
	public class EncBox : Form
	{
		private Label prompt;
		private TextBox keyBox;
		private Button ok;
		private Button cancel;

		public EncBox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The key typed, or "" after Cancel.
		/// </summary>
		public string Key
		{
			get { return DialogResult == DialogResult.OK ? keyBox.Text : ""; }
		}

		public bool Cancel
		{
			get { return DialogResult != DialogResult.OK; }
		}

		private void InitializeComponent()
		{
			this.prompt = new System.Windows.Forms.Label();
			this.keyBox = new System.Windows.Forms.TextBox();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.prompt.Location = new System.Drawing.Point(12, 12);
			this.prompt.Size = new System.Drawing.Size(280, 18);
			this.prompt.Text = "Encryption key of the project:";
			this.keyBox.Location = new System.Drawing.Point(12, 34);
			this.keyBox.Size = new System.Drawing.Size(280, 20);
			this.keyBox.UseSystemPasswordChar = true;
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.Location = new System.Drawing.Point(136, 66);
			this.ok.Size = new System.Drawing.Size(75, 23);
			this.ok.Text = "OK";
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.Location = new System.Drawing.Point(217, 66);
			this.cancel.Size = new System.Drawing.Size(75, 23);
			this.cancel.Text = "Cancel";
			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(304, 101);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.prompt, this.keyBox, this.ok, this.cancel });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EncBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Synapse - Encryption key";
			this.ResumeLayout(false);
		}
	}
}
