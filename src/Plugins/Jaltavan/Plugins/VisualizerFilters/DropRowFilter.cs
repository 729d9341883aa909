/*
 * Removes the listed rows from each set of a data unit, using the per-set index arrays held by
 * IndexedRowFilter. A set whose index array is null is left unchanged.
 */
#region using

using Jaltavan.Core;
using Jaltavan.Data;
using Jaltavan.Maths;

#endregion

namespace Jaltavan.Plugins.VisualizerFilters
{
    public class DropRowFilter : IndexedRowFilter
    {
        public DropRowFilter() : this(null) { }

        public DropRowFilter(object creator)
            : base(creator)
        {
            this.deployType = (typeof(DropRowFilter));
        }

        #region FilterPlugin
        public override void Apply(DataUnit du)
        {
            for (int i = 0; i < 3; ++i)
            {
                SetType set = (SetType)i;
                if (this[set] != null)
                {
                    // When indices are given for a set, du[set] must be present, because it is
                    // dereferenced without a check.
                    du[set].Data = Matrix.DropRows(du[set].Data, this[set]);
                }
            }
        }

        #endregion
    }
}
