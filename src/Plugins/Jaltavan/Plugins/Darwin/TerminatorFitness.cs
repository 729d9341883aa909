namespace Jaltavan.Plugins.Darwin
{
	/// <summary>
	/// Terminates the evolutions as soon as a Population reaches a certum fitness utility.
	/// </summary>
	public class TerminatorFitness : GaTerminator 
	{
		private bool terminated;
		private int currentEpoch;
		/// <summary>
		/// Compared against the best single chromosome, not the population average.
		/// </summary>
		private double fitness; //the fitness to be reached
		FitnessOperator fo;

		#region constructors
		/// <summary>
		/// Creates a new TerminatorFitness instance
		/// </summary>
		/// <param name="fitness">Desired fitness</param>
		/// <param name="f">The FitnessOperator to be used.</param>
		public TerminatorFitness(double fitness, FitnessOperator f)
		{
			this.fitness = fitness;
			fo = f;
		}

		#endregion
		#region public methods
		/// <summary>
		/// Controls the state of the terminator
		/// </summary>
		/// <param name="p">The Population</param>
		/// <returns>True if the evolution process is to be terminated, otherwise false</returns>
		public bool Terminate(Population p)
		{
			// Reaching the target exactly also terminates. With a Minimize objective this test
			// still means "at least", so the target must be expressed on the same scale as
			// GetFitness.
			if (fitness <= fo.GetFitness(p.GetBestChromosome(fo)))
			{
				terminated = true;
				return true;
			}
			// Counts continuing generations; there is no upper bound, so a target that is never
			// reached keeps evolution running forever.
			currentEpoch ++;
			terminated = false;
			return false;
		}
		#endregion
		#region accessors

		/// <summary>
		/// The current epoch
		/// </summary>
		public int CurrentEpoch 
		{
			get {return currentEpoch;}
		}
		public bool Terminated 
		{
			get {return terminated;}
		}
		#endregion

	}

}
