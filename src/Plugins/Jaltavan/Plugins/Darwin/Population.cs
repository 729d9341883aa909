using System;

namespace Jaltavan.Plugins.Darwin
{
	/// <summary>
	/// A bunch of chromosomes
	/// </summary>
	public class Population : System.Object
  {
    private Chromosome[] pop;

    #region constructors
    /// <summary>
    ///Instantiates a new Population object which consist of 'size' amount of random
    ///chromosomes that are reflections of the 'root' Chromosome.
    /// </summary>
    /// <param name="root">The Chromosome type the Population should consist of</param>
    /// <param name="size">How many Chromosomes the Population should consist of</param>
    public Population(Chromosome root, int size)
    {
      // A size of zero gives an empty population; Cross then does nothing and the averages divide
      // by zero.
      pop = new Chromosome[size];

      for(int i=0; i<size; i++) 
      {
        pop[i] = new Chromosome(root);
				//Randomize all the genes
        pop[i].Scramble();
      }     
    }
    #endregion
    #region public methods

    /// <summary>
		/// Crossover the current population accourding to the crossover object given.
		///</summary>
		///<param name="co">The Crossover object to use to cross the Chromosomes</param>
		///<remarks> 
		/// If the population has an uneven count of chromosomes the last one 
		/// will not be mated. So in order to make sure each Chromosome in the 
		/// Population is mated the Population needs to have an even number of 
		/// Chromosomes.
		///</remarks> 
    public void Cross(Crossover co) 
    {
      // An odd last chromosome is dropped, so an odd population shrinks by one each generation.
      Chromosome[] tmp = new Chromosome[pop.Length - (pop.Length%2 == 0 ? 0 : 1)];
      for(int i=0; i<tmp.Length; i+=2)
      {
        // Children may be the parents themselves when a crossover decides not to cross.
        Chromosome[] children = co.Cross(pop[i], pop[i+1]);
        tmp[i] = children[0];
        tmp[i+1] = children[1];
      }
      Chromosomes = tmp;
    }

		/// <summary>
		///Selects a new generation from the current generation with the specified Selector object
		///</summary>
		/// <param name="s">The Selector object to use when populating the population</param>	
		public void SelectNext(Selector s) 
    {
			// Adopts the selector's array, whose size may differ from the current one.
			Chromosomes = s.Select(this).Chromosomes;
    }

		/// <summary>
		/// Retrieves the fittest Chromosome of the population / generation
		///</summary>
		/// <param name="f">The FitnessOperator object to use</param>	
		public Chromosome GetBestChromosome(FitnessOperator f)
    {
      //find argmax
      int index = 0;
      // Starts at a fixed floor, so if every fitness is at or below it the first chromosome is
      // returned.
      double fitness = -10000000;
			double tmp;
      for(int i=0; i<Chromosomes.Length; i++) 
      {
				if( (tmp = f.GetFitness(Chromosomes[i])) > fitness) 
        {
          fitness = tmp;
          index = i;
        }
      }
      return Chromosomes[index];
    }

		/// <summary>
		///Returns the average fitness of the population
		///</summary>
		/// <param name="f">The FitnessOperator object to use</param>	
    public double GetFitness(FitnessOperator f)
    {
      double fit = 0;
      for(int i=0; i<Size; i++) 
      {
        fit += f.GetFitness(Chromosomes[i]);
      }
      // Average over all chromosomes; an empty population gives NaN.
      return fit/Size;
    }

		/// <summary>
		///Returns the maximum fitness retrieved from the population
		///</summary>
		/// <param name="f">The FitnessOperator object to use</param>	
    public double GetMaxFitness(FitnessOperator f) 
    {
      // Uses the smallest double as the floor, unlike GetBestChromosome.
      double max = Double.MinValue;
      for(int i=0; i<Size; i++) 
      {
        double tmp;
        if( (tmp = f.GetFitness(Chromosomes[i])) > max) 
          max = tmp;
      }      
      return max;
    }

    /// <summary>
    ///Mutates each chromosomes (with regards to some probability object)
    ///</summary>
    /// <param name="m">The Mutator object to use</param>
    public void Mutate(Mutator m)
    {
      // Each chromosome takes the gene array returned by the mutator.
      for(int i=0; i<pop.Length; i ++)
        pop[i].Mutate(m);
    }
		///<summary>
		///Returns the values of the population as a string
		///</summary>
		/// <returns>The values of the population as a string (in the format of (val, ..., val)</returns>
		public override string ToString() 
		{
			string retVal = "";
			for(int i=0; i < Size; i++) 
			{
				retVal += Chromosomes[i].ToString()+"\n";
			}
			return retVal;
		}
		#endregion

    #region accessors
		///<value>Retrieves the Chromosomes of the Population</value>
		public Chromosome[] Chromosomes 
    {
      get {return pop;}
      set {pop = value;}
    }

    ///<value>Retrieves or sets a specific Chromosome from the population</value>
    ///<param name="index">Chromosome index wanted</param>
    public Chromosome this[int index] 
    {
      get {return pop[index];}
      set {pop[index] = value;}
    }

    /// <value>Retrieves the size of the population</value>
    public int Size 
    {
      get {return pop.Length;}
    }
    #endregion
  }
}
