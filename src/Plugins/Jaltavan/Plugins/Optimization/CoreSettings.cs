/*
 * Exposes an OptimaCore's exemplar count and its epochs per exemplar as two integer settings in
 * the "Core" group of a settings table.
 */
using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Optimization {
    public class CoreSettings<T> : SettingProvider {
        OptimaCore<T> target;
        SettingTable settings;

        public CoreSettings(OptimaCore<T> target) {
            this.target = target;
        }

        #region SettingProvider Members

        public SettingTable GetSettings() {
            settings = new SettingTable();

            // Each setting shows the current value and writes edits straight back to the core
            // through its handler; a new table is built on every call.
            settings["Core", "Exemplars"] = new SettingInt(target.Exemplars, "Number of exemplars to train.", new SingleEventHandler<int>(delegate(int a) { target.Exemplars = a; }));
            settings["Core", "Epochs"] = new SettingInt(target.EpochsPerExemplar, "Number of epochs per exemplar.", new SingleEventHandler<int>(delegate(int a) { target.EpochsPerExemplar = a; }));
            return settings;
        }

        #endregion
    }
}
