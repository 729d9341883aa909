using System.Windows.Forms;

namespace Jaltavan.Settings.Common {
	/// <summary>
	/// A delegate to be run when a setting button is pressed, if any.
	/// The text in the textbox (if any) is supplied as a parameter in the "value" variable. 
	/// The delegate may be null, in which case no event is fired upon pressing the button.
	/// The delegate may return null, which is interpreted as "don't update string".
	/// </summary>
	public delegate string SettingButtonPressed(string value);
}
