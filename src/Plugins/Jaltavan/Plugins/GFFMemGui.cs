/*
 * Adapts GFFMem and GFFMemPropagator to the host UI by exposing editable setting tables, a
 * control, a category, a description and an optimization table. GFFMemGui builds its settings from
 * the current Inputs, Outputs, Taps, SafeGuard and DataMatrix values, and each change callback
 * writes straight back to the same instance. GammaLOptim lets an optimizer read Taps and write it
 * back onto the GFFMemGui it wraps. Both GUI classes report their non-GUI parent through
 * GetBaseType.
 */
using Jaltavan.Core;
using Jaltavan.Learning;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using System.Collections.Generic;

namespace Jaltavan.Plugins
{
    public class GFFMemPropagatorGui : GFFMemPropagator, GPropagator, SettingProvider
    {
        public GFFMemPropagatorGui()
        {
            name = "GFFMemPropagator Gui";
        }

        public Jaltavan.Settings.SettingTable GetSettings()
        {
            SettingTable ret = new SettingTable();
            // The setting starts from the current PropRawError, and its callback assigns the
            // edited flag back to it.
            ret["Mode", "Prop. raw error"] =
                new SettingBool(PropRawError, "Propagate the incomming error on tap zero as is.",
                       delegate(bool b)
                       {
                           PropRawError = b;
                       }
                   );
            return ret;
        }

        public override System.Type GetBaseType()
        {
            // Reports the plain parent type rather than the GUI subclass.
            return typeof(GFFMemPropagator);
        }
    }

    public class GFFMemGui : GFFMem, GuiPlug, SettingProvider, DescribedItem, Optimizable
    {

        IControl ctrl;
        public GFFMemGui()
        {
            // The control is created once per instance and given this object, so Control returns
            // the same control every time.
            ctrl = new GFFMemCtrl(this);
        }

        public override System.Type GetBaseType()
        {
            return typeof(GFFMem);
        }

        public IControl Control
        {
            get { return ctrl; }
        }

        public string[] Category
        {
            get
            {
                // Builds a new array on each call, so a caller that changes it does not affect
                // later reads.
                string[] catan = new string[1];
                catan[0] = "Basic";
                return catan;
            }
        }

        public SettingTable GetSettings()
        {
            SettingTable ret = new SettingTable();

            // Shows only Inputs[0]; the callback replaces the whole Inputs array with one element,
            // so entering 3 gives Inputs = {3} and drops any other entries.
            ret["Layout", "Inputs"] =
                new SettingInt(Inputs[0], "Number of inputs.", delegate(string n, Setting<int> s)
                        {
                            Inputs = new int[] { s.Value };
                        } // Only the first input is enabled.
                    );



            // Built without a change callback, so this entry has no handler here to write edits
            // back to Outputs.
            ret["Layout", "Outputs"] =
                new SettingInt(Outputs[0], "Equals Inputs x Taps.");

            ret["Layout", "Taps"] =
                new SettingInt(Taps, "Number of taps.", delegate(string n, Setting<int> s)
                        {
                            Taps = s.Value;
                        }
                    );

            ret["Settings", "Safeguard µ"] =
                new SettingBool(SafeGuard, "Force 0 < µ < 2 for stability",
                       delegate(bool a)
                       {
                           SafeGuard = a;
                       }
                   );

            // The displayed value is only DataMatrix.Data[0], while the callback passes the edited
            // value to DataMatrix.Fill for the whole matrix.
            ret["Settings", "µ"] =
                new SettingDouble(DataMatrix.Data[0], "µ*taps[i -1] + (1-µ)*taps[i]", delegate(string n, Setting<double> s)
                         {
                             DataMatrix.Fill(s.Value);
                         }
                );

            return ret;
        }
        #region DescribedItem Members

        public string Description
        {
            get { return "The Gamma Memory is a short-term memory\nelement for use in time-dynamic systems."; }
        }

        #endregion
        #region Optimizable Members

        public OptimizationTable OptTable
        {
            get
            {
                // Builds a new GammaLOptim on each read; the setter ignores any assigned table.
                return new GammaLOptim(this);
            }
            set
            {
            }
        }
        #endregion
    }


    public class GammaLOptim : OptimizationTable
    {
        public GammaLOptim(GFFMemGui target)
        {
            this.target = target;
        }

        GFFMemGui target;

        #region Source of information

        public OptimizationSetting[] OptSettings
        {
            get
            {
                List<OptimizationSetting> rets = new List<OptimizationSetting>();
                // Taps
                rets.Add(new OptSetting<int>(
                        "Taps", target.Taps, new int[] { 1, 20 }, false, target));

                return rets.ToArray();
            }
            set
            {
                // Settings are matched by Name; only "Taps" is applied, with a cast to
                // OptSetting<int>, and any other name is skipped.
                foreach (OptimizationSetting os in value)
                {
                    string n = os.Name;
                    switch (n)
                    {
                        case "Taps":
                            target.Taps = ((OptSetting<int>)os).Value;
                            break;
                    }
                }
            }
        }
        #endregion
        #region Near zero children
        public Optimizable[] OptChildren
        {
            get
            {
                // Returns an empty array, so there are no nested items to optimize.
                return new Optimizable[0];
            }
            set
            {
            }
        }
        #endregion

    }
}
