/*
 * Builds an editable setting table for the Wdk rule; edits to c and µ are written back to the
 * inherited C and Fraction properties through the delegates.
 */
using Jaltavan.Core;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins
{
    public class WdkGui : Wdk, Jaltavan.Learning.GUpdateRule, SettingProvider
    {
        /// <summary>
        /// Reports Wdk, not this subclass, as the base type.
        /// </summary>
        public override System.Type GetBaseType() { return typeof(Wdk); }

        public SettingTable GetSettings()
        {
            SettingTable settings = new SettingTable();
            // Passes no update delegate, unlike the two parameter entries below.
            settings["General", "Name"] = new SettingString(Name, "");
            settings["Parameters", "c"] = new SettingDouble(C, 
                "Refference weight c. A penalty is given each weight by: µ * w²/(w² + c²).", 
                delegate(double d) { C = d; });
            // The "µ" key is stored in Fraction.
            settings["Parameters", "µ"] = new SettingDouble(Fraction, 
                "weight decay. A penalty is given each weight by: µ * w²/(w² + c²).",
                delegate(double d) { Fraction = d; });


            return settings;
        }
    }
}
