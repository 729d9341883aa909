namespace Jaltavan.Training
{
    partial class BatchPane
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(global::Jaltavan.Training.BatchPane));
            this.mainContainer = new System.Windows.Forms.ToolStripContainer();
            this.batchList = new System.Windows.Forms.ListView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.enableButton = new System.Windows.Forms.ToolStripButton();
            this.mainContainer.ContentPanel.SuspendLayout();
            this.mainContainer.TopToolStripPanel.SuspendLayout();
            this.mainContainer.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainContainer
            // 
            // 
            // mainContainer.ContentPanel
            // 
            this.mainContainer.ContentPanel.Controls.Add(this.batchList);
            this.mainContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainContainer.LeftToolStripPanelVisible = false;
            this.mainContainer.Location = new System.Drawing.Point(0, 0);
            this.mainContainer.Name = "mainContainer";
            this.mainContainer.RightToolStripPanelVisible = false;
            this.mainContainer.Size = new System.Drawing.Size(184, 287);
            this.mainContainer.TabIndex = 0;
            this.mainContainer.Text = "toolStripContainer1";
            // 
            // mainContainer.TopToolStripPanel
            // 
            this.mainContainer.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // batchList
            // 
            this.batchList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.batchList.Location = new System.Drawing.Point(0, 0);
            this.batchList.Name = "batchList";
            this.batchList.Size = new System.Drawing.Size(184, 262);
            this.batchList.TabIndex = 0;
            this.batchList.View = System.Windows.Forms.View.SmallIcon;
            this.batchList.DoubleClick += new System.EventHandler(this.batchList_DoubleClick);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            // The pane's font: the strip's own (the menu font, larger under Mono) made it wider than
            // the 200-pixel dock and cut the Enable/Disable button off.
            this.toolStrip1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.toolStripSeparator1,
            this.enableButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(183, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "Batch Processor:";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Text = "Batch Processor";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // enableButton
            // 
            this.enableButton.Image = global::Jaltavan.Properties.Resources.enable;
            this.enableButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.enableButton.Name = "enableButton";
            this.enableButton.Text = "Enable";
            this.enableButton.Click += new System.EventHandler(this.enableButton_Click);
            // 
            // BatchPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mainContainer);
            this.Name = "BatchPane";
            this.Size = new System.Drawing.Size(184, 287);
            this.mainContainer.ContentPanel.ResumeLayout(false);
            this.mainContainer.TopToolStripPanel.ResumeLayout(false);
            this.mainContainer.TopToolStripPanel.PerformLayout();
            this.mainContainer.ResumeLayout(false);
            this.mainContainer.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStripContainer mainContainer;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ListView batchList;
        private System.Windows.Forms.ToolStripButton enableButton;


    }
}
