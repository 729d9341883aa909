/*
 * Named, XML-serializable input format with a Windows Forms wizard control, an icon and a
 * finished-loading event.
 */
using System.Windows.Forms;
using System.Drawing;
using Jaltavan.Core;

namespace Jaltavan.Data {
	public interface GInputFormat : InputFormat, IOFormat, NamedItem, XmlSerializable {
        event AnyEventHandler FinishedLoading;

		Control Wizard { get; }
		Image Icon { get; }
	}
}
