using System.Windows.Forms;

namespace Jaltavan.Synapse
{
    partial class ValidationList
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ImageList alertLevelIcons;
        private DevComponents.DotNetBar.TabItem tabItem1;
        private TableLayoutPanel tableLayoutPanel1;
        private DevComponents.DotNetBar.TabControl listTypeTabs;
        private DevComponents.DotNetBar.TabControlPanel tabControlPanel1;
        private ListView ValListview;
        private ColumnHeader severityCol;
        private ColumnHeader bufferCol;
        private ColumnHeader typeCol;
        private ColumnHeader messCol;
        private ColumnHeader nameCol;
        private DevComponents.DotNetBar.TabItem valTab;
        private DevComponents.DotNetBar.TabControlPanel tabControlPanel2;
        private ListView eventLogList;
        private ColumnHeader Severity;
        private ColumnHeader timeStamp;
        private ColumnHeader typeColumn;
        private ColumnHeader messageColumn;
        private ColumnHeader nameColumn;
        private DevComponents.DotNetBar.TabItem logTab;
        private DevComponents.DotNetBar.Bar bar1;
        private DevComponents.DotNetBar.TabItem tabItem4;
        private DevComponents.DotNetBar.ButtonItem lowFilter;
        private DevComponents.DotNetBar.LabelItem item_303;
        private DevComponents.DotNetBar.ButtonItem severeFilter;
        private DevComponents.DotNetBar.ButtonItem highFilter;
        private DevComponents.DotNetBar.ButtonItem elevatedFilter;
        private DevComponents.DotNetBar.ButtonItem guardedFilter;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValidationList));
            this.alertLevelIcons = new System.Windows.Forms.ImageList(this.components);
            this.tabItem1 = new DevComponents.DotNetBar.TabItem(this.components);
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.listTypeTabs = new DevComponents.DotNetBar.TabControl();
            this.tabControlPanel1 = new DevComponents.DotNetBar.TabControlPanel();
            this.ValListview = new System.Windows.Forms.ListView();
            this.severityCol = new System.Windows.Forms.ColumnHeader("");
            this.bufferCol = new System.Windows.Forms.ColumnHeader("");
            this.typeCol = new System.Windows.Forms.ColumnHeader("");
            this.messCol = new System.Windows.Forms.ColumnHeader("");
            this.nameCol = new System.Windows.Forms.ColumnHeader("");
            this.valTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.tabControlPanel2 = new DevComponents.DotNetBar.TabControlPanel();
            this.eventLogList = new System.Windows.Forms.ListView();
            this.Severity = new System.Windows.Forms.ColumnHeader("");
            this.timeStamp = new System.Windows.Forms.ColumnHeader("");
            this.typeColumn = new System.Windows.Forms.ColumnHeader("");
            this.messageColumn = new System.Windows.Forms.ColumnHeader("");
            this.nameColumn = new System.Windows.Forms.ColumnHeader("");
            this.logTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.bar1 = new DevComponents.DotNetBar.Bar();
            this.item_303 = new DevComponents.DotNetBar.LabelItem();
            this.severeFilter = new DevComponents.DotNetBar.ButtonItem();
            this.highFilter = new DevComponents.DotNetBar.ButtonItem();
            this.elevatedFilter = new DevComponents.DotNetBar.ButtonItem();
            this.guardedFilter = new DevComponents.DotNetBar.ButtonItem();
            this.lowFilter = new DevComponents.DotNetBar.ButtonItem();
            this.tabItem4 = new DevComponents.DotNetBar.TabItem(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listTypeTabs)).BeginInit();
            this.listTypeTabs.SuspendLayout();
            this.tabControlPanel1.SuspendLayout();
            this.tabControlPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // alertLevelIcons
            // 
            this.alertLevelIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
            this.alertLevelIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.alertLevelIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("alertLevelIcons.ImageStream")));
            this.alertLevelIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.alertLevelIcons.Images.SetKeyName(0, "severe.jpg");
            this.alertLevelIcons.Images.SetKeyName(1, "high.jpg");
            this.alertLevelIcons.Images.SetKeyName(2, "elevated.jpg");
            this.alertLevelIcons.Images.SetKeyName(3, "guarded.jpg");
            this.alertLevelIcons.Images.SetKeyName(4, "low.jpg");
            // 
            // tabItem1
            // 
            this.tabItem1.Name = "tabItem1";
            this.tabItem1.PredefinedColor = DevComponents.DotNetBar.eTabItemColor.Default;
            this.tabItem1.Text = "Event Log";
            // 
            // tableLayoutPanel1
            // 

            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tableLayoutPanel1.Controls.Add(this.listTypeTabs, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.bar1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 29F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 71F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(952, 200);
            this.tableLayoutPanel1.TabIndex = 6;
            // 
            // listTypeTabs
            // 
            this.listTypeTabs.CanReorderTabs = true;
            this.listTypeTabs.Controls.Add(this.tabControlPanel1);
            this.listTypeTabs.Controls.Add(this.tabControlPanel2);
            this.listTypeTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listTypeTabs.Location = new System.Drawing.Point(3, 32);
            this.listTypeTabs.Name = "listTypeTabs";
            this.listTypeTabs.SelectedTabIndex = 0;
            this.listTypeTabs.Size = new System.Drawing.Size(946, 165);
            this.listTypeTabs.TabAlignment = DevComponents.DotNetBar.eTabStripAlignment.Bottom;
            this.listTypeTabs.TabIndex = 2;
            this.listTypeTabs.Tabs.Add(this.valTab);
            this.listTypeTabs.Tabs.Add(this.logTab);
            this.listTypeTabs.SelectedTabChanged += new DevComponents.DotNetBar.TabStrip.SelectedTabChangedEventHandler(this.listTypeTabs_SelectedTabChanged);
            // 
            // tabControlPanel1
            // 
            this.tabControlPanel1.Controls.Add(this.ValListview);
            this.tabControlPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPanel1.Location = new System.Drawing.Point(0, 0);
            this.tabControlPanel1.Name = "tabControlPanel1";
            this.tabControlPanel1.Padding = new System.Windows.Forms.Padding(1);
            this.tabControlPanel1.Size = new System.Drawing.Size(946, 139);
            this.tabControlPanel1.Style.BackColor1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(197)))), ((int)(((byte)(210)))), ((int)(((byte)(223)))));
            this.tabControlPanel1.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(239)))), ((int)(((byte)(242)))), ((int)(((byte)(244)))));
            this.tabControlPanel1.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel1.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDark;
            this.tabControlPanel1.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right) 
            | DevComponents.DotNetBar.eBorderSide.Top)));
            this.tabControlPanel1.Style.GradientAngle = -90;
            this.tabControlPanel1.TabIndex = 1;
            this.tabControlPanel1.TabItem = this.valTab;
            // 
            // ValListview
            // 
            this.ValListview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.severityCol,
            this.bufferCol,
            this.typeCol,
            this.messCol,
            this.nameCol});
            this.ValListview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ValListview.GridLines = true;
            this.ValListview.HideSelection = false;
            this.ValListview.Location = new System.Drawing.Point(1, 1);
            this.ValListview.MultiSelect = false;
            this.ValListview.Name = "ValListview";
            this.ValListview.Size = new System.Drawing.Size(944, 137);
            this.ValListview.TabIndex = 5;
            this.ValListview.View = System.Windows.Forms.View.Details;
            // 
            // severityCol
            // 
            this.severityCol.Text = "!";
            this.severityCol.Width = 19;
            // 
            // bufferCol
            // 
            this.bufferCol.Text = "";
            this.bufferCol.Width = 18;
            // 
            // typeCol
            // 
            this.typeCol.Text = "Type";
            this.typeCol.Width = 150;
            // 
            // messCol
            // 
            this.messCol.Text = "Message";
            this.messCol.Width = 600;
            // 
            // nameCol
            // 
            this.nameCol.Text = "Name";
            this.nameCol.Width = 100;
            // 
            // valTab
            // 
            this.valTab.AttachedControl = this.tabControlPanel1;
            this.valTab.Name = "valTab";
            this.valTab.PredefinedColor = DevComponents.DotNetBar.eTabItemColor.Default;
            this.valTab.Text = "Validation";
            // 
            // tabControlPanel2
            // 
            this.tabControlPanel2.Controls.Add(this.eventLogList);
            this.tabControlPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPanel2.Location = new System.Drawing.Point(0, 0);
            this.tabControlPanel2.Name = "tabControlPanel2";
            this.tabControlPanel2.Padding = new System.Windows.Forms.Padding(1);
            this.tabControlPanel2.Size = new System.Drawing.Size(946, 139);
            this.tabControlPanel2.Style.BackColor1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(197)))), ((int)(((byte)(210)))), ((int)(((byte)(223)))));
            this.tabControlPanel2.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(239)))), ((int)(((byte)(242)))), ((int)(((byte)(244)))));
            this.tabControlPanel2.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel2.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDark;
            this.tabControlPanel2.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right) 
            | DevComponents.DotNetBar.eBorderSide.Top)));
            this.tabControlPanel2.Style.GradientAngle = -90;
            this.tabControlPanel2.TabIndex = 2;
            this.tabControlPanel2.TabItem = this.logTab;
            // 
            // eventLogList
            // 
            this.eventLogList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Severity,
            this.timeStamp,
            this.typeColumn,
            this.messageColumn,
            this.nameColumn});
            this.eventLogList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eventLogList.GridLines = true;
            this.eventLogList.Location = new System.Drawing.Point(1, 1);
            this.eventLogList.Name = "eventLogList";
            this.eventLogList.Size = new System.Drawing.Size(944, 137);
            this.eventLogList.TabIndex = 6;
            this.eventLogList.View = System.Windows.Forms.View.Details;
            // 
            // Severity
            // 
            this.Severity.Text = "";
            this.Severity.Width = 18;
            // 
            // timeStamp
            // 
            this.timeStamp.Text = "Time";
            this.timeStamp.Width = 100;
            // 
            // typeColumn
            // 
            this.typeColumn.Text = "Type";
            this.typeColumn.Width = 200;
            // 
            // messageColumn
            // 
            this.messageColumn.Text = "Message";
            this.messageColumn.Width = 450;
            // 
            // nameColumn
            // 
            this.nameColumn.Text = "Name";
            this.nameColumn.Width = 100;
            // 
            // logTab
            // 
            this.logTab.AttachedControl = this.tabControlPanel2;
            this.logTab.Name = "logTab";
            this.logTab.PredefinedColor = DevComponents.DotNetBar.eTabItemColor.Default;
            this.logTab.Text = "Event Log";
            // 
            // bar1
            // 
            this.bar1.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
            this.bar1.BackgroundImageAlpha = ((byte)(255));
            this.bar1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bar1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
            this.bar1.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.item_303,
            this.severeFilter,
            this.highFilter,
            this.elevatedFilter,
            this.guardedFilter,
            this.lowFilter});
            this.bar1.Location = new System.Drawing.Point(3, 3);
            this.bar1.Name = "bar1";
            this.bar1.Size = new System.Drawing.Size(946, 25);
            this.bar1.Stretch = true;
            this.bar1.TabIndex = 3;
            this.bar1.TabStop = false;
            this.bar1.Text = "filterBar";
            this.bar1.RecalcSize();
            // 
            // item_303
            // 
            this.item_303.BackColor = System.Drawing.Color.Empty;
            this.item_303.BorderType = DevComponents.DotNetBar.eBorderType.None;
            this.item_303.CanCustomize = false;
            this.item_303.DividerStyle = false;
            this.item_303.Font = null;
            this.item_303.ForeColor = System.Drawing.SystemColors.ControlText;
            this.item_303.Name = "item_303";
            this.item_303.PaddingBottom = 0;
            this.item_303.PaddingLeft = 0;
            this.item_303.PaddingRight = 0;
            this.item_303.PaddingTop = 0;
            this.item_303.SingleLineColor = System.Drawing.Color.Empty;
            this.item_303.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
            this.item_303.Text = "Filter:";
            this.item_303.TextAlignment = System.Drawing.StringAlignment.Near;
            this.item_303.TextLineAlignment = System.Drawing.StringAlignment.Center;
            // 
            // severeFilter
            // 
            this.severeFilter.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.severeFilter.Checked = true;
            this.severeFilter.Image = global::Jaltavan.Properties.Resources.severe;
            this.severeFilter.Name = "severeFilter";
            this.severeFilter.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
            this.severeFilter.Text = "0 Severe";
            this.severeFilter.Tooltip = "Show/Hide Severe Error Messages";
            this.severeFilter.Click += new System.EventHandler(this.severeFilter_Click);
            // 
            // highFilter
            // 
            this.highFilter.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.highFilter.Checked = true;
            this.highFilter.Image = global::Jaltavan.Properties.Resources.high;
            this.highFilter.Name = "highFilter";
            this.highFilter.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
            this.highFilter.Text = "0 High";
            this.highFilter.Tooltip = "Show/Hide High Error Messages";
            this.highFilter.Click += new System.EventHandler(this.highFilter_Click);
            // 
            // elevatedFilter
            // 
            this.elevatedFilter.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.elevatedFilter.Checked = true;
            this.elevatedFilter.Image = global::Jaltavan.Properties.Resources.elevated;
            this.elevatedFilter.Name = "elevatedFilter";
            this.elevatedFilter.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
            this.elevatedFilter.Text = "0 Elevated";
            this.elevatedFilter.Tooltip = "Show/Hide Elevated Warning Messages";
            this.elevatedFilter.Click += new System.EventHandler(this.elevatedFilter_Click);
            // 
            // guardedFilter
            // 
            this.guardedFilter.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.guardedFilter.Checked = true;
            this.guardedFilter.Image = global::Jaltavan.Properties.Resources.guarded;
            this.guardedFilter.Name = "guardedFilter";
            this.guardedFilter.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
            this.guardedFilter.Text = "0 Guarded";
            this.guardedFilter.Tooltip = "Show/Hide Guarded Warning Messages";
            this.guardedFilter.Click += new System.EventHandler(this.guardedFilter_Click);
            // 
            // lowFilter
            // 
            this.lowFilter.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.lowFilter.Checked = true;
            this.lowFilter.Image = global::Jaltavan.Properties.Resources.low;
            this.lowFilter.Name = "lowFilter";
            this.lowFilter.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
            this.lowFilter.Text = "0 Low";
            this.lowFilter.Tooltip = "Show/Hide \"Low\"  Messages";
            this.lowFilter.Click += new System.EventHandler(this.lowFilter_Click);
            // 
            // tabItem4
            // 
            this.tabItem4.Name = "tabItem4";
            this.tabItem4.PredefinedColor = DevComponents.DotNetBar.eTabItemColor.Default;
            this.tabItem4.Text = "tabItem4";
            // 
            // ValidationList
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ValidationList";
            this.Size = new System.Drawing.Size(952, 200);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listTypeTabs)).EndInit();
            this.listTypeTabs.ResumeLayout(false);
            this.tabControlPanel1.ResumeLayout(false);
            this.tabControlPanel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
