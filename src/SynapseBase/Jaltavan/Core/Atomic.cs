namespace Jaltavan.Core
{
    /// <summary>
    /// An item that works within a <see cref="Context"/>.
    /// </summary>
    public interface Atomic
    {
        Context Context { get; set; }
    }
}
