using Jaltavan.Core;

namespace Jaltavan.Synapse.Design
{
	/// <summary>
	/// Raised by a display when the pointer springs one of its ports; from is true when a link
	/// starts there.
	/// </summary>
	public delegate void SpringPortTrapEventHandler(Display owner, PortRef port, bool from);
}
