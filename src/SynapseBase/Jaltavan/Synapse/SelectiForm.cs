using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jaltavan.Synapse
{
	/// <summary>
	/// The window in which a data unit is added or its format changed: it hosts a SelectIFrame and
	/// then the wizard of the format picked there, and grows to fit them. The frame and the
	/// wizards close it.
	/// </summary>
	public class SelectiForm : Form
	{
		public SelectiForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The frame and the wizards end the window by hiding it. It is closed then, so that the
		/// windows kept disabled while it was shown as a dialog are enabled again (Mono leaves them
		/// disabled after a dialog that was only hidden).
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (!Visible && Modal)
				Close();
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// SelectiForm
			// 
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(488, 336);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectiForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Data Unit";
			this.ResumeLayout(false);
		}
	}
}
