/*
 * Windows Forms message filter that holds a keyboard reference; PreFilterMessage returns false, so
 * every message passes on to its control.
 */
using System.Windows.Forms;

namespace Jaltavan.Core
{
    public class MessFilter : IMessageFilter
    {
        private Jaltavan.Extras.KeyBoard keyBoard;
        public MessFilter(Jaltavan.Extras.KeyBoard keyboard)
        {
            keyBoard = keyboard;
        }

        #region IMessageFilter Members

        public bool PreFilterMessage(ref Message m)
        {
            return false;
        }

        #endregion
    }
}
