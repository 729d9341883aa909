namespace Jaltavan.Plugins
{
    partial class EDistributionPlot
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EDistributionPlot));
            this.histContainer = new System.Windows.Forms.ToolStripContainer();
            this.edStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.emetCombo = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.sendPreProBut = new System.Windows.Forms.ToolStripButton();
            this.sendDUBut = new System.Windows.Forms.ToolStripButton();
            this.histContainer.TopToolStripPanel.SuspendLayout();
            this.histContainer.SuspendLayout();
            this.edStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // histContainer
            // 
            this.histContainer.BottomToolStripPanelVisible = false;
            this.histContainer.ContentPanel.Size = new System.Drawing.Size(518, 453);
            this.histContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.histContainer.LeftToolStripPanelVisible = false;
            this.histContainer.Location = new System.Drawing.Point(0, 0);
            this.histContainer.Name = "histContainer";
            this.histContainer.RightToolStripPanelVisible = false;
            this.histContainer.Size = new System.Drawing.Size(518, 478);
            this.histContainer.TabIndex = 0;
            this.histContainer.Text = "toolStripContainer1";
            // 
            // histContainer.TopToolStripPanel
            // 
            this.histContainer.TopToolStripPanel.Controls.Add(this.edStrip);
            // 
            // edStrip
            // 
            this.edStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.edStrip.GripMargin = new System.Windows.Forms.Padding(0);
            this.edStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this.emetCombo,
            this.toolStripSeparator3,
            this.sendPreProBut,
            this.sendDUBut});
            this.edStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.edStrip.Location = new System.Drawing.Point(3, 0);
            this.edStrip.Name = "edStrip";
            this.edStrip.Size = new System.Drawing.Size(515, 25);
            this.edStrip.TabIndex = 3;
            this.edStrip.Text = "toolStrip2";
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(67, 22);
            this.toolStripLabel2.Text = "Error Metric:";
            // 
            // emetCombo
            // 
            this.emetCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.emetCombo.Name = "emetCombo";
            this.emetCombo.Size = new System.Drawing.Size(150, 25);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // sendPreProBut
            // 
            this.sendPreProBut.Image = ((System.Drawing.Image)(resources.GetObject("sendPreProBut.Image")));
            this.sendPreProBut.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.sendPreProBut.Name = "sendPreProBut";
            this.sendPreProBut.Size = new System.Drawing.Size(134, 22);
            this.sendPreProBut.Text = "Send to Preprocessing";
            this.sendPreProBut.ToolTipText = "Send Selection to PreProcessing";
            this.sendPreProBut.Click += new System.EventHandler(this.sendPreProBut_Click);
            // 
            // sendDUBut
            // 
            this.sendDUBut.Image = global::Jaltavan.Plugins.Properties.Resources.back;
            this.sendDUBut.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.sendDUBut.Name = "sendDUBut";
            this.sendDUBut.Size = new System.Drawing.Size(120, 22);
            this.sendDUBut.Text = "Export to Data Unit";
            this.sendDUBut.Click += new System.EventHandler(this.sendDUBut_Click);
            // 
            // EDistributionPlot
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.histContainer);
            this.Name = "EDistributionPlot";
            this.Size = new System.Drawing.Size(518, 478);
            this.histContainer.TopToolStripPanel.ResumeLayout(false);
            this.histContainer.TopToolStripPanel.PerformLayout();
            this.histContainer.ResumeLayout(false);
            this.histContainer.PerformLayout();
            this.edStrip.ResumeLayout(false);
            this.edStrip.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStripContainer histContainer;
        private System.Windows.Forms.ToolStrip edStrip;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripComboBox emetCombo;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton sendPreProBut;
        private System.Windows.Forms.ToolStripButton sendDUBut;
    }
}
