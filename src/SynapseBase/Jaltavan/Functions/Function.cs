using Jaltavan.Maths;
using Jaltavan.Core;

namespace Jaltavan.Functions
{
    /// <summary>
    /// The most basic type of function is defined on a single real number. This is not a restriction
    /// on the number of arguments - the underlying algebraic structure is a real valued one dimensional
    /// field.
    /// </summary>
    public interface Function : IPlugin, NamedItem {
        /// <summary>
        /// Values of the function, point-by-point, must be flatened. This function
        /// should only be used to check the values of a function on it's
        /// domain, not within calculations.
        /// </summary>
        Matrix Evaluate(Matrix m);

        /// <summary>
        /// Minimum value of function on its domain.
        /// </summary>
        double DefaultMin { get; }

        /// <summary>
        /// Maximum value of the function on its domain.
        /// </summary>
        double DefaultMax { get; }
    }
}
