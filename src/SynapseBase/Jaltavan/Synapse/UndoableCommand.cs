namespace Jaltavan.Synapse
{
	/// <summary>
	/// A change that the commander can undo and redo. Execute makes the change, UnExecute takes
	/// it back; the CommandStack calls them in turn.
	/// </summary>
	public interface UndoableCommand
	{
		void Execute();
		void UnExecute();
	}
}
