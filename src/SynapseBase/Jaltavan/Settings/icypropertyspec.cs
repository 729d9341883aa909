/*
 * Event handler taking a sender and PropertySpecEventArgs.
 */
namespace Jaltavan.Settings {
	public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}
