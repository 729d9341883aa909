using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using Jaltavan;
using Jaltavan.Core;
using Jaltavan.GLib;

using System.Collections.Generic;

namespace Jaltavan.Learning
{
	public class Optimia
	{
		public Optimia()
		{}

        #region METHODS
        /// <summary>
        /// Walks the lowest-level plug boxes of every group. For each box it adds the tables of the
        /// component, back update, forward update and propagator, in that order, when they are
        /// Optimizable, then the control system's table once, when it is Optimizable. Returns an
        /// empty array when nothing qualifies.
        /// </summary>
        public static OptimizationTable[] GetTables(Structure s)
        {
            List<OptimizationTable> lst = new List<OptimizationTable>();
            Group[] grouplist = s.Groups;
            GPlugBox[] gpb;

            foreach (Group g in grouplist)
            {
                gpb = g.GetLowestLevel();
                foreach (GPlugBox gp in gpb)
                {
                    if (gp.Component is Optimizable)
                        lst.Add((gp.Component as Optimizable).OptTable);
                    if (gp.BackUpdate is Optimizable)
                        lst.Add((gp.BackUpdate as Optimizable).OptTable);
                    if (gp.ForwardUpdate is Optimizable)
                        lst.Add((gp.ForwardUpdate as Optimizable).OptTable);
                    if (gp.Propagator is Optimizable)
                        lst.Add((gp.Propagator as Optimizable).OptTable);
                }
            }
            if (s.ControlSystem is Optimizable)
                lst.Add((s.ControlSystem as Optimizable).OptTable);

            return lst.ToArray();
        }
        #endregion
	}



}
