using Jaltavan.Maths;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Interface to a matrix with the following propery: it is the product of the 
    /// transpose of the jacobian with the error of the output.
    /// </summary>
    public interface JacobianTErrProvider
    {
        /// <summary>
        /// Matrix with ( size of weight array=rows, 1=columns ) than is product of transpose
        /// of Jacobian and error vector.
        /// </summary>
        Matrix JacobianTErr
        {
            // A single column with one entry per weight, for example 50 by 1 for 50 weights,
            // matching the rows of JacobianTJacobian.
            get;
        }
    }
}
