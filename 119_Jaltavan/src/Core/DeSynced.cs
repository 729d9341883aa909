namespace Jaltavan.Core
{
	/// <summary>
	/// A view that may lag behind its components and is brought in step by SyncGui, which the
	/// designer's guardian timer calls on the GUI thread.
	/// </summary>
	public interface DeSynced
	{
		void SyncGui();
	}
}
