using Jaltavan.Maths;

namespace Jaltavan.Learning
{
    /// <summary>
    /// The matrix J_ij = f/x_j where f_i is the network
    /// output is the mathematical object known by this name.
    /// </summary>
    public interface JacobianProvider
    {
        /// <summary>
        /// Matrix with ( num sensors to which link is attached*pattern length=rows,
        /// size of weight array=columns ) than is jacobian - The Jacobian matrix of the
        /// error (identity) mapping, ie. W.*(df4/(dw'*w)) with the current pattern.
        /// The matrix is for each layer row based, ie. matrix (num_patterns,
        /// num_source_nodes).  <p align="right">(source getJacobian)
        /// </summary>
        Matrix Jacobian
        {
            // Rows stack one block per pattern step: with 3 outputs, a 10-step pattern and 50
            // weights, it is 30 by 50.
            get;
        }
    }
}
