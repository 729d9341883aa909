using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using Jaltavan.Core;
using static Jaltavan.Core.GSysLib;
using Jaltavan.Data;
using Jaltavan.Learning;
using Jaltavan.GLib;
using Jaltavan.Plugins.Wizards.Properties;
using Jaltavan.Plugins.Fuzzy;

namespace Jaltavan.Plugins.Wizards
{
    /// <summary>
	/// Summary description for StaticWizard:
	/// Creates a static net
	/// </summary>
	public class StaticWizard : EndStage, IPlugin, NamedItem
	{
		#region Fields

		// General
		private int panel = 0;

		// Panels
		private DataSizePane dp = null;
		private ProblemConfigurePane pcp = null;
		internal bool overrider = false;

		/// <summary>
		/// All factors range over 0..100; 50 is neutral for the size estimate.
		/// </summary>
		internal int featurespacesize = 50;
		internal int datasize = 50;
		internal int difficulty = 50;
		internal int completeness = 50;
		internal int noisiness = 50;
		DuWizardStage dwz = null;

		// TmpNetsize
		protected enum TmpNetsize
		{
			Small,
			Medium,
			Large
		}

		#endregion Fields

		#region Methods

		protected TmpNetsize tmpCrap()
		{

			int smallMark = 0;
			int mediumMark = 0;
			int largeMark = 0;

			// Each factor at exactly 50 scores nowhere. Above 50 it adds one to both Large and
			// Medium, below 50 one to both Small and Medium; below 20 adds a further Small point
			// and above 80 a further Large point.
			largeMark	= (datasize > 50) ? largeMark + 1 : largeMark;
			largeMark	= (completeness > 50) ? largeMark + 1 : largeMark;
			largeMark	= (noisiness > 50) ? largeMark + 1 : largeMark;
			largeMark	= (difficulty > 50) ? largeMark + 1 : largeMark;

			mediumMark	= (datasize > 50) ? mediumMark + 1 : mediumMark;
			mediumMark	= (completeness > 50) ? mediumMark + 1 : mediumMark;
			mediumMark	= (noisiness > 50) ? mediumMark + 1 : mediumMark;
			mediumMark	= (difficulty > 50) ? mediumMark + 1 : mediumMark;

			smallMark   = (datasize < 50) ? smallMark + 1 : smallMark;
			smallMark	= (completeness < 50) ? smallMark + 1 : smallMark;
			smallMark	= (noisiness < 50) ? smallMark + 1 : smallMark;
			smallMark   = (difficulty < 50) ? smallMark + 1 : smallMark;

			mediumMark  = (datasize < 50) ? mediumMark + 1 : mediumMark;
			mediumMark	= (completeness < 50) ? mediumMark + 1 : mediumMark;
			mediumMark	= (noisiness < 50) ? mediumMark + 1 : mediumMark;
			mediumMark  = (difficulty < 50) ? mediumMark + 1 : mediumMark;

			smallMark   = (datasize < 20) ? smallMark + 1 : smallMark;
			smallMark	= (completeness < 20) ? smallMark + 1 : smallMark;
			smallMark	= (noisiness < 20) ? smallMark + 1 : smallMark;
			smallMark   = (difficulty < 20) ? smallMark + 1 : smallMark;

			largeMark	= (datasize > 80) ? largeMark + 1 : largeMark;
			largeMark	= (completeness > 80) ? largeMark + 1 : largeMark;
			largeMark	= (noisiness > 80) ? largeMark + 1 : largeMark;
			largeMark   = (difficulty > 80) ? largeMark + 1 : largeMark;

			// Feature space size scores against the others: many features favour Small, few favour
			// Medium and, below 20, Large. Example: all four factors at 90 and featurespacesize 10
			// give Large 9, Medium 5, Small 0.
			smallMark	= (featurespacesize > 50) ? smallMark + 1 : smallMark;
			largeMark	= (featurespacesize < 20) ? largeMark + 1 : largeMark;
			mediumMark	= (featurespacesize < 50) ? mediumMark + 1 : mediumMark;

			// Ties break toward Medium: when the top score is shared by Large and Medium or by
			// Large and Small, the result is Medium; a Small/Medium tie falls through to Small.
			if(largeMark > mediumMark && largeMark > smallMark)
				return TmpNetsize.Large;
			if(mediumMark > smallMark && mediumMark > largeMark)
				return TmpNetsize.Medium;
			if(smallMark > mediumMark && smallMark > largeMark)
				return TmpNetsize.Small;
			if(mediumMark == largeMark || largeMark == smallMark)
				return TmpNetsize.Medium;
			return TmpNetsize.Small;
		}


