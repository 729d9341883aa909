namespace Jaltavan.Plugins
{
    partial class EAControl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.terminatorCombo = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.refreshButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mainTab = new System.Windows.Forms.TabControl();
            this.edTab = new System.Windows.Forms.TabPage();
            this.cTab = new System.Windows.Forms.TabPage();
            this.toolStrip1.SuspendLayout();
            this.mainTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.terminatorCombo,
            this.toolStripSeparator1,
            this.refreshButton,
            this.toolStripSeparator2});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(705, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Image = global::Jaltavan.Plugins.Properties.Resources.ea16;
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(90, 22);
            this.toolStripLabel1.Text = "Error Source: ";
            // 
            // terminatorCombo
            // 
            this.terminatorCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.terminatorCombo.Name = "terminatorCombo";
            this.terminatorCombo.Size = new System.Drawing.Size(172, 25);
            this.terminatorCombo.SelectedIndexChanged += new System.EventHandler(this.terminatorCombo_SelectedIndexChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // refreshButton
            // 
            this.refreshButton.Image = global::Jaltavan.Plugins.Properties.Resources.refresh;
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(65, 22);
            this.refreshButton.Text = "&Refresh";
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // mainTab
            // 
            this.mainTab.Controls.Add(this.edTab);
            this.mainTab.Controls.Add(this.cTab);
            this.mainTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainTab.Location = new System.Drawing.Point(0, 25);
            this.mainTab.Name = "mainTab";
            this.mainTab.SelectedIndex = 0;
            this.mainTab.Size = new System.Drawing.Size(705, 519);
            this.mainTab.TabIndex = 2;
            // 
            // edTab
            // 
            this.edTab.Location = new System.Drawing.Point(4, 22);
            this.edTab.Name = "edTab";
            this.edTab.Padding = new System.Windows.Forms.Padding(3);
            this.edTab.Size = new System.Drawing.Size(697, 493);
            this.edTab.TabIndex = 0;
            this.edTab.Text = "Error Distribution";
            // 
            // cTab
            // 
            this.cTab.Location = new System.Drawing.Point(4, 22);
            this.cTab.Name = "cTab";
            this.cTab.Padding = new System.Windows.Forms.Padding(3);
            this.cTab.Size = new System.Drawing.Size(697, 493);
            this.cTab.TabIndex = 1;
            this.cTab.Text = "Confidence";
            // 
            // EAControl
            // 
            this.Controls.Add(this.mainTab);
            this.Controls.Add(this.toolStrip1);
            this.Name = "EAControl";
            this.Size = new System.Drawing.Size(705, 544);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.mainTab.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripComboBox terminatorCombo;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton refreshButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.TabControl mainTab;
        private System.Windows.Forms.TabPage edTab;
        private System.Windows.Forms.TabPage cTab;
    }
}
