/*
 * Wraps Linear so its Offset and Slope can be edited as double settings grouped under one heading.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Functions {
	public class LinearGUI : Linear,GFunction,SettingProvider {
		private SettingTable settings;
		
		public LinearGUI() {
			
		}
		/// <summary>
		/// Returns the wrapped type, not LinearGUI, so callers see the plain function type.
		/// </summary>
		public override Type GetBaseType() {
			return typeof(Linear);
		}

		public SettingTable GetSettings() {
			settings = new SettingTable();
			settings["Function Settings", "Offset"] = new SettingDouble(Offset, "Offset", delegate(double a) { Offset = a; });
			settings["Function Settings", "Slope"] = new SettingDouble(Slope, "Slope", delegate(double a) { Slope = a; });
                       
			return settings;
		}
	}
}
