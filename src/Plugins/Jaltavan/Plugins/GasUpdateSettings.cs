/*
 * Builds a table of editable settings for a GasUpdateGui, grouped under "Learning" and "Sampling",
 * where each entry holds the target's current value, a label, and a handler that writes edits back
 * to the target. The table is rebuilt on every GetSettings call, so it reflects the target's state
 * at that moment.
 */
namespace Jaltavan.Plugins {
    using Jaltavan.Settings;
    using Jaltavan.Core;
    using Jaltavan.Settings.Common;

    public class GasUpdateSettings : SettingProvider {
        GasUpdateGui target;
        /// <summary>
        /// Holds the most recently built table; each GetSettings call replaces it.
        /// </summary>
        SettingTable settings;
        public GasUpdateSettings(GasUpdateGui target)
        {
            this.target = target;
        }
        /// <summary>
        /// Provides a table of named individual settings.
        /// </summary>
        public SettingTable GetSettings() {
            //Build the seting table
            settings = new SettingTable();

            // Learning settings
            settings["Learning", "LearningOn"] = new SettingBool(
                target.LearningOn,
                "Learning Enabled",
                new SingleEventHandler<bool>(
                    delegate(bool a) {
                        // Handlers write straight to the target, so an edit takes effect without
                        // rebuilding the table.
                        target.LearningOn = a;
                    })
                ); // End SettingsBool

            settings["Learning", "Step"] = new SettingDouble(
                target.Step,
                "Step Size",
                new SingleEventHandler<double>(
                    delegate(double a) {
                        target.Step = a;
                    })
                ); // End SettingDouble

            // Sampling settings
            settings["Sampling", "Subsample"] = new SettingBool(
                target.Subsample,
                "Subsample for training",   
                new SingleEventHandler<bool>(
                    delegate(bool b) {
                        target.Subsample = b;
                    })
                ); // End SettingBool

            // Only render the samples setting if sampling is enabled
            if (target.Subsample) {
                // Toggling Subsample through its handler does not add or remove this entry; that
                // only changes on the next GetSettings call.
                settings["Sampling", "Samples"] = new SettingInt(
                    target.Samples,
                    "Number of subsamples.",
                    new SingleEventHandler<int>(
                        delegate(int s) {
                            target.Samples = s;
                        })
                    ); // End SettingInt
            }

            return settings;
        }
    }
}
