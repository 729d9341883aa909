using System.Collections.Generic;

namespace Jaltavan.Data
{
    /// <summary>
    /// A collection of data units that together are the input of another unit.
    /// </summary>
    public interface DataUnitCollection : ICollection<DataUnit>
    {
        /// <summary>
        /// The units the collection draws on.
        /// </summary>
        IEnumerable<DataUnit> Dependencies { get; }

        void AddRange(IEnumerable<DataUnit> collection);
    }
}
