namespace Jaltavan.Core
{
    /// <summary>
    /// An atom whose port widths depend on each other.
    /// </summary>
    public interface HasPortDependences
    {
        PortDependences PortDependences { get; }
    }
}
