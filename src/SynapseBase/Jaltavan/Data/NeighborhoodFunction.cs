using Jaltavan.Core;

namespace Jaltavan.Data
{
    /// <summary>
    /// A neighbourhood function of a self organizing map, kept in <see cref="SysLib.NFLib"/>.
    /// </summary>
    public interface NeighborhoodFunction : NamedItem
    {
        /// <summary>
        /// The farthest distance on the map at which a unit still moves with the winner.
        /// </summary>
        double NeighborhoodSize { get; set; }

        /// <summary>
        /// How strongly unit moves with winner on the given map: 1 for the winner itself, less
        /// with distance on the map, 0 beyond NeighborhoodSize.
        /// </summary>
        double GetNeighbourStrength(int unit, int winner, Atom map);
    }
}
