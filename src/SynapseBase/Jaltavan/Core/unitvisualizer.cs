/*
 * Plugin contract for a named, described, depicted visualizer attached to a DataUnit, exposing an
 * IndexedDataUnit, a splash panel and forced selection.
 */
namespace Jaltavan.Core
{
    /// <summary>
    /// A visualizer for data units
    /// </summary>
    public interface UnitVisualizer : IPlugin, NamedItem, UniqueItem, DescribedItem, DepictedItem, Attachable<Data.DataUnit>, XmlSerializable
    {
        Data.IndexedDataUnit DataUnit { get; }

        VisualizerSplashPanel SplashPanel { get; }

        void ForceSelection(Data.IndexedDataUnit selection);
    }
}
