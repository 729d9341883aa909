/*
 * Read-only indexed access to a fixed number of items.
 */
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Data
{
    #region MultiInputFormat
    #region Indexer
    public interface Indexer<T>
    {
        int Length { get; }
        T this[int index] { get; }
    }
    #endregion
    #endregion
}
