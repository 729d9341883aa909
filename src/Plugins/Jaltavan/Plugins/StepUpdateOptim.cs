/*
 * Exposes Step and Momentum of a StepUpdateGUI as doubles for an optimizer and applies tuned
 * values back by name. The getter snapshots current values along with their search ranges. The
 * setter walks the supplied array and copies each recognized value onto the target.
 */
using System.Collections.Generic;
using System.Linq;

using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{
    public class StepUpdateOptim : OptimizationTable
    {
        private StepUpdateGUI target;
        public StepUpdateOptim(StepUpdateGUI target)
        {
            this.target = target;
        }

        #region OptimizationTable Members

        public OptimizationSetting[] OptSettings
        {
            get
            {
                List<OptimizationSetting> ret = new List<OptimizationSetting>();
                // Step is searched in 0 to 0.3 and Momentum in 0 to 0.1; Momentum is offered even
                // when UseMomentum is false.
                ret.Add(new OptSetting<double>("Step", target.Step, new double[2] { 0, 0.3 }, false, target));
                ret.Add(new OptSetting<double>("Momentum", target.Momentum, new double[2] { 0, 0.1 }, false, target));
                return ret.ToArray();
            }
            set
            {
                foreach (OptimizationSetting setting in value)
                {
                    // Unrecognized names are skipped; a recognized name whose setting has a
                    // different generic type makes the as-cast yield null and the Value read throw
                    // NullReferenceException.
                    switch (setting.Name)
                    {
                        case "Step":
                            target.Step = (setting as OptSetting<double>).Value;
                            break;
                        case "Momentum":
                            target.Momentum = (setting as OptSetting<double>).Value;
                            break;
                        case "Use Momentum":
                            // Use Momentum is read as an OptSetting<bool>, unlike the
                            // double-valued entries above.
                            target.UseMomentum = (setting as OptSetting<bool>).Value;
                            break;
                    }
                }
            }
        }

        public Optimizable[] OptChildren
        {
            get
            {
                // No nested optimizable parts to descend into.
                return new Optimizable[0];
            }
            set
            {
            }
        }

        #endregion
    }
}
