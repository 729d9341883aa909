/*
 * Gives every visualizer filter read-only access to the object that created it.
 */
namespace Jaltavan.Plugins.VisualizerFilters
{
    public interface VisualizerFilter
    {
        object Creator { get; }
    }
}
