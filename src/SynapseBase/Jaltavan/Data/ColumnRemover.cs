namespace Jaltavan.Data
{
    /// <summary>
    /// A component that takes features out of the data it passes on, such as a data source; the
    /// wizards find the sources of a network by it.
    /// </summary>
    public interface ColumnRemover
    {
    }
}
