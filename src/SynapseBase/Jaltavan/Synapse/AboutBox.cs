using System;
using System.Drawing;
using System.Windows.Forms;
using Jaltavan.Core;

namespace Jaltavan.Synapse
{
	/// <summary>
	/// The splash shown while the designer starts: the program picture, its version and a line
	/// telling what is being loaded. While Full is set, every SetInfo repaints the whole box at
	/// once, since the start keeps the message loop busy.
	/// </summary>
	public class AboutBox : Form
	{
		private Label info;
		private Label version;
		private bool full;

		public AboutBox()
		{
			InitializeComponent();
			version.Text = "Version " + Synapse.SynapseVersion;
		}

		/// <summary>
		/// When set to true the box is repainted at once, and so is each later SetInfo.
		/// </summary>
		public bool Full
		{
			get { return full; }
			set
			{
				full = value;
				if (full)
					Refresh();
			}
		}

		/// <summary>
		/// Shows what the start is doing.
		/// </summary>
		public void SetInfo(string text)
		{
			info.Text = text;
			if (full)
				Refresh();
			else
				info.Refresh();
			// Mono's Refresh paints the box but not its labels, and X gets the drawing only when
			// messages are read, which the busy start does not do.
			Application.DoEvents();
		}

		/// <summary>
		/// Tells how loading the core system went.
		/// </summary>
		public void ManageLoadInfo(LoadInfo condition)
		{
			switch (condition)
			{
				case LoadInfo.LoadDone:
					SetInfo("Core system loaded");
					break;
				case LoadInfo.LoadDesynch:
					SetInfo("Core system loaded, but out of step with the components");
					break;
				case LoadInfo.LoadAborted:
					SetInfo("Loading the core system was aborted");
					break;
				case LoadInfo.Miss:
					SetInfo("No core system found");
					break;
			}
		}

		private void InitializeComponent()
		{
			this.info = new System.Windows.Forms.Label();
			this.version = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// info
			// 
			this.info.BackColor = System.Drawing.Color.Transparent;
			this.info.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.info.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.info.ForeColor = System.Drawing.Color.Navy;
			this.info.Name = "info";
			this.info.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
			this.info.Size = new System.Drawing.Size(420, 24);
			this.info.Text = "Initializing...";
			this.info.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// version
			// 
			this.version.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.version.Location = new System.Drawing.Point(8, 8);
			this.version.Name = "version";
			this.version.Size = new System.Drawing.Size(200, 16);
			// 
			// AboutBox
			// 
			this.BackColor = System.Drawing.Color.White;
			this.BackgroundImage = Jaltavan.Properties.Resources.aboot3;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.ClientSize = new System.Drawing.Size(420, 260);
			this.Controls.Add(this.version);
			this.Controls.Add(this.info);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "AboutBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Jaltavan Synapse";
			this.ResumeLayout(false);
		}
	}
}
