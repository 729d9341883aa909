namespace Jaltavan.Core
{
    /// <summary>
    /// A depicted item
    /// </summary>
    public interface DepictedItem
    {
        /// <summary>
        /// Unsized image
        /// </summary>
        System.Drawing.Image Image { get; }
    }
}
