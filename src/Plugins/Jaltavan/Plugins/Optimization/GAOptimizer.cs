/*
 * Runs a genetic algorithm one individual at a time for a batch optimizer. GetPopulation hands out
 * the chromosome at indIndex as a double array. The caller scores it and passes the score to
 * SetResult, which stores the genome, advances indIndex and records the fitness in the shared
 * FitnessManager. Once every individual has been handed out, GetPopulation runs selection,
 * mutation and crossover and starts again at index 0. The population and operators are built on
 * the first GetPopulation after construction or Reset, so later operator settings apply only when
 * they are rebuilt.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Plugins.Darwin;
using Jaltavan.Plugins.Optimization.Properties;

namespace Jaltavan.Plugins.Optimization
{
	public class GAOptimizer : BasicOptimizer<double>, CustomProgressUIHolder
	{
		Population current;
		Selector sel;
		Mutator mut;
		Crossover co;
		
		GaPUI gui;
		
		SupervisedBatchOptimizer<double> dad;
		/// <summary>
		/// Shared by SetResult, which writes scores into it, and by the Roulette, Tournament and
		/// ArgMax selectors, which read scores back during selection.
		/// </summary>
		FitnessManager man = new FitnessManager();
		
		CrossoverMode cmod = CrossoverMode.DoublePoint;
		MutatorMode mmod;
		SelectorMode smod = SelectorMode.Tournament;

		double mutprob = 0.1;

		int popSize = 20;
		int genSize = 100;
		/// <summary>
		/// Index of the individual GetPopulation returns and also the slot SetResult overwrites.
		/// Only SetResult advances it, so GetPopulation returns the same individual until a result
		/// arrives.
		/// </summary>
		int indIndex = 0;

		/// <summary>
		/// With the defaults, Exemplars becomes 20 * 100 = 2000. The null check matters because
		/// Genetica constructs this object before assigning its Core.
		/// </summary>
		public GAOptimizer(SupervisedBatchOptimizer<double> dad)
		{
            this.dad = dad;
			gui = new GaPUI(this);
	
			bestpop = null;

			if(dad.Core != null)
				dad.Core.Exemplars = popSize * genSize;
		}

		public double MutProb
		{
			get { return mutprob; }
			set { mutprob = value; }
		}

		public CrossoverMode CrossoverStyle
		{
			get { return cmod; }
			set { cmod = value; }
		}


		public MutatorMode MutatorStyle
		{
			get { return mmod; }
			set { mmod = value; }
		}

		public SelectorMode SelectorStyle
		{
			get { return smod; }
			set { smod = value; }
		}

		public int GenSize
		{
			get { return genSize; }
			// Keeps Exemplars equal to popSize * genSize. This setter and PopSize's read dad.Core
			// directly.
			set { genSize = value; dad.Core.Exemplars = popSize * genSize; }
		}

		public int PopSize
		{
			get { return popSize; }
			set { popSize = value; gui.Populations = popSize; dad.Core.Exemplars = popSize * genSize;}
		}

		/// <summary>
		/// Clearing current makes the next GetPopulation rebuild the population and operators, and
		/// InitPopulation then sets bestfit back to double.MinValue.
		/// </summary>
		public override void Reset()
		{
			current = null;
			bestpop = null;
			bestfit = 0;
		}

        public override double[] GetPopulation(double[] currentPopulation)
        {
            if (current == null)
            {
                InitPopulation(currentPopulation.Length, popSize);
                indIndex = 0;
                gui.Populations = popSize;
                gui.SetPopulation(indIndex);
                // Runs the GenSize setter so Exemplars is recomputed from the current sizes.
                GenSize = genSize;
                gui.SetExemplar(GenSize);
            }

            if (indIndex < current.Size)
            {
                return Chromosome2Double(current[indIndex]);
            }
            else
            {
                // The next generation is formed by selecting, then mutating, then crossing, each
                // in place on current.
                current.SelectNext(sel);

                current.Mutate(mut);

                // A genome of one gene has no cut point to cross at (the crossovers would draw
                // one for ever).
                if (current[0].Length > 1)
                    current.Cross(co);

                gui.Populations = popSize;
                gui.SetPopulation(indIndex);
                indIndex = 0;
                return Chromosome2Double(current[indIndex]);
            }
        }

        /// <summary>
        /// Every chromosome is built from a GeneDouble(-1, 1) prototype with one gene per value in
        /// the incoming array.
        /// </summary>
        public void InitPopulation(int length,int size)
        {
            Chromosome one = new Chromosome(new GeneDouble(-1, 1), length);
            current = new Population(one, size);
            InitOperators();
            bestfit = double.MinValue;
        }

        public void InitOperators()
        {
            switch (SelectorStyle)
            {
                case SelectorMode.Roulette: sel = new SelectorRoulette(man); break;
                case SelectorMode.Random: sel = new SelectorRandom(); break;
                case SelectorMode.Tournament: sel = new SelectorTournament(man); break;
                case SelectorMode.ArgMax: sel = new SelectorArgMax(man, 0.5); break;
            }

            switch (MutatorStyle)
            {
                case MutatorMode.Uniform: mut = new MutatorUniform(mutprob); break;
                case MutatorMode.Swap: mut = new MutatorBitSwap(mutprob); break;
            }

            switch (CrossoverStyle)
            {
                case CrossoverMode.SinglePoint: co = new CrossoverSinglePoint(); break;
                case CrossoverMode.DoublePoint: co = new CrossoverDoublePoint(); break;
                case CrossoverMode.Random: co = new CrossoverDoublePoint(); break;
                case CrossoverMode.Alternating: co = new CrossoverAlternating(); break;
            }
        }

        /// <summary>
        /// Each gene must be a GeneDouble, or the cast throws InvalidCastException.
        /// </summary>
        public static double[] Chromosome2Double(Chromosome c)
		{
			List<double> d = new List<double>();

			foreach(Gene a in c.Genes)
			{
				GeneDouble gd = (GeneDouble) a;
                d.Add((double)gd.Value);
			}
			
			return d.ToArray();
		}

        /// <summary>
        /// Builds a chromosome of the same length and overwrites each gene's value, so it inverts
        /// Chromosome2Double.
        /// </summary>
        public static Chromosome Double2Chromosome(double[] d)
		{
			Chromosome c = new Chromosome(new GeneDouble(-1, 1), d.Length);

			for(int i = 0; i < d.Length; i++)
			{
				c[i].Value = d[i];
			}

			return c;
		}
		
		/// <summary>
		/// Writes at indIndex and then increments it, so each call fills the slot GetPopulation
		/// just handed out.
		/// </summary>
		public override void SetResult(double fitness,double[] genome)
		{
			current[indIndex++] = Double2Chromosome(genome);
            // The incoming fitness is inverted so that larger is better, matching the
            // Maximize objective below.
            fitness = FitnessInverter.Invert(fitness);
            // bestfit starts at double.MinValue, so the first genome scored is recorded as best.
            if (fitness > bestfit)
            {
                bestpop = genome;
                bestfit = fitness;
            }
            // Recorded under the genome's computed key so selectors can find it later through
            // GetFitness.
            man.AddFitness(genome, fitness);
		}

		static Random rg = new Random();

		#region CustomProgressUIHolder Members

		/// <summary>
		/// Exposes the GaPUI built in the constructor as this optimizer's progress display.
		/// </summary>
		CustomProgressUI CustomProgressUIHolder.CustomUI
		{
			get { return gui; }
		}

		#endregion
	}


	/// <summary>
	/// Looks up fitness by a double computed from a genome's values. Genomes that compute the same
	/// key share one entry.
	/// </summary>
	public class FitnessManager : FitnessOperator
	{
        Dictionary<double, double> fitnessTable = new Dictionary<double, double>();

		public void AddFitness(double[] genome,double fitness)
		{
			// Indexer assignment overwrites any earlier fitness stored under the same key.
			fitnessTable[HashDoubleArray(genome)] = fitness;
		}

		/// <summary>
		/// Example for [1, 2]: the loop adds 1/2 + 2/1 = 2.5 and subtracts (1 - 2) * (1 + 2) = -3,
		/// giving 5.5. It then adds 1 and subtracts 2, giving 4.5. A single value gives 0, an empty
		/// array throws IndexOutOfRangeException, and a zero value makes a division yield infinity
		/// or NaN.
		/// </summary>
		private double HashDoubleArray(double[] array)
		{
			double h = 0;

			for(int i = 0; i < array.Length-1; i++)
			{
				h += array[i] / array[i + 1] + array[i + 1] / array[i];
				h -= (array[i] - array[i + 1]) * (array[i] + array[i + 1]);
			}
			
			h += array[0];
			h -= array[array.Length - 1];

			return h;
		}

		/// <summary>
		/// Throws KeyNotFoundException unless a genome with the same key went through SetResult.
		/// </summary>
		public double GetFitness(Chromosome c)
		{
			double[] d = GAOptimizer.Chromosome2Double(c);

			return fitnessTable[HashDoubleArray(d)];
		}


        /// <summary>
        /// Always reports Maximize and ignores assignments, which fits the inverted fitness stored
        /// by SetResult.
        /// </summary>
        public FitnessObjective Objective
        {
            get { return FitnessObjective.Maximize; }
            set { }
        }
	}
}
