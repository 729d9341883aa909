namespace Jaltavan.Functions {
    /// <summary>
    /// Smooth functions can be handled by a variety of learning algorithms as the derivative
    /// can be computed everywhere on their domain.
    /// </summary>
    public interface DifferentiableFunction : Function{
        /// <summary>
        /// Differ takes and returns a Matrix so derivatives can be taken point by point over the
        /// same shape Evaluate uses.
        /// </summary>
        Maths.Matrix Differ(Maths.Matrix m);
    }
}
