/*
 * Draws a group on the design surface, with coloured slices for its input ports on the left and
 * output ports on the right, and hosts the group's own control in the middle. OnResize and Sync
 * keep the slice flags and the control's layout in step with the group's port counts. To link two
 * groups, EnablePortTrap puts a display into a port-picking mode; a press picks an output, a
 * release picks an input, and each choice raises SpringPortTrapEvent. OnMouseUp forwards a release
 * to the display under the cursor so that display picks the input. The Transfer events pass mouse
 * moves and keys on to subscribers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Jaltavan.GLib;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Synapse.Design
{
	/// <summary>
	/// Displays a group with its port slices on the design surface.
	/// </summary>
	public class Display : BasicGroupDisplay
	{
		#region events
		/// <summary>
		/// Raised by OnSpringPortTrap with the chosen port and true for an output, false for an
		/// input.
		/// </summary>
		public event SpringPortTrapEventHandler SpringPortTrapEvent;
		public event SomeEventHandler<Display, MouseEventArgs> TransferMouseMove;
		public event SomeEventHandler<Display, KeyEventArgs> TransferKeyDown;
		public event SomeEventHandler<Display, KeyEventArgs> TransferKeyUp;
		#endregion

		#region properties
		public override void EnableGroupGui() {
			Enabled = true;
			if(ctrl != null)
				ctrl.Enabled = true;
		}

		public override void DisableGroupGui() {
			Enabled = false;
			if(ctrl != null)
				ctrl.Enabled = false;
		}
		/// <summary>
		/// Follows leftSlice, which is true only while the group has inputs as of the last resize
		/// or Sync.
		/// </summary>
		public bool CanAcceptLink { get { return leftSlice; } }
		public bool CanLinkFrom { get { return rightSlice; } }
		#endregion

		#region fields
		SolidBrush sliceBrush = new SolidBrush(Color.AliceBlue);

		Group group;
		IControl ctrl;

		/// <summary>
		/// Width of each port slice: a tenth of the width, capped at 10 pixels, so an 80-pixel
		/// display gets 8.
		/// </summary>
		int sideSlice;
		/// <summary>
		/// Starting at -1 makes the first Sync count as a change and repaint.
		/// </summary>
		int inPorts = -1, outPorts = -1;
		/// <summary>
		/// True while the display is waiting for the user to pick a port; seekOutPorts says which
		/// side.
		/// </summary>
		bool traped;
		bool seekOutPorts;
		bool rightSlice, leftSlice;
		string lastDrawnName;
		#endregion

		#region c'tor
		public Display() {
			BackColor = Color.LightGray;
		}
		#endregion

		#region overrides
		public override Group Group {
			get {
				return group;
			}
			set {
				group = value;
				ctrl = group.Control;
				Controls.Clear();
				if(ctrl != null) {
					ctrl.WorkMode = WorkModes.Existing;
					ctrl.Dock = DockStyle.None;
					Controls.Add(ctrl as Control);
					ctrl.Enabled = false;
				}
				Name = group.Name;
				Group.UpdatePorts();
			}
		}

		protected override void OnResize(EventArgs ea) {
			try {
				sideSlice = Width/10;
				if(sideSlice > 10) sideSlice = 10;
				leftSlice = group.Inputs.Count > 0;
				rightSlice = group.Outputs.Count > 0;

				if(ctrl != null) {
					//fetch if we are too small to show the control
					if(ctrl.Visible) {
						// The control hides below 10 pixels in either dimension or past 4000 on
						// the size measure, and shows again only once it is back inside those
						// limits.
						if(Width < 10 || Height < 10 || ~(Vector)Size > 4000) {
							ctrl.Visible = false;
						}
					}
					//and reappear again
					if(!ctrl.Visible && Width > 10 && Height > 10 && ~(Vector)Size < 4000) {
						ctrl.Visible = true;
					}

					//and if we are visible, resize and reposition the ctrl
					if(ctrl.Visible) {
						ctrl.Location = new Point(leftSlice ? sideSlice : 0, 0);
						// The control loses one sideSlice for each slice shown: at width 80 with
						// both slices it sits at x=8 and is 64 wide.
						ctrl.Size = new Size(Width-sideSlice*((rightSlice && leftSlice) ? 2 : ((rightSlice || leftSlice) ? 1 : 0)), Height);
					}
				}
			} catch(Exception e) {
				Console.Error.WriteLine(e);
			}
			Invalidate(true);
		}

		protected override void Sync(object sender, EventArgs e) {
			//update layout only if new ports or when no ctrl
			Group.UpdatePorts();
			// Each comparison reads the old cached count, then stores the new one.
			if(inPorts != (inPorts = group.Inputs.Count)
				|| outPorts != (outPorts = group.Outputs.Count)
				|| ctrl == null && lastDrawnName != group.Name) {
				leftSlice = inPorts > 0;
				rightSlice = outPorts > 0;
				Invalidate(false);
			}

			//let the Ctrl update itself
			if(ctrl != null && ctrl.Visible) {
				ctrl.SyncGui();
			}
		}

		protected override void Draw(object sender, EventArgs e) {			
			//let the Ctrl update itself
			if(ctrl != null && ctrl.Visible) {
				ctrl.ReDraw();
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			//draw rect if too small
			if((Vector)Size < 5*Vector.One) {
				e.Graphics.FillRectangle(Brushes.Aquamarine, e.ClipRectangle);
				return;
			}

			Rectangle r;
			// A trap on a side with several ports paints full-width bands so each port has a
			// larger area to hit.
			if(traped && (seekOutPorts ? Group.Outputs : Group.Inputs).Count > 1) {
				List<PortRef> lst = seekOutPorts ? Group.Outputs : Group.Inputs;
				// Rectangles are filled from the tallest down, each one overpainting the top of
				// the last. With height 90 and three ports, band 0 covers 0–30, band 1 covers
				// 30–60 and band 2 covers 60–90.
				for(int i=lst.Count; --i >= 0; ) {
					r = Rectangle.Intersect(e.ClipRectangle, new Rectangle(0, 0, Width, (int)((i+1)*Height/(float)lst.Count)));
					if(!r.IsEmpty) {
						sliceBrush.Color = ColorMap.Default[i];
						e.Graphics.FillRectangle(sliceBrush, r);
					}
				}
			} else {
				if(leftSlice) {
					List<PortRef> lst = Group.Inputs;
					for(int i=lst.Count; --i >= 0; ) {
						r = Rectangle.Intersect(e.ClipRectangle, 
							new Rectangle(0, 0, sideSlice, (int)((i+1)*Height/(float)lst.Count)));
						if(!r.IsEmpty) {
							sliceBrush.Color = ColorMap.Default[i];
							e.Graphics.FillRectangle(sliceBrush, r);
						}
					}
				}
				if(rightSlice) {
					List<PortRef> lst = Group.Outputs;
					for(int i=lst.Count; --i >= 0; ) {
						r = Rectangle.Intersect(e.ClipRectangle, 
							new Rectangle(Width-sideSlice, 0, sideSlice, (int)((i+1)*Height/(float)lst.Count)));
						if(!r.IsEmpty) {
							sliceBrush.Color = ColorMap.Default[i];
							e.Graphics.FillRectangle(sliceBrush, r);
						}
					}
				}
				// The drawn name is stored so Sync can repaint after a rename when there is no
				// control.
				SizeF sfr = e.Graphics.MeasureString(lastDrawnName = group.Name, Font);
				r = new Rectangle(leftSlice ? sideSlice : 0, 0, 
					Width-((leftSlice && rightSlice) ? 2*sideSlice : ((leftSlice || rightSlice) ? sideSlice : 0)), Height);
				if((Vector)r.Size > (Vector)sfr && (e.ClipRectangle.IntersectsWith(r)))
					e.Graphics.DrawString(group.Name, Font, Brushes.Black, r);
			}
		}

		protected override void OnMouseLeave(EventArgs ea) {
			base.OnMouseLeave(ea);
			// While the hosted control is enabled the display leaves input to it.
			if(ctrl != null && ctrl.Enabled) return;
			traped = Enabled = false;
			if(ctrl != null) ctrl.Visible = true;
			Invalidate(false);
		}

		protected override void OnMouseDown(MouseEventArgs ea) {
			if(ctrl != null && ctrl.Enabled) return;
			if(traped && seekOutPorts) {
				List<PortRef> lst = Group.Outputs;
				// The port index is the band under the cursor: Y=45 with height 90 and three
				// outputs gives 45/30 → 1.
				PortRef pr = lst[(int)(ea.Y/(Height/(float)lst.Count))];
				OnSpringPortTrap(pr, true);
			}
		}

		protected override void OnMouseUp(MouseEventArgs ea) {
			// Mono gives the release of a link drag to the display it started from, though that is
			// disabled by now; it is passed on to the display it was let go over.
			if(!Enabled && Parent != null) {
				Point p = Parent.PointToClient(MousePosition);
				Display d = Parent.GetChildAtPoint(p) as Display;
				// The target's input trap is turned on first, so its own OnMouseUp handles the
				// converted point as a choice of input.
				if(d != null && d != this && d.CanAcceptLink) {
					d.EnablePortTrap(false);
					d.OnMouseUp(new MouseEventArgs(ea.Button, ea.Clicks, p.X - d.Left, p.Y - d.Top, ea.Delta));
				}
				return;
			}
			if(ctrl != null && ctrl.Enabled) return;

			if(traped && !seekOutPorts) {
				List<PortRef> lst = Group.Inputs;
				if(lst.Count == 1) {
					OnSpringPortTrap(lst[0], false);
					return;
				}
				// A release outside the display's height gives an index out of range and is
				// ignored.
				int seli = (int)(ea.Y/(Height/(float)lst.Count));
				if(seli < 0 || seli >= lst.Count) return;
				PortRef pr = lst[seli];
				OnSpringPortTrap(pr, false);
			}
		}

		protected override void OnMouseMove(MouseEventArgs ea) {
			if(TransferMouseMove != null)
				TransferMouseMove(this, ea);
			base.OnMouseMove(ea);
		}

		protected override void OnKeyDown(KeyEventArgs ea) {
			if(TransferKeyDown != null)
				TransferKeyDown(this, ea);
		}

		protected override void OnKeyUp(KeyEventArgs ea) {
			if(TransferKeyUp != null)
				TransferKeyUp(this, ea);
		}

		/// <summary>
		/// Ends the trap after notifying, disabling the display and showing the control again.
		/// </summary>
		protected void OnSpringPortTrap(PortRef port, bool from) {
			if(SpringPortTrapEvent != null) {
				SpringPortTrapEvent(this, port, from);
			}
			traped = Enabled = false;
			if(ctrl != null) ctrl.Visible = true;
			Invalidate(false);
		}
		#endregion

		/// <summary>
		/// With a single port on the side the control stays visible, since no bands are needed.
		/// </summary>
		internal void EnablePortTrap(bool outPorts) {
			seekOutPorts = outPorts;
			traped = Enabled = true;
			if((outPorts ? Group.Outputs : Group.Inputs).Count > 1) {
				if(ctrl != null) ctrl.Visible = false;
				Invalidate(false);
			}
		}

		protected override void OnDragEnter(DragEventArgs drgevent) {
			base.OnDragEnter (drgevent);
		}
	}
}
