namespace Jaltavan.Plugins.PostProcessing.Properties {

    /// <summary>
    /// The probe's images, read from the .resx beside this file.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Jaltavan.Plugins.PostProcessing.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap probe16 {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("probe16"); }
        }

        internal static System.Drawing.Bitmap probe32 {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("probe32"); }
        }

        internal static System.Drawing.Bitmap probe64 {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("probe64"); }
        }
    }
}
