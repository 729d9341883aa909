/*
 * Creates named work areas in the nexus's solution and places plug boxes into them. AddComponent
 * builds a box on the work area's structure, sets its forward and backward update rules, adds it,
 * selects it and passes pos to MoveSelected.
 */
using System.Drawing;

namespace Jaltavan.Core
{
	/// <summary>
	/// Underlaying class to make the synapse shell and other helpers possible.
	/// </summary>
	public class SynapseShell
	{
		Nexus nexus;
		Solution sol;

		public SynapseShell(Nexus nexus)
		{
			this.nexus = nexus;
			// The solution is read once here, so later work areas always come from this solution.
			sol = nexus.Solution;
		}

		public Jaltavan.Synapse.WorkArea CreateWorkArea(string waname)
		{
			Jaltavan.Synapse.WorkArea wa = sol.CreateWorkArea();
			wa.Name = waname;
			return wa;
		}

		public GPlugBox AddComponent(GuiPlug component, Jaltavan.Learning.GUpdateRule forward, Jaltavan.Learning.GUpdateRule backwards,
			Jaltavan.Synapse.WorkArea wa, Point pos)
		{
			GPlugBox gpb = new GPlugBox(component, wa.Structure);
			gpb.ForwardUpdate = forward;
			gpb.BackUpdate = backwards;

			wa.Structure.Add(gpb);
			wa.Commander.Select(false, gpb);
			wa.Commander.MoveSelected(pos);

			return gpb;

		}
                
	}
}
