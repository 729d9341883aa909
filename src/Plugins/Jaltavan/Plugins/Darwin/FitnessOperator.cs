namespace Jaltavan.Plugins.Darwin
{
	/// <summary>
	/// Sets a objective for the fitness test to be performed (for instance, the chromosome
    /// could be said to be "fit" when it has nullified an equation or it could be said to be
    /// "fit" as soon as it has reached some certain  numericla value).
	/// </summary>
    public enum FitnessObjective
    {
        ///<value>Minimize the fitness function</value>
        Minimize,
        ///<value>Maximize the fitness function</value>
        Maximize
    }

	/// <summary>
	/// Provides a fitness operator. The goal of the specific implementation of the
	/// IFitnessOperating interface is to formulate a fitness function.
	/// </summary>
	public interface FitnessOperator 
	{
		double GetFitness(Chromosome c);
        /// <summary>
        /// Whether a higher or lower fitness counts as better; the selectors and terminators shown
        /// always treat higher GetFitness as better.
        /// </summary>
        FitnessObjective Objective
        {
            get;
            set;
        }
	}

}
