namespace Jaltavan.Plugins.Darwin
{
	/// <summary>
	/// Terminates the evolution process after a certain amount of epochs.
	/// </summary>
	public class TerminatorEpoch: GaTerminator {
		/// <summary>
		/// Only written by Terminate; false until the limit is reached.
		/// </summary>
		private bool terminated;
		private int epochs;
		private int currentEpoch;

		#region constructors
		/// <summary>
		/// Constructs a terminator that will terminate the evolution of a population
		/// after a certain amount of epochs.
		/// </summary>
		/// <param name="epochs">The total number of epochs</param>
		public TerminatorEpoch(int epochs) 
		{
			this.epochs = epochs;
		}
		#endregion
		#region public methods
		/// <summary>
		/// Controlls the state of the terminator
		/// </summary>
		/// <param name="p">The population to consider</param>
		/// <returns>True if the evolution has terminated, otherwise false.</returns>
		public bool Terminate(Population p) 
		{
			// The check runs before the increment, so Terminate returns false exactly epochs times
			// and then true on every later call. Zero or a negative count stops before the first
			// generation.
			if(epochs <= currentEpoch) 
			{
				terminated = true;
				return true;
			} 
			// Counted only on calls that let evolution continue.
			currentEpoch ++;
			terminated = false;
			return false;
		}
		#endregion
		#region accessors
		/// <summary>
		/// The total number of epochs
		/// </summary>
		public int TotalEpochs 
		{
			get {return epochs;}
		}

		public int CurrentEpoch
		{
			get {return currentEpoch;}
		}
		///<value>Returns true if the evolution process has terminated, 
		///otherwise false</value>
		public bool Terminated 
		{
			get {return terminated;}
		}

		#endregion
	}
}
