/*
 * Keeps an undo/redo history. pos splits the list: entries before pos can be undone, and entries
 * from pos onward can be redone. Push discards the redo tail, appends the new command and trims
 * the oldest entries when a limit applies. Undo and Redo move pos and call UnExecute or Execute.
 * The limit settings are reloaded whenever the global configuration changes.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Core;
namespace Jaltavan.Synapse
{
	/// <summary>
	/// Summary description for CommandStack.
	/// </summary>
	public class CommandStack
	{
				/// <summary> Current position in command stack </summary>
				int pos = 0;

				/// <summary> Wheather or not there is a limit on the number of undo steps </summary>
				bool limited = false;

				/// <summary> Contains the currently active commands </summary>
				List<UndoableCommand> list = new List<UndoableCommand>();

				/// <summary> The number of steps that can be undone </summary>
				int stacklimit = 20;

				/// <summary> An empty constructor. During construction the constructor attempts
				/// to load any user or site settings that set the above properties
				/// </summary>
		public CommandStack()
		{
			// Load any setting from file
			LoadSettings();
			// Register to be notified if settings should get reliaded
			ConfigManager.GlobalConfigChanged += new EmptyEventHandler(LoadSettings);
		}

				/// <summary> The method that (re)loads user or site settings that are 
				/// valid for the command stack functionality. 
				/// </summary>
                void LoadSettings()
                {
                    // The current field values serve as defaults when a parameter is not
                    // configured.
                    limited = ConfigManager.GetParam("Synapse_LimitUndoStack", limited);
                    stacklimit = ConfigManager.GetParam("Synapse_UndoLevels", stacklimit);
                }

				/// <summary> This method pushes a UndoableCommand specified by the
				/// parameter onto the command stack. It also removes any commands
				/// that are to be redone.
				/// </summary>
				public void Push(UndoableCommand com)
		{
			// If currently undone something then remove old redo commands
			if (list.Count > pos) 
			{
				// Check if limit exceeded
				if (list.Count > stacklimit && limited && pos > 0) 
				{
					// Example: 22 entries, pos 5, limit 20 and limited set. The oldest entry is
					// dropped, making pos 4, and RemoveRange then keeps only the four undoable
					// entries.
					list.RemoveAt(0);pos--;
					// After removing one command the stack is too big by one so remove all previously
					// undone commands....
				}
				list.RemoveRange(pos,list.Count-pos);
			}
			// Add the new command
			list.Add(com);
			// After a push, pos always equals list.Count, so nothing is left to redo.
			pos++;
			LimitCurrentStack();
		}

				/// <summary>
				/// This method pops the last command from the command stack.
				/// <remarks>
				/// Does not execute the command as the COMMAND class should
				/// use his logic for this.
				/// Commonly, you would use this method to remove insignificant 
				/// commands such as MouseMove.
				/// </remarks>
				/// </summary>
				public void Pop()
		{
			if(list.Count>0)
			{
				list.RemoveAt(list.Count-1);
				// pos drops only when the removed entry was undoable. Removing a redo entry leaves
				// pos unchanged.
				if(pos>list.Count)
					pos--;
			}
		}

				/// <summary> Redoes the command that previously was undone 
				/// </summary>
				public void Redo()
		{
			if (pos < list.Count) 
			{
				// Executes the command at pos, then advances pos past it.
				list[pos++].Execute();
			}
		}

				/// <summary> Undoes the previous command
				/// </summary>
				public void Undo()
		{
			if (pos > 0) 
			{
				// pos is decremented first, so the most recently executed command is the one
				// undone.
				list[--pos].UnExecute();
			}
		}

				/// <summary> Clears all the commands of the command stack
				/// </summary>
				public void Clear()
		{
			list.Clear();
			pos = 0;
		}

				#region Settings
				/// <summary> Determines if the command stack will keep commands that exceed a limit
				/// or not. I.e. if set to true only StackLimit number of steps can be undone 
				/// otherwise an unlimited number of steps can be undone if memory allows.
				/// Changing this value during runtime might truncate the undo stack
				/// </summary>
				public bool Limited
				{
					get{ return limited;}
					set{
							limited = value;
							// Remove the first commands if currently too long
							LimitCurrentStack();}
		}

				/// <summary> Determines how many redo/undo operations that can be stored.
				/// If stacklimit changes at runtime there might be commands removed
				/// from the undo stack.
				/// </summary>
				public int StackLimit
				{
					get{ return stacklimit;}
					set{stacklimit = value;
						// Remove the first commands if currently too long
						LimitCurrentStack();}
		}
        /// <summary> Removes the first commands if limited and command stack exceeds stack limit </summary>
        private void LimitCurrentStack()
        {
            // Never runs while limited is false. Example: limit 20, 22 entries, pos 22: the two
            // oldest entries go and pos becomes 20.
            while (list.Count > stacklimit && limited)
            {
                // With nothing left to undo, the farthest redo step goes instead.
                if (pos > 0)
                {
                    list.RemoveAt(0);
                    pos--;
                }
                else
                    list.RemoveAt(list.Count - 1);
            }
            }

				#endregion

	}
}
