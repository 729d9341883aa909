namespace Jaltavan.Core
{
	partial class DebugFrame
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.cat0name = new System.Windows.Forms.Label();
			this.cat0str = new System.Windows.Forms.TextBox();
			this.cat1name = new System.Windows.Forms.Label();
			this.cat1str = new System.Windows.Forms.TextBox();
			this.cat3str = new System.Windows.Forms.TextBox();
			this.cat3name = new System.Windows.Forms.Label();
			this.cat2str = new System.Windows.Forms.TextBox();
			this.cat2name = new System.Windows.Forms.Label();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.cat3str);
			this.splitContainer1.Panel1.Controls.Add(this.cat3name);
			this.splitContainer1.Panel1.Controls.Add(this.cat2str);
			this.splitContainer1.Panel1.Controls.Add(this.cat2name);
			this.splitContainer1.Panel1.Controls.Add(this.cat1str);
			this.splitContainer1.Panel1.Controls.Add(this.cat1name);
			this.splitContainer1.Panel1.Controls.Add(this.cat0str);
			this.splitContainer1.Panel1.Controls.Add(this.cat0name);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.textBox1);
			this.splitContainer1.Size = new System.Drawing.Size(443, 633);
			this.splitContainer1.SplitterDistance = 118;
			this.splitContainer1.TabIndex = 0;
			this.splitContainer1.Text = "splitContainer1";
			// 
			// textBox1
			// 
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox1.Size = new System.Drawing.Size(443, 511);
			this.textBox1.TabIndex = 0;
			// 
			// cat0name
			// 
			this.cat0name.AutoSize = true;
			this.cat0name.Location = new System.Drawing.Point(4, 4);
			this.cat0name.Name = "cat0name";
			this.cat0name.Size = new System.Drawing.Size(35, 14);
			this.cat0name.TabIndex = 0;
			this.cat0name.Text = "label1";
			// 
			// cat0str
			// 
			this.cat0str.Location = new System.Drawing.Point(124, 4);
			this.cat0str.Name = "cat0str";
			this.cat0str.Size = new System.Drawing.Size(305, 20);
			this.cat0str.TabIndex = 1;
			// 
			// cat1name
			// 
			this.cat1name.AutoSize = true;
			this.cat1name.Location = new System.Drawing.Point(4, 31);
			this.cat1name.Name = "cat1name";
			this.cat1name.Size = new System.Drawing.Size(35, 14);
			this.cat1name.TabIndex = 2;
			this.cat1name.Text = "label2";
			// 
			// cat1str
			// 
			this.cat1str.Location = new System.Drawing.Point(124, 31);
			this.cat1str.Name = "cat1str";
			this.cat1str.Size = new System.Drawing.Size(305, 20);
			this.cat1str.TabIndex = 3;
			// 
			// cat3str
			// 
			this.cat3str.Location = new System.Drawing.Point(124, 85);
			this.cat3str.Name = "cat3str";
			this.cat3str.Size = new System.Drawing.Size(305, 20);
			this.cat3str.TabIndex = 7;
			// 
			// cat3name
			// 
			this.cat3name.AutoSize = true;
			this.cat3name.Location = new System.Drawing.Point(4, 85);
			this.cat3name.Name = "cat3name";
			this.cat3name.Size = new System.Drawing.Size(35, 14);
			this.cat3name.TabIndex = 6;
			this.cat3name.Text = "label3";
			// 
			// cat2str
			// 
			this.cat2str.Location = new System.Drawing.Point(124, 58);
			this.cat2str.Name = "cat2str";
			this.cat2str.Size = new System.Drawing.Size(305, 20);
			this.cat2str.TabIndex = 5;
			// 
			// cat2name
			// 
			this.cat2name.AutoSize = true;
			this.cat2name.Location = new System.Drawing.Point(4, 58);
			this.cat2name.Name = "cat2name";
			this.cat2name.Size = new System.Drawing.Size(35, 14);
			this.cat2name.TabIndex = 4;
			this.cat2name.Text = "label4";
			// 
			// DebugFrame
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(443, 633);
			this.Controls.Add(this.splitContainer1);
			this.Name = "DebugFrame";
			this.Text = "DebugFrame";
			this.TopMost = true;
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label cat0name;
		private System.Windows.Forms.TextBox cat0str;
		private System.Windows.Forms.Label cat1name;
		private System.Windows.Forms.TextBox cat1str;
		private System.Windows.Forms.TextBox cat3str;
		private System.Windows.Forms.Label cat3name;
		private System.Windows.Forms.TextBox cat2str;
		private System.Windows.Forms.Label cat2name;
	}
}