		#region Overridden Methods


		/// <summary>
		///	What to do if the user presses the cancel button of the wizard
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eh"></param>
		public override void HandleCancel(object sender, EventArgs eh)
		{
			//Stub. Do nothing
		}

		/// <summary>
		/// Go to the previous pane
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eh"></param>
		public override void HandlePrevious(object sender, EventArgs eh)
		{
			panel--;
			DoPanel();
		}

		/// <summary>
		/// Go to the next pane
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eh"></param>
		public override void HandleNext(object sender, EventArgs eh)
		{
			panel++;
			DoPanel();
		}

		/// <summary>
		/// Call up related help
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eh"></param>
		public override void HandleHelp(object sender, EventArgs eh)
		{
			string url = "http://www.help.example/WebDoc/UsrGuide/Wizard/sw" + panel + ".html";
			System.Diagnostics.Process.Start(url);

		}

		/// <summary>
		/// Returns the network snippet matching the estimated network size
		/// </summary>
		public virtual string GetSnippet()
		{
			// Find crappy network size
			TmpNetsize nsize = tmpCrap();
			switch(nsize)
			{
				case TmpNetsize.Small:
					return StatWiz.StatSmall;
				case TmpNetsize.Medium:
					return StatWiz.StatMed;
				case TmpNetsize.Large:
					return StatWiz.StatLarge;
			}
			return StatWiz.StatSmall;
		}


		/// <summary>
		/// The configured control system, or the default one when it is not installed; a null
		/// lookup also removes a config entry.
		/// </summary>
		protected virtual GControlSystem GetControlSystem()
		{
			var gsName = ConfigManager.GetParam("StaticWizard_Control", "Jaltavan.Plugins.ControlSystems.StaticXPropGUI");

			try
			{
				var ctrlSys = GControlSystemLib.GetInstance(gsName);
				if(ctrlSys == null)
				{
					// The key removed differs from the key read above.
					ConfigManager.Remove("StaticWizard_ControlSystem");
					return GControlSystemLib.GetDefault();
				}
				return ctrlSys;
			}
			catch
			{
				return GControlSystemLib.GetDefault();
			}
			return GControlSystemLib.GetDefault();
		}

