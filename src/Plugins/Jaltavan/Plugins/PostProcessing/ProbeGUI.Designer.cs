namespace Jaltavan.Plugins.PostProcessing
{
    partial class ProbeGUI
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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProbeGUI));
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.mainSplit = new System.Windows.Forms.SplitContainer();
            this.outTab = new System.Windows.Forms.TabControl();
            this.singleTab = new System.Windows.Forms.TabPage();
            this.outputSplit = new System.Windows.Forms.SplitContainer();
            this.toolStripContainer2 = new System.Windows.Forms.ToolStripContainer();
            this.singlePlot = new NPlot.Windows.PlotSurface2D();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel5 = new System.Windows.Forms.ToolStripLabel();
            this.singlePlotFeatureSelect = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.clearBtn = new System.Windows.Forms.ToolStripButton();
            this.mainStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.sourceCombo = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.probeAtCombo = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.resetOverride = new System.Windows.Forms.ToolStripButton();
            this.refreshButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.mainSplit.Panel2.SuspendLayout();
            this.mainSplit.SuspendLayout();
            this.outTab.SuspendLayout();
            this.singleTab.SuspendLayout();
            this.outputSplit.Panel2.SuspendLayout();
            this.outputSplit.SuspendLayout();
            this.toolStripContainer2.ContentPanel.SuspendLayout();
            this.toolStripContainer2.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer2.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.mainStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.mainSplit);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(664, 534);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(664, 559);
            this.toolStripContainer1.TabIndex = 0;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.mainStrip);
            // 
            // mainSplit
            // 
            this.mainSplit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.mainSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainSplit.Location = new System.Drawing.Point(0, 0);
            this.mainSplit.Name = "mainSplit";
            // 
            // mainSplit.Panel2
            // 
            this.mainSplit.Panel2.Controls.Add(this.outTab);
            this.mainSplit.Size = new System.Drawing.Size(664, 534);
            this.mainSplit.SplitterDistance = 288;
            this.mainSplit.TabIndex = 0;
            // 
            // outTab
            // 
            this.outTab.Controls.Add(this.singleTab);
            this.outTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.outTab.Location = new System.Drawing.Point(0, 0);
            this.outTab.Name = "outTab";
            this.outTab.SelectedIndex = 0;
            this.outTab.Size = new System.Drawing.Size(370, 532);
            this.outTab.TabIndex = 0;
            // 
            // singleTab
            // 
            this.singleTab.Controls.Add(this.outputSplit);
            this.singleTab.Location = new System.Drawing.Point(4, 22);
            this.singleTab.Name = "singleTab";
            this.singleTab.Padding = new System.Windows.Forms.Padding(3);
            this.singleTab.Size = new System.Drawing.Size(362, 506);
            this.singleTab.TabIndex = 0;
            this.singleTab.Text = "Point";
            this.singleTab.UseVisualStyleBackColor = true;
            // 
            // outputSplit
            // 
            this.outputSplit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.outputSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.outputSplit.Location = new System.Drawing.Point(3, 3);
            this.outputSplit.Name = "outputSplit";
            this.outputSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // outputSplit.Panel2
            // 
            this.outputSplit.Panel2.Controls.Add(this.toolStripContainer2);
            this.outputSplit.Size = new System.Drawing.Size(356, 500);
            this.outputSplit.SplitterDistance = 302;
            this.outputSplit.TabIndex = 0;
            // 
            // toolStripContainer2
            // 
            // 
            // toolStripContainer2.ContentPanel
            // 
            this.toolStripContainer2.ContentPanel.Controls.Add(this.singlePlot);
            this.toolStripContainer2.ContentPanel.Size = new System.Drawing.Size(354, 167);
            this.toolStripContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer2.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer2.Name = "toolStripContainer2";
            this.toolStripContainer2.Size = new System.Drawing.Size(354, 192);
            this.toolStripContainer2.TabIndex = 0;
            this.toolStripContainer2.Text = "toolStripContainer2";
            // 
            // toolStripContainer2.TopToolStripPanel
            // 
            this.toolStripContainer2.TopToolStripPanel.Controls.Add(this.toolStrip2);
            // 
            // singlePlot
            // 
            this.singlePlot.AutoScaleAutoGeneratedAxes = false;
            this.singlePlot.AutoScaleTitle = false;
            this.singlePlot.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.singlePlot.DateTimeToolTip = false;
            this.singlePlot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.singlePlot.Legend = null;
            this.singlePlot.LegendZOrder = -1;
            this.singlePlot.Location = new System.Drawing.Point(0, 0);
            this.singlePlot.Name = "singlePlot";
            this.singlePlot.RightMenu = null;
            this.singlePlot.ShowCoordinates = true;
            this.singlePlot.Size = new System.Drawing.Size(354, 167);
            this.singlePlot.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            this.singlePlot.TabIndex = 0;
            this.singlePlot.Text = "plotSurface2D1";
            this.singlePlot.Title = "";
            this.singlePlot.TitleFont = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.singlePlot.XAxis1 = null;
            this.singlePlot.XAxis2 = null;
            this.singlePlot.YAxis1 = null;
            this.singlePlot.YAxis2 = null;
            // 
            // toolStrip2
            // 
            this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel5,
            this.singlePlotFeatureSelect,
            this.toolStripSeparator2,
            this.clearBtn});
            this.toolStrip2.Location = new System.Drawing.Point(3, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(273, 25);
            this.toolStrip2.TabIndex = 0;
            // 
            // toolStripLabel5
            // 
            this.toolStripLabel5.Name = "toolStripLabel5";
            this.toolStripLabel5.Size = new System.Drawing.Size(49, 22);
            this.toolStripLabel5.Text = "Feature:";
            // 
            // singlePlotFeatureSelect
            // 
            this.singlePlotFeatureSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.singlePlotFeatureSelect.Name = "singlePlotFeatureSelect";
            this.singlePlotFeatureSelect.Size = new System.Drawing.Size(121, 25);
            this.singlePlotFeatureSelect.SelectedIndexChanged += new System.EventHandler(this.singlePlotFeatureSelect_SelectedIndexChanged);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // clearBtn
            // 
            this.clearBtn.Image = ((System.Drawing.Image)(resources.GetObject("clearBtn.Image")));
            this.clearBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.clearBtn.Name = "clearBtn";
            this.clearBtn.Size = new System.Drawing.Size(52, 22);
            this.clearBtn.Text = "Clear";
            this.clearBtn.ToolTipText = "Clear Plot";
            this.clearBtn.Click += new System.EventHandler(this.clearBtn_Click);
            // 
            // mainStrip
            // 
            this.mainStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.mainStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.sourceCombo,
            this.toolStripLabel2,
            this.probeAtCombo,
            this.toolStripSeparator1,
            this.resetOverride,
            this.refreshButton});
            this.mainStrip.Location = new System.Drawing.Point(3, 0);
            this.mainStrip.Name = "mainStrip";
            this.mainStrip.Size = new System.Drawing.Size(531, 25);
            this.mainStrip.TabIndex = 0;
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(44, 22);
            this.toolStripLabel1.Text = "Source:";
            // 
            // sourceCombo
            // 
            this.sourceCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sourceCombo.Name = "sourceCombo";
            this.sourceCombo.Size = new System.Drawing.Size(121, 25);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(53, 22);
            this.toolStripLabel2.Text = "Probe At:";
            // 
            // probeAtCombo
            // 
            this.probeAtCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.probeAtCombo.Name = "probeAtCombo";
            this.probeAtCombo.Size = new System.Drawing.Size(121, 25);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // resetOverride
            // 
            this.resetOverride.Image = ((System.Drawing.Image)(resources.GetObject("resetOverride.Image")));
            this.resetOverride.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.resetOverride.Name = "resetOverride";
            this.resetOverride.Size = new System.Drawing.Size(105, 22);
            this.resetOverride.Text = "Reset Overrides";
            this.resetOverride.ToolTipText = "Removes the overrides set on other sources";
            this.resetOverride.Click += new System.EventHandler(this.resetOverride_Click);
            // 
            // refreshButton
            // 
            this.refreshButton.Image = ((System.Drawing.Image)(resources.GetObject("refreshButton.Image")));
            this.refreshButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(65, 22);
            this.refreshButton.Text = "&Refresh";
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // ProbeGUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripContainer1);
            this.Name = "ProbeGUI";
            this.Size = new System.Drawing.Size(664, 559);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.mainSplit.Panel2.ResumeLayout(false);
            this.mainSplit.ResumeLayout(false);
            this.outTab.ResumeLayout(false);
            this.singleTab.ResumeLayout(false);
            this.outputSplit.Panel2.ResumeLayout(false);
            this.outputSplit.ResumeLayout(false);
            this.toolStripContainer2.ContentPanel.ResumeLayout(false);
            this.toolStripContainer2.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer2.TopToolStripPanel.PerformLayout();
            this.toolStripContainer2.ResumeLayout(false);
            this.toolStripContainer2.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.mainStrip.ResumeLayout(false);
            this.mainStrip.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStrip mainStrip;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripComboBox probeAtCombo;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton refreshButton;
        private System.Windows.Forms.SplitContainer mainSplit;
        private System.Windows.Forms.TabControl outTab;
        private System.Windows.Forms.TabPage singleTab;
        private System.Windows.Forms.SplitContainer outputSplit;
        private System.Windows.Forms.ToolStripComboBox sourceCombo;
        private System.Windows.Forms.ToolStripContainer toolStripContainer2;
        private NPlot.Windows.PlotSurface2D singlePlot;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripLabel toolStripLabel5;
        private System.Windows.Forms.ToolStripComboBox singlePlotFeatureSelect;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton clearBtn;
        private System.Windows.Forms.ToolStripButton resetOverride;
    }
}
