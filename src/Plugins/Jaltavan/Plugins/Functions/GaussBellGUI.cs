/*
 * Wraps GaussBell so Amplitude, Mean and Variance become double settings, and GetBaseType returns
 * GaussBell rather than this subclass.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Functions {
	public class GaussBellGUI : GaussBell,GFunction,SettingProvider {
		private SettingTable settings;
		
		public GaussBellGUI() {
			
		}
		public override Type GetBaseType() {
			return typeof(GaussBell);
		}

		public SettingTable GetSettings() {
			settings = new SettingTable();
			// Each entry pairs a copy of the property's current value with a delegate that writes
			// edits straight back to this instance.
			settings["Function Settings", "Amplitude"] = new SettingDouble(Amplitude, "Amplitude", delegate(double a) { Amplitude = a; });
			settings["Function Settings", "Mean"] = new SettingDouble(Mean, "Mean", delegate(double a) { Mean = a; });
			settings["Function Settings", "Variance"] = new SettingDouble(Variance, "Variance", delegate(double a) { Variance = a; });
                         
			return settings;
		}
	}
}
