/*
 * Wraps UniformRandom so only its Amplitude is offered as a double setting, and GetBaseType
 * reports UniformRandom.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Functions {
	public class UniformRandomGUI : UniformRandom,GFunction,SettingProvider {
		private SettingTable settings;
		
		public UniformRandomGUI() {
			
		}
		public override Type GetBaseType() {
			return typeof(UniformRandom);
		}

		public SettingTable GetSettings() {
			settings = new SettingTable();
			// The delegate writes an edited value back to this instance's Amplitude property.
			settings["Function Settings", "Amplitude"] = new SettingDouble(Amplitude, "Amplitude", delegate(double a) { Amplitude = a; });
                       
			return settings;
		}
	}
}
