using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Jaltavan.Visualizers
{
	/// <summary>
	/// Summary description for BasicSplash.
	/// </summary>
	public class BasicSplash : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Creates a 500 by 400 control named BasicSplash.
		/// </summary>
		public BasicSplash()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (components != null) 
					components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// BasicSplash
			// 
			this.Name = "BasicSplash";
			this.Size = new System.Drawing.Size(500, 400);

		}
		#endregion

		// EVENTS
		
		private EventHandler doneHandler;
		public event EventHandler Done
		{
			// Both accessors lock this instance, so subscribing and unsubscribing from other
			// threads do not lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				doneHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				doneHandler -= value;
			}
		}

		/// <summary>
		/// Derived splash panels call this to signal completion; listeners receive null event args.
		/// </summary>
		protected void ImDone() {
			if (doneHandler != null) {
				try {
					doneHandler(this, null);
				}
				catch(Exception)
				{
					// If any listener throws, the control disposes itself instead of passing the
					// exception on.
					Dispose();
				}
			}
		}

	}
}
