using System;
using System.Drawing;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.GLib;
using Jaltavan.ProtoWizard;

namespace Jaltavan.StartPane
{
	/// <summary>
	/// The start page: a dialog around the StartBox with the recent projects. Opening a project,
	/// creating one or starting one of the wizards closes it.
	/// </summary>
	public class StartWindow : Form
	{
		private StartBox box;
		private Jaltavan.Synapse.Synapse synapse;
		private bool enableCreateNew;

		public StartWindow()
		{
			InitializeComponent();
			box.AutoClose = true;
			box.FilterDead = true;
			box.CloseClicked += new SingleEventHandler<StartBox>(box_CloseClicked);
			box.ProjInfoClicked += new ResponseHandler<Recent.ProjInfo>(box_ProjInfoClicked);
			box.CreateClicked += new ResponseHandler<StartBox>(box_CreateClicked);
			box.OpenClicked += new ResponseHandler<StartBox>(box_OpenClicked);
			box.TimePredClicked += new ResponseHandler<StartBox>(box_TimePredClicked);
			box.FuncModClicked += new ResponseHandler<StartBox>(box_FuncModClicked);
			box.ClassifyClicked += new ResponseHandler<StartBox>(box_ClassifyClicked);
		}

		/// <summary>
		/// The designer the page works on; its recent projects are listed.
		/// </summary>
		public Jaltavan.Synapse.Synapse Synapse
		{
			get { return synapse; }
			set
			{
				synapse = value;
				box.Recent = synapse.RecentFiles;
			}
		}

		/// <summary>
		/// Whether Create makes a new project. At start a new project exists already and Create
		/// only closes the page.
		/// </summary>
		public bool EnableCreateNew
		{
			get { return enableCreateNew; }
			set { enableCreateNew = value; }
		}

		/// <summary>
		/// A page the user asked to see, or "".
		/// </summary>
		public string StartUrl
		{
			get { return box.StartUrl; }
		}

		private void box_CloseClicked(StartBox sender)
		{
			Close();
		}

		private void box_ProjInfoClicked(Recent.ProjInfo info, ref bool close)
		{
			Hide();
			synapse.LoadProject(info.Path);
		}

		private void box_CreateClicked(StartBox sender, ref bool close)
		{
			if (enableCreateNew)
				synapse.NewProject();
		}

		private void box_OpenClicked(StartBox sender, ref bool close)
		{
			Hide();
			synapse.LoadProject();
		}

		private void box_TimePredClicked(StartBox sender, ref bool close)
		{
			RunWizard("Jaltavan.Plugins.Wizards.TimeWizard");
		}

		private void box_FuncModClicked(StartBox sender, ref bool close)
		{
			RunWizard("Jaltavan.Plugins.Wizards.StaticWizard");
		}

		private void box_ClassifyClicked(StartBox sender, ref bool close)
		{
			RunWizard("Jaltavan.Plugins.Wizards.ClassWizard");
		}

		/// <summary>
		/// Runs the wizard stage of that class from the loaded plug-ins, when there is one.
		/// </summary>
		private void RunWizard(string className)
		{
			WizardStage stage = GSysLib.WizardLib.GetInstance(className);
			if (stage == null)
			{
				MessageBox.Show(this, "This wizard is not installed.", "Synapse");
				return;
			}
			Hide();
			new BasicWizard().ShowDialog(synapse.nexus, stage);
		}

		private void InitializeComponent()
		{
			this.box = new Jaltavan.StartPane.StartBox();
			this.SuspendLayout();
			// 
			// box
			// 
			this.box.Dock = System.Windows.Forms.DockStyle.Fill;
			this.box.Name = "box";
			// 
			// StartWindow
			// 
			this.ClientSize = new System.Drawing.Size(760, 560);
			this.Controls.Add(this.box);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StartWindow";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Jaltavan Synapse - Start";
			this.ResumeLayout(false);
		}
	}
}
