namespace Jaltavan.Plugins {
    using System;

    using Jaltavan.Learning;
    using Jaltavan.Settings;
    using Jaltavan.Core;
    using Jaltavan.Settings.Common;

    /// <summary>
    /// A GAS extension to te generic UpdateRule.
    /// </summary>
    public class GasUpdateGui : GasUpdateRule, GUpdateRule, SettingProvider {
        /// <summary>
        /// Built in the constructor so every GetSettings call goes through one helper that holds
        /// this object as its target.
        /// </summary>
        GasUpdateSettings settings;
        public GasUpdateGui () {
            settings = new GasUpdateSettings(this);
        }
        /// <summary>
        /// Get the base type, to support upcasting.
        /// </summary>
        /// <returns>The base type.</returns>
        public override Type GetBaseType () {
            // Lets the host treat this panel-enabled rule as the plain GasUpdateRule it extends.
            return typeof(GasUpdateRule);
        }
        /// <summary>
        /// Provides a table of named individual settings.
        /// </summary>
        public SettingTable GetSettings (){
            // Returns a freshly built table on each call, so the values shown reflect the rule's
            // current state.
            return settings.GetSettings ();
        }
    }
}
