using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Plugins
{
    /// <summary>
    /// A component that normalizes the columns of its input by their mean and standard
    /// deviation (IsNormalizing) and scales them from their source ranges to one target range
    /// (IsScaling). The error analyzer reads it to bring a network's outputs and targets back to
    /// the units of the data.
    /// </summary>
    public class Normalizer : Atom
    {
        /// <summary>
        /// Whether the columns are scaled from SourceMin..SourceMax to TargetMin..TargetMax.
        /// </summary>
        public bool IsScaling { get; set; }

        /// <summary>
        /// Whether the columns are normalized: (x - Mean) / Stdv^Exponent.
        /// </summary>
        public bool IsNormalizing { get; set; }

        public double TargetMin { get; set; }

        public double TargetMax { get; set; }

        /// <summary>
        /// The low end of each column's source range.
        /// </summary>
        public double[] SourceMin { get; set; }

        /// <summary>
        /// The high end of each column's source range.
        /// </summary>
        public double[] SourceMax { get; set; }

        /// <summary>
        /// The mean of each column, one row.
        /// </summary>
        public Matrix Mean { get; set; }

        /// <summary>
        /// The standard deviation of each column, one row.
        /// </summary>
        public Matrix Stdv { get; set; }

        public double Exponent { get; set; }
    }
}
