/*
 * Declares a SettingsShot event carrying SettingProvider arrays, and an OnSettingsShot method.
 */
using Jaltavan.Settings;

namespace Jaltavan.Core {
    public interface SettingsDischarger {
        event SingleEventHandler<SettingProvider[]> SettingsShot;
        void OnSettingsShot();
    }
}
