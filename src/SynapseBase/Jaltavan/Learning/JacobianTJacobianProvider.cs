using Jaltavan.Maths;

namespace Jaltavan.Learning
{
    /// <summary>
    /// Interface for accessing the product of the transpose and regular
    /// form of the network output jacobian.
    /// </summary>
    public interface JacobianTJacobianProvider
    {
        /// <summary>
        /// Matrix with ( size of weight array=rows, size of weight array=columns) - 
        /// that is getJacobian'*getJacobian evaluated at the current weights and signal. 
        /// Used mainly in the Levenberg-Marquardt training algorithm
        /// </summary>
        Matrix JacobianTJacobian
        {
            // Square with one row and one column per weight, for example 50 by 50; it is paired
            // with JacobianTErr in Levenberg-Marquardt steps.
            get;
        }
    }
}
