using Jaltavan.Core;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Atoms with this header have a notion of gradient. The most common
    /// use of this would be with an update rule, although there are some advanced
    /// control systems that can also read the gradient.
    /// </summary>
    public interface GradientProvider
    {
        /// <summary>
        /// Matrix with ( num sensors to which link is attached=rows, 
        /// num sensors in to layer with linear bias=columns ) than is gradient -
        /// This matrix has dimensions of "weights", so it can be used to update weights.
        /// </summary>
        Signal Gradient
        {
            // Because it has the same dimensions as the weights, an update rule can add a scaled
            // copy directly, for example a 3 by 5 gradient for a 3 by 5 weight array.
            get;
        }
    }
}
