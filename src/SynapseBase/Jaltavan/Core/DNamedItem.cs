namespace Jaltavan.Core
{
    /// <summary>
    /// An item whose name can be changed.
    /// </summary>
    public interface DNamedItem
    {
        string Name { get; set; }
    }
}
