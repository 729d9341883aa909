namespace Jaltavan.ProtoWizard
{
	partial class SelectFeatures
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
            this.featureCheck = new System.Windows.Forms.CheckedListBox();
            this.selAllButton = new System.Windows.Forms.Button();
            this.deselAllButton = new System.Windows.Forms.Button();
            this.invertButton = new System.Windows.Forms.Button();
            this.sortButton = new System.Windows.Forms.Button();
            this.questonLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // featureCheck
            // 
            this.featureCheck.CheckOnClick = true;
            this.featureCheck.FormattingEnabled = true;
            this.featureCheck.HorizontalScrollbar = true;
            this.featureCheck.Location = new System.Drawing.Point(94, 30);
            this.featureCheck.MultiColumn = true;
            this.featureCheck.Name = "featureCheck";
            this.featureCheck.Size = new System.Drawing.Size(345, 109);
            this.featureCheck.TabIndex = 0;
            this.featureCheck.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.featureCheck_ItemCheck);
            // 
            // selAllButton
            // 
            this.selAllButton.Location = new System.Drawing.Point(3, 30);
            this.selAllButton.Name = "selAllButton";
            this.selAllButton.Size = new System.Drawing.Size(75, 23);
            this.selAllButton.TabIndex = 1;
            this.selAllButton.Text = "Select &All";
            this.selAllButton.UseVisualStyleBackColor = true;
            this.selAllButton.Click += new System.EventHandler(this.selAllButton_Click);
            // 
            // deselAllButton
            // 
            this.deselAllButton.Location = new System.Drawing.Point(4, 60);
            this.deselAllButton.Name = "deselAllButton";
            this.deselAllButton.Size = new System.Drawing.Size(75, 23);
            this.deselAllButton.TabIndex = 2;
            this.deselAllButton.Text = "&Deselect All";
            this.deselAllButton.UseVisualStyleBackColor = true;
            this.deselAllButton.Click += new System.EventHandler(this.deselAllButton_Click);
            // 
            // invertButton
            // 
            this.invertButton.Location = new System.Drawing.Point(4, 90);
            this.invertButton.Name = "invertButton";
            this.invertButton.Size = new System.Drawing.Size(75, 23);
            this.invertButton.TabIndex = 3;
            this.invertButton.Text = "&Invert";
            this.invertButton.UseVisualStyleBackColor = true;
            this.invertButton.Click += new System.EventHandler(this.invertButton_Click);
            // 
            // sortButton
            // 
            this.sortButton.Location = new System.Drawing.Point(4, 120);
            this.sortButton.Name = "sortButton";
            this.sortButton.Size = new System.Drawing.Size(75, 23);
            this.sortButton.TabIndex = 4;
            this.sortButton.Text = "&Sort";
            this.sortButton.UseVisualStyleBackColor = true;
            this.sortButton.Click += new System.EventHandler(this.sortButton_Click);
            // 
            // questonLabel
            // 
            this.questonLabel.AutoSize = true;
            this.questonLabel.Location = new System.Drawing.Point(91, 12);
            this.questonLabel.Name = "questonLabel";
            this.questonLabel.Size = new System.Drawing.Size(257, 13);
            this.questonLabel.TabIndex = 5;
            this.questonLabel.Text = "Which of these features do you wish to use as input?";
            // 
            // SelectFeatures
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.questonLabel);
            this.Controls.Add(this.sortButton);
            this.Controls.Add(this.invertButton);
            this.Controls.Add(this.deselAllButton);
            this.Controls.Add(this.selAllButton);
            this.Controls.Add(this.featureCheck);
            this.Name = "SelectFeatures";
            this.Size = new System.Drawing.Size(458, 153);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        private System.Windows.Forms.CheckedListBox featureCheck;
        private System.Windows.Forms.Button selAllButton;
        private System.Windows.Forms.Button deselAllButton;
        private System.Windows.Forms.Button invertButton;
        private System.Windows.Forms.Button sortButton;
        private System.Windows.Forms.Label questonLabel;
		#endregion
	}
}
