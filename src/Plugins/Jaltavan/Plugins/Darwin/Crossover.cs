using System;

namespace Jaltavan.Plugins.Darwin
{
    /// <summary>
    /// Defines a Crossover interface.
    /// </summary>
    public interface Crossover
    {
        /// <summary>
        /// Creates two new Chromosomes based upon the contents of a sepcific Crossover mechanism
        /// </summary>
        /// <param name="father">The first parent Chromosome</param>
        /// <param name="mother">The second parent Chromosome</param>
        /// <returns>An array of Chromosomes</returns>
        Chromosome[] Cross(Chromosome father, Chromosome mother);

        ///<value>The total probability that a pair of Chromosomes will Crossover</value>
		double Probability
		{
			get; set;
		}
    }

	/// <summary>
	/// Performs a single point crossover between two chromosomes according to some rules 
	/// (please see below) with a certain probability.
	/// </summary>
    public class CrossoverSinglePoint : Crossover 
	{
		private static Random rg = new Random();
        /// <summary>
        /// Crossing always happens unless Probability is lowered.
        /// </summary>
        private double prob = 1.0;

        /// <summary>
        /// Constructs a new CrossoverSinglePoint based upon a probability of crossoving.
        /// </summary>
        public CrossoverSinglePoint()
        {
        }

        /// <summary>
		///Performs the single crossover between two chromosomes
		///</summary>
		/// <param name="mother">Left part</param>
		/// <param name="father">Right part</param>
		///<returns>An array with two new Chromosomes</returns>
        public Chromosome[] Cross(Chromosome father, Chromosome mother)
        {
            Chromosome[] children = new Chromosome[2];

            if (rg.NextDouble() <= prob)
            {
                int mid = 0;
                // A cut point of 0 is rejected so each child gets at least one gene from the other
                // parent. A chromosome of length 1 never leaves this loop.
                while (mid == 0)
                {
                    mid = rg.Next(father.Length);
                }

                Chromosome first = new Chromosome(father);
                Chromosome second = new Chromosome(mother);
                for(int i=0; i<mid; i++)
                {
                    // Gene objects from the parents are placed into the children, so parent and
                    // child then share genes and a later in-place mutation affects both.
                    first.Genes[i] = mother.Genes[i];
                }

                for(int i=0; i<mid; i++)
                {
                    second.Genes[i] = father.Genes[i];
                }
                children[0] = first;
                children[1] = second;
            }
            else
            {
                // Without crossing the parents themselves are returned, not copies.
                children[0] = father;
                children[1] = mother;
            }
            return children;
        }

        ///<value>Retrieves or sets the probability of crossing two Chromosomes</value>
        public double Probability
        {
            get {return prob;}
            set {prob = value;}
        }
    }

	/// <summary>
	/// Performs a single point crossover between two chromosomes according to some rules
	/// (please see below) with a certain probability. The probability of a certain parents 
	/// contribution to the offspring is based upon the "goodness" (in terms of the fitness operator) 
	/// of said chromosome.
	/// </summary>
	public class CrossoverFitnessProprotional : Crossover 
	{
		private static Random rg = new Random();
        private double prob = 1.0;
        private FitnessOperator fop;

        /// <summary>
        /// Constructs a new CrossoverFitnessProprotional based upon a certain fitness operator.
        /// </summary>
        /// <param name="fop">The FitnessOperator to use</param>
        public CrossoverFitnessProprotional(FitnessOperator fop)
        {
            this.fop = fop;
        }

        /// <summary>
		/// Crosses two Chromosomes according to the properties of the fitness operator specified 
		/// during object creation.
		/// </summary>
		/// <param name="mother">The first parent</param>
		/// <param name="father">The second parent</param>
		/// <returns>An array with two new Chromosomes</returns>
        public Chromosome[] Cross(Chromosome father, Chromosome mother)
        {
            Chromosome[] children = new Chromosome[2];
            if (rg.NextDouble() <= prob)
            {
                double fat = fop.GetFitness(father);
                double mot = fop.GetFitness(mother);
                children[0] = new Chromosome(father);
                children[1] = new Chromosome(mother);

                // Assumes positive fitness; both zero gives NaN, and negative values give shares
                // outside 0 to 1.
                double pcf = fat / (fat + mot);
                double pwm = mot / (fat + mot);

                double[] cp = new double[2];
                // Both entries end up holding the larger share; only cp[0] is read.
                cp[0] = pcf > pwm ? pcf : pwm;
                cp[1] = pwm > pcf ? pwm : pcf;
                for (int i = 0; i < 2; i ++)
                    for (int j = 0; j < father.Length; j ++)
                    {
                        double tmp = rg.NextDouble();
                        // For example shares 0.7 and 0.3 give the fitter parent each gene with
                        // chance 0.7 and the weaker parent with chance 0.3. With equal shares
                        // each parent gives half the genes.
                        if (tmp < cp[0])
                        {
                            children[i].Genes[j] = pcf > pwm ? father[j] : mother[j];
                        }
                        else
                        {
                            children[i].Genes[j] = pcf > pwm ? mother[j] : father[j];
                        }
                    }
            }
            else
            {
                children[0] = father;
                children[1] = mother;
            }
            return children;
        }

