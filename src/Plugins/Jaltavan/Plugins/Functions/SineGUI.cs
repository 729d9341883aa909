/*
 * Wraps Sine so its six parameters, including AngularVelocity, Frequency and Period, can be edited
 * as double settings, and GetBaseType reports Sine.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Functions {
	public class SineGUI : Sine,GFunction,SettingProvider {
		private SettingTable settings;
		
		public SineGUI() {
			
		}
		public override Type GetBaseType() {
			return typeof(Sine);
		}

		public SettingTable GetSettings() {
			settings = new SettingTable();
			// Each initial value is passed as a double when this method runs. A setting built here
			// therefore does not show later changes made through another entry's delegate until
			// GetSettings is called again.
			settings["Function Settings", "Amplitude"] = new SettingDouble(Amplitude, "Amplitude", delegate(double a) { Amplitude = a; });
			settings["Function Settings", "AngularVelocity"] = new SettingDouble(AngularVelocity, "AngularVelocity",delegate(double a) { AngularVelocity = a; });
			settings["Function Settings", "Frequency"] = new SettingDouble(Frequency, "Frequency", delegate(double a) { Frequency = a; });
			settings["Function Settings", "Phase"] = new SettingDouble(Phase, "Phase", delegate(double a) { Phase = a; });
			settings["Function Settings", "Offset"] = new SettingDouble(Offset, "Offset", delegate(double a) { Offset = a; });
			settings["Function Settings", "Period"] = new SettingDouble(Period, "Period", delegate(double a) { Period = a; });
			return settings;
		}
	}
}
