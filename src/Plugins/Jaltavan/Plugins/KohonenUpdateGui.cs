/*
 * Exposes a Kohonen update rule's learning and sampling options as an editable setting table,
 * where each entry holds the current value and a delegate that writes edits back to the rule.
 */
using System;

using Jaltavan.Learning;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins
{
    public class KohonenUpdateGui : KohonenUpdateRule, GUpdateRule, SettingProvider
    {
        SettingTable settings;

        public KohonenUpdateGui() : base() { }
        /// <summary>
        /// Reports the plain update rule type rather than this settings-aware subclass.
        /// </summary>
        public override Type GetBaseType()
        {
            return typeof(KohonenUpdateRule);
        }

        public SettingTable GetSettings()
        {            
            settings = new SettingTable();

            settings["Learning", "LearningOn"] = new SettingBool(LearningOn, "Learning enabled", delegate (bool b) { LearningOn = b; });
            settings["Learning", "Step"] = new SettingDouble(Step, "Step Size", delegate (double d) { Step = d; });
            settings["Sampling", "Subsample"] = new SettingBool(Subsample, "Subsample for training", delegate (bool b) { Subsample = b; });

            // The sample count entry is added only if Subsample is true when the table is built,
            // so after subsampling is turned on it appears only once GetSettings is called again.
            if (Subsample)
            {
                settings["Sampling", "Samples"] = new SettingInt(Samples, "Number of subsamples.", delegate(int s) { Samples = s; });
            }

            return settings;
        }
    }
}
