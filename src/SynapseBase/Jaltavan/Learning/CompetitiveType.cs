using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Atoms with this header are involved in some sort of competitive learning process.
    /// </summary>
    public interface CompetitiveType : SignalCapacitor, RequiresForwardInputBuffer
    {
        /// <summary>
        /// Get the distance between the weights of the provided unit and the provided sample.
        /// </summary>
        double GetDistance(int unit, Matrix sample);

        /// <summary>
        /// Get an array where the components of the array correspond to
        /// units, and are arranged in decreasing order of distance.
        /// </summary>
        int[] SortUnits(Matrix sample);

        /// <summary>
        /// Get the unit with the shortest distance.
        /// </summary>
        int GetBestUnit(Matrix sample);
    }
}
