/*
 * Named, serializable unit filter with icons, attached to a DataUnit and grouped by a Category
 * string.
 */
using Jaltavan.Core;
using System.Windows.Forms;

namespace Jaltavan.Data
{
    public interface GUnitFilter : UnitFilter, NamedItem, XmlSerializable, Fallible<string>, Attachable<DataUnit>, IconProvider
	{
		string Category {
			get;
		}
	}
}
