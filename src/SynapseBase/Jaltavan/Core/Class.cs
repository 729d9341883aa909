using System.Security.Permissions;

namespace Jaltavan.Core
{
	/// <summary>
	/// Base-class for all "light-weight" items.
	/// </summary>
	public abstract class Class
	{
	}
}
