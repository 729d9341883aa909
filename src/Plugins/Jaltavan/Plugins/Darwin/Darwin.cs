using System;
using System.Threading;

namespace Jaltavan.Plugins.Darwin
{
	/// <summary>
	/// The Darwin Algorithm. Evolves a Population throug mutation, crossover and selection
	/// </summary>
	public class Darwin
	{
		#region private data
		private Gene gene;
		private int chromLength;
		private int popSize;
		private Crossover crossOver;
		private Mutator mutant;
		private Selector sel;
		private FitnessOperator fitop;
		private GaTerminator term;
		private Population bestPop;

		private Thread localThread;
		private Thread progressThread;

		private bool fCon = true; //forced convergence
		#endregion
		#region Constructors
		/// <summary>
		/// Constructs a new Darwin object. 
		/// </summary>
		/// <param name="g">A Gene describing what kind of gene the population consist of</param>
		/// <param name="chromosomeLength">How many genes a chromosome have</param>
		/// <param name="PopulationSize">How many chromosomes a population have</param>
		/// <param name="co">The Crossover operation to use</param>
		/// <param name="m">The Mutator to use</param>
		/// <param name="s">The Selector to use</param>
		/// <param name="f">The FitnessOperator to use</param>
		/// <param name="t">The terminator to use</param>
		public Darwin(Gene g, int chromosomeLength, 
			int PopulationSize, Crossover co,
			Mutator m, Selector s,
			FitnessOperator f, GaTerminator t)
		{
			gene = g;
			chromLength = chromosomeLength;
			popSize = PopulationSize;
			crossOver = co;
			mutant = m;
			sel = s;
			fitop = f;
			term = t;
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Retrives the Best Chromosome according to the FitnessOperator
		/// </summary>
		/// <returns>A Chromosome</returns>
		public Chromosome GetBest() 
		{
			// Requires Evolve to have started; bestPop is null before that.
			return bestPop.GetBestChromosome(fitop);
		}

		/// <summary>
		/// Returns the best Population 
		/// </summary>
		/// <returns>A Population</returns>
		public Population GetBestPopulation()
		{
			return bestPop;
		}

		/// <summary>
		/// Prints the progress to the console.
		/// </summary>
		/// <remarks>This method will not return until the Darwin object has terminated the 
		/// evolution process. Since this is referenced to the state of the 
		/// GaTerminator object suplied.</remarks>
		public void PrintProgress() 
		{
			// Polls every 100 ms and prints the best chromosome of bestPop, so Evolve must already
			// have run far enough to assign bestPop or this throws.
			while(!term.Terminated) 
			{
				Thread.Sleep(100);
				Console.WriteLine(bestPop.GetBestChromosome(fitop));
			}
		}
			
		/// <summary>
		/// Evolves a population.
		/// </summary>
		/// <remarks>This method blocks the consumer until the 
		/// Termination criteria is meet based upon the GaTerminator object.</remarks>
		public void Evolve()
		{
			// Every Population built here scrambles its chromosomes, so p and bestPop start as two
			// independent random populations of popSize each.
			Chromosome root = new Chromosome(gene,chromLength);
			Population p = new Population(root, popSize);
			bestPop = new Population(root,popSize);
			// Terminate is called once per generation before any work, so with TerminatorEpoch(n)
			// the loop body runs exactly n times.
			while (!term.Terminate(p))
			{
				// The order is select, then mutate, then cross; the fitness comparison below only
				// sees the population after crossover.
				p.SelectNext(sel);
				p.Mutate(mutant);
				p.Cross(crossOver);
				// With forced convergence the two populations stay separate objects and values are
				// copied gene by gene; without it a fitter p has its gene values copied into bestPop,
				// and p is never overwritten from bestPop.
				if(fCon)
					ForceImprovement(ref p, ref bestPop, fitop);
				else
				{
					if (p.GetFitness(fitop) > bestPop.GetFitness(fitop))
						for (int i =0; i < p.Size; i++)
							for (int j=0; j < p.Chromosomes[i].Genes.Length; j++)
								bestPop.Chromosomes[i].Genes[j].Value = p.Chromosomes[i].Genes[j].Value;
				}
			}		
		}

		/// <summary>
		/// Compares average fitness. The better population's gene values overwrite the worse one's,
		/// so after the call both hold the same values unless the averages are equal. The copy
		/// assumes both populations have the same size and chromosome length; a shorter p leaves
		/// the remaining chromosomes of best untouched.
		/// </summary>
		private void ForceImprovement(ref Population p, ref Population best, FitnessOperator f)
		{
			if (p.GetFitness(f) > best.GetFitness(f))
			{
				for (int i =0; i < p.Size; i++)
					for (int j=0; j < p.Chromosomes[i].Genes.Length; j++)
						best.Chromosomes[i].Genes[j].Value = p.Chromosomes[i].Genes[j].Value;
			}
			// Fitness is computed again after the first copy; if best was just overwritten the
			// averages are now equal and this branch does not run.
			if (p.GetFitness(f) < best.GetFitness(f))
			{
				for (int i =0; i < p.Size; i++)
					for (int j=0; j < p.Chromosomes[i].Genes.Length; j++)
						p.Chromosomes[i].Genes[j].Value = best.Chromosomes[i].Genes[j].Value;
			}
		}
		#endregion

		/// <summary>
		/// Defaults to true; must be set before Evolve to take effect for a whole run.
		/// </summary>
		public bool ForcedConvergence
		{
			get {return fCon;}
			set {fCon = value;}
		}
	}
}
