using System;
using System.Drawing;

namespace Jaltavan.GLib.Gui {
	/// <summary>
	/// Holds an optional click delegate; a null Executor makes the click do nothing.
	/// </summary>
	public struct DelegatedButton {
		public ClickExecutor Executor;
		public Image ButtonImage;
		public string Tooltip;
		/// <summary>
		/// Simple handler to execute the delegate in Executor. Can be assigned directly to
		/// the Click event.
		/// </summary>
		public void HandleClick(object sender, EventArgs e) {
			if (Executor != null)
				Executor();
		}
	}
}
