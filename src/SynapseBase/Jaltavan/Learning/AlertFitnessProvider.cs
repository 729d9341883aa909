using Jaltavan.Core;

namespace Jaltavan.Learning
{
    /// <summary>
    /// A fitness provider that has an event for reporting nans/infs in the fitness measure.
    /// </summary>
    public interface AlertFitnessProvider : FitnessProvider{
        /// <summary>
        /// Raised with no arguments, so handlers must read Fitness themselves to see the bad value.
        /// </summary>
        event EmptyEventHandler FoundNanInFitness;
    }
}
