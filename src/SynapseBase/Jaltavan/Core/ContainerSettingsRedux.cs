/*
 * Does the same name editing as ContainerSettings, built on SettingTable and SettingString;
 * Container.GetSettings uses it for multi-member containers.
 */
using System;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;
using System.Windows.Forms;

namespace Jaltavan.Core
{
	public class ContainerSettingsRedux : SettingProvider
	{
		Container c;
		public ContainerSettingsRedux(Container target)
		{
			c = target;
		}

		public SettingTable GetSettings()
		{
			SettingTable s = new SettingTable();

			s["General", "Name"] = new SettingString(c.Name, "Name", updateName);

			return s;
		}

		public void updateName(string sname, Setting<string> setting)
		{
			string name = setting.Value;
			bool falseness = false;
			// A name the structure rejects or already holds stops the rename after a message box;
			// otherwise c.Name applies it.
			if (falseness = !c.structure.Accepts(name))
			{
				MessageBox.Show("\"" + name + "\" is not a legitimate name.");
			}
			else if (falseness = c.structure.Containes(name))
			{
				MessageBox.Show("A name \"" + name + "\" already exists." + Environment.NewLine + "(Or one that differ only with non-deployable characters.)");
			}

			if (falseness)
				return;

			c.Name = name;
		}
	}
}
