/*
 * Dialog for one weight of a WeightLayerGUI, picked by input and output index: it shows the value
 * and fixed state, and Fix or Release changes the weight, repaints the target control and closes.
 */
namespace Jaltavan.Plugins
{
	using System;
	using System.Windows.Forms;

	public class FixWtFrm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label			label1;
		private System.Windows.Forms.Button			fix;
		private System.Windows.Forms.Button			cancel;
		private System.Windows.Forms.TextBox		valueBox;
		private System.Windows.Forms.Label			dispFixed;
		private System.Windows.Forms.Button			release;

		protected WeightLayerGUI target;
		protected int inIndex, outIndex;

        private System.ComponentModel.Container components;

		public FixWtFrm(int inIndex, int outIndex, WeightLayerGUI target)
		{
			this.target = target;
			this.inIndex = inIndex;
			this.outIndex = outIndex;
			InitializeComponent();
			// InitializeComponent must run first, because the text box and label are created
			// there.
			valueBox.Text = ((double)target.DataMatrix[inIndex,outIndex]).ToString();
			dispFixed.Text = (target.IsFixed(inIndex,outIndex) ? "(Fixed)" : "(Free)");
			this.Text = "Weight " + inIndex + ":" + outIndex;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.fix = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.valueBox = new System.Windows.Forms.TextBox();
			this.dispFixed = new System.Windows.Forms.Label();
			this.release = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// fix
			// 
			this.fix.Location = new System.Drawing.Point(168, 48);
			this.fix.Name = "fix";
			this.fix.Size = new System.Drawing.Size(56, 23);
			this.fix.TabIndex = 0;
			this.fix.Text = "Fix";
			this.fix.Click += new System.EventHandler(this.Fix_Click);
			// 
			// cancel
			// 
			this.cancel.Location = new System.Drawing.Point(16, 48);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(56, 24);
			this.cancel.TabIndex = 1;
			this.cancel.Text = "Cancel";
			this.cancel.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 24);
			this.label1.TabIndex = 2;
			this.label1.Text = "Weight value:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// valueBox
			// 
			this.valueBox.Location = new System.Drawing.Point(96, 16);
			this.valueBox.Name = "valueBox";
			this.valueBox.Size = new System.Drawing.Size(72, 20);
			this.valueBox.TabIndex = 3;
			this.valueBox.Text = "textBox1";
			// 
			// dispFixed
			// 
			this.dispFixed.Location = new System.Drawing.Point(160, 16);
			this.dispFixed.Name = "dispFixed";
			this.dispFixed.Size = new System.Drawing.Size(48, 24);
			this.dispFixed.TabIndex = 4;
			this.dispFixed.Text = "label2";
			this.dispFixed.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// release
			// 
			this.release.Location = new System.Drawing.Point(96, 48);
			this.release.Name = "release";
			this.release.Size = new System.Drawing.Size(56, 24);
			this.release.TabIndex = 5;
			this.release.Text = "Release";
			this.release.Click += new System.EventHandler(this.Release_Click);
			// 
			// FixWtFrm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(240, 86);
			this.Controls.Add(this.release);
			this.Controls.Add(this.dispFixed);
			this.Controls.Add(this.valueBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.fix);
			KeyPreview = true;
			this.Name = "FixWtFrm";
			this.Text = "Fix weight";
			this.ResumeLayout(false);
		}

		private void Cancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void Release_Click(object sender, System.EventArgs e)
		{
			target.ReleaseWeight(inIndex, outIndex);
			// Invalidate(false) repaints only the target control, not its children, so the changed
			// weight shows.
			target.Control.Invalidate(false);
			this.Close();
		}


		private void Fix_Click(object sender, System.EventArgs e)
		{
			try
			{
				target.FixWeight(inIndex, outIndex, Convert.ToDouble(valueBox.Text));
				target.Control.Invalidate(false);
				this.Close();
			}
			catch
			{
				MessageBox.Show("Number not understood.", "Error", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

		}
	}
}
