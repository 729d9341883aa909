namespace Jaltavan.Learning
{
    /// <summary>
    /// This is an error metric (is the prediction good ?) and an optimality criterion
    /// (do we need to change the predictor ?) at the same time.
    /// </summary>
    public interface RequireFitness
    {
        /// <summary>
        /// Write-only, so the receiver is only told the value and cannot query it back through this
        /// contract.
        /// </summary>
        double Fitness { set; }
    }
}
