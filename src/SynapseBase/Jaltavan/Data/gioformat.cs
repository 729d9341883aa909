/*
 * IODataType names the data source kind (File, DataBase, Streamed or Both); GIOFormat pairs it
 * with a wizard control, an icon and a finished-loading event.
 */
using System.Windows.Forms;
using System.Drawing;
using Jaltavan.Core;

namespace Jaltavan.Data
{
	public enum IODataType { File, DataBase, Streamed, Both }

	public interface GIOFormat : IOFormat, NamedItem, XmlSerializable
	{
		event AnyEventHandler FinishedLoading;

		Control Wizard {
			get;
		}

		IODataType IOType {
			get;
		}

		Image Icon {
			get;
		}
	}
}
