using Jaltavan.Maths;

namespace Jaltavan.Learning
{
    /// <summary>
    /// The update rule atoms need to read and set weights.
    /// </summary>
    public interface WheightArrayProvider
    {
        /// <summary>
        /// ( num sensors to which link is attached,
        /// num sensors in to layer with linear bias ) than are the weights of the current
        /// link. The weights here are the same weights as those used for computation
        /// in the LinearLayer, but the ordering is different. The here returned
        /// weights are in row major order.
        /// </summary>
        Matrix WheightArray
        {
            // Setting must keep the shape reported by WheightDimensions, and the row-major order
            // here differs from the layer's own internal order.
            get;
            // A new matrix with different dimensions breaks the correspondence with the layer's
            // weights, so check WheightDimensions first.
            set;

        }

        /// <summary>
        /// When setting the weightarray one has to keep the geometric size
        /// of the weightarray. This dimension info can be queried here. The elements
        /// returned here are integer exponents of the basis vector, ie. the (i,j)
        /// element of a matrix would contain the i and j exponents with respect to its
        /// nature as a vector space tensor product element.
        /// </summary>
        Dim WheightDimensions
        {
            // Read-only, so the weight geometry is fixed by the owner and callers may only match
            // it.
            get;
        }
    }
}
