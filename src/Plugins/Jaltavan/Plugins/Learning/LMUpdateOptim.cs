/*
 * Presents Lambda and Correction of an LMUpdateGUI as tunable doubles for an optimizer and writes
 * tuned values back by name. Reading OptSettings snapshots the current values with their search
 * ranges. Assigning it walks the array and copies each recognized value onto the target, so an
 * optimizer reads the array, adjusts the values, then assigns it back.
 */
using System.Collections.Generic;
using System.Linq;

using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.Learning
{
    public class LMUpdateOptim : OptimizationTable
    {
        private LMUpdateGUI target;
        public LMUpdateOptim(LMUpdateGUI target)
        {
            this.target = target;
        }

        #region OptimizationTable Members

        public OptimizationSetting[] OptSettings
        {
            get
            {
                List<OptimizationSetting> ret = new List<OptimizationSetting>();
                // Lambda is searched in the range 0 to 0.3, Correction below in 0 to 10.
                ret.Add(new OptSetting<double>("Lambda", target.Lambda, new double[2] { 0, 0.3 }, false, target));
                ret.Add(new OptSetting<double>("Correction", target.Correction, new double[2] { 0, 10 }, false, target));
                return ret.ToArray();
            }
            set
            {
                foreach (OptimizationSetting setting in value)
                {
                    // Names other than Lambda and Correction are ignored; a matching name whose
                    // setting is not an OptSetting<double> makes the as-cast yield null and the
                    // Value read throw NullReferenceException.
                    switch (setting.Name)
                    {
                        case "Lambda":
                            target.Lambda = (setting as OptSetting<double>).Value;
                            break;
                        case "Correction":
                            target.Correction = (setting as OptSetting<double>).Value;
                            break;
                    }
                }
            }
        }

        public Optimizable[] OptChildren
        {
            get
            {
                // No nested optimizable parts, so the optimizer does not descend below this
                // object.
                return new Optimizable[0];
            }
            set
            {
            }
        }

        #endregion
    }
}
