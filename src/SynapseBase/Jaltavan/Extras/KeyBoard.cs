/*
 * Tracks which keys and modifier keys are currently held, so code can query chords at any time.
 * The key event listeners or the Press/Release overloads update a 255-slot key-code array and an
 * accumulated modifier mask; the indexer and IsSemiPressed read both.
 */
using System.Windows.Forms;

namespace Jaltavan.Extras
{
	public class KeyBoard
	{
		public KeyBoard()
		{
		}
		
		public const Keys CAS = Keys.Shift | Keys.Control | Keys.Alt;
		
		private bool[] keys = new bool[255];
		private Keys mods = Keys.None;
		
		public void KeyDownEventListener(object sender, KeyEventArgs a) {
			Press(a.KeyValue & (int)Keys.KeyCode, a.Modifiers);
		}
		
		public void KeyUpEventListener(object sender, KeyEventArgs a) {
			// The mask passed is the set of modifiers no longer held, so releasing Shift while
			// Control stays down clears only Shift.
			Release(a.KeyValue & (int)Keys.KeyCode, ~a.Modifiers & Keys.Modifiers);
		}
		
		public void Press(Keys key) {
			Press((int)key & (int)Keys.KeyCode, key & Keys.Modifiers);
		}
		
		public void Release(Keys key) {
			Release((int)key & (int)Keys.KeyCode, key & Keys.Modifiers);
		}
		
		public void Press(int value,Keys modifiers) {
			keys[value] = true;
			mods |= modifiers;
		}
		
		public void Release(int value,Keys modifiers) {
			keys[value] = false;
			mods &= ~modifiers & Keys.Modifiers;
		}
		
		public bool IsSemiPressed(Keys key) {
			// True if any one of the requested modifiers is held, so Control|Shift matches with
			// only Control down.
			if ((key & mods) > 0) {
				return true;
			} else if ((int)key < 255) {
				return keys[(int)key];
			} else
				return false;
		}
		
		public bool IsPressed(Keys key) {
			return this[key];
		}
		
		public bool this[Keys key] {
			get {
				if ((int)key < 255) {
					return keys[(int)key];
				} else {
					// For Control|S, the modifier part is Control and the key part is 83, so both
					// must be held.
					Keys modifiers = key & CAS;
					if (modifiers == key) {
						return (modifiers & mods) == modifiers;
					} else {
						int value = (int)key & ~(int)Keys.Modifiers;
						return (modifiers & mods) == modifiers && keys[value];
					}
				}
			}
		}
		
	}
}
