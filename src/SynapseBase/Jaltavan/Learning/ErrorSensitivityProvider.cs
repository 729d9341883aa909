using Jaltavan.Maths;

namespace Jaltavan.Learning {
    /// <summary>
    /// An interface which access the sensitivity of the error on the output. It can be derived as follows.
    /// Let e be the error, o be the output. Calculate the first derivative (gradient) of e
    /// with respect to (wrt) o. This is the error sensitivity.
    /// This interface is to be implemented by any back-propagating layer. If it's also
    /// a learning layer, it should also implement the WheightArrayProvider interface.
    /// </summary>
    public interface ErrorSensitivityProvider {
        /// <summary>
        /// Will return a matrix of size (pattern length, number of nodes). This is the sensitivity
        /// of the error with respect to the output.
        /// </summary>
        Matrix ErrorSensitivity {
            // Shape follows the rows-are-pattern-steps, columns-are-nodes convention, for example
            // a 10-step pattern through 4 nodes gives a 10 by 4 matrix.
            get;
        }
    }
}
