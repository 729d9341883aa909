/*
 * Wraps Logistic so its five parameters appear as double settings in one group. GetSettings
 * rebuilds the table from the current property values on each call, and GetBaseType reports
 * Logistic.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Functions {
	public class LogisticGUI : Logistic,GFunction,SettingProvider {
		private SettingTable settings;
		
		public LogisticGUI() {
			
		}
		public override Type GetBaseType() {
			return typeof(Logistic);
		}

		public SettingTable GetSettings() {
			settings = new SettingTable();
			// Keys are group and name pairs. All five entries share the "Function Settings" group,
			// so only the second key tells them apart.
			settings["Function Settings", "Amplitude"] = new SettingDouble(Amplitude, "Amplitude", delegate(double a) { Amplitude = a; });
			settings["Function Settings", "Compression"] = new SettingDouble(Compression, "Compression", delegate(double a) { Compression = a; });
			settings["Function Settings", "Convexion"] = new SettingDouble(Convexion, "Convexion", delegate(double a) { Convexion = a; });
			settings["Function Settings", "Slope"] = new SettingDouble(Slope, "Slope", delegate(double a) { Slope = a; });
			settings["Function Settings", "Offset"] = new SettingDouble(Offset, "Offset", delegate(double a) { Offset = a; });
                         
			return settings;
		}
	}
}
