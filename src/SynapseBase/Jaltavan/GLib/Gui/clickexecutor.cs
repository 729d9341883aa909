/*
 * Parameterless void delegate run as a click action.
 */
namespace Jaltavan.GLib.Gui
{
	public delegate void ClickExecutor();
}
