/*
 * Wraps Tanh so Amplitude, Bias, Slope and Offset become editable double settings, and GetBaseType
 * reports Tanh instead of this subclass.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Functions {
	public class TanhGUI : Tanh,GFunction,SettingProvider {
		private SettingTable settings;
		
		public TanhGUI() {
			
		}
		public override Type GetBaseType() {
			return typeof(Tanh);
		}

		public SettingTable GetSettings() {
			// The table is recreated and the field overwritten on each call, so earlier tables
			// remain only with the callers that received them.
			settings = new SettingTable();
			settings["Function Settings", "Amplitude"] = new SettingDouble(Amplitude, "Amplitude", delegate(double a) { Amplitude = a; });
			settings["Function Settings", "Bias"] = new SettingDouble(Bias, "Bias", delegate(double a) { Bias = a; });
			settings["Function Settings", "Slope"] = new SettingDouble(Slope, "Slope", delegate(double a) { Slope = a; });
			settings["Function Settings", "Offset"] = new SettingDouble(Offset, "Offset", delegate(double a) { Offset = a; });
                       
			return settings;
		}
	}
}
