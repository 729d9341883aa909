using System;

namespace Jaltavan.Plugins.Darwin
{
	/// <summary>
	/// The IG interface mandates operations that a Gene must provide when used with
	/// the Darwin API.
	/// </summary>
	public interface Gene
	{ 
		///<summary>
		///Should spit back a random value from an encapuslated gene.
		///</summary>
		///<returns>A random value bounded by the Gene constraints.</returns>
        object getRandom();
        /// <summary>
        /// Implementations cast the argument to their own type, so a gene of another type throws.
        /// </summary>
        void Clone(Gene g);
        object Value
        {
            get;
            set;
        }
	}
	
	/// <summary>
	/// GeneInteger provides a Gene whose encapsulted value is a integer
	/// </summary>
	public class GeneInteger: Gene
	{
		private int geneValue;
		private static Random rg = new Random();
		private int min, max;
		#region constructors
        /// <summary>
        /// Default Constructor. Instantiates a new IGInteger with random values
        /// </summary>
		public GeneInteger()
		{
			min = 0;
			max = 100;
			// Max is exclusive, so the default range yields 0 to 99.
			geneValue = (int)this.getRandom();
		}

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="g">An IGInteger to copy from, note that this method will not copy from an interface.</param>
        public GeneInteger(GeneInteger g)
        {
            this.Max = g.Max;
            this.Min = g.Min;
            // Copies the bounds but not the value; the value is newly random.
            this.geneValue = (int)this.getRandom();
        }
		
		/// <summary>
		/// Constructs a new IGInteger object.
		/// </summary>
		/// <param name="min">The lowest value the Gene may assume</param>
		/// <param name="max">The highest value the Gene may assume</param>
		public GeneInteger(int min, int max) 
		{
			this.max = max;
			this.min = min;
			geneValue = (int)this.getRandom();
		}
		#endregion
		#region private methods
		/// <summary>
		/// Random.Next excludes max, so max itself is never produced, and min greater than max
		/// throws.
		/// </summary>
		private int getRandomInteger(int min, int max) 
		{
			return rg.Next(min, max);
		}
		#endregion
		#region public methods
		public virtual void Clone(Gene g)
		{
			// Throws InvalidCastException when g is not a GeneInteger or subclass.
			GeneInteger ic = (GeneInteger)g;
			this.Min = ic.Min;
			this.Max = ic.Max;
            this.Value = ic.Value;
		}

		///<summary>
		///Returns a random value bounded by the IG constraints
		///</summary>
		/// <returns>A random value bounded by the IG constraints</returns>
		public virtual object getRandom() 
		{
			int temp = this.getRandomInteger(min,max);
			return temp;
		}

		///<summary>
		///Returns the encapsulated Gene value
		///</summary>
		/// <returns>The encapsulated Gene value</returns>
		public override string ToString() 
		{
			return ""+(int)Value;
		}
		#endregion
		
		#region accessors

		///<value>Returns or sets the encapsulted integer value of the Gene</value>
		public virtual	object Value
        {
            get {return geneValue;}
            // Only boxed int is accepted; other numeric types throw on unboxing.
            set {geneValue = (int)value;}
		}

		///<value>Sets or returns the lowest allowed value for the encapsulated integer</value>
		///<remarks>A random value is generated so that this constraint will not be breached</remarks>
		public int Min 
		{
			get {return min;}
			set {min = value;}
		}

		///<value>Sets or returns the highest allowed value for the encapsulated integer</value>
		///<remarks>A random value is generated so that this constraint will not be breached</remarks>
		public int Max 
		{
			get {return max;}
			set {max = value;}
		}	
		#endregion
	}

	/// <summary>
	/// GeneCharacter provides a Gene which encapsulates a character value
	/// </summary>
	public class GeneCharacter : GeneInteger
	{
		///<summary>
		///Default Constructor
		///</summary>
		public GeneCharacter()
		{
			// The base constructor has already drawn a value in 0 to 99 before these bounds apply,
			// so the first value may lie outside them. Later draws lie in 32 to 95 because Max is
			// exclusive.
			Max = 96;
			Min = 32;
		}

		/// <summary>
		///Returns the encapsulated character value
		///</summary>
		/// <returns>a character</returns>
		public override string ToString() 
		{
			// Casting an int to char gives the character with that code.
			return ""+(char)(int)Value;
		}
	}

	/// <summary>
	/// GeneDouble provides a Gene which encapsulates a double value
	/// </summary>
    public class GeneDouble : Gene
	{
		private double geneValue;
		private double min, max;
		private static Random rg = new Random();
		///<summary>
		///Default Constructor
		///</summary>
		public GeneDouble()
		{
			min = 0;
			max = 100;
            geneValue = (double)this.getRandom();
		}

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="g">An IGInteger to copy from, note that this method will not copy from an interface.</param>
        public GeneDouble(GeneDouble g)
        {
            this.Max = g.Max;
            this.Min = g.Min;
            // Copies bounds but the value is freshly random.
            this.geneValue = (double)this.getRandom();
        }

