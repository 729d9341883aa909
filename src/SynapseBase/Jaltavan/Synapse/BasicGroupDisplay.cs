using System;
using System.Windows.Forms;
using Jaltavan.Core;

namespace Jaltavan.Synapse {

  /// <summary>
  /// Subclasses supply Sync and Draw; callers on any thread reach them through SyncGui and ReDraw.
  /// </summary>
  public abstract class BasicGroupDisplay : Control {
    public abstract Group Group {
      get;
      set;
    }

    public abstract void EnableGroupGui();
    public abstract void DisableGroupGui();

    protected abstract void Sync(object sender, EventArgs a);
    protected abstract void Draw(object sender, EventArgs a);

    EventHandler syncGui;
    EventHandler reDraw;

    public BasicGroupDisplay() {
      syncGui = new EventHandler(Sync);
      reDraw = new EventHandler(Draw);
    }

    /// <summary>
    /// Invoke blocks until Sync finishes on the control's thread, and exceptions thrown by Sync are
    /// swallowed too.
    /// </summary>
    public void SyncGui() {
      try {
        Invoke(syncGui);
      } catch {} // If app is shutting down (closing) invoke throws an exception.
    }

    public void ReDraw() {
      try {
        Invoke(reDraw);
      } catch {} // If app is shutting down (closing) invoke throws an exception.
    }
  } // End of class BasicGroupDisplay
}
