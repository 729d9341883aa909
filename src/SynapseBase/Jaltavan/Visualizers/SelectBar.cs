/*
 * Builds a tool strip that shows, left to right, a "Select" label, a 250-pixel query text box, a
 * bold "!" run button, a separator, and Keep and Remove buttons. The constructor calls Init once.
 * Init creates each item, sets its size, text, colours and tooltip, and subscribes it to its own
 * handler in this class. It then adds all six items to Items in one call. No other member of the
 * class runs before Init, so every item field is set by the time the strip is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltavan.Learning;
using Jaltavan.Core;
using System.Drawing;

namespace Jaltavan.Visualizers {
	class SelectBar : ToolStrip {
	    public AnyEventHandler Handler;
		#region Initialisation
		public SelectBar() {
			Init();
		}

		private void Init() {

			// Layout is held back while the six items are configured and added, so the strip lays
			// itself out once instead of after each change.
			this.SuspendLayout(); 
			 // The text box is created here, before its Size and TextChanged subscription below
			 // use it.
			 queryBox = new ToolStripTextBox();
			//
			// toolStripLabel2
			//
			this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
			this.toolStripLabel2.Size = new System.Drawing.Size(36, 22);
			this.toolStripLabel2.Text = "Select";
			// 
			// queryBox
			//
            this.queryBox.Size = new System.Drawing.Size(250, 25);
			// Raised on every edit to the box text, not only when a query is run.
			this.queryBox.TextChanged += new System.EventHandler(this.queryBox_TextChanged);
			//
			// run
			//
			this.run = new System.Windows.Forms.ToolStripButton();
			// With AutoToolTip off, the button shows the ToolTipText set below as its tooltip
			// instead of its Text.
			this.run.AutoToolTip = false;
			// Only the Text is drawn, so the single "!" character is the whole face of the button.
			this.run.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.run.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.run.ForeColor = System.Drawing.Color.Black;
			this.run.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.run.Name = "select";
			this.run.Size = new System.Drawing.Size(23, 22);
			this.run.Text = "!";
			this.run.ToolTipText="Run Query";
			this.run.Click += new System.EventHandler(this.run_Click);
			//
			// toolStripSeparator3
			//
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
			//
			// Keep
			//
			this.keep = new System.Windows.Forms.ToolStripButton();
			this.keep.AutoToolTip = false;
			this.keep.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.keep.ForeColor = System.Drawing.Color.FromArgb(1,67,7);
			this.keep.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.keep.Name = "keep";
			this.keep.Size = new System.Drawing.Size(35, 22);
			this.keep.Text = "Keep";
			this.keep.ToolTipText="Extract from unmodified view (not nessesarely the one shown)";
			this.keep.Click += new System.EventHandler(this.keep_Click);
			//
			// Remove
			//
			this.remove = new System.Windows.Forms.ToolStripButton();
			this.remove.AutoToolTip = false;
			this.remove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.remove.ForeColor = System.Drawing.Color.FromArgb(57,11,12);
			this.remove.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.remove.Name = "remove";
			this.remove.Size = new System.Drawing.Size(50, 22);
			this.remove.Text = "Remove";
			this.remove.ToolTipText="Remove from unmodified view (not nessesarely the one shown)";
			this.remove.Click += new System.EventHandler(this.remove_Click);
			
			// MyToolBar
			this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.toolStripLabel2,
				this.queryBox,
				this.run,
				this.toolStripSeparator3,
				this.keep,
				this.remove});
			// Passing false resumes layout without forcing an immediate layout pass.
			this.ResumeLayout(false);
		}
		private void run_Click(object sender, EventArgs e) {
			throw new Exception("The method or operation is not implemented.");
		}
		private void keep_Click(object sender, EventArgs e) {
			throw new Exception("The method or operation is not implemented.");
		}
		private void remove_Click(object sender, EventArgs e) {
			throw new Exception("The method or operation is not implemented.");
		}
		private void queryBox_TextChanged(object sender, EventArgs e) {
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion

		#region Variables
		private ToolStripLabel toolStripLabel2;
		private ToolStripTextBox queryBox;
		private ToolStripButton run;
		private ToolStripButton keep;
		private ToolStripButton remove;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		#endregion
	}
}