		public override void HandleFinish(object sender, EventArgs eh)
		{
			// Building the snippet before the structure is touched means an unparsable template
			// throws before anything is added.
			var xDoc = new System.Xml.XmlDocument();
			xDoc.InnerXml = GetSnippet();

			var snippet = new Snippet(xDoc, structure);

			// Failures while setting the control system or adding groups and links are swallowed,
			// so the feature selection below still runs on whatever was added.
			try
			{
				structure.ControlSystem = GetControlSystem();
				// The widths of the template's links follow the chosen data, so the control system
				// matches them when it validates.
				structure.ControlSystem.RepairPolicy = RepairPolicy.Always;
				structure.Add(snippet.Groups);
				structure.Add(snippet.Links);
			}
			catch { }

			// Add DataUnits to context so that we can operate on them later.
			Jaltavan.Core.GSysLib.Context.DataUnits.Add(dwz.InData);
			// When input and output are the same data unit it is added to the context only once.
			if (dwz.InData != dwz.OutData) Jaltavan.Core.GSysLib.Context.DataUnits.Add(dwz.OutData);

			// Retrieve the search results for list of boxes containing ColumnRemovers, among the
			// boxes the template added: the work area may already hold others.
			List<GPlugBox> own = new List<GPlugBox>();
			foreach (Group g in snippet.Groups) own.AddRange(g.GetLowestLevel());
			GPlugBox[] turnThison = Array.FindAll(StructureProcessor.Search(structure, typeof(Jaltavan.Data.ColumnRemover)), own.Contains);
			GPlugBox[] turnThisoff = Array.FindAll(StructureProcessor.Search(structure, typeof(Jaltavan.Learning.Terminator)), own.Contains);

			DataUnitCollection du = null;
			DataUnitCollection du2 = null;

			// A ColumnRemover box connected to a Terminator is taken as the output collection, an
			// unconnected one as the input collection. With several matches the last one found
			// wins.
			for (int i = 0; i < turnThison.Length; i++)
			{
				for (int j = 0; j < turnThisoff.Length; j++)
				{
					if (StructureProcessor.IsConnected(turnThison[i], turnThisoff[j]))
					{
						if (turnThison[i].Component is DataUnitCollection)
							du2 = turnThison[i].Component as DataUnitCollection;
					}
					else
					{
						if (turnThison[i].Component is DataUnitCollection)
							du = turnThison[i].Component as DataUnitCollection;
					}
				}
			}

			// Get the data we added earlier.
			DataUnit thisdu = dwz.InData;
			DataUnit thisdu2 = dwz.OutData;


			// Both collections must exist in the inserted template before any data can be
			// attached.
			if (du == null || du2 == null)
				throw new ArgumentNullException();

			// Add data to Icollections in meanwhile.
			((ICollection<DataUnit>)du).Add(thisdu);
			((ICollection<DataUnit>)du2).Add(thisdu2);

			// Select the correct items in FM.
			FeatureManager feat = du as FeatureManager;
			FeatureManager feat2 = du2 as FeatureManager;

			// Every incoming feature whose name is not among the selected names is dropped;
			// matching is exact and case-sensitive.
			foreach (ColumnInfo info in feat.IncommingFeatures)
			{
				bool found = false;

				foreach (string check in dwz.SelectedInputFeatures)
				{
					if (check == info.Name)
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					feat.Keep(info, false);
				}
			}

			foreach (ColumnInfo info in feat2.IncommingFeatures)
			{
				bool found = false;

				foreach (string check in dwz.SelectedOutputFeatures)
				{
					if (check == info.Name)
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					feat2.Keep(info, false);
				}
			}

			// Apply runs only after all Keep choices are made, so each manager is updated in one
			// step.
			feat.Apply();
			feat2.Apply();
			// The terminator holds its width under the repair, so it takes the target's.
			foreach (GPlugBox term in turnThisoff) ((SignalReciever)term.Component).Inputs = new int[] { ((SignalEmitter)du2).Outputs[0], ((SignalEmitter)du2).Outputs[0] };

			structure.Validate();

			// Kill the wizard
			OnStageBackExit();
		}


		/// <summary>
		/// This Method is called to context-sensitively add data sizematic
		/// </summary>
		/// <param name="anteWiz">The wizard/preceding stage</param>
		public override void EnterFront(WizardStage anteWiz)
		{
			// This stage reads the selected features and data units from the preceding stage, so
			// it can only follow a DuWizardStage.
			if (!(anteWiz is DuWizardStage))
				throw new ArgumentException("Incorrect stage");
			dwz = anteWiz as DuWizardStage;

			// Detect featurespacesize and datasize
			AutoDetect();

			// Tell the right pane to activate

			panel = 0;
			DoPanel();
		}

		/// <summary>
		/// Clamps m into [fmin, fmax], then maps it linearly onto [tmin, tmax]. Example: qs(500, 0,
		/// 100, 0, 2000) gives 25. When fmin equals fmax the result is half the target width, not
		/// its midpoint.
		/// </summary>
		double qs(double m, double tmin, double tmax, double fmin, double fmax)
		{
			m = m > fmax ? fmax : m;
			m = m < fmin ? fmin : m;

			if (fmax == fmin) return (tmax - tmin) / 2;
			return (m - fmin) * ((tmax - tmin) / (fmax - fmin)) + tmin;
		}

		void AutoDetect()
		{
			int selCols = dwz.SelectedInputFeatures.Count;
			// More than 100 selected columns clamps to 100.
			featurespacesize = (int)qs(selCols, 0, 100, 0, 100);

			// The training and validation rows per selected column; the features page lets no
			// one go on with no column selected.
			int selRows = (dwz.InData.Info.RowsIn(SetType.Training) + dwz.InData.Info.RowsIn(SetType.Validation)) / selCols;
			// 2000 or more rows map to the maximum of 100.
			datasize = (int)qs(selRows, 0, 100, 0, 2000);
		}

