namespace Jaltavan.Helpers
{
	/// <summary>
	/// Brings a view in step with the components it shows; called on the GUI thread.
	/// </summary>
	public delegate void DeSyncedHandeler();
}
