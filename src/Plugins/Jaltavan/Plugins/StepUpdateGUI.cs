/*
 * Adapts StepUpdate for the plugin layer. Settings come from a StepUpdateSettings built in the
 * constructor with a back-reference to this instance, and OptTable gives the optimizer a fresh
 * StepUpdateOptim over the same instance on each read.
 */
using System;

using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{
    public class StepUpdateGUI : StepUpdate, GUpdateRule, Optimizable, SettingProvider
    {
        protected StepUpdateSettings settings;
        protected StepUpdateOptim optim;

        public StepUpdateGUI()
        {
            settings = new StepUpdateSettings(this);
        }
        #region NamedItem gui Members

        public override Type GetBaseType()
        {
            return typeof(StepUpdate);
        }

        public OptimizationTable OptTable
        {
            get
            {
                return new StepUpdateOptim(this);
            }
            set
            {
            }
        }

        #endregion

        #region SettingProvider Members

        public SettingTable GetSettings()
        {
            // Delegating means the table is rebuilt from the current values on every call.
            return settings.GetSettings();
        }

        #endregion
    }
}
