using System;
using System.Drawing;
using System.Windows.Forms;
using Jaltavan.Core;
using DevComponents.DotNetBar;

namespace Jaltavan.PostProcess
{
	/// <summary>
	/// The bar of post-processors shown in Postprocess mode: one button per post-processor of the
	/// loaded plug-ins. A click raises PreprocessModeChanged with the post-processor's type, which
	/// the Nexus hands to the active work area.
	/// </summary>
	public class PostProcessBank : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components = null;
		private DevComponents.DotNetBar.SideBar sideBar;

		public event SomeEventHandler<SideBar, Type> PreprocessModeChanged;

		public PostProcessBank()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fills the bar from the post-processor library.
		/// </summary>
		public void CreateSidePanel()
		{
			SideBarPanelItem panel = new SideBarPanelItem("", "Postprocessors");
			foreach (PostProcessor p in GSysLib.PostProcessLib.ToArray())
			{
				ButtonItem btn = new ButtonItem();
				btn.Text = p.Name;
				btn.Tag = p.GetType();
				btn.Tooltip = p.Description;
				// The deployment gives no small icon (it throws); every post-processor gives a medium one.
				btn.Image = p.GetMediumIcon();
				btn.ButtonStyle = eButtonStyle.ImageAndText;
				btn.Click += new EventHandler(btn_Click);
				panel.SubItems.Add(btn);
			}
			sideBar.Panels.Add(panel);
			sideBar.ExpandedPanel = panel;
		}

		private void btn_Click(object sender, EventArgs e)
		{
			ButtonItem btn = sender as ButtonItem;
			if (btn != null && PreprocessModeChanged != null)
			{
				PreprocessModeChanged(sideBar, (Type)btn.Tag);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.sideBar = new DevComponents.DotNetBar.SideBar();
			this.SuspendLayout();
			// 
			// sideBar
			// 
			this.sideBar.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
			this.sideBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sideBar.ExpandedPanel = null;
			this.sideBar.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.sideBar.Location = new System.Drawing.Point(0, 0);
			this.sideBar.Name = "postProcessBar";
			this.sideBar.Size = new System.Drawing.Size(200, 576);
			this.sideBar.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.sideBar.TabIndex = 0;
			// 
			// PostProcessBank
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.sideBar);
			this.Name = "PostProcessBank";
			this.Size = new System.Drawing.Size(200, 576);
			this.ResumeLayout(false);
		}
	}
}
