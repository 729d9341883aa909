namespace Jaltavan.Plugins.ControlSystems{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	
	/// <exclude />
	partial class Gui : UserControl{
		GroupBox groupBox2;
		GroupBox groupBox3;
		ProgressBar progressBar;
		Label time;
		Label label1;
		Label label5;
		TextBox epochs;
		Label label4;
		Label label3;
		Label label2;
		CheckBox updateOn;
		TrackBar batchSlide;
		Label label6;
		TextBox batch;
		GroupBox groupBox1;
		CheckBox resetMems;
		CheckBox bootStrap;
		ComboBox modeBox;
		CheckBox disableBackIfNoUpdate;
		CheckBox disableBackPass;
		Label label8;
		Label epoch;
		Label sample;
		Label label;
		TextBox xvalf;
		IContainer components;

		void InitializeComponent(){
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.xvalf = new System.Windows.Forms.TextBox();
			this.label = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.disableBackIfNoUpdate = new System.Windows.Forms.CheckBox();
			this.disableBackPass = new System.Windows.Forms.CheckBox();
			this.modeBox = new System.Windows.Forms.ComboBox();
			this.resetMems = new System.Windows.Forms.CheckBox();
			this.bootStrap = new System.Windows.Forms.CheckBox();
			this.batch = new System.Windows.Forms.TextBox();
			this.batchSlide = new System.Windows.Forms.TrackBar();
			this.label6 = new System.Windows.Forms.Label();
			this.updateOn = new System.Windows.Forms.CheckBox();
			this.label5 = new System.Windows.Forms.Label();
			this.epochs = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.epoch = new System.Windows.Forms.Label();
			this.sample = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.time = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.batchSlide)).BeginInit();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();

			this.groupBox1.Controls.Add(this.groupBox3);
			this.groupBox1.Controls.Add(this.groupBox2);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(156, 389);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "XProp™ Static";

			this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox3.Controls.Add(this.xvalf);
			this.groupBox3.Controls.Add(this.label);
			this.groupBox3.Controls.Add(this.label8);
			this.groupBox3.Controls.Add(this.disableBackIfNoUpdate);
			this.groupBox3.Controls.Add(this.disableBackPass);
			this.groupBox3.Controls.Add(this.modeBox);
			this.groupBox3.Controls.Add(this.resetMems);
			this.groupBox3.Controls.Add(this.bootStrap);
			this.groupBox3.Controls.Add(this.batch);
			this.groupBox3.Controls.Add(this.batchSlide);
			this.groupBox3.Controls.Add(this.label6);
			this.groupBox3.Controls.Add(this.updateOn);
			this.groupBox3.Controls.Add(this.label5);
			this.groupBox3.Controls.Add(this.epochs);
			this.groupBox3.Controls.Add(this.label4);
			this.groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupBox3.Location = new System.Drawing.Point(4, 129);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(148, 224);
			this.groupBox3.TabIndex = 1;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Settings";

			this.xvalf.Location = new System.Drawing.Point(103, 121);
			this.xvalf.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
			this.xvalf.Name = "xvalf";
			this.xvalf.Size = new System.Drawing.Size(37, 20);
			this.xvalf.TabIndex = 21;
			this.xvalf.Leave += new System.EventHandler(this.xValf_Leave);
			this.xvalf.KeyUp += new System.Windows.Forms.KeyEventHandler(this.xValf_KeyUp);

			this.label.AutoSize = true;
			this.label.Location = new System.Drawing.Point(10, 124);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(87, 13);
			this.label.TabIndex = 22;
			this.label.Text = "Crossval. interval";

			this.label8.AutoSize = true;
			this.label8.BackColor = System.Drawing.Color.Transparent;
			this.label8.Location = new System.Drawing.Point(7, 58);
			this.label8.Margin = new System.Windows.Forms.Padding(1, 3, 3, 3);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(50, 13);
			this.label8.TabIndex = 20;
			this.label8.Text = "0 => max";

			this.disableBackIfNoUpdate.AutoSize = true;
			this.disableBackIfNoUpdate.Checked = true;
			this.disableBackIfNoUpdate.CheckState = System.Windows.Forms.CheckState.Checked;
			this.disableBackIfNoUpdate.Location = new System.Drawing.Point(97, 147);
			this.disableBackIfNoUpdate.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
			this.disableBackIfNoUpdate.Name = "disableBackIfNoUpdate";
			this.disableBackIfNoUpdate.Size = new System.Drawing.Size(50, 17);
			this.disableBackIfNoUpdate.TabIndex = 19;
			this.disableBackIfNoUpdate.Text = "Lock";
			this.disableBackIfNoUpdate.Click += new System.EventHandler(this.disableBackIfNoUpdate_Click);

			this.disableBackPass.AutoSize = true;
			this.disableBackPass.Location = new System.Drawing.Point(10, 165);
			this.disableBackPass.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this.disableBackPass.Name = "disableBackPass";
			this.disableBackPass.Size = new System.Drawing.Size(111, 17);
			this.disableBackPass.TabIndex = 18;
			this.disableBackPass.Text = "Disable Backpass";
			this.disableBackPass.Click += new System.EventHandler(this.disableBackPass_Click);

			this.modeBox.AllowDrop = true;
			this.modeBox.FormattingEnabled = true;
			this.modeBox.Location = new System.Drawing.Point(10, 97);
			this.modeBox.Margin = new System.Windows.Forms.Padding(3, 1, 3, 2);
			this.modeBox.Name = "modeBox";
			this.modeBox.Size = new System.Drawing.Size(133, 21);
			this.modeBox.TabIndex = 17;
			this.modeBox.SelectedIndexChanged += new System.EventHandler(this.modeBox_SelectedIndexChanged);

			this.resetMems.AutoSize = true;
			this.resetMems.Location = new System.Drawing.Point(10, 201);
			this.resetMems.Margin = new System.Windows.Forms.Padding(3, 0, 3, 1);
			this.resetMems.Name = "resetMems";
			this.resetMems.Size = new System.Drawing.Size(102, 17);
			this.resetMems.TabIndex = 15;
			this.resetMems.Text = "Reset Memories";
			this.resetMems.Click += new System.EventHandler(this.resetMems_Click);

			this.bootStrap.AutoSize = true;
			this.bootStrap.Location = new System.Drawing.Point(10, 183);
			this.bootStrap.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
			this.bootStrap.Name = "bootStrap";
			this.bootStrap.Size = new System.Drawing.Size(76, 17);
			this.bootStrap.TabIndex = 14;
			this.bootStrap.Text = "Boot Strap";
			this.bootStrap.Click += new System.EventHandler(this.bootStrap_Click);

			this.batch.Location = new System.Drawing.Point(81, 49);
			this.batch.Margin = new System.Windows.Forms.Padding(3, 3, 2, 0);
			this.batch.Name = "batch";
			this.batch.Size = new System.Drawing.Size(59, 20);
			this.batch.TabIndex = 1;
			this.batch.Leave += new System.EventHandler(this.batch_Leave);
			this.batch.KeyUp += new System.Windows.Forms.KeyEventHandler(this.batch_KeyUp);

			this.batchSlide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.batchSlide.AutoSize = false;
			this.batchSlide.Location = new System.Drawing.Point(3, 74);
			this.batchSlide.Margin = new System.Windows.Forms.Padding(3, 1, 3, 2);
			this.batchSlide.Name = "batchSlide";
			this.batchSlide.Size = new System.Drawing.Size(139, 19);
			this.batchSlide.TabIndex = 5;
			this.batchSlide.TickStyle = System.Windows.Forms.TickStyle.None;
			this.batchSlide.ValueChanged += new System.EventHandler(this.batchSlide_ValueChanged);

			this.label6.AutoSize = true;
			this.label6.BackColor = System.Drawing.Color.Transparent;
			this.label6.Location = new System.Drawing.Point(7, 46);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(71, 13);
			this.label6.TabIndex = 4;
			this.label6.Text = "Batch Length";

			this.updateOn.AutoSize = true;
			this.updateOn.Checked = true;
			this.updateOn.CheckState = System.Windows.Forms.CheckState.Checked;
			this.updateOn.Location = new System.Drawing.Point(10, 147);
			this.updateOn.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
			this.updateOn.Name = "updateOn";
			this.updateOn.Size = new System.Drawing.Size(84, 17);
			this.updateOn.TabIndex = 3;
			this.updateOn.Text = "Learning On";
			this.updateOn.Click += new System.EventHandler(this.updateOn_Click);

			this.label5.AutoSize = true;
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.label5.Location = new System.Drawing.Point(7, 28);
			this.label5.Margin = new System.Windows.Forms.Padding(1, 3, 3, 3);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(43, 13);
			this.label5.TabIndex = 2;
			this.label5.Text = "0 => oo";

			this.epochs.Location = new System.Drawing.Point(81, 16);
			this.epochs.Margin = new System.Windows.Forms.Padding(3, 3, 2, 3);
			this.epochs.Name = "epochs";
			this.epochs.Size = new System.Drawing.Size(59, 20);
			this.epochs.TabIndex = 0;
			this.epochs.WordWrap = false;
			this.epochs.Leave += new System.EventHandler(this.epochs_Leave);
			this.epochs.KeyUp += new System.Windows.Forms.KeyEventHandler(this.epochs_KeyUp);

			this.label4.AutoSize = true;
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Location = new System.Drawing.Point(7, 16);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(66, 13);
			this.label4.TabIndex = 0;
			this.label4.Text = "Max Epochs";

			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.epoch);
			this.groupBox2.Controls.Add(this.sample);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.time);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.progressBar);
			this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupBox2.Location = new System.Drawing.Point(4, 20);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(148, 102);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Progress";

			this.epoch.AutoSize = true;
			this.epoch.Location = new System.Drawing.Point(63, 62);
			this.epoch.Name = "epoch";
			this.epoch.Size = new System.Drawing.Size(35, 13);
			this.epoch.TabIndex = 6;
			this.epoch.Text = "label2";

			this.sample.AutoSize = true;
			this.sample.Location = new System.Drawing.Point(63, 41);
			this.sample.Name = "sample";
			this.sample.Size = new System.Drawing.Size(35, 13);
			this.sample.TabIndex = 5;
			this.sample.Text = "label2";

			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(7, 62);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(38, 13);
			this.label3.TabIndex = 4;
			this.label3.Text = "Epoch";

			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(7, 41);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(42, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Sample";

			this.time.AutoSize = true;
			this.time.Location = new System.Drawing.Point(87, 20);
			this.time.Name = "time";
			this.time.Size = new System.Drawing.Size(35, 13);
			this.time.TabIndex = 2;
			this.time.Text = "label2";

			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(7, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(71, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Time Elapsed";

			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.Location = new System.Drawing.Point(7, 83);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(135, 12);
			this.progressBar.TabIndex = 0;

			this.Controls.Add(this.groupBox1);
			this.Location = new System.Drawing.Point(1, 1);
			this.Name = "Gui";
			this.Size = new System.Drawing.Size(156, 389);

			this.groupBox1.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.batchSlide)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
