using System;

namespace Jaltavan.Plugins.Darwin
{
	/// <summary>
	/// Defines a Mutator interface which must be implemented in order to 
	/// mutate Chromosomes correctly. The Mutator object also specifies a 
	/// probability of mutation chance during the evolution (note, not the 
	/// chance of mutating a single Gene but a Chromosome).
	/// </summary>
	public interface Mutator
	{
		/// <summary>
        /// Mutates a Chromosome specifically follwing the rules for Mutation.
        /// </summary>
        /// <param name="Mutee">The Chromosome that will be mutated</param>
		/// <returns>The Mutated Chromosome</returns>
		Chromosome Mutate(Chromosome Mutee);

		///<value>
		///Retrieves or sets the total probability of that the current Chromosome will be Mutated.
		///</value>
		double Probability 
		{
			// A value of 1 or more always mutates; 0 still mutates when the draw is exactly 0.
			get; set;
		}
	}

    /// <summary>
    /// Implements a uniform mutation from the given Mutator Interface. 
    /// Mutates a single gene selected uniformly from the chromosome. 
    /// Range of new values is selected uniformly.
    /// </summary>
	public class MutatorUniform: Mutator 
	{
		private static Random rg = new Random();
		private double probability;
        /// <summary>
        /// Instantiates a MutatorUnifom with a certain probability
        /// </summary>
        /// <param name="probability">The total chance that the chromosome will be mutated</param>
		public MutatorUniform(double probability) 
		{
			this.probability = probability;
		}

        /// <summary>
        /// Mutates a Chromosome specifically follwing the rules for 
        /// Mutation: Mutates a single gene uniformly from the chromosome. 
        /// Range of new values is selected uniformly.
        /// </summary>
        /// <param name="Mutee">The Chromosome that will be mutated</param>
        /// <returns>The Mutated Chromosome</returns>
		public Chromosome Mutate(Chromosome Mutee)
		{
			double mutProb = rg.NextDouble();
			// NextDouble is in [0,1), so the test passes with the given probability.
			if(mutProb <= Probability) 
			{
				int index = rg.Next(Mutee.Length);
                // The new value is drawn from the chosen gene's own bounds and type.
                Mutee.Genes[index].Value = Mutee.Genes[index].getRandom();
			}
			return Mutee;
		}

        ///<value>Retrieves or sets the probability that a chromosome will be mutated</value>
		public double Probability 
		{
			get {return probability;}
			set {probability = value;}
		}
	}

    /// <summary>
    /// Implements the "bit swap" mutation type. 
    /// Swaps two bits of random chosen places in the chromosome.
    /// </summary>
	public class MutatorBitSwap: Mutator 
	{
		private static Random rg = new Random();
		private double probability;

        /// <summary>
        /// Instantiates a MutatorBitSwap with a certain probability
        /// </summary>
        /// <param name="probability">The total chance that the chromosome will be mutated</param>
		public MutatorBitSwap(double probability) 
		{
			this.probability = probability;
		}

        /// <summary>
        /// Mutates a Chromosome specifically follwing the rules for Mutation: 
        /// Swaps two bits of random chosen places in the chromosome.
        /// </summary>
        /// <param name="Mutee">The Chromosome that will be mutated</param>
        /// <returns>The Mutated Chromosome</returns>
		public Chromosome Mutate(Chromosome Mutee)
		{
			double mutProb = rg.NextDouble();
			if(mutProb <= Probability) 
			{
				// Swaps the chosen gene with its right neighbour, or with its left one when it is
				// the last.
				int index = rg.Next(Mutee.Length);
				if (index < Mutee.Length-1)
				{
					// Gene objects are swapped, not their values.
					Gene temp = Mutee.Genes[index];
					Gene tempR = Mutee.Genes[index+1];
					Mutee.Genes[index+1] = temp; //swap
					Mutee.Genes[index] = tempR; //swap
				} 
				else
				{
					Gene temp = Mutee.Genes[index];
					// A chromosome of length 1 reaches this branch with index 0 and throws.
					Gene tempR = Mutee.Genes[index-1];
					Mutee.Genes[index-1] = temp; //swap
					Mutee.Genes[index] = tempR; //swap
				}
			}
			return Mutee;
		}

        ///<value>Retrieves or sets the probability that a chromosome will be mutated</value>
		public double Probability 
		{
			get {return probability;}
			set {probability = value;}
		}

	}
}
