using Jaltavan.Synapse;

namespace Jaltavan.Core
{
	/// <summary>
	/// A component that stands for another work area of the solution. It keeps the GUID of that
	/// work area, and the solution hands it the work area once all are loaded.
	/// </summary>
	public interface SubAreaHook
	{
		string WantedGUID { get; }
		WorkArea WorkArea { set; }
	}
}
