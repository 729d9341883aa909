namespace Jaltavan.Core {
    // Interface used for defining property grids. Please don't use this code for new objects, 
    // use the Jaltavan.Settings namespace instead, which is much more efficient.
    public interface SettingsFormatted {
        /// <summary>
        /// Builds the legacy property-grid table.
        /// </summary>
        Jaltavan.GLib.Gui.SettingsTable GetSettings();
    }

}
