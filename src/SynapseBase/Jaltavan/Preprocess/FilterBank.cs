/*
 * A user control whose whole area is a single DevComponents SideBar, docked to fill it and set to
 * accept drag-and-drop, including drops from outside the application through native drag-drop. The
 * constructor only builds this layout and adds no panels or items.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Jaltavan.Core;
using DevComponents.DotNetBar;


namespace Jaltavan.Preprocess
{
	///<summary>the bank of filters</summary>
	public class FilterBank : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Its designer Name is "filterBar", not "sideBar", so any lookup by control name must use
		/// "filterBar".
		/// </summary>
		private DevComponents.DotNetBar.SideBar sideBar;

		///<summary>Default constructor</summary>
		public FilterBank()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.sideBar = new DevComponents.DotNetBar.SideBar();
			this.SuspendLayout();
			// 
			// sideBar
			// 
			this.sideBar.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
			this.sideBar.AllowDrop = true;
			this.sideBar.AllowExternalDrop = true;
			this.sideBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sideBar.ExpandedPanel = null;
			this.sideBar.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.sideBar.Location = new System.Drawing.Point(0, 0);
			this.sideBar.Name = "filterBar";
			this.sideBar.Size = new System.Drawing.Size(280, 484);
			this.sideBar.TabIndex = 0;
			this.sideBar.Text = "sideBar1";
			this.sideBar.UseNativeDragDrop = true;
			// 
			// FilterBank
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.sideBar});
			this.Name = "FilterBank";
			this.Size = new System.Drawing.Size(280, 484);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