        ///<value>Retrieves or sets the probability of crossing two Chromosomes</value>
        public double Probability
        {
            get {return prob;}
            set {prob = value;}
        }
	}
	
	/// <summary>
	/// Performs a double point crossover between two chromosomes according to some rules 
	/// (please see below) with a certain probability.
	/// </summary>
    public class CrossoverDoublePoint : Crossover 
	{
		private static Random rg = new Random();
        private double prob = 1.0;

        /// <summary>
        /// Constructs a new CrossoverDoublePoint based upon a probability of crossoving.
        /// </summary>
        public CrossoverDoublePoint()
        {
        }

        /// <summary>
        /// Performs the double crossover between two chromosomes according to the rule dictated 
        /// with a certain probability.
        /// </summary>
        /// <param name="mother">The first parent</param>
        /// <param name="father">The second parent</param>
        /// <returns>An array with two children</returns>
        public Chromosome[] Cross(Chromosome father, Chromosome mother)
        {
            Chromosome[] children = new Chromosome[2];

            if(rg.NextDouble() <= prob)
            {
                int mid1 = 0, mid2 = 0;
                // Needs at least two genes or the loop never ends.
                while(mid1 == mid2)
                {
                    mid1 = rg.Next(father.Length);
                    mid2 = rg.Next(father.Length);
                }

                if(mid2 < mid1)
                {
                    int tmp = mid1;
                    mid1 = mid2;
                    mid2 = tmp;
                }

                Chromosome first = new Chromosome(father);
                Chromosome second = new Chromosome(mother);
                
                // First child takes the mother's middle [mid1, mid2), the second child the
                // father's.
                for(int i=mid1; i<mid2; i++)
                    first.Genes[i] = mother.Genes[i];
                for(int i=mid1; i<mid2; i++)
                    second.Genes[i] = father.Genes[i];
                children[0] = first;
                children[1] = second;
            }
            else
            {
                children[0] = father;
                children[1] = mother;
            }
            return children;
        }

        ///<value>Retrieves or sets the probability of crossing two Chromosomes</value>
        public double Probability
        {
            get {return prob;}
            set {prob = value;}
        }
    }

	/// <summary>
	/// Performs an alternating crossover between two chromosomes (given a certain probability)
	/// </summary>
	public class CrossoverAlternating : Crossover 
	{
		private static Random rg = new Random();
        private double prob = 1.0;

        /// <summary>
        /// Constructs a new CrossoverAlterating based upon a probability of crossoving.
        /// </summary>
        public CrossoverAlternating()
        {
        }

        /// <summary>
        /// Performs the alternatinig crossover between two chromosomes with a certain 
        /// probability
        /// </summary>
        /// <param name="mother">The first parent</param>
        /// <param name="father">The second parent</param>
        /// <returns>An array with two children</returns>
        public Chromosome[] Cross(Chromosome father, Chromosome mother)
        {
            Chromosome[] children = new Chromosome[2];

            if(rg.NextDouble() <= prob)
            {
                children[0] = new Chromosome(father);
                children[1] = new Chromosome(mother);
                // Even positions of child 0 come from the mother and even positions of child 1
                // from the father; the odd positions keep the child's own copy.
                for(int i=0; i<father.Length; i++)
                {
                    if(i%2==0)
                    {
                        children[0].Genes[i] = mother[i];
                        children[1].Genes[i] = father[i];
                    }
                }
            }
            else
            {
                // Unlike the other crossovers, copies are returned even when no crossing takes
                // place.
                children[0] = new Chromosome(father);
                children[1] = new Chromosome(mother);
            }

            return children;
        }

        ///<value>Retrieves or sets the probability of crossing two Chromosomes</value>
        public double Probability
        {
            get { return prob; }
            set { prob = value; }
        }
    }

	/// <summary>
	/// Performs a completley random crossover between two chromosomes with a certain probability.
	/// </summary>
    public class CrossoverRandom : Crossover 
	{
		private static Random rg = new Random();
        private double prob = 1.0;
		
		/// <summary>
		/// Constructs a new CrossoverRandom based upon a probability of crossoving.
		/// </summary>
        public CrossoverRandom()
        {
        }

        /// <summary>
        /// Performs a random crossover between two chromosomes with a certain probability 
        /// given the crossover probability
        /// </summary>
        /// <param name="mother">The first parent</param>
        /// <param name="father">The second parent</param>
        /// <returns>An array with two children</returns>
        public Chromosome[] Cross(Chromosome father, Chromosome mother)
        {
            Chromosome[] children = new Chromosome[2];

            if(rg.NextDouble() <= prob)
            {
                for(int i=0; i<2; i++)
                {
                    children[i] = new Chromosome(father);
                    // Draws length/2 positions with repetition, so fewer distinct genes may be
                    // swapped; length 1 swaps none. Both children start from the father.
                    for(int j=0; j<father.Length/2; j++)
                    {
                        int index = rg.Next(father.Length);
                        children[i].Genes[index] = mother.Genes[index];
                    }
                }
            }
            else
            {
                children[0] = father;
                children[1] = mother;
            }
            return children;
        }

        ///<value>Retrieves or sets the probability of crossing two Chromosomes</value>
        public double Probability
        {
            get { return prob; }
            set { prob = value; }
        }
    }
}
