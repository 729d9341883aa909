/*
 * Anything that can reload itself through a parameterless Reload.
 */
namespace Jaltavan.Settings {
	public interface Reloadable {
		void Reload();		
	}
}
