/*
 * Adapts the LMUpdate learning rule for the plugin layer by exposing its state to two settings
 * mechanisms and to an optimizer. The constructor builds an LMUpdateSettings bound to this
 * instance, and SettingsObject returns it. GetSettings builds its own separate SettingTable, and
 * OptTable hands out a fresh LMUpdateOptim on every read.
 */
using System;

using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Learning;

namespace Jaltavan.Plugins.Learning
{
    public class LMUpdateGUI : LMUpdate, GUpdateRule, Optimizable, SettingProvider
    {
        protected LMUpdateSettings settings;
        protected LMUpdateOptim optim;

        public LMUpdateGUI()
        {
            settings = new LMUpdateSettings(this);
        }
        #region NamedItem gui Members

        public Jaltavan.Core.SettingsFormatted SettingsObject
        {
            get { return settings; }
        }

        public override Type GetBaseType()
        {
            return typeof(LMUpdate);
        }

        public OptimizationTable OptTable
        {
            get
            {
                // Each read returns a new wrapper over this instance, so values the optimizer
                // assigns through it land directly on Lambda and Correction here.
                return new LMUpdateOptim(this);
            }
            set
            {
            }
        }

        #endregion

        #region SettingProvider Members

        public SettingTable GetSettings()
        {
            // This local shadows the settings field, so the table returned here is independent of
            // the LMUpdateSettings object.
            SettingTable settings = new SettingTable();
            settings["Learning", "LearningOn"] = new SettingBool(LearningOn, "Learning Enabled", new SingleEventHandler<bool>((bool a) => LearningOn = a));
            // Built with no change handler; it is false whenever host is null, otherwise it
            // reflects CanAccelerate on host cast to Atom, and that cast throws
            // InvalidCastException if host is not an Atom.
            settings["Learning", "Accelerated"] = new SettingBool((host != null) && LMUpdateGUI.CanAccelerate((Atom)host), "Som propagators can facilitate som calculations");
            return settings;
        }

        #endregion
    }
}
