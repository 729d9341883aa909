using System ;
using Jaltavan.Core ;
using Jaltavan.GLib.Gui ;
using SString = System.String ;

namespace Jaltavan.Plugins {
	// Named ScriptFilterSettings: a class named Settings here would hide the namespace
	// Jaltavan.Settings from every plug-in under Jaltavan.Plugins.
	public class ScriptFilterSettings : SettingsFormatted {
		ScriptFilter target ;
		public ScriptFilterSettings(ScriptFilter target) {
			this.target = target ;
		}
		public SettingsTable GetSettings() {
			SettingsTable a = new SettingsTable() ;
			// Same editor entry for the formatted settings system.
			a["Code"] = new FusingPropertySetting(false, "Code Editor", "Edit", Launch, true) ;
			return a ;
		}
		/// <summary>
		/// Event handler signature so it can be passed as a callback; sender and args are ignored.
		/// </summary>
		void Launch(object sender, EventArgs a) {
			target.ShowCodeWindow() ;
		}
	}
}
