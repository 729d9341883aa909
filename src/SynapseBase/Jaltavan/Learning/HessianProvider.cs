using Jaltavan.Maths;

namespace Jaltavan.Learning
{
    /// <summary>
    /// A matrix whose (i,j) element is f/dx_i dx_j may be retrieved
    /// by a componets that implements this header.
    /// </summary>
    public interface HessianProvider
    {
        /// <summary>
        /// Matrix with ( size of weight array=rows, size of weight array=columns ) - 
        /// the Hessian matrix of error surface - W. * (df4/(dw~*w)) evaluated
        /// at the current weights and signal. This matrix is very big (typically
        /// my_dim~0.5M - 4M numbers), so care should be taken in the use.
        /// </summary>
        Matrix Hessian
        {
            // Square in the weight count, so memory grows quadratically: 1000 weights give a
            // million entries, and it should be read sparingly.
            get;
        }
    }
}
