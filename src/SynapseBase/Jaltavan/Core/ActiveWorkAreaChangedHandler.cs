using Jaltavan.Synapse;

namespace Jaltavan.Core
{
	/// <summary>
	/// Raised by the Nexus when another work area becomes the active one.
	/// </summary>
	public delegate void ActiveWorkAreaChangedHandler(WorkArea nowActive);
}
