using System.Windows.Forms;
using Jaltavan.Core;

namespace Jaltavan.Plugins.Optimization
{
	/// <summary>
	/// The genetic optimizer's progress view: the exemplars and the best fitness as OptProgress
	/// shows them, and how many individuals of the current generation have been scored.
	/// </summary>
	public class GaPUI : OptProgress<double>, CustomProgressUI, DeSynced
	{
		Label popLabel = new Label();
		int popv;
		int popm;

		public GaPUI(GAOptimizer dad) : base(dad)
		{
			popLabel.Dock = DockStyle.Bottom;
			popLabel.Text = "Individual: (0/0)";
			this.Controls.Add(popLabel);
		}

		/// <summary>
		/// The number of individuals in a generation.
		/// </summary>
		public int Populations
		{
			get { return popm; }
			set { popm = value; }
		}

		/// <summary>
		/// The individual of the current generation that is being scored.
		/// </summary>
		public void SetPopulation(int population)
		{
			popv = population;
		}

		public new void SyncGui()
		{
			base.SyncGui();
			if (!this.Visible)
			{
				return;
			}
			popLabel.Text = "Individual: (" + popv + "/" + popm + ")";
		}
	}
}
