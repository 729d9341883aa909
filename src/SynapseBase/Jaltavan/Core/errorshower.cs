using System.Windows.Forms;
using System.Drawing;
using Jaltavan.GLib;

namespace Jaltavan.Core
{
    /// <summary>
    /// Baseclass for things that wants to inform about errors
    /// </summary>
    public interface ErrorShower
    {
        /// <summary>
        /// Shows an error with caption, text and image, attached to the given control.
        /// </summary>
        void DisplayError(Control control, string caption, string text, Image img);
    }

}
