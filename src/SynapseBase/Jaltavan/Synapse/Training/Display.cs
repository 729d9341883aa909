/*
 * Shows a group in training mode: when the group has a control, that control is docked to fill
 * this display and refreshed through Sync and Draw, which the base class runs through Invoke;
 * otherwise the group's name is painted as text. Resizing hides the hosted control at extreme
 * sizes and shows it again otherwise. Mouse moves and key presses are passed on through the
 * Transfer events instead of the base handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Synapse.Training {
  public class Display: BasicGroupDisplay {
    public event SomeEventHandler<Display, MouseEventArgs> TransferMouseMove;
    public event SomeEventHandler<Display, KeyEventArgs> TransferKeyDown;
    public event SomeEventHandler<Display, KeyEventArgs> TransferKeyUp;

    Group group;
    IControl ctrl;
    /// <summary>
    /// The name last painted; Sync compares it with the group's current name so it repaints only
    /// after a rename.
    /// </summary>
    string lastDrawnName;

    public Display() {
      BackColor = Color.LightGray;
    }

    public override Group Group {
      get {
        return group;
      }
      set {
        group = value;

        // Controls.Clear drops any previously hosted control, and the new one starts disabled
        // until EnableGroupGui is called.
        ctrl = group.Control;
        Controls.Clear();

        if (ctrl != null) {
          ctrl.WorkMode = WorkModes.Training;

          ((Control)ctrl).Dock = DockStyle.Fill;
          Controls.Add((Control)ctrl);

          ((Control)ctrl).Enabled = false; // Change for free training.
          ((Control)ctrl).Location = new Point(0, 0);
        }
        Name = Group.Name;
      }
    }

    public override void EnableGroupGui() {
      Enabled = true;
      if (ctrl != null) ((Control)ctrl).Enabled = true;
    }

    public override void DisableGroupGui() {
      Enabled = false;
      if (ctrl != null) ((Control)ctrl).Enabled = false;
    }

    protected override void OnResize(EventArgs a) {
      if (ctrl != null) {
        if (((Control)ctrl).Visible) {
          // The hide test uses < 10 and the show test uses > 10, so a side of exactly 10 keeps
          // whatever visibility the control already has.
          if (Width < 10 || Height < 10 || ~(Vector)Size > 4000) {
            ((Control)ctrl).Visible = false;
          }
        }

        if (!((Control)ctrl).Visible && Width > 10 && Height > 10 && ~(Vector)Size < 4000) {
          ((Control)ctrl).Visible = true;
        }

        if (((Control)ctrl).Visible) {
          ((Control)ctrl).Size = ClientSize;
        }
      }

      Invalidate(true);
    }

    protected override void Sync(object sender, EventArgs e) {
      if (ctrl != null && ((Control)ctrl).Visible) {
        ctrl.SyncGui();
      }
      if (ctrl == null && lastDrawnName != Group.Name) {
        Invalidate(true);
      }
    }

    protected override void Draw(object sender, EventArgs e) {
      if (ctrl != null && ((Control)ctrl).Visible) ctrl.ReDraw();
    }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      if (ctrl != null) {
        return;
      }
      SizeF size = e.Graphics.MeasureString(lastDrawnName = Group.Name, Font);
      Rectangle rect = new Rectangle(0, 0, Width, Height);
      if ((Vector)rect.Size > (Vector)size) {
        if (e.ClipRectangle.IntersectsWith(rect)) e.Graphics.DrawString(Group.Name, Font, Brushes.Black, rect);
      }
    }

    protected override void OnMouseMove(MouseEventArgs e) {
      // Base OnMouseMove is not called, so ordinary MouseMove subscribers of this control receive
      // nothing.
      if (TransferMouseMove != null) TransferMouseMove(this, e);
    }

    protected override void OnKeyDown(KeyEventArgs e) {
      if (TransferKeyDown != null) TransferKeyDown(this, e);
    }

    protected override void OnKeyUp(KeyEventArgs e) {
      if (TransferKeyUp != null) TransferKeyUp(this, e);
    }
  } // End of class Display
}
