/*
 * Decides through Accept whether a given DataUnit is taken.
 */
namespace Jaltavan.Core
{
    public interface UnitVisualizerLimiter
    {
        bool Accept(Data.DataUnit d);
    }
}
