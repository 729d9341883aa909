/*
 * Wraps Constant so its Amplitude can be edited as a double setting, and GetBaseType reports
 * Constant rather than this subclass.
 */
using System;
using Jaltavan.Core;
using Jaltavan.Functions;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Plugins.Functions {
	public class ConstantGUI : Constant,GFunction,SettingProvider {
		private SettingTable settings;
		
		public ConstantGUI() {
			
		}
		public override Type GetBaseType() {
			return typeof(Constant);
		}

		public SettingTable GetSettings() {
			settings = new SettingTable();
			// The current Amplitude is copied in as the initial value, and edits come back through
			// the delegate.
			settings["Function Settings", "Amplitude"] = new SettingDouble(Amplitude, "Amplitude", delegate(double a) { Amplitude = a; });
                       
			return settings;
		}
	}
}
