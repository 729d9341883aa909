/*
 * Builds the SettingTable for a StepUpdateGUI, where each entry carries a lambda that writes edits
 * straight onto the target. The table is rebuilt from current values on every call and kept in the
 * settings field.
 */
using System.Windows.Forms;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Core;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{
    public class StepUpdateSettings : SettingProvider
    {
        private StepUpdateGUI target;
        private SettingTable settings;

        public StepUpdateSettings(StepUpdateGUI target)
        {
            this.target = target;
        }
        #region SettingProvider Members

        public SettingTable GetSettings()
        {
            settings = new SettingTable();

            settings["Learning", "LearningOn"] = new SettingBool(target.LearningOn, "Learning Enabled", new SingleEventHandler<bool>((bool a) => target.LearningOn = a));
            settings["Learning", "Step"] = new SettingDouble(target.Step, "Step Size", new SingleEventHandler<double>((double a) => target.Step = a));

            settings["Learning", "Use Momentum"] = new SettingBool(target.UseMomentum, "Use momentum term in batch. Increases training speed.", new SingleEventHandler<bool>((bool a) => target.UseMomentum = a));

            // Momentum is listed only while UseMomentum is true, so toggling Use Momentum shows or
            // hides it only once the table is rebuilt.
            if (target.UseMomentum)
                settings["Learning", "Momentum"] = new SettingDouble(target.Momentum, "Momentum size.", new SingleEventHandler<double>((double a) => target.Momentum = a));

            return settings;
        }

        #endregion
    }
}
