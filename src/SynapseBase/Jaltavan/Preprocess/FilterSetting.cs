using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Settings;
using Jaltavan.Settings.Common;

namespace Jaltavan.Preprocess
{
	/// <summary>
	/// The settings of a filter in the filter stack, as the settings browser shows them: its type,
	/// whether it is applied, and the filter's own settings.
	/// </summary>
	public class FilterSetting : SettingProvider
	{
		GUnitFilter target;

		public FilterSetting(GUnitFilter target)
		{
			this.target = target;
		}

		public SettingTable GetSettings()
		{
			SettingTable table = new SettingTable();
			table[@"General", 0.1, "Type"] = new SettingString(target.Name, "Filter type");
			table[@"General", 0.1, "Active"] = new SettingBool(target.Active, "Whether the filter is applied",
				delegate(bool active) { target.Active = active; });
			if (target is SettingProvider)
				table += (target as SettingProvider).GetSettings();
			return table;
		}
	}
}
