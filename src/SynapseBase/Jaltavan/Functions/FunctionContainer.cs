using Jaltavan.Core;

namespace Jaltavan.Functions
{
    /// <summary>
    /// Convenience interface for creating classes with optimized interaction
    /// with function plugins.
    /// </summary>
    public interface FunctionContainer
    {
        /// <summary>
        /// Collection of interacive functions. Items
        /// are likely to be similar to the functions attached to a nonlinear
        /// pin.
        /// </summary>
        FunctionCollection Functions { get; set; }
    }
}
