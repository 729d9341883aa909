namespace Jaltavan.Core
{
    /// <summary>
    /// Interface for something that has a description
    /// </summary>
    public interface DescribedItem
    {
        /// <summary>
        /// Text shown to the user describing the item.
        /// </summary>
        string Description { get;}
    }


}
