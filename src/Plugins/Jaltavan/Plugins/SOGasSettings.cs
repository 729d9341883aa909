/*
 * Builds the settings table for an SOGasGUI. Each entry's callback writes the edited value back to
 * the target. The Layout entries depend on OutputMode at the time the table is built. Matrix_SOM
 * gives a separate Outputs count. Any other mode ties Outputs to Inputs and adds a Clusters entry
 * that resizes DataMatrix. The Metric and Mode entries are always present.
 */
using System;

using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Learning;
using Jaltavan.Core;

namespace Jaltavan.Plugins
{
    public class SOGasSettings : SettingProvider
    {
        SOGasGUI target;

        public SOGasSettings(SOGasGUI target)
        {
            this.target = target;
        }

        /// <summary>
        /// Overwritten on each GetSettings call, so it holds only the most recent table.
        /// </summary>
        SettingTable settings = null;

        public SettingTable GetSettings()
        {
            settings = new SettingTable();

            settings["Layout", "Inputs"] =
               new SettingInt(target.Inputs[0],
                   "Number of inputs.",
                   delegate(String name, Setting<int> s)
                   {
                       // Replaces the whole Inputs array with a single-element array holding the
                       // new count.
                       target.Inputs = new int[] { s.Value };
                   }
           );

            if (target.OutputMode == SOMOutputMode.Matrix_SOM)
                settings["Layout", "Outputs"] =
                   new SettingInt(target.Outputs[0],
                       "Number of outputs (cluster centers).",
                       delegate(String name, Setting<int> s)
                       {
                           target.Outputs = new int[] { s.Value };
                       }
           );
            else
            {
                settings["Layout", "Outputs"] =
                   new SettingInt(target.Outputs[0],
                       "Number of outputs (equals number of inputs).",
            delegate(String name, Setting<int> s)
            {
                // Outside Matrix_SOM, outputs equal inputs, so editing Outputs changes Inputs.
                target.Inputs = new int[] { s.Value };
            }
);

                settings["Competitve", "Clusters"] =
                   new SettingInt(target.DataMatrix.Columns,
                       "Number of clusters.",
                       delegate(String name, Setting<int> s)
                       {
                           // Keeps the row count and sets the column count to the new value: with
                           // 4 rows and a value of 6, the result is a new 4x6 matrix. Randomize
                           // then fills it, so the previous cluster centres are discarded.
                           target.DataMatrix = new Jaltavan.Maths.Matrix(target.DataMatrix.Rows, s.Value);
                           target.DataMatrix.Randomize();
                       }
               );
            }

            // Offers every metric in the library and assigns the selected instance to the target.
            settings["Competitve", "Metric"] =
                new SettingTypeLib<ErrorMetric>(target.Metric,
                    SysLib.ErrorMetricLib.ToArray(),
                    "Distance metric for clusters",
                    SysLib.ErrorMetricLib,
                    delegate(ErrorMetric e)
                    {
                        target.Metric = e;
                    }
            );

            settings["Competitve", "Mode"] =
                new SettingEnum<SOMOutputMode>(target.OutputMode,
                    "Output mode",
                    delegate(String name, Setting<SOMOutputMode> s)
                    {
                        target.OutputMode = s.Value;
                    }
            );

            return settings;
        }
    }
}
