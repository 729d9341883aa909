/*
 * ListViewItemProducer that reports ListViewItem as its produced type but throws
 * NotSupportedException from MakeItem for any object.
 */
using System;

using Jaltavan.Core;
using System.Windows.Forms;

namespace Jaltavan.GLib.Gui
{
    public class InternalListViewItemProducer : ListViewItemProducer
    {

        #region ListViewItemProducer Members

        public Type ProducerType
        {
            get { return typeof(ListViewItem); }
        }

        public ListViewItem MakeItem(object obj)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
