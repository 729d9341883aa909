using System;

using Jaltavan.GLib.Gui;

namespace Jaltavan.Core {
	public class GenericPodSettings<T> : SettingsFormatted where T: NamedItem {
		private T dad;
		private SettingsTable settings;
		
		public GenericPodSettings(T dad) {
			this.dad = dad;
		}
		
		/// <summary>
		/// Returns settings to be displayed by a property browser control.
		/// </summary>
		SettingsTable SettingsFormatted.GetSettings() {
			// A new table is built on every call and replaces the one stored earlier.
			settings = new SettingsTable();
			
			// The only entry, "Atom", shows the owner's Name in the "General" category.
			settings["Atom"] = new FusingPropertySetting(dad.Name, "Type of component", "General",
														 null, false);
			
			return settings;
		}
		
		
	}
	
}
