using System;
using System.Drawing;
using System.Resources; 
using System.ComponentModel;
using System.Windows.Forms;


namespace Jaltavan.Core
{
	/// <summary>
	/// Base control that shows an image, supplies its icon in three sizes and tracks the current
	/// WorkMode for derived controls.
	/// </summary>
	public class IControl : PictureBox, IconProvider
	{
		/// <summary>
		/// EventHandler for WorkModeHandling. 
		/// Raised when the WorkMode of this instance changes.
		/// </summary>
		protected event SingleEventHandler<WorkModes> WorkModeChanged;
		/// <summary>
		/// The workmode new instances start with.
		/// </summary>
		public static WorkModes DefaultMode;
		/// <summary>
		/// DefaultMode is read when each instance is created, so changing it later affects only
		/// controls created afterwards.
		/// </summary>
		WorkModes workmode = DefaultMode;

		private System.Windows.Forms.ImageList smallImg;
		private System.Windows.Forms.ImageList medImg;
		private System.Windows.Forms.ImageList bigImg;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// IControl Constructor.
		/// </summary>
		public IControl()
		{
			InitializeComponent();
		}

		public virtual WorkModes WorkMode
		{
			get { return workmode; }
			set
			{
				// The old value is read before the assignment, so the event fires only when the
				// mode actually differs; setting the same mode again raises nothing.
				if (workmode != (workmode = value))
					OnWorkModeChanged (workmode);
			}
		}

		/// <summary>
		/// Updates the Control after a change in WorkMode.
		/// </summary>
		protected virtual void OnWorkModeChanged(WorkModes newMode )
		{
			
			// Handler exceptions are swallowed, so one failing listener cannot break the mode
			// change; a throwing handler still stops the later handlers in the list.
			if (WorkModeChanged != null)
			    try{ WorkModeChanged( newMode );}
				catch{}
		}

		/// <summary>
		/// Returns an Image of the control sized 16x16 px
		/// </summary>
		/// <returns>The Image</returns>
		public virtual System.Drawing.Image GetSmallIcon()
		{
			// Index 0 requires the list to hold at least one image, or the call throws.
			return smallImg.Images[0];
		}

		/// <summary>
		/// Returns an Image of the control sized 32x32 px
		/// </summary>
		/// <returns>The Image</returns>
		public virtual System.Drawing.Image GetMediumIcon()
		{
			return medImg.Images[0];
		}

		/// <summary>
		/// Returns an Image of the control sized 64x64 px
		/// </summary>
		/// <returns>The Image</returns>
		public virtual System.Drawing.Image GetLargeIcon()
		{
			return bigImg.Images[0];
		}

		/// <summary>
		/// Called by the WorkMode child panel activating the gui. 
		/// </summary>
		public virtual void EnableGui()
  		{
  			Enabled = true;
  		}

  		/// <summary>
		/// Called by the WorkMode Manager after a permission change. 
		/// </summary>
		public virtual void ReDraw()
  		{
  		}

  		/// <summary>
		/// Called if system has changed and gui must be updated. 
		/// </summary>
		public virtual void SyncGui()
  		{
  		}

		protected override void Dispose( bool disposing )
		{
			// Disposing components also releases the three ImageLists created with it.
			if( disposing )
				if(components != null)
					components.Dispose();

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(IControl));
			this.smallImg = new System.Windows.Forms.ImageList(this.components);
			this.medImg = new System.Windows.Forms.ImageList(this.components);
			this.bigImg = new System.Windows.Forms.ImageList(this.components);
			// 
			// smallImg
			// 
			this.smallImg.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.smallImg.ImageSize = new System.Drawing.Size(16, 16);
			this.smallImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("smallImg.ImageStream")));
			this.smallImg.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// medImg
			// 
			this.medImg.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.medImg.ImageSize = new System.Drawing.Size(32, 32);
			this.medImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("medImg.ImageStream")));
			this.medImg.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// bigImg
			// 
			this.bigImg.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.bigImg.ImageSize = new System.Drawing.Size(64, 64);
			this.bigImg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("bigImg.ImageStream")));
			this.bigImg.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// Control
			// 
			this.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.Name = "IControl";
			this.Size = new System.Drawing.Size(50, 50);

		}
		#endregion
	}
}
