#pragma warning disable 1591

namespace Jaltavan.Synapse
{
    #pragma warning disable 1591

    partial class Synapse
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Synapse));
            this.BarIcons = new System.Windows.Forms.ImageList(this.components);
            this.sFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.oFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.DotNetBarMan = new DevComponents.DotNetBar.DotNetBarManager(this.components);
            this.barBottomDockSite = new DevComponents.DotNetBar.DockSite();
            this.barLeftDockSite = new DevComponents.DotNetBar.DockSite();
            this.barRightDockSite = new DevComponents.DotNetBar.DockSite();
            this.barTopDockSite = new DevComponents.DotNetBar.DockSite();
            this.mdiStrip = new DevComponents.DotNetBar.TabStrip();
            this.BaloonTipProvider = new DevComponents.DotNetBar.BalloonTip();
            this.SuspendLayout();
            // 
            // BarIcons
            // 
            this.BarIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("BarIcons.ImageStream")));
            this.BarIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.BarIcons.Images.SetKeyName(0, "");
            this.BarIcons.Images.SetKeyName(1, "");
            this.BarIcons.Images.SetKeyName(2, "");
            this.BarIcons.Images.SetKeyName(3, "");
            this.BarIcons.Images.SetKeyName(4, "");
            this.BarIcons.Images.SetKeyName(5, "");
            this.BarIcons.Images.SetKeyName(6, "");
            this.BarIcons.Images.SetKeyName(7, "");
            this.BarIcons.Images.SetKeyName(8, "");
            this.BarIcons.Images.SetKeyName(9, "");
            this.BarIcons.Images.SetKeyName(10, "");
            this.BarIcons.Images.SetKeyName(11, "");
            this.BarIcons.Images.SetKeyName(12, "");
            this.BarIcons.Images.SetKeyName(13, "");
            this.BarIcons.Images.SetKeyName(14, "");
            this.BarIcons.Images.SetKeyName(15, "");
            this.BarIcons.Images.SetKeyName(16, "");
            this.BarIcons.Images.SetKeyName(17, "");
            this.BarIcons.Images.SetKeyName(18, "");
            this.BarIcons.Images.SetKeyName(19, "");
            this.BarIcons.Images.SetKeyName(20, "");
            this.BarIcons.Images.SetKeyName(21, "");
            this.BarIcons.Images.SetKeyName(22, "");
            this.BarIcons.Images.SetKeyName(23, "");
            this.BarIcons.Images.SetKeyName(24, "");
            this.BarIcons.Images.SetKeyName(25, "");
            this.BarIcons.Images.SetKeyName(26, "");
            this.BarIcons.Images.SetKeyName(27, "");
            this.BarIcons.Images.SetKeyName(28, "");
            this.BarIcons.Images.SetKeyName(29, "");
            this.BarIcons.Images.SetKeyName(30, "");
            this.BarIcons.Images.SetKeyName(31, "");
            this.BarIcons.Images.SetKeyName(32, "");
            this.BarIcons.Images.SetKeyName(33, "");
            this.BarIcons.Images.SetKeyName(34, "");
            this.BarIcons.Images.SetKeyName(35, "");
            this.BarIcons.Images.SetKeyName(36, "");
            this.BarIcons.Images.SetKeyName(37, "");
            this.BarIcons.Images.SetKeyName(38, "");
            this.BarIcons.Images.SetKeyName(39, "");
            this.BarIcons.Images.SetKeyName(40, "");
            this.BarIcons.Images.SetKeyName(41, "");
            this.BarIcons.Images.SetKeyName(42, "");
            this.BarIcons.Images.SetKeyName(43, "delete.gif");
            // 
            // sFileDialog
            // 
            this.sFileDialog.DefaultExt = "xml";
            this.sFileDialog.Filter = "Synapse Xml|*.xml|All files|*.*";
            this.sFileDialog.Title = "Save Work Area";
            // 
            // oFileDialog
            // 
            this.oFileDialog.Filter = "Synapse Xml|*.xml|All files|*.*";
            // 
            // DotNetBarMan
            // 
            this.DotNetBarMan.AlwaysShowFullMenus = true;
            this.DotNetBarMan.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.Ins);
            this.DotNetBarMan.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.Del);
            this.DotNetBarMan.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.F1);
            this.DotNetBarMan.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlA);
            this.DotNetBarMan.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlC);
            this.DotNetBarMan.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlV);
            this.DotNetBarMan.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlX);
            this.DotNetBarMan.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlZ);
            this.DotNetBarMan.BottomDockSite = this.barBottomDockSite;
            this.DotNetBarMan.DefinitionName = "iProtoGUI.dotNetBarMan.xml";
            this.DotNetBarMan.Images = this.BarIcons;
            this.DotNetBarMan.LeftDockSite = this.barLeftDockSite;
            this.DotNetBarMan.ParentForm = this;
            this.DotNetBarMan.RightDockSite = this.barRightDockSite;
            this.DotNetBarMan.Style = DevComponents.DotNetBar.eDotNetBarStyle.VS2005;
            this.DotNetBarMan.TopDockSite = this.barTopDockSite;
            this.DotNetBarMan.ItemClick += new System.EventHandler(this.DotNetBarMan_ItemClick);
            this.DotNetBarMan.PopupOpen += new DevComponents.DotNetBar.DotNetBarManager.PopupOpenEventHandler(this.DotNetBarMan_PopupOpen);
            this.DotNetBarMan.ContainerLoadControl += new System.EventHandler(this.DotNetBarMan_ContainerLoad);
            this.DotNetBarMan.BarDock += new System.EventHandler(this.DotNetBarMan_BarDock);
            // 
            // barBottomDockSite
            // 
            this.barBottomDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.barBottomDockSite.BackgroundImageAlpha = ((byte)(255));
            this.barBottomDockSite.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barBottomDockSite.Location = new System.Drawing.Point(0, 572);
            this.barBottomDockSite.Name = "barBottomDockSite";
            this.barBottomDockSite.Size = new System.Drawing.Size(952, 21);
            this.barBottomDockSite.TabIndex = 14;
            this.barBottomDockSite.TabStop = false;
            // 
            // barLeftDockSite
            // 
            this.barLeftDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.barLeftDockSite.BackgroundImageAlpha = ((byte)(255));
            this.barLeftDockSite.Dock = System.Windows.Forms.DockStyle.Left;
            this.barLeftDockSite.Location = new System.Drawing.Point(0, 77);
            this.barLeftDockSite.Name = "barLeftDockSite";
            this.barLeftDockSite.Size = new System.Drawing.Size(0, 495);
            this.barLeftDockSite.TabIndex = 11;
            this.barLeftDockSite.TabStop = false;
            // 
            // barRightDockSite
            // 
            this.barRightDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.barRightDockSite.BackgroundImageAlpha = ((byte)(255));
            this.barRightDockSite.Dock = System.Windows.Forms.DockStyle.Right;
            this.barRightDockSite.Location = new System.Drawing.Point(952, 77);
            this.barRightDockSite.Name = "barRightDockSite";
            this.barRightDockSite.Size = new System.Drawing.Size(0, 495);
            this.barRightDockSite.TabIndex = 12;
            this.barRightDockSite.TabStop = false;
            // 
            // barTopDockSite
            // 
            this.barTopDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.barTopDockSite.BackgroundImageAlpha = ((byte)(255));
            this.barTopDockSite.Dock = System.Windows.Forms.DockStyle.Top;
            this.barTopDockSite.Location = new System.Drawing.Point(0, 0);
            this.barTopDockSite.Name = "barTopDockSite";
            this.barTopDockSite.Size = new System.Drawing.Size(952, 77);
            this.barTopDockSite.TabIndex = 13;
            this.barTopDockSite.TabStop = false;
            // 
            // mdiStrip
            // 
            this.mdiStrip.CanReorderTabs = true;
            this.mdiStrip.CloseButtonVisible = false;
            this.mdiStrip.ColorScheme.TabItemSelectedBorder = System.Drawing.Color.Silver;
            this.DotNetBarMan.SetContextMenuEx(this.mdiStrip, "bTabContext");
            this.mdiStrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.mdiStrip.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mdiStrip.Location = new System.Drawing.Point(0, 77);
            this.mdiStrip.MdiTabbedDocuments = true;
            this.mdiStrip.Name = "mdiStrip";
            this.mdiStrip.SelectedTab = null;
            this.mdiStrip.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.mdiStrip.ShowMdiChildIcon = false;
            this.mdiStrip.Size = new System.Drawing.Size(952, 23);
            this.mdiStrip.Style = DevComponents.DotNetBar.eTabStripStyle.Office2007Document;
            this.mdiStrip.TabIndex = 16;
            this.mdiStrip.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.SingleLineFit;
            this.mdiStrip.Text = "mdiStrip";
            this.mdiStrip.Click += new System.EventHandler(this.mdiStrip_Click);
            this.mdiStrip.SelectedTabChanged += new DevComponents.DotNetBar.TabStrip.SelectedTabChangedEventHandler(this.MdiStrip_SelectedTabChanged);
            // 
            // BaloonTipProvider
            // 
            this.BaloonTipProvider.CaptionImage = global::Jaltavan.Properties.Resources.low;
            // 
            // Synapse
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(952, 593);
            this.Controls.Add(this.mdiStrip);
            this.Controls.Add(this.barLeftDockSite);
            this.Controls.Add(this.barRightDockSite);
            this.Controls.Add(this.barTopDockSite);
            this.Controls.Add(this.barBottomDockSite);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.Name = "Synapse";
            this.Text = "Jaltavan Synapse";
            this.Resize += new System.EventHandler(this.iProtoGUI_Resize);
            this.DoubleClick += new System.EventHandler(this.BgDoubleClicked);
            this.MdiChildActivate += new System.EventHandler(this.iProtoGUI_MdiChildActivate);
            this.Load += new System.EventHandler(this.IProtoGUI_Load);
            this.ResumeLayout(false);

        }
        #endregion

        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.ImageList BarIcons;
        private System.Windows.Forms.SaveFileDialog sFileDialog;
        private System.Windows.Forms.OpenFileDialog oFileDialog;
        public DevComponents.DotNetBar.DotNetBarManager DotNetBarMan;
        private DevComponents.DotNetBar.DockSite barRightDockSite;
        private DevComponents.DotNetBar.DockSite barTopDockSite;
        private DevComponents.DotNetBar.DockSite barBottomDockSite;
        private DevComponents.DotNetBar.DockSite barLeftDockSite;
        private DevComponents.DotNetBar.TabStrip mdiStrip;
    }
}
#pragma warning restore 1591
