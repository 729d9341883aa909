namespace Jaltavan.Learning
{
    /// <summary>
    /// In optimization, the fitness is the optimization criterion.
    /// </summary>
    public interface FitnessProvider
    {
        /// <summary>
        /// Returns the value of the optimization criterion of the network.
        /// </summary>
        double Fitness
        {
            // A single scalar, so callers comparing runs should agree on whether larger or smaller
            // is better; the alert variant reports NaN or infinite values.
            get;
        }
    }
}
