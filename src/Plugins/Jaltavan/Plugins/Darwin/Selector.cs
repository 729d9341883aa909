using System;
using System.Collections.Generic;

namespace Jaltavan.Plugins.Darwin
{
	/// <summary>
	/// A common interface for selection of chromosomes withing a population.
	/// </summary>
	public interface Selector
	{
		Population Select(Population p);
	}

	/// <summary>
	/// Selects chromosomes randomly within the population.
	/// </summary>
	public class SelectorRandom: Selector {
		private FitnessOperator fOp;
		private static Random rg = new Random();
		/// <summary>
		/// Returns a new Population
		/// </summary>
		/// <param name="p">Up to date Population</param>
		/// <returns>A new Population</returns>
		public Population Select(Population p) 
		{
			// This draw's result is discarded; it only advances the generator.
			rg.Next(p.Size);
			// Rounds an odd size up to the next even number, e.g. 7 becomes 8, so the population
			// grows by one and Cross can pair every chromosome. The template chromosome is only
			// used for shape; every slot is overwritten below.
			Population cR = new Population(p.Chromosomes[0], p.Size+p.Size%2);
			for(int i=0; i<cR.Size; i++) 
			{
				// Slots receive references, so the same chromosome object can appear in several
				// slots.
				cR.Chromosomes[i] = p.Chromosomes[rg.Next(p.Size)];
			}
			return cR;
		}
	}

	/// <summary>
	/// Selects chromosomes based upon their local argmax.
	/// </summary>
	public class SelectorArgMax: Selector{
		private FitnessOperator fop;
		private double pc = 0.5;
		/// <summary>
		/// Constructs a new SelectorArgMax implementation.
		/// </summary>
		/// <param name="fop">The fitness operator</param>
		/// <param name="perc">Percentage current population to be eligbile for new population</param>
		public SelectorArgMax(FitnessOperator fop, double perc)
		{
			this.fop = fop;
			this.pc = perc;
		}
		/// <summary>
		/// Returns a new Population
		/// </summary>
		/// <param name="p">Up to date Population</param>
		/// <returns>A new Population</returns>
		public Population Select(Population p)
		{
			double[] fits = new double[p.Size];
			// Keyed by fitness value, so chromosomes with equal fitness collapse to the last index
			// seen.
			Dictionary<double, int> mem = new Dictionary<double, int>();
			int i;
			//Get fitness values and sort into new array
			for (i =0; i < p.Size; i ++)
			{
				fits[i] = fop.GetFitness(p[i]);
				mem[fits[i]] = i;
			}

			Array.Sort(fits);
			Array.Reverse(fits);

			// Clamps the stored percentage permanently, and at least one chromosome is always
			// kept.
			if(pc > 1) pc = 1;
			// For example pc = 0.5 and 10 chromosomes gives indc = 5, so slots cycle through the
			// top five fitness values.
			int indc = (int)(pc * (double)fits.Length);
			if(indc < 1) indc = 1;

			Population cR = new Population(p.Chromosomes[0], p.Size);
			for (i =0; i < p.Size; i ++)
			{
				// Picks are read from p as it stood before selection and then copied back into p.
				cR[i] = p[mem[fits[i%indc]]];
			}
			for (i =0; i < p.Size; i ++)
			{
				p[i] = cR[i];
			}
			return p;
		}
	}


	/// <summary>
	/// Use tournament selection
	/// </summary>
	/// <remarks>This method could lead to premature convergence</remarks>
	public class SelectorTournament: Selector 
	{
		private static Random rg = new Random();
		private FitnessOperator fOp;
		
		#region constructors
		/// <summary>
		/// Constructs a new SelectorTournament
		/// </summary>
		/// <param name="f">The FitnessOperator to be considered</param>
		public SelectorTournament(FitnessOperator f) 
		{
			fOp = f;
		}
		#endregion
		#region public methods
		/// <summary>
		/// Selects a number of chromosomes to a new population
		/// </summary>
		/// <param name="p">Up to date population</param>
		/// <returns>A new Population</returns>
		public Population Select(Population p) 
		{
			// Ranks are computed once from the population as it stands before selection.
			FitnessScalerRank fsc = new FitnessScalerRank(fOp, p);
			Population cR = new Population(p.Chromosomes[0],p.Size);

			for(int i=0; i<cR.Size; i++) 
			{
				int index1 = rg.Next(0, p.Size);
				int index2 = rg.Next(0, p.Size);
				// Equal scaled scores pick the second contender; the two indices may be the same
				// chromosome.
				if(fsc.Scale(fOp.GetFitness(p[index1])) > fsc.Scale(fOp.GetFitness(p[index2]))) 
					cR[i] = p[index1];
				else 
					cR[i] = p[index2];
			}
			return cR;
		}
		#endregion
	}
	/// <summary>
	/// Selects chromosomes using the Roulette Wheel Selection algorithm with ranks fitness proportional
	/// </summary>
	/// <remarks>
	/// Note that this method not does perform fitness proportinal selection, since it uses the rank
	/// of the fitness scheme.
	/// </remarks>
	public class SelectorRoulette: Selector 
	{
		private static Random rg = new Random();
		private FitnessOperator fOp;
		/// <summary>
		/// Constructs a new SelectorRoulette object
		/// </summary>
		/// <param name="f">The FitnessOperator to consider</param>
		public SelectorRoulette(FitnessOperator f) 
		{
			fOp = f;
		}
		#region privatemethods

		private Population RouletteSelection(Population p, FitnessOperator f)
		{                

			Population c = new Population(p.Chromosomes[0], p.Size);
			// Ranks are taken with fOp while probabilities use f; Select passes the same operator
			// for both.
			FitnessScalerRank fsc = new FitnessScalerRank(fOp, p);
			double fitness = 0;
			Dictionary<double, int> mem = new Dictionary<double, int>();
			double [] probs = new double[p.Size];
			for (int i=0; i < probs.Length; i ++)
			{
				probs[i] = fsc.Scale(f.GetFitness(p.Chromosomes[i]));
				fitness += probs[i];
			}
    
			for(int i=0; i<probs.Length; i++) 
			{
				probs[i] = probs[i]/fitness;
				// Chromosomes with the same probability share a key and only the last index is
				// kept.
				mem[probs[i]] = i;
			}

			Array.Sort(probs);
			Array.Reverse(probs);

			for(int j=0; j<probs.Length; j++) 
			{
				double sum = 0;
				// The cumulative sum should reach 1; if rounding leaves it just below the draw, no
				// branch fires and slot j keeps its scrambled template copy.
				double tospin = rg.NextDouble();
				for(int i=0; i<probs.Length; i++) 
				{
					sum += probs[i];
					if(sum > tospin) 
					{
						c[j] = p[mem[probs[i]]];
						break;
					}
				}
			}				
			return c;
		}
		#endregion
		#region public methods
		public Population Select(Population p)
		{
			return RouletteSelection(p,fOp);
		}
		#endregion
	}

}
