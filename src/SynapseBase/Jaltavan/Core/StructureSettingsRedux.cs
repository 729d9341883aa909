/*
 * Builds the settings table for a Structure: a text entry for its name and a picker for its
 * control system, both writing changes straight back to the target. When the current control
 * system supplies its own settings, they are appended after scaling.
 */
using System.Windows.Forms;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using Jaltavan.Settings.Controls;
using Jaltavan.Learning;
using Jaltavan.Core;

#region Settings

namespace Jaltavan.Core {
	public class StructureSettingsRedux : SettingProvider {
		private Structure target;
		public StructureSettingsRedux(Structure target) {
			this.target=target;
		}
		
		public SettingTable GetSettings() {

			SettingTable table=new SettingTable();
			#region General
			table["General","Name"]=
				new SettingString(
				target.Name,
				"Name of work area",
				delegate(string s, Setting<string> ws) {
					target.Name=ws.Value;
				}
				);
			#endregion
			#region Learning
			
			// The same library is both the list of choices and the source that names each type and
			// creates a new instance when the user picks one.
			table["Control System","Control System"]=
				new SettingTypeLib<GControlSystem>(
				target.ControlSystem,
				GSysLib.GControlSystemLib,
				"The control system directs and manages the data flow in the system.",
				GSysLib.GControlSystemLib,
				delegate (GControlSystem gcs) {
					target.ControlSystem=gcs;
				});

			// Checked against the control system held now, so nested settings appear only when it
			// is itself a SettingProvider.
			if (target.ControlSystem is SettingProvider) {
				SettingTable ctl=((SettingProvider)target.ControlSystem).GetSettings();
				ctl.ScaleTable(5, 10);
				table+=ctl;
			}
			#endregion

			return table;
		}
	}
}
#endregion
