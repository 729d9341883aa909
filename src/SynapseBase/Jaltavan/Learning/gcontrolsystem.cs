/*
 * ControlSystem that is also resettable, named, validatable and serializable, exposing a Windows
 * Forms Gui.
 */
using System.Windows.Forms;
using Jaltavan.Core;

namespace Jaltavan.Learning {
	public interface GControlSystem : ControlSystem, Helmsman, Resettable, NamedItem, Validatable, ErrorReportProvider, XmlSerializable{
		Control Gui {get;}
	}
}
