/*
 * Exposes QuickProp parameters as a SettingTable whose entries write edited values straight back
 * through lambdas. The table reflects the state at the moment it is built. The c and Decay entries
 * appear only while DecayActive is true, so turning decay on shows them only after GetSettings is
 * called again.
 */
using System;

using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Learning;

namespace Jaltavan.Plugins
{
    public class QuickPropGui : QuickProp, GUpdateRule, SettingProvider
    {
        public override Type GetBaseType()
        {
            return typeof(QuickProp);
        }

        public SettingTable GetSettings()
        {
            SettingTable settings = new SettingTable();

            // Name is listed with no change handler and an empty description.
            settings["General", "Name"] = new SettingString(Name, "");
            settings["General", "Learning on"] = new SettingBool(LearningOn, "Enable learning.", new SingleEventHandler<bool>((bool d) => LearningOn = d));
            settings["General", "Decay on"] = new SettingBool(DecayActive, "Enable weight decay.", new SingleEventHandler<bool>((bool d) => DecayActive = d));
            if (DecayActive)
            {
                // In the quoted penalty, a weight w equal to c yields decay/2, so decay 0.01 gives
                // 0.005, and w far larger than c approaches the full decay.
                settings["Parameters", "c"] = new SettingDouble(C, "Reference weight c. A penalty is given each weight by: decay * w²/(w² + c²).", new SingleEventHandler<double>((double d) => C = d));
                settings["Parameters", "Decay"] = new SettingDouble(Decay, "Weight decay. A penalty is given each weight by: decay * w²/(w² + c²).", new SingleEventHandler<double>((double d) => Decay = d));
            }

            // Step and Limit are listed whether or not decay is active.
            settings["Parameters", "Step"] = new SettingDouble(Step, "Parameter that determines how much to change the weights each iteration.", new SingleEventHandler<double>((double d) => Step = d));
            settings["Parameters", "Limit"] = new SettingDouble(Limit, "Restrains update magnitude. |update| < limit .", new SingleEventHandler<double>((double d) => Limit = d));

            return settings;
        }
    }
}
