/*
 * Wraps Exponential so its four parameters can be edited through a settings table, and GetBaseType
 * reports the wrapped type rather than this subclass.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Functions {
	public class ExponentialGUI : Exponential,GFunction,SettingProvider {
		private SettingTable settings;
		
		public ExponentialGUI() {
			
		}
		public override Type GetBaseType() {
			return typeof(Exponential);
		}

		public SettingTable GetSettings() {
			// A new table is built and stored on every call, so each call picks up the property
			// values at that moment and replaces the previous table.
			settings = new SettingTable();
			settings["Function Settings", "Amplitude"] = new SettingDouble(Amplitude, "Amplitude", delegate(double a) { Amplitude = a; });
			settings["Function Settings", "Bias"] = new SettingDouble(Bias, "Bias", delegate(double a) { Bias = a; });
			settings["Function Settings", "Offset"] = new SettingDouble(Offset, "Offset", delegate(double a) { Offset = a; });
			settings["Function Settings", "Slope"] = new SettingDouble(Slope, "Slope", delegate(double a) { Slope = a; });
                         
			return settings;
		}
	}
}
