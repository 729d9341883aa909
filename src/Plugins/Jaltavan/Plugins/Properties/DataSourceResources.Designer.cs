namespace Jaltavan.Plugins.Properties {
    /// <summary>
    ///   The data source's image. Other parts of this class (Resources, DeltaResources, WaveletResources) hold other
    ///   images; each part reads its own .resx.
    /// </summary>
    internal partial class Resources {
        
        private static global::System.Resources.ResourceManager dataSourceResourceMan;
        
        private static global::System.Resources.ResourceManager DataSourceResourceManager {
            get {
                if (object.ReferenceEquals(dataSourceResourceMan, null)) {
                    dataSourceResourceMan = new global::System.Resources.ResourceManager("Jaltavan.Plugins.Properties.DataSourceResources", typeof(Resources).Assembly);
                }
                return dataSourceResourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap datasource32 {
            get {
                return ((System.Drawing.Bitmap)(DataSourceResourceManager.GetObject("datasource32")));
            }
        }
    }
}
