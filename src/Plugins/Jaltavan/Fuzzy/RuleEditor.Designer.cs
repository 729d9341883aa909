namespace Jaltavan.Fuzzy {
	partial class RuleEditor {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RuleEditor));
			this.smallIcons = new System.Windows.Forms.ImageList(this.components);
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.ruleList = new System.Windows.Forms.ListView();
			this.iconH = new System.Windows.Forms.ColumnHeader();
			this.ruleH = new System.Windows.Forms.ColumnHeader();
			this.closeBtn = new System.Windows.Forms.Button();
			this.chnRuleBtn = new System.Windows.Forms.Button();
			this.delRuleBtn = new System.Windows.Forms.Button();
			this.addRuleBtn = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.ruleTB = new System.Windows.Forms.TextBox();
			this.splitContainer3 = new System.Windows.Forms.SplitContainer();
			this.partTree = new System.Windows.Forms.TreeView();
			this.sysImageList = new System.Windows.Forms.ImageList(this.components);
			this.hedgeTree = new System.Windows.Forms.TreeView();
			this.hedgeImageList = new System.Windows.Forms.ImageList(this.components);
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.splitContainer3.Panel1.SuspendLayout();
			this.splitContainer3.Panel2.SuspendLayout();
			this.splitContainer3.SuspendLayout();
			this.SuspendLayout();
			// 
			// smallIcons
			// 
			this.smallIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("smallIcons.ImageStream")));
			this.smallIcons.TransparentColor = System.Drawing.Color.Transparent;
			this.smallIcons.Images.SetKeyName(0, "badrule.gif");
			this.smallIcons.Images.SetKeyName(1, "okrule.gif");
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
			this.splitContainer1.Panel2.Controls.Add(this.splitContainer3);
			this.splitContainer1.Size = new System.Drawing.Size(700, 504);
			this.splitContainer1.SplitterDistance = 472;
			this.splitContainer1.TabIndex = 0;
			this.splitContainer1.Text = "splitContainer1";
			// 
			// splitContainer2
			// 
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.Location = new System.Drawing.Point(0, 0);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer2.Panel1
			// 
			this.splitContainer2.Panel1.Controls.Add(this.ruleList);
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.Controls.Add(this.closeBtn);
			this.splitContainer2.Panel2.Controls.Add(this.chnRuleBtn);
			this.splitContainer2.Panel2.Controls.Add(this.delRuleBtn);
			this.splitContainer2.Panel2.Controls.Add(this.addRuleBtn);
			this.splitContainer2.Panel2.Controls.Add(this.label1);
			this.splitContainer2.Panel2.Controls.Add(this.ruleTB);
			this.splitContainer2.Size = new System.Drawing.Size(472, 504);
			this.splitContainer2.SplitterDistance = 440;
			this.splitContainer2.TabIndex = 0;
			this.splitContainer2.Text = "splitContainer2";
			// 
			// ruleList
			// 
			this.ruleList.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.ruleList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.iconH,
            this.ruleH});
			this.ruleList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ruleList.FullRowSelect = true;
			this.ruleList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.ruleList.Location = new System.Drawing.Point(0, 0);
			this.ruleList.MultiSelect = false;
			this.ruleList.Name = "ruleList";
			this.ruleList.ShowItemToolTips = true;
			this.ruleList.Size = new System.Drawing.Size(472, 440);
			this.ruleList.SmallImageList = this.smallIcons;
			this.ruleList.TabIndex = 57;
			this.ruleList.UseCompatibleStateImageBehavior = false;
			this.ruleList.View = System.Windows.Forms.View.Details;
			this.ruleList.ItemMouseHover += new System.Windows.Forms.ListViewItemMouseHoverEventHandler(this.ruleList_ItemMouseHover);
			this.ruleList.SelectedIndexChanged += new System.EventHandler(this.ruleList_SelectedIndexChanged);
			// 
			// iconH
			// 
			this.iconH.Text = "";
			this.iconH.Width = 24;
			// 
			// ruleH
			// 
			this.ruleH.Text = "Rules";
			this.ruleH.Width = 450;
			// 
			// closeBtn
			// 
			this.closeBtn.Location = new System.Drawing.Point(246, 26);
			this.closeBtn.Name = "closeBtn";
			this.closeBtn.Size = new System.Drawing.Size(75, 23);
			this.closeBtn.TabIndex = 61;
			this.closeBtn.Text = "Close";
			this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
			// 
			// chnRuleBtn
			// 
			this.chnRuleBtn.Enabled = false;
			this.chnRuleBtn.Location = new System.Drawing.Point(165, 26);
			this.chnRuleBtn.Name = "chnRuleBtn";
			this.chnRuleBtn.Size = new System.Drawing.Size(75, 23);
			this.chnRuleBtn.TabIndex = 60;
			this.chnRuleBtn.Text = "Change Rule";
			this.chnRuleBtn.Click += new System.EventHandler(this.chnRuleBtn_Click);
			// 
			// delRuleBtn
			// 
			this.delRuleBtn.Enabled = false;
			this.delRuleBtn.Location = new System.Drawing.Point(84, 26);
			this.delRuleBtn.Name = "delRuleBtn";
			this.delRuleBtn.Size = new System.Drawing.Size(75, 23);
			this.delRuleBtn.TabIndex = 59;
			this.delRuleBtn.Text = "Delete rule";
			this.delRuleBtn.Click += new System.EventHandler(this.delRuleBtn_Click);
			// 
			// addRuleBtn
			// 
			this.addRuleBtn.Location = new System.Drawing.Point(3, 26);
			this.addRuleBtn.Name = "addRuleBtn";
			this.addRuleBtn.Size = new System.Drawing.Size(75, 23);
			this.addRuleBtn.TabIndex = 0;
			this.addRuleBtn.Text = "Add Rule";
			this.addRuleBtn.Click += new System.EventHandler(this.addRuleBtn_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(-111, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 13);
			this.label1.TabIndex = 57;
			this.label1.Text = "Rule:";
			// 
			// ruleTB
			// 
			this.ruleTB.AutoCompleteCustomSource.AddRange(new string[] {
            "if",
            "then",
            "weight",
            "heavy",
            "cheap",
            "price"});
			this.ruleTB.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.ruleTB.Dock = System.Windows.Forms.DockStyle.Top;
			this.ruleTB.Location = new System.Drawing.Point(0, 0);
			this.ruleTB.Name = "ruleTB";
			this.ruleTB.Size = new System.Drawing.Size(472, 20);
			this.ruleTB.TabIndex = 56;
			this.ruleTB.TextChanged += new System.EventHandler(this.ruleTB_TextChanged);
			// 
			// splitContainer3
			// 
			this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer3.Location = new System.Drawing.Point(0, 0);
			this.splitContainer3.Name = "splitContainer3";
			this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer3.Panel1
			// 
			this.splitContainer3.Panel1.Controls.Add(this.partTree);
			// 
			// splitContainer3.Panel2
			// 
			this.splitContainer3.Panel2.Controls.Add(this.hedgeTree);
			this.splitContainer3.Size = new System.Drawing.Size(224, 504);
			this.splitContainer3.SplitterDistance = 264;
			this.splitContainer3.TabIndex = 57;
			this.splitContainer3.Text = "splitContainer3";
			// 
			// partTree
			// 
			this.partTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.partTree.ImageIndex = 0;
			this.partTree.ImageList = this.sysImageList;
			this.partTree.Location = new System.Drawing.Point(0, 0);
			this.partTree.Name = "partTree";
			this.partTree.SelectedImageIndex = 0;
			this.partTree.ShowPlusMinus = false;
			this.partTree.Size = new System.Drawing.Size(224, 264);
			this.partTree.TabIndex = 57;
			this.partTree.DoubleClick += new System.EventHandler(this.partTree_DoubleClick);
			this.partTree.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.partTree_BeforeCollapse);
			// 
			// sysImageList
			// 
			this.sysImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("sysImageList.ImageStream")));
			this.sysImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.sysImageList.Images.SetKeyName(0, "fuzzy.gif");
			this.sysImageList.Images.SetKeyName(1, "inputv.gif");
			this.sysImageList.Images.SetKeyName(2, "outputv.gif");
			this.sysImageList.Images.SetKeyName(3, "mf.gif");
			this.sysImageList.Images.SetKeyName(4, "hedge.gif");
			// 
			// hedgeTree
			// 
			this.hedgeTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.hedgeTree.ImageIndex = 0;
			this.hedgeTree.ImageList = this.hedgeImageList;
			this.hedgeTree.Location = new System.Drawing.Point(0, 0);
			this.hedgeTree.Name = "hedgeTree";
			this.hedgeTree.SelectedImageIndex = 0;
			this.hedgeTree.ShowPlusMinus = false;
			this.hedgeTree.Size = new System.Drawing.Size(224, 236);
			this.hedgeTree.TabIndex = 0;
			this.hedgeTree.DoubleClick += new System.EventHandler(this.hedgeTree_DoubleClick);
			// 
			// hedgeImageList
			// 
			this.hedgeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("hedgeImageList.ImageStream")));
			this.hedgeImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.hedgeImageList.Images.SetKeyName(0, "hedge.gif");
			this.hedgeImageList.Images.SetKeyName(1, "operator.gif");
			this.hedgeImageList.Images.SetKeyName(2, "keyword.gif");
			// 
			// RuleEditor
			// 
			this.AcceptButton = this.addRuleBtn;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(700, 504);
			this.ControlBox = false;
			this.Controls.Add(this.splitContainer1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "RuleEditor";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Synapse: Fuzzy Rule Editor";
			this.TopMost = true;
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.Panel2.PerformLayout();
			this.splitContainer2.ResumeLayout(false);
			this.splitContainer3.Panel1.ResumeLayout(false);
			this.splitContainer3.Panel2.ResumeLayout(false);
			this.splitContainer3.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
		private System.Windows.Forms.ImageList smallIcons;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private System.Windows.Forms.Button closeBtn;
		private System.Windows.Forms.Button chnRuleBtn;
		private System.Windows.Forms.Button delRuleBtn;
		private System.Windows.Forms.Button addRuleBtn;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox ruleTB;
		private System.Windows.Forms.SplitContainer splitContainer3;
		private System.Windows.Forms.ListView ruleList;
		private System.Windows.Forms.ColumnHeader iconH;
		private System.Windows.Forms.ColumnHeader ruleH;
		private System.Windows.Forms.TreeView partTree;
		private System.Windows.Forms.TreeView hedgeTree;
		private System.Windows.Forms.ImageList hedgeImageList;
		private System.Windows.Forms.ImageList sysImageList;
	}
}
