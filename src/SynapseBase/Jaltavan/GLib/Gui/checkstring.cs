/*
 * Delegate that tests a string and returns a bool verdict.
 */
namespace Jaltavan.GLib.Gui
{
	public delegate bool CheckString(string str);
}
