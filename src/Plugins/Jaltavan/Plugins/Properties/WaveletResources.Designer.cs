namespace Jaltavan.Plugins.Properties {
    /// <summary>
    ///   The wavelet layer's images. Another part of this class (Resources) holds the plots' images;
    ///   each part reads its own .resx.
    /// </summary>
    internal partial class Resources {
        
        private static global::System.Resources.ResourceManager waveletResourceMan;
        
        private static global::System.Resources.ResourceManager WaveletResourceManager {
            get {
                if (object.ReferenceEquals(waveletResourceMan, null)) {
                    waveletResourceMan = new global::System.Resources.ResourceManager("Jaltavan.Plugins.Properties.WaveletResources", typeof(Resources).Assembly);
                }
                return waveletResourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap wavelet32 {
            get {
                return ((System.Drawing.Bitmap)(WaveletResourceManager.GetObject("wavelet32")));
            }
        }
        
        internal static System.Drawing.Bitmap wavelet64 {
            get {
                return ((System.Drawing.Bitmap)(WaveletResourceManager.GetObject("wavelet64")));
            }
        }
    }
}
