/*
 * Builds a ListViewItem from an object and reports the Type it produces for.
 */
using System;
using System.Windows.Forms;

namespace Jaltavan.GLib.Gui {
	public interface ListViewItemProducer {
        Type ProducerType { get; }
		ListViewItem MakeItem(object obj);
	}
}
