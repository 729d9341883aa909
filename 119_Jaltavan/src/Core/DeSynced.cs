namespace Jaltavan.Core
{
	/// <summary>
	/// A view that may lag behind its components. SyncGui brings it in step, which the designer's
	/// guardian timer calls on the GUI thread; ReDraw repaints it completely.
	/// </summary>
	public interface DeSynced
	{
		void ReDraw();
		void SyncGui();
	}
}
