/*
 * Feeds a WinForms property grid with the LMUpdateGUI's name, learning switch, Lambda and
 * Correction, and pushes edits back to it. GetSettings rebuilds the table from current values on
 * each call and wires every entry to Update. Update matches the changed item's label and writes
 * the converted value onto the target. The learning flag travels through the private OnOff enum,
 * so the grid offers Off and On rather than a bool.
 */
using System;
using System.Windows.Forms;

using Jaltavan.Core;
using Jaltavan.GLib.Gui;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.Learning
{
    public class LMUpdateSettings : SettingsFormatted
    {
        enum OnOff { Off = 0, On = 1 };
        private LMUpdateGUI target;
        /// <summary>
        /// Replaced on every GetSettings call; only the latest table is held.
        /// </summary>
        private SettingsTable settings;

        public LMUpdateSettings(LMUpdateGUI target)
        {
            this.target = target;
        }

        #region SettingsFormatted Members

        public SettingsTable GetSettings()
        {
            settings = new SettingsTable();
            EventHandler updater = new EventHandler(Update);
            // The Type entry has no matching case in Update, so editing it changes nothing on the
            // target.
            settings["Type"] = new FusingPropertySetting(
                target.Name, "Learning System", "Learning", updater, false);
            settings["Learning"] = new FusingPropertySetting(
                (target.LearningOn) ? OnOff.On : OnOff.Off, "Toggle learning.", "Learning", updater, true);
            settings["Lambda"] = new FusingPropertySetting(
                target.Lambda, "Crossover factor between Hessian linearization and gradient descent.", "Learning", updater, true);
            settings["Correction"] = new FusingPropertySetting(
                target.Correction, "Correction factor for lambda.", "Learning", updater, true);

            return settings;
        }

        public void Update(Object sender, EventArgs args)
        {
            // args must be a PropertyValueChangedEventArgs or the cast throws
            // InvalidCastException; labels other than the three below are ignored.
            switch (((PropertyValueChangedEventArgs)(Object)args).ChangedItem.Label)
            {
                case "Lambda":
                    // The grid value is unboxed as double, so anything other than a boxed double
                    // throws InvalidCastException.
                    target.Lambda = (double)((PropertyValueChangedEventArgs)(Object)args).ChangedItem.Value;
                    break;
                case "Learning":
                    // Choosing On sets LearningOn to true and Off sets it to false.
                    target.LearningOn = (OnOff)((PropertyValueChangedEventArgs)(Object)args).ChangedItem.Value == OnOff.On;
                    break;
                case "Correction":
                    target.Correction = (double)((PropertyValueChangedEventArgs)(Object)args).ChangedItem.Value;
                    break;
            }
        }

        #endregion
    }
}
