/*
 * Supplies its settings as a SettingTable from GetSettings.
 */
namespace Jaltavan.Settings {
	public interface SettingProvider {
		SettingTable GetSettings();
	}
}
