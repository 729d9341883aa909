namespace Jaltavan.Core {
    // System to produce propertygrids. Please don't use this code for new objects, use Jaltavan.Settings instead,
    // which is much more sophisticated.
    public interface PropertyFormatted {
        /// <summary>
        /// Legacy property-grid source. Newer code uses Jaltavan.Settings.
        /// </summary>
        SettingsFormatted SettingsObject { get; }
    }
}
