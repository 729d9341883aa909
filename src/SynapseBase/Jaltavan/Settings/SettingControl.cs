/*
 * Reloadable control bound to a typed Setting it can get and set.
 */
namespace Jaltavan.Settings {
	public interface SettingControl<T> : Reloadable {
		Setting<T> Setting { get; set; }
	}
}
