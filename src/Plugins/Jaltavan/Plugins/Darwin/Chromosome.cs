using System;

namespace Jaltavan.Plugins.Darwin
{
	/// <summary>
	/// Chromosome represents a heterogenic directed graph of genes.
	/// </summary>
	public class Chromosome: System.Object 
	{
        protected Gene[] genes;
		private static Random rg = new Random();
		#region constructors
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="clone">A chromosome to copy from</param>
		public Chromosome(Chromosome clone) 
		{
            // Every gene is a fresh object of the same runtime type, so the copy never shares
            // genes with the source. The gene type needs a public parameterless constructor for
            // Activator.
            Genes = new Gene[clone.Length];
            for(int i =0; i < Genes.Length; i ++)
            {
                Genes[i] = (Gene)Activator.CreateInstance(clone[i].GetType());
                // Clone copies bounds and value; the value is set again below.
                Genes[i].Clone(clone[i]);
                Genes[i].Value = clone[i].Value;
            }
		}

        /// <summary>
        /// Constructs a new Chromosome with the type of a Gene
        /// </summary>
        /// <param name="geneType">The Gene that spedifies what type of Gene the chromosome should have</param>
        /// <param name="length">The length of the Chromosome</param>
        public Chromosome(Gene geneType, int length) 
        {
            Genes = new Gene[length];
            for (int i =0; i < Genes.Length; i ++)
            {
                // Each gene copies the template's bounds and then gets its own random value.
                Genes[i] = (Gene)Activator.CreateInstance(geneType.GetType());
                Genes[i].Clone(geneType);
                Genes[i].Value = Genes[i].getRandom();
            }
        }
		#endregion
		#region public methods
		/// <summary>
		/// Retrieves or sets we IG tree Chromosome is composed of.
		/// </summary>
        public Gene[] Genes 
		{
            get {return genes;}
            set {genes = value;}	
		}

		/// <summary>
		/// Mutates the chromosomes based upon the Mutator object supplied.
		/// </summary>
		public void Mutate(Mutator m)
		{
			// The mutators shown change this chromosome in place and return it.
			Genes = m.Mutate(this).Genes;
		}

        /// <summary>
        /// Scrambles the Chromosome
        /// </summary>
        /// <remarks>
        /// This method will randomize all genes within the chromosome.
        /// </remarks>
        public void Scramble()
        {
            // Keeps each gene's bounds or alphabet; only values change.
            for (int i=0; i < Genes.Length; i ++)
            {
                Genes[i].Value = Genes[i].getRandom();
            }
        }

		///<summary>
		///Returns the current state of the Chromosome
		///</summary>
		///<implementation>
		/// This implementation returns the currents state as a list of values
		///</implementation>
		/// <returns>
		/// A string representation of the contents of the Chromosome 
		/// (for instance, [ val, ..., val ])
		/// </returns>
		public override string ToString() 
		{
			string retVal = "[ ";
            foreach (Gene c in Genes)
				retVal += c.ToString()+" ";
			return retVal + " ]";
		}
		#endregion
		#region accessors
		/// <value>Retrieves the number of genes the Chromosome is composed of.</value>
		public int Length 
		{
            get {return Genes.Length;}
		}

		///<value>Retrieves a gene in the Chromosome based upon it's position</value>
		///<param name=" index">Gene index wanted</param>
		public Gene this[int index] 
		{
			get {return Genes[index];}
			set {Genes[index] = value;}
		}

		#endregion
    }
}
