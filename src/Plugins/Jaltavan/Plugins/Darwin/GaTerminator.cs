namespace Jaltavan.Plugins.Darwin
{
	/// <summary>
	/// A common interface for deciding when the evolution process should stop.
	/// </summary>
	public interface GaTerminator
	{
		/// <summary>
		/// Controls the state of the terminator
		/// </summary>
		/// <param name="p">The population to consider</param>
		/// <returns>True if the evolution has terminated, otherwise false.</returns>
		bool Terminate(Population p);

		///<value>Returns true if the evolution process has terminated, 
		///otherwise false</value>
		bool Terminated
		{
			// Reflects the result of the last Terminate call, which is what PrintProgress polls
			// from another thread.
			get;
		}

		///<value>The current epoch</value>
		int CurrentEpoch
		{
			// Counts the calls to Terminate that returned false.
			get;
		}
	}
}
