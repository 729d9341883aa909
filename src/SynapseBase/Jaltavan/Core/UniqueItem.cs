namespace Jaltavan.Core
{
    /// <summary>
    /// An item with an identity that stays with it when it is saved and loaded.
    /// </summary>
    public interface UniqueItem
    {
        string GUID { get; }
    }
}
