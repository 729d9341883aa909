/*
 * Wizard buttons numbered 0 to 4, Cancel first and Help last.
 */
namespace Jaltavan.GLib
{
    public enum WizBtns{
		Cancel = 0,
		Previous,
		Next,
		Finish,
		Help
	}
}