		/// <summary>
		/// Constructs a new IGInteger object.
		/// </summary>
		/// <param name="min">The lowest value the Gene may assume</param>
		/// <param name="max">The highest value the Gene may assume</param>
		public GeneDouble(double min, double max) 
		{
			this.max = max;
			this.min = min;
            geneValue = (double)this.getRandom();
		}

		#region accessors and methods
        public void Clone(Gene g)
        {
            GeneDouble ic = (GeneDouble)g;
            this.Min = ic.Min;
            this.Max = ic.Max;
            this.Value = ic.Value;
        }
		///<value>Sets or returns the lowest allowed value for the encapsulated integer</value>
		public double Min 
		{
			get {return min;}
			set {min = value;}
		}

		///<value>Sets or returns the highest allowed value for the encapsulated integer</value>
		public double Max 
		{
			get {return max;}
			set {max = value;}
		}	

		///<value>Sets or returns the encapsulted double value of the Gene</value>
        public object Value
        {
            get {return (double)geneValue;}
            set {geneValue = (double)value;}
		}
		
		///<summary>
		///Returns a random double value bounded by the constraints specified earlier.
		///</summary>
		/// <returns>A random double within the constraints specified</returns>
		private double getRandomDouble(double min, double max) 
		{
			// Gives values from min up to but excluding max; for min 0 and max 100, a draw of 0.25
			// yields 25.
			double temp = rg.NextDouble() * (max-min) + min;
			return temp;
		}

		///<summary>
		///Returns a random value set by private members that is bounded by the specified constraints
		///</summary>
		/// <returns>a random value</returns>
        public object getRandom()
        {
            double temp = this.getRandomDouble(min, max);
            return temp;
        }

		/// <summary>
		///Returns the encapsulted double value
		///</summary>
		/// <returns>a double value</returns>
		public override string ToString() 
		{
			return ""+(double)geneValue;
		}		
		#endregion
	}

	/// <summary>
	/// GeneSymbol provides a Gene which encapsulates a string value
	/// </summary>
    public class GeneSymbol : Gene
    {
		private string geneValue;
		private string[] alphabet;
        private static Random rg = new Random();

		#region constructors
		///<summary>
		///Default Constructor.
		///</summary>
		public GeneSymbol()
		{
			//Initialize an alphabetic array from 32->125
			alphabet = new string[94];
			for (int i=0; i < alphabet.Length; i ++)
			{
				alphabet[i] = char.ToString((char)(i+32));
			}
            
			//Create a random element
			geneValue = (string)this.getRandom();
		}

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="g">An IGInteger to copy from, note that this method will not copy from an interface.</param>
        public GeneSymbol(GeneSymbol g)
        {
            // Shares the same array instance rather than copying it.
            this.Alphabet = g.Alphabet;
            geneValue = (string)this.getRandom();
        }

		/// <summary>
		///Constructs a new IGSymbol object.
		///</summary>
		/// <param name="alphabet">A string array of symbols of which to construct the String 
		///of this object from.</param>
		public GeneSymbol(string[] alphabet) 
		{
			this.alphabet = alphabet;
            geneValue = (string)this.getRandom();
		}
		#endregion
		#region private methods

		///<summary>
		///returns a random symbol from the alphabet specified.
		///</summary>
		/// <returns>a string representation of a random symbol (Part of an alphabet)</returns>
		private string getRandomSymbol() 
		{
			// An empty alphabet throws.
			return alphabet[rg.Next(alphabet.Length)];
		}

		#endregion
		#region public methods
        public void Clone(Gene g)
        {
            GeneSymbol ic = (GeneSymbol)g;
            // Alphabets are shared by reference between clones, so changing one array affects
            // every gene cloned from it.
            this.Alphabet = ic.Alphabet;
            this.Value = ic.Value;
        }
		///<summary>
		///Returns a random symbol from the alphabet specified.
		///</summary>
		/// <returns>a string representation of a random symbol (Part of an alphabet)</returns>
        public object getRandom()
        {
            string temp = this.getRandomSymbol();
            return temp;
		}
		#endregion
		#region accessors

		///<summary>
		///Sets or returns the encapsulated array of symbols.
		///</summary>
		/// The element encapsulated will only contain element specified in the alphabet.
		public string[] Alphabet 
		{
			get { return alphabet; }
			set {alphabet = value; }
		}

		///<summary>
		///Sets or returns the encapsulted symbol of the Gene
		///</summary>
		/// <returns>
		///a string symbol of the Gene
		///</returns>
        public object Value
        {
            get {return geneValue;}
            set {geneValue = (string)value;}
		}

		///<summary>
		///Returns the encapsulted symbol of the Gene
		///</summary>
		/// <returns>
		///a string symbol of the Gene
		///</returns>
		public override string ToString() 
		{
			return geneValue;
		}
		#endregion
	}


}
