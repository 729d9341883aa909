/*
 * Builds the SOM's editable setting table from the SOMGui it was given, grouping layout,
 * competition, neighbourhood and display options. Each entry captures the current value, and most
 * carry a delegate that writes an edited value back to the target. GetSettings rebuilds the whole
 * table on every call, replacing the stored one.
 */
using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Learning;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins
{
    public class SOMSettings : SettingProvider
    {
        private SOMGui target;
        private SettingTable settings;

        public SOMSettings(SOMGui target)
        {
            this.target = target;
        }
        public SettingTable GetSettings()
        {
            settings = new SettingTable();

            #region SOMGui Settings

                // Edited input counts replace the whole Inputs array with a single-element one.
                settings["Layout", "Inputs"] = new SettingInt(target.Inputs[0], "Number of inputs.",
                        delegate(string n, Setting<int> s) { target.Inputs = new int[] { s.Value }; });
                // No write-back delegate is given here, so this code does not pass edits to this
                // entry on to the target.
                settings["Layout", "Outputs"] = new SettingInt(target.Outputs[0], "Number of outputs.");

                settings["Layout", "Map Width"] = new SettingInt(target.Width, "SOM Map Width.", 
                    delegate(string n, Setting<int> s) { target.Width = s.Value; });
                settings["Layout", "Map Height"] = new SettingInt(target.Height, "SOM Map Height.", 
                    delegate(string n, Setting<int> s) { target.Height = s.Value; });

                settings["Competitve", "Mode"] = new SettingEnum<SOMOutputMode>(target.OutputMode, "Output mode", 
                    delegate(string n, Setting<SOMOutputMode> s) { target.OutputMode = s.Value; });
                
                settings["Competitve", "Metric"] = new SettingTypeLib<ErrorMetric>(target.Metric, SysLib.ErrorMetricLib.ToArray(), "Distance metric for clusters", SysLib.ErrorMetricLib, 
                    delegate(ErrorMetric e) { target.Metric = e; });

                settings["Neighbourhood", "Function"] = new SettingTypeLib<NeighborhoodFunction>(target.NeighborFunction, SysLib.NFLib.ToArray(), "Neighbourhood function", SysLib.NFLib,
                    delegate(NeighborhoodFunction n) { target.NeighborFunction = n; });
                // The delegate looks up target.NeighborFunction when it runs, so once the function
                // entry swaps in another function, the size goes to the new one. The initial value
                // still comes from the function present at build time.
                settings["Neighbourhood", "Size"] = new SettingDouble(target.NeighborFunction.NeighborhoodSize, "Neighbourhood maxium distance", delegate (double d) { target.NeighborFunction.NeighborhoodSize = d; });

                settings["Visuals", "Umatrix"] = new SettingBool(target.ShowUmatrix, "Show UMatrix (slower)", delegate(bool su) { target.ShowUmatrix = su; });
            #endregion

            return settings;
        }
    }
}