		/// <summary>
		/// Show a certain panel
		/// </summary>
		void DoPanel()
		{
			// Going back past the first pane leaves this stage and returns to the preceding one.
			if (panel == -1)
			{
				OnStageFrontExit();
			}

			if (panel == 0)
			{
				// Each visit builds a new pane, so pane state lives in this wizard's fields rather
				// than in the pane.
				dp = new DataSizePane(this);
				stageArea.Controls.Clear();
				stageArea.Controls.Add(dp);
				dp.Dock = DockStyle.Fill;
				dp.Visible = true;
				// On the first pane Finish is off; on the second, Next is off and Finish is on.
				SetAllButtons(true, true, true, false, true);
				OnButtonModeChangeEvent();
			}
			if (panel == 1)
			{
				pcp = new ProblemConfigurePane(this);
				stageArea.Controls.Clear();
				stageArea.Controls.Add(pcp);
				pcp.Dock = DockStyle.Fill;
				pcp.Visible = true;
				SetAllButtons(true, true, false, true, true);
				OnButtonModeChangeEvent();
			}

		}

		public override void EnterBack(WizardStage postWiz)
		{
		}

		#endregion Overridden Methods

		#endregion Methods

		#region IPlugin Members

		/// <summary>
		/// The required version of wizard
		/// </summary>
		public Version RequiredVersion
		{
			get { return new Version(3, 0); }
		}

		#endregion IPlugin Members

		#region NamedItem Members

		/// <summary>
		/// Name of item
		/// </summary>
		public String Name
		{
			get { return "Static Wizard"; }
		}

		#endregion NamedItem Members


		Signal[] CalFuzzy()
		{

			var fcom = new FuCom();
			var xDoc = new System.Xml.XmlDocument();
			xDoc.InnerXml = StatWiz.FuzzyXML;
			fcom.FromXml(xDoc);
			var	iVec = new double[]{datasize, featurespacesize, noisiness, difficulty, completeness};
			// Rescales the 0..100 data size onto 0..2000 and writes it back to the field, so a
			// repeated call rescales an already rescaled value.
			iVec[0] = datasize = (int)(qs(datasize,0,2000,0,10000));

			fcom.FuzzySystem.Rules.Add(new Jaltavan.Fuzzy.FuzzyRule("if completeness is infinitesimal and sample_space is large then network_size is small"));
			// The five inputs form one row in this order: data size, feature space size,
			// noisiness, difficulty, completeness.
			var iMatrix = new Jaltavan.Maths.Matrix(1,5,iVec, false);
			var sIn = new Jaltavan.Core.Signal(iMatrix);
			fcom.SetSignal( new Signal[] {sIn});
			return fcom.GetSignal();

		}
	}

	#region ClassWizard

	public class ClassWizard : StaticWizard
	{
		public override string GetSnippet()
		{
			var nsize = tmpCrap();
			switch (nsize)
			{
				case TmpNetsize.Small:
					return StatWiz.ClassSmall;
				case TmpNetsize.Medium:
					return StatWiz.ClassMed;
				case TmpNetsize.Large:
					return StatWiz.ClassLarge;
			}
			return StatWiz.ClassSmall;
		}
	}

	#endregion ClassWizard

	#region TimeWizard

	public class TimeWizard : StaticWizard
	{
		protected override GControlSystem GetControlSystem()
		{
			var gsName = ConfigManager.GetParam("TimeWizard_Control", "Jaltavan.Plugins.ControlSystems.DynamicXPropGUI");

			try
			{
				var result = GControlSystemLib.GetInstance(gsName);
				if(result == null)
				{
					ConfigManager.Remove("TimeWizard_ControlSystem");
					return GControlSystemLib.GetDefault();
				}
				return result;
			}
			catch {}
			return GControlSystemLib.GetDefault();
		}

		public override string GetSnippet()
		{
			var nsize = tmpCrap();
			switch(nsize)
			{
				case TmpNetsize.Small:
					return StatWiz.TimeSmall;
				case TmpNetsize.Medium:
					return StatWiz.TimeMed;
				case TmpNetsize.Large:
					return StatWiz.TimeLarge;
			}

			return StatWiz.TimeSmall;
		}
	}

	#endregion TimeWizard
}
