namespace Jaltavan.Core
{
    /// <summary>
    /// An item with a name that lists and menus show.
    /// </summary>
    public interface NamedItem
    {
        string Name { get; }
    }
}
