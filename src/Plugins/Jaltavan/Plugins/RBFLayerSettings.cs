/*
 * Builds the editable settings table for an RBF layer: one integer each for inputs and outputs,
 * plus a choice of distance metric from the metric library. Each entry starts from the layer's
 * current value and holds a callback that writes an edited value straight back to the layer.
 */
using Jaltavan.Core;
using static Jaltavan.Core.SysLib;
using Jaltavan.Learning;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.GLib;


namespace Jaltavan.Plugins
{
    public class RBFLayerSettings : SettingProvider
    {
        // --------------------------------------------------------
        //                        FIELDS
        //
        // --------------------------------------------------------
        private RBFLayerGUI target;
        private SettingTable settings;


        // --------------------------------------------------------
        //                     CONSTRUCTOR
        //
        // --------------------------------------------------------
        #region Constructor
        public RBFLayerSettings(RBFLayerGUI target) {
            this.target = target;
        }
        #endregion



        // --------------------------------------------------------
        //                  SETTINGPROVIDER IMPL.
        //
        // --------------------------------------------------------
        public SettingTable GetSettings() {
            // A fresh table on each call makes its starting values reflect the layer as it is now.
            settings = new SettingTable();


            #region Layout Category

            settings["Layout", "Inputs"] = new SettingInt(
                target.Inputs[0],
                "Number of inputs.",
                delegate(string n, Setting<int> s) {
					// Replaces the whole array with a single entry, so only the first input size
					// can be edited here.
					target.Inputs = new int[]{s.Value };
				}
            );

            settings["Layout", "Outputs"] = new SettingInt(
                target.Outputs[0], "Number of outputs (cluster centers).",
                delegate(string n, Setting<int> s) {
					// Outputs count the cluster centers, which the control draws as lines ending
					// on the right edge.
					target.Outputs = new int[] { s.Value};
				}
			);

			#endregion


			#region Learning Category
			
			// The choices are the metrics the library holds when the table is built, starting at
			// the layer's current metric.
			settings["Competitve", "Metric"] = new SettingTypeLib<ErrorMetric>(
				target.Metric,
				SysLib.ErrorMetricLib.ToArray(),
				"Distance metric for clusters",
				SysLib.ErrorMetricLib,
				delegate(ErrorMetric e) { target.Metric = e; }
				);
			
			#endregion

            return settings;
        }

	}
}
