/*
 * Keeps only the rows chosen by the base class's per-set index arrays in each set of a data unit.
 * A set whose array is null is untouched.
 */
#region using

using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;
#endregion


namespace Jaltavan.Plugins.VisualizerFilters
{
    public class KeepRowFilter : IndexedRowFilter
    {
        public KeepRowFilter() : this(null) { }

        public KeepRowFilter(object creator)
            : base(creator)
        {
            this.deployType = (typeof(KeepRowFilter));
        }

        #region FilterPlugin

        public override void Apply(DataUnit du)
        {
            for (int i = 0; i < 3; ++i)
            {
                SetType set = (SetType)i;
                if (this[set] != null)
                {
                    // Rows are selected with the Matrix indexer, passing true and the index array.
                    // du[set] must exist for any set that has indices.
                    du[set].Data = du[set].Data[true, this[set]];
                }
            }
        }
        #endregion
    }
}
