using Jaltavan.Core;

namespace Jaltavan.Data
{
    /// <summary>
    /// A neighbourhood function of a self organizing map, kept in <see cref="SysLib.NFLib"/>.
    /// </summary>
    public interface NeighborhoodFunction : NamedItem
    {
    }
}
