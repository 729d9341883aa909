/*
 * Supplies a toolbar icon and the DelegatedButtons that make up a toolbar.
 */
using System.Drawing;

namespace Jaltavan.GLib.Gui
{
    public interface ToolBarDelegator{
		Image ToolbarIcon {get;}
        DelegatedButton[] Toolbar {get;}
	}
}
