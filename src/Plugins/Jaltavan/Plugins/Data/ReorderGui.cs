/*
 * Supplies the reorder filter's presentation details for the host: a "Basic" category, small,
 * medium and large icons taken from the plugin's resources, and a short description. Its settings
 * table is produced by a ReorderSettings helper that is bound to this filter and built on first
 * request.
 */
using System.Resources;


using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Settings;

using Jaltavan.Plugins.Data.Properties;

namespace Jaltavan.Plugins.Data
{
    public class ReorderGui : Reorder, GUnitFilter, IconProvider, SettingProvider, DescribedItem
    {
        private ReorderSettings settings;

        public string Category
        { get { return "Basic"; } }

        public System.Drawing.Image GetSmallIcon()
        {
            return Jaltavan.Plugins.Data.Properties.Resources.Reorder16;
        }

        public System.Drawing.Image GetMediumIcon()
        {
            return Jaltavan.Plugins.Data.Properties.Resources.Reorder32;
        }

        public System.Drawing.Image GetLargeIcon()
        {
            return Jaltavan.Plugins.Data.Properties.Resources.Reorder64;
        }

        public string Description
        {
            get { return "Reorders Features."; }
        }

        public SettingTable GetSettings()
        {
            // The helper is created only once and then reused, so the selections it keeps in its
            // own fields carry over between calls.
            return (settings == null ?
                (settings = new ReorderSettings(this)).GetSettings() :
                settings.GetSettings());
        }

    }
}
