namespace Jaltavan.Plugins.Optimization {
    /// <summary>
    /// What the optimization views show.
    /// </summary>
    public class Provider {
        /// <summary>
        /// The places of the images in the optimization tree's image list.
        /// </summary>
        public enum ImageIndex {
            Component = 0,
            OptSettings = 4
        }
    }
}
