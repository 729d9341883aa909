namespace Jaltavan.Plugins.Properties {
    /// <summary>
    ///   The delta terminator's images. Other parts of this class (Resources, WaveletResources) hold the plots'
    ///   and the wavelet layer's images; each part reads its own .resx.
    /// </summary>
    internal partial class Resources {
        
        private static global::System.Resources.ResourceManager deltaResourceMan;
        
        private static global::System.Resources.ResourceManager DeltaResourceManager {
            get {
                if (object.ReferenceEquals(deltaResourceMan, null)) {
                    deltaResourceMan = new global::System.Resources.ResourceManager("Jaltavan.Plugins.Properties.DeltaResources", typeof(Resources).Assembly);
                }
                return deltaResourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap saveIcon {
            get {
                return ((System.Drawing.Bitmap)(DeltaResourceManager.GetObject("saveIcon")));
            }
        }
        
        internal static System.Drawing.Bitmap printIcon {
            get {
                return ((System.Drawing.Bitmap)(DeltaResourceManager.GetObject("printIcon")));
            }
        }
        
        internal static System.Drawing.Bitmap helpIcon {
            get {
                return ((System.Drawing.Bitmap)(DeltaResourceManager.GetObject("helpIcon")));
            }
        }
        
        internal static System.Drawing.Bitmap dt16 {
            get {
                return ((System.Drawing.Bitmap)(DeltaResourceManager.GetObject("dt16")));
            }
        }
        
        internal static System.Drawing.Bitmap dt32 {
            get {
                return ((System.Drawing.Bitmap)(DeltaResourceManager.GetObject("dt32")));
            }
        }
        
        internal static System.Drawing.Bitmap dt64 {
            get {
                return ((System.Drawing.Bitmap)(DeltaResourceManager.GetObject("dt64")));
            }
        }
    }
}
