using System.Windows.Forms;

namespace Jaltavan.GLib.Gui
{
    /// <summary>
    /// Ordered from least to most detail shown.
    /// </summary>
    public enum DetailLevel { 
		Idiot, // the weakest user: no trees shown
		Moron, // an intermediate user
		Average // the strongest user
	};
}
