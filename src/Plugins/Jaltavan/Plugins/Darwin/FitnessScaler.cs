using System;

namespace Jaltavan.Plugins.Darwin
{
	/// <summary>
	/// Specifies the implementation of a fitness scaler. The fitness scaler will screen a population
	/// during init phase and provide a mechanism for scaling the fitness proprotion wise.
	/// </summary>
	public interface FitnessScaler
	{
		double Scale(double fitness);
	}

	/// <summary>
	/// This fitness scaler provides rank fitness scaling. 
	/// </summary>
	/// <remarks>
	/// If this scaler is used the fitness values are distributed
	/// such that the first ranking chromosome is rewarded 1/sqrt(x) to the best fitness,
	/// where x is rank of the chromosome. (e.g. 1=best rank). The remaining ranks (< 1) are thus
	/// disregarded.
	/// </remarks>
	public class FitnessScalerRank : FitnessScaler 
	{
		/// <summary>
		/// Sorted in descending order, so index 0 holds the best fitness.
		/// </summary>
		private double[] fp;
		public FitnessScalerRank(FitnessOperator fop, Population pop) 
		{
			fp = new double[pop.Size];
			for(int i=0; i<pop.Size; i++) 
			{
				fp[i] = fop.GetFitness(pop[i]);
			}
			Array.Sort(fp);
			Array.Reverse(fp);
		}
		
		/// <summary>
		//Scales the fitness based upon the population data this scaler was initialized with.
		///</summary>
		/// <param name="fitness">The fitness to be scaled</param>
		/// <returns>The fitness scaled</returns>
		public double Scale(double fitness) 
		{
			for(int i=0; i < fp.Length; i ++)
			{
				// Exact match on doubles; a value not among the stored fitnesses scales to 0.
				// Equal values get the rank of the first match, e.g. fitnesses 9, 9, 4 scale to 1,
				// 1 and 1/sqrt(3).
				if (fitness == fp[i])
					return 1/Math.Sqrt(i + 1);
			}
			return 0;
		}
	}

	/// <summary>
	/// This fitness scaler provides min fitness scaling. 
	/// </summary>
	/// <remarks>
	/// If this scaler is used the fitness values are distributed with a certain delta
	/// from the best fitness in the population to the worst.
	/// </remarks>
	public class FitnessScalerMin : FitnessScaler 
	{
		private double[] fp;
		public FitnessScalerMin(FitnessOperator fop, Population pop) 
		{
			fp = new double[pop.Size];
			for(int i=0; i<pop.Size; i++) 
			{
				fp[i] = fop.GetFitness(pop[i]);
			}
			// Ascending, so fp[0] is the lowest fitness in the population.
			Array.Sort(fp);
		}
		
		/// <summary>
		//Scales the fitness based upon the population data this scaler was initialized with.
		///</summary>
		/// <param name="fitness">The fitness to be scaled</param>
		/// <returns>The fitness scaled</returns>
		public double Scale(double fitness) 
		{
			// The worst chromosome scales to 0; an empty population throws.
			return fitness - fp[0];
		}
	}
	
}
