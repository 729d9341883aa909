/*
 * Gives a ScriptFilter a settings table holding one button that opens the filter's code window.
 */
using System ;
using Jaltavan.GLib ;
using Jaltavan.Settings ;
using Jaltavan.Settings.Common ;
using Jaltavan.Core ;
using SString = System.String ;


namespace Jaltavan.Plugins {
	public class ScriptSettings : SettingProvider {
		ScriptFilter target ;
		public ScriptSettings(ScriptFilter target) {
			this.target = target ;
		}
		public SettingTable GetSettings() {
			SettingTable a = new SettingTable() ;
			// The delegate runs on each click and calls ShowCodeWindow on the filter passed to the
			// constructor.
			a["Edit", "Code"] = new SettingButton("Edit", "Code editor", delegate{target.ShowCodeWindow() ;}) ;
			return a ;
		}
	}
}
