using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Jaltavan.Core;

namespace Jaltavan.GLib.Gui
{
	/// <summary>
	/// Read-only, non-wrapping text view that shows a signal's Data as one string.
	/// </summary>
	public class FastSignalViewer : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TextBox outBox;
		private System.ComponentModel.Container components = null;

		public FastSignalViewer(Signal sig)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// A null signal leaves the box empty; UpdateSignal likewise ignores null and keeps the
			// previous text.
			if(sig == null)
				return;
			outBox.Text = sig.Data.ToString();
		}
		public void UpdateSignal(Signal sig)
		{
			if(sig == null)
				return;
			outBox.Text = sig.Data.ToString();
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.outBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// outBox
			// 
			this.outBox.AcceptsReturn = true;
			this.outBox.AcceptsTab = true;
			this.outBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.outBox.Location = new System.Drawing.Point(0, 0);
			this.outBox.Multiline = true;
			this.outBox.Name = "outBox";
			this.outBox.ReadOnly = true;
			this.outBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.outBox.Size = new System.Drawing.Size(424, 344);
			this.outBox.TabIndex = 0;
			this.outBox.Text = "";
			this.outBox.WordWrap = false;
			// 
			// FastSignalViewer
			// 
			this.Controls.Add(this.outBox);
			this.Name = "FastSignalViewer";
			this.Size = new System.Drawing.Size(424, 344);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
