/*
 * Hosts group displays on a control that can be zoomed, panned and scrolled, using one uniform
 * scale-plus-offset matrix (trans) to map world coordinates to view pixels, and its inverse (inv)
 * to map back. Groups and links are kept in dictionaries, and the union of all group rectangles
 * (bounds) sets the scroll bar ranges. Every view change ends in UpdateTransform or a direct
 * assignment of trans, which rebuilds inv, recomputes the scroll ranges, moves and resizes each
 * display, and invalidates. The scroll bar values are the negated matrix offsets, so scrolling and
 * zooming feed each other through UpdateScrollBounds. Zoom keeps a stack of earlier transforms
 * that BackUp pops, and ToXml and FromXml save and restore the zoom together with the world point
 * at the view's upper-left corner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Drawing.Drawing2D;
using Matrix = System.Drawing.Drawing2D.Matrix;
using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Synapse {
	/// <summary>
	/// A canvas of group displays that can be zoomed, panned and scrolled.
	/// </summary>
	abstract public class ScrollableCanvas < GroupDisplay > : Canvas where GroupDisplay : BasicGroupDisplay, new( ) {
		public abstract void ZoomSelection ( int boarderPixels );


		protected SaferHScrollBar hScroll;
		protected SaferVScrollBar vScroll;

		/// <summary>
		/// Height of the horizontal scroll bar, taken after InitializeComponent creates it; Wdt and
		/// Hgt subtract it to get the area not covered by either scroll bar.
		/// </summary>
		private int sB;
		private Vector UL;
		private Vector LR;
		/// <summary>
		/// World-space union of all group rectangles; it is RectangleF.Empty when there are no
		/// displays.
		/// </summary>
		private RectangleF bounds;
		protected Point pos;
		private IContainer components;

		/// <summary>
		/// Link models mapped to their drawn links; Remove(GLink[]) may replace this whole
		/// dictionary, so other code should not keep a reference to it.
		/// </summary>
		protected Dictionary< GLink, DLink > links = new Dictionary< GLink, DLink >( );

		/// <summary>
		/// Keyed by group GUID; adding a group whose GUID is already present replaces the entry.
		/// </summary>
		protected SortedDictionary < string, GroupDisplay > displays = new SortedDictionary< string, GroupDisplay  >( );
		
		/// <summary>
		/// Transforms replaced by Zoom, popped by BackUp; SetZoom, MoveTo and SetView do not push.
		/// </summary>
		protected List< Matrix > viewStack = new List< Matrix >( ); 

		/// <summary>
		/// Inverse of trans, rebuilt whenever trans changes; ToWorldCoord and ToWorldScale read it.
		/// </summary>
		protected Matrix inv;
		protected Matrix trans;
		protected float zoom = 1;
		/// <summary>
		/// Fraction of the current zoom changed per unit of wheel delta; a 120-step wheel notch
		/// changes zoom by 7.2 percent at this value.
		/// </summary>
		protected float zoomSpeed = 0.0006f;
		protected bool cameraZoom = true;
		protected bool assymetricZoomOut  = false;
				
		protected bool cameraPan = true;

		public ScrollableCanvas ( ) {
			// Starts at the identity, so view and world coordinates match until the first zoom or
			// scroll.
			this.trans = new Matrix ( );
			this.inv = this.trans.Clone ( );
			this.inv.Invert ( );			

			LoadSettings ( );
			// Settings are read again whenever the global configuration changes; each read falls
			// back to the value currently held.
			ConfigManager.GlobalConfigChanged += new EmptyEventHandler ( LoadSettings );

			// we want to recive mouse events
			SetStyle( ControlStyles.Selectable, true );
			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent ( );
			Console.Error.WriteLine ( "I am made! can focus {0}\t selectable {1}", CanFocus, CanSelect );
			// The horizontal bar's height also stands in for the vertical bar's width.
			this.sB = this.hScroll.Height;
		}
		private void LoadSettings ( ) {
			this.zoomSpeed = ConfigManager.GetParam ( "Synapse_ZoomSpeed", this.zoomSpeed );
			this.cameraZoom = ConfigManager.GetParam ( "Synapse_ZoomCamera", this.cameraZoom );
			this.assymetricZoomOut = ConfigManager.GetParam ( "Synapse_ZoomOutAssymetric", this.assymetricZoomOut );
			this.zoomSpeed = ConfigManager.GetParam ( "Synapse_ZoomSpeed", this.zoomSpeed );
			this.cameraPan = ConfigManager.GetParam ( "Synapse_PanCamera", this.cameraPan );
		}

		protected int Wdt { get { return this.Width - this.sB; } }
		protected int Hgt { get { return this.Height - this.sB; } }

		protected override void OnClick ( EventArgs e ) {
			this.Focus ( );
		}

		/// <summary>
		/// Rebuilds the transform from the current offset and zoom, which also refreshes the scroll
		/// ranges and display positions, and then asks each display to redraw.
		/// </summary>
		public override void ReDraw ( ) {
			this.UpdateTransform ( new Vector ( this.trans.OffsetX, this.trans.OffsetY ) );

			GroupDisplay[] gDs = new GroupDisplay[ this.displays.Count ];
			this.displays.Values.CopyTo ( gDs, 0 );
			for ( int i = 0; i < gDs.Length; ++i )
				gDs[i].ReDraw ( );
		}

		/// <summary>
		/// Syncs the displays in a random order: random keys are sorted together with the display
		/// array, which shuffles it.
		/// </summary>
		public override void SyncGui ( ) {
			GroupDisplay[] gDs = new GroupDisplay[ this.displays.Count ];
			this.displays.Values.CopyTo ( gDs, 0 );

			Jaltavan.Maths.Matrix r = new Jaltavan.Maths.Matrix ( gDs.Length, 1 ).Randomize ( );
			Array.Sort < double, GroupDisplay > ( r.data, gDs );

			for ( int i = 0; i < gDs.Length; ++i )
				gDs[i].SyncGui ( );
		}

		protected override void OnKeyDown ( KeyEventArgs e ) {
			base.OnKeyDown ( e );
			// Keys are turned into synthetic wheel events at the mouse position. Through
			// MouseWheelListener, a delta of -120 lowers the zoom when cameraZoom is set and
			// raises it when it is not.
			if ( keyBoard [ Keys.Add ] || keyBoard [ Keys.W ] ) {
				Point p = this.PointToClient ( MousePosition );
				OnMouseWheel ( new MouseEventArgs ( MouseButtons.None, 0, p.X, p.Y, -120 ) );
			}
			if ( keyBoard [ Keys.Subtract ] || keyBoard [ Keys.Q ] ) {
				Point p = this.PointToClient ( MousePosition );
				OnMouseWheel ( new MouseEventArgs ( MouseButtons.None, 0, p.X, p.Y, +120 ) );
			}
			// PageUp and PageDown zoom about the centre of the area left free by the scroll bars.
			if ( keyBoard [ Keys.PageUp ] )
				OnMouseWheel ( new MouseEventArgs ( MouseButtons.None, 0, Wdt / 2, Hgt / 2, -120 ) );

			if ( keyBoard [ Keys.PageDown ] )
				OnMouseWheel ( new MouseEventArgs ( MouseButtons.None, 0, Wdt / 2, Hgt / 2, +120 ) );

			if ( keyBoard [ Keys.Back ] || keyBoard [ Keys.BrowserBack ] || keyBoard [ Keys.PageUp ] || keyBoard [ Keys.Tab ] )
				this.BackUp ( );

			if ( keyBoard [Keys.Control|Keys.F] || keyBoard[Keys.Home] )
				this.ZoomFit ( 30 );

			if ( keyBoard [Keys.Shift|Keys.F] || keyBoard[Keys.End] )
				this.ZoomSelection ( 30 );

			// These key combinations move the offset by 6 view pixels: ToViewCoord of the world
			// origin is the current offset, and MoveTo makes the shifted value the new offset.
			if ( keyBoard [ Keys.LButton | Keys.MButton | Keys.Space | Keys.Control ] )
				MoveTo ( this.ToViewCoord ( Vector.Zero ) + new Vector ( 6, 0 ) );

			if ( keyBoard [ Keys.LButton | Keys.RButton | Keys.MButton | Keys.Space | Keys.Control ] )
				MoveTo ( this.ToViewCoord ( Vector.Zero ) - new Vector ( 6, 0 ) );

			if ( keyBoard [ Keys.RButton | Keys.MButton | Keys.Space | Keys.Control ] )
				MoveTo ( this.ToViewCoord ( Vector.Zero ) - new Vector ( 0, 6 ) );

			if ( keyBoard [ Keys.Back | Keys.Space | Keys.Control ] )
				MoveTo ( this.ToViewCoord ( Vector.Zero ) + new Vector ( 0, 6 ) );
		}
		/// <summary>
		/// When the canvas is empty, at least one group must be passed. The first group's rectangle
		/// seeds bounds so that the union does not also take in the origin of an empty rectangle.
		/// </summary>
		protected virtual void Add ( params Group [ ] group ) {
			List< GroupDisplay > newDisplays = new List< GroupDisplay > ( group.Length );

			RectangleF oldBounds = this.bounds;
			if ( this.displays.Count == 0 ) {
				this.bounds = new RectangleF ( group[ 0 ].Location, group[ 0 ].Size );
			}

			foreach ( Group g in group ) {
				GroupDisplay display = new GroupDisplay ( );
				display.Group = g;
				// The display is placed with the current transform; later changes to the view move
				// it through ApplyTransformToDisplays.
				display.Location = this.ToViewCoord ( g.Location );
				display.Size = this.ToViewScale( g.Size );
				// Outside edit mode the display is disabled rather than given its group GUI.
				if ( this.MouseMode == MouseModes.Edit )
					display.EnableGroupGui ( );
				else
					display.Enabled = false;

				newDisplays.Add ( display );
				this.bounds = RectangleF.Union ( this.bounds, new RectangleF ( g.Location, g.Size ) );

				this.displays [ g.GUID ] = display;
			}

			// Scroll ranges are recomputed only when a new group extended the bounds.
			if ( oldBounds != this.bounds )
				this.UpdateScrollBounds ( );

			// Any failure while adding the controls is swallowed, and the displays remain
			// registered in the dictionary.
			try {
				this.Controls.AddRange ( newDisplays.ToArray ( ) );
				this.Invalidate ( false );
			} catch {
			}
		}

		/// <summary>
		/// GUIDs that are not present are skipped. Bounds are measured again only if a removed
		/// group's edge lay exactly on an edge of bounds. For example, with bounds spanning x from
		/// 0 to 500, removing a group at x 100 with width 50 leaves bounds unchanged.
		/// </summary>
		protected virtual void Remove ( params Group [ ] group ) {
			bool shrunk = false;
			GroupDisplay display;
			foreach ( Group g in group ) {
				if ( this.displays.TryGetValue(g.GUID, out display ) ) {
					this.displays.Remove ( g.GUID );
					this.Controls.Remove ( display );

					if ( !shrunk ) {
						if ( g.Location.x == this.bounds.Left ||
							g.Location.y == this.bounds.Top ||
							g.Location.x + g.Size.x == this.bounds.Right ||
							g.Location.y + g.Size.y == this.bounds.Bottom )
							shrunk = true;
					}
				}
			}

			if ( shrunk ) {
				// magnitudes were removed. New bounds has to be found...
				this.RemesureBounds ( );
				this.UpdateScrollBounds ( );
			}

			this.Invalidate ( false );
		}
		/// <summary>
		/// Unions the world rectangles of all remaining groups, in GUID order; with no displays the
		/// result is RectangleF.Empty.
		/// </summary>
		private void RemesureBounds ( ) {
			bool first = true;
			RectangleF newBounds = RectangleF.Empty;
			foreach ( GroupDisplay d in this.displays.Values ) {
				if ( first ) {
					newBounds = new RectangleF ( d.Group.Location, d.Group.Size );
					first = false;
				} else {
					newBounds = RectangleF.Union ( newBounds, new RectangleF ( d.Group.Location, d.Group.Size ) );
				}
			}

			this.bounds = newBounds;
		}


		/// <summary>
		/// The asserts before and after check that every key can still be found; Dictionary.Add
		/// throws on a duplicate link even when asserts are compiled out.
		/// </summary>
		protected void Add ( params GLink [ ] link ) {
			foreach ( GLink l in this.links.Keys ) {
				Debug.Assert ( this.links.ContainsKey ( l ) );
			}

			foreach ( GLink l in link ) {
				Debug.Assert ( !this.links.ContainsKey ( l ) );
				this.links.Add ( l, new DLink ( l ) );
			}

			foreach ( GLink l in this.links.Keys ) {
				Debug.Assert ( this.links.ContainsKey ( l ) );
			}
		}
		/// <summary>
		/// Links that are not present are ignored. If any remaining key can no longer be found, the
		/// dictionary is rebuilt without the removed links, which are matched by ==, so lookups
		/// work again.
		/// </summary>
		protected void Remove ( params GLink [ ] link ) {
			foreach ( GLink l in this.links.Keys ) {
				if ( !this.links.ContainsKey ( l ) ) {
					Console.Error.WriteLine ( "DLinks corrupt! (you should se one more msg below)" );
				}
			}

			foreach ( GLink l in link ) {
				this.links.Remove ( l );
			}

			bool corrupt = false;
			foreach ( GLink l in this.links.Keys ) {
				if ( !this.links.ContainsKey ( l ) ) {
					corrupt = true;
				}
			}

			if ( corrupt ) {
				Dictionary < GLink, DLink > newList = new Dictionary< GLink, DLink > ( );
				foreach ( KeyValuePair < GLink, DLink > ll in this.links ) {
					bool shouldInclude = true;
					foreach ( GLink l in link )
						if ( l == ll.Key ) {
							shouldInclude = false;
							break;
						}

					if ( shouldInclude )
						newList [ ll.Key ] = ll.Value;
				}
				this.links = newList;
				Console.Error.WriteLine ( "DLink lost! Hopefully corrected" );
			}
		}

		/// <summary>
		/// Controls.Clear also removes the scroll bars, so they are added back.
		/// </summary>
		protected virtual void Clear ( ) {
			this.SuspendLayout ( );
			this.links.Clear ( );
			this.displays.Clear ( );
			this.Controls.Clear ( );
			this.Controls.Add ( this.hScroll );
			this.Controls.Add ( this.vScroll );
			this.ResumeLayout ( false );
		}

		/// <summary>
		/// Groups are added one at a time, so the first call seeds bounds from that group's
		/// rectangle.
		/// </summary>
		public override void AttachTo ( Commander c ) {
			base.AttachTo ( c );

			foreach ( Group g in this.structure.Groups ) {
				this.Add ( g );
			}
			foreach ( GLink l in this.structure.GLinks ) {
				this.Add ( l );
			}
		}

		public override void Detach ( ) {
			base.Detach ( );
			this.Clear ( );
		}

		protected void EnableDisplays ( ) {
			foreach ( GroupDisplay d in this.displays.Values ) {
				d.EnableGroupGui ( );
			}
		}

		protected void DisableDisplays ( ) {
			foreach ( GroupDisplay d in this.displays.Values ) {
				d.DisableGroupGui ( );
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose ( bool disposing ) {
			if ( disposing && components != null ) {
				components.Dispose ( );
			}
			base.Dispose ( disposing );
		}		
		#region Windows Form Designer generated code
		// some are just so dirty that the designer must not touch it.
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ( ) {
			this.vScroll = new SaferVScrollBar ( );
			this.hScroll = new SaferHScrollBar ( );
			this.SuspendLayout ( );

			this.vScroll.Dock = System.Windows.Forms.DockStyle.Right;
			this.vScroll.Location = new System.Drawing.Point ( -17, 0 );
			this.vScroll.Name = "vScroll";
			this.vScroll.Size = new System.Drawing.Size ( 17, 0 );
			this.vScroll.TabIndex = 0;
			this.vScroll.Scroll += new System.Windows.Forms.ScrollEventHandler ( this.VScrollListener );

			this.hScroll.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.hScroll.Location = new System.Drawing.Point ( 0, -17 );
			this.hScroll.Name = "hScroll";
			this.hScroll.Size = new System.Drawing.Size ( 0, 17 );
			this.hScroll.TabIndex = 0;
			this.hScroll.Scroll += new System.Windows.Forms.ScrollEventHandler ( this.HScrollListener );

			this.Controls.Add ( this.hScroll );
			this.Controls.Add ( this.vScroll );
			this.MouseWheel += new System.Windows.Forms.MouseEventHandler ( this.MouseWheelListener );
			this.ResumeLayout ( false );
			this.PerformLayout ( );
		}


		#endregion

		/// <summary>
		/// Widens each scroll range to hold the target with a 10 percent margin before setting
		/// Value. For example, with Wdt 800 and a view x of 100, the minimum is lowered to at least
		/// 20 and the maximum raised to at least 980.
		/// </summary>
		protected void ScrollTo ( Vector pos ) {
			Vector newViewport = this.ToViewCoord ( pos );
			int wdt = this.Wdt;
			int hgt = this.Hgt;
			if ( this.hScroll.Minimum > (int)( newViewport.x - wdt * .1 ) )
				this.hScroll.Minimum = (int)( newViewport.x - wdt * .1 );

			if ( this.hScroll.Maximum < (int)( newViewport.x + wdt * 1.1 ) )
				this.hScroll.Maximum = (int)( newViewport.x + wdt * 1.1 );

			if ( this.vScroll.Minimum > (int)( newViewport.y - hgt * .1 ) )
				this.vScroll.Minimum = (int)( newViewport.y - hgt * .1 );

			if ( this.vScroll.Maximum < (int)( newViewport.y + hgt * 1.1 ) )
				this.vScroll.Maximum = (int)( newViewport.y + hgt * 1.1 );

			this.hScroll.Value = (int)( newViewport.x );
			this.vScroll.Value = (int)( newViewport.y );
		}

		/// <summary>
		/// Rejects a zoom and offset when any of three spans reaches MaxSpan under the Vector ~
		/// operator: the world extent visible in the view, the zoomed size of bounds, or the
		/// farthest edge of the zoomed and offset bounds from the view origin.
		/// </summary>
		protected bool Accepts ( float zoom, Vector Offset ) {
			if ( ~( (Vector)this.Size / zoom ) >= MaxSpan ) return false;
			if ( ~( zoom * (Vector)this.bounds.Size ) >= MaxSpan ) {
				Console.Error.WriteLine ( "hum.. " + (int)this.bounds.Size.Width + " × " + (int)this.bounds.Size.Height + ", now thats an impressive Desktop. You need all that?" );
				return false;
			}

			RectangleF viewbConst = new RectangleF ( zoom * (Vector)this.bounds.Location, zoom * (Vector)this.bounds.Size );
			RectangleF viewb = viewbConst; viewb.Offset ( Offset );

			float wdt = System.Math.Max ( System.Math.Abs ( viewb.Left ), System.Math.Abs ( viewb.Right ) );
			float hgt = System.Math.Max ( System.Math.Abs ( viewb.Top ), System.Math.Abs ( viewb.Bottom ) );

			if ( ~new Vector ( wdt, hgt ) >= MaxSpan ) {
				Console.Error.WriteLine ( "hum.. " + (int)wdt + " × " + (int)hgt + ", now thats an impressive Desktop. You need all that?" );
				return false;
			}

			return true;
		}

		/// <summary> 
		/// Sets the current zoom and offset. Will fail silently if the area exceeds the maximum area.
		/// </summary>
		/// <param name="newZoom"></param>
		/// <param name="zoomPoint"></param>
		protected void SetZoom ( float newZoom, Vector zoomPoint ) {
			// When zooming out with assymetricZoomOut set, the point is mirrored within the view,
			// so (100,50) in an 800×600 area becomes (700,550).
			Vector point = newZoom > this.zoom ? zoomPoint : (
				this.assymetricZoomOut ? new Vector ( this.Wdt, this.Hgt ) - zoomPoint : zoomPoint
				);
			// Keeps the world point under the chosen point fixed. With zoom 1, offset (0,0), point
			// (100,100) and newZoom 2, the offset becomes (-100,-100), so world (100,100) still
			// lands on view (100,100).
			Vector Offset = point - (float)( newZoom ) * ( point - new Vector ( this.trans.OffsetX, this.trans.OffsetY ) ) / ( this.zoom );
			if ( !Accepts ( newZoom, Offset ) ) return;

			this.zoom = newZoom;
			this.UpdateTransform ( Offset );
		}
		protected void MoveTo ( Vector pos ) {
			if ( !Accepts ( this.zoom, pos ) ) return;
			this.UpdateTransform ( pos );
		}
		/// <summary>
		/// The position is the world point to show at the view's upper-left; an offset of -zoom
		/// times that point puts it at view (0,0).
		/// </summary>
		protected void SetView ( Vector pos, float zoom ) {
			pos = -zoom * pos;

			if ( !Accepts ( zoom, pos ) ) return;
			this.zoom = zoom;
			this.UpdateTransform ( pos );
		}

		/// <summary>
		/// Widens the shorter side of the rectangle, keeping it centred, to match the aspect ratio
		/// of the inner area. For example, with an inner area of 400×200 and a 100×100 view, the
		/// width becomes 200 and x moves left by 50.
		/// </summary>
		protected void Zoom ( RectangleF view, float boarderPixels ) {
			SizeF newView;
			float innerWdt = this.Wdt - 2 * boarderPixels;
			float innerHgt = this.Hgt - 2 * boarderPixels;
			if ( innerHgt / innerWdt > view.Height / view.Width ) {
				// findRect is short and wide compared to viewRect, thus we need VERTICAL space
				newView = new SizeF ( view.Width, innerHgt * view.Width / innerWdt );
				view = new RectangleF ( new PointF ( view.X, view.Y - ( newView.Height - view.Height ) / 2 ), newView );
			} else {
				// findRect is tall and narrow compared to viewRect, thus we need HORIZONTAL space
				newView = new SizeF ( innerWdt * view.Height / innerHgt, view.Height );
				view = new RectangleF ( new PointF ( view.X - ( newView.Width - view.Width ) / 2, view.Y ), newView );
			}

			Matrix t;
			try {
				// Maps the rectangle's upper-left, upper-right and lower-left corners onto the
				// inner area inset by the border; with matched aspect ratios the x and y scales
				// are equal.
				t = new Matrix (
				view,
				new PointF [ ] {
					new PointF( boarderPixels, boarderPixels ),
					new PointF( boarderPixels + innerWdt, boarderPixels ),
					new PointF( boarderPixels, boarderPixels + innerHgt )
				}
				);
			} catch {
				// Matrix points must be linearly independent
				return;
			}



			// Element 0 is the x scale, which is used as the zoom. The old transform is pushed
			// only when the new one is accepted.
			if ( Accepts ( t.Elements [ 0 ], new Vector ( t.OffsetX, t.OffsetY ) ) ) {
				this.viewStack.Add ( this.trans );
				this.trans = t;
				this.zoom = this.trans.Elements [ 0 ];
				this.inv = this.trans.Clone ( );
				this.inv.Invert ( );
				this.UpdateScrollBounds ( );
				this.ApplyTransformToDisplays ( );
				this.Invalidate ( true );
			}
		}
		/// <summary>
		/// Zooms onto the bounding box of all components
		/// </summary>
		/// <param name="boarderPixels"></param>
		public void ZoomFit ( int boarderPixels ) {
			this.RemesureBounds ( );
			this.Zoom ( this.bounds, boarderPixels );
		}
		/// <summary>
		/// Does nothing when the stack is empty.
		/// </summary>
		protected void BackUp ( ) {
			int i = this.viewStack.Count - 1;
			if ( i < 0 ) return;
			this.trans = this.viewStack[ i ];
			this.viewStack.RemoveAt ( i );
			this.zoom = this.trans.Elements [ 0 ];
			this.inv = this.trans.Clone ( );
			this.inv.Invert ( );
			this.UpdateScrollBounds ( );
			this.ApplyTransformToDisplays ( );
			this.Invalidate ( true );
		}



		/* LISTIES */
		protected void VScrollListener ( object sender, ScrollEventArgs e ) {
			try {
				this.UpdateTransform ( );
			} catch {
				// Ignore dum scrollbar
			}
		}
		private void HScrollListener ( object sender, ScrollEventArgs e ) {
			try {
				this.UpdateTransform ( );
			} catch {
				// Ignore dum scrollbar
			}
		}

		protected virtual void MouseWheelListener ( object sender, MouseEventArgs e ) {
			// Wheel events outside the client area are ignored.
			if ( !this.ClientRectangle.Contains( e.Location ) ) return;

			// The change is proportional to the current zoom, so each notch scales the view by
			// about the same factor at any zoom.
			float dZoom = e.Delta * zoomSpeed * zoom;
			this.SetZoom ( this.zoom + ( this.cameraZoom ? dZoom : -dZoom ), (Vector)e.Location );
		}


		/* HELPER METHODS */
		protected void UpdateScrollBounds ( ) {
			const int margin = 50;
			this.RemesureBounds ( );
			RectangleF transBounds = this.ToViewRect ( this.bounds );

			int newPos;
			newPos = -(int)this.trans.OffsetX;
			if ( newPos < this.hScroll.Minimum )
				this.hScroll.Minimum = newPos;
			if ( newPos > this.hScroll.Maximum )
				this.hScroll.Maximum = newPos;
			this.hScroll.Value = newPos;

			newPos = -(int)this.trans.OffsetY;
			if ( newPos < this.vScroll.Minimum )
				this.vScroll.Minimum = newPos;
			if ( newPos > this.vScroll.Maximum )
				this.vScroll.Maximum = newPos;
			this.vScroll.Value = newPos;

			int wdt = this.Wdt;
			int hgt = this.Hgt;

			if ( transBounds.Left - margin < 0 )
				this.hScroll.Minimum = (int)transBounds.Left + hScroll.Value - margin;
			else
				this.hScroll.Minimum = hScroll.Value;

			if ( transBounds.Right + margin > wdt )
				this.hScroll.Maximum = (int)transBounds.Right + hScroll.Value - wdt + margin;
			else
				this.hScroll.Maximum = hScroll.Value;

			if ( transBounds.Top - margin < 0 )
				this.vScroll.Minimum = (int)transBounds.Top + vScroll.Value - margin;
			else
				this.vScroll.Minimum = vScroll.Value;

			if ( transBounds.Bottom + margin > hgt )
				this.vScroll.Maximum = (int)transBounds.Bottom + vScroll.Value - hgt + margin;
			else
				this.vScroll.Maximum = vScroll.Value;
		}

		protected void UpdateTransform ( ) {
			this.UpdateTransform ( new Vector ( -hScroll.Value, -vScroll.Value ) );
		}
		/// <summary>
		/// Rebuilds trans as a pure scale with translation, which drops any other terms.
		/// </summary>
		private void UpdateTransform ( Vector Offset ) {
			this.trans = new Matrix ( this.zoom, 0, 0, this.zoom, Offset.x, Offset.y );
			this.inv = this.trans.Clone ( );
			this.inv.Invert ( );

			this.UpdateScrollBounds ( );
			this.ApplyTransformToDisplays ( );
			this.Invalidate ( false );
		}

		/// <summary>
		/// Transforms all origins and sizes in one batch; the results are truncated to whole
		/// pixels.
		/// </summary>
		protected void ApplyTransformToDisplays ( ) {
			if ( this.displays.Count > 0 ) {
				GroupDisplay[] display = new GroupDisplay[ this.displays.Count ];
				this.displays.Values.CopyTo ( display, 0 );

				PointF[] origins = new PointF[ display.Length ];
				PointF[] sizes   = new PointF[ display.Length ];
				for ( int d = 0; d < display.Length; ++d ) {
					origins [ d ] = display [ d ].Group.Location;
					sizes [ d ] = display [ d ].Group.Size;
				}
				trans.TransformPoints ( origins );
				trans.TransformVectors ( sizes );
				for ( int d = 0; d < display.Length; ++d ) {
					display [ d ].Location = new Point ( (int)origins [ d ].X, (int)origins [ d ].Y );
					display [ d ].Size = new Size ( (int)sizes [ d ].X, (int)sizes [ d ].Y );
				}
			}
		}
		protected Rectangle ToViewRect ( Rectangle r ) {
			return new Rectangle ( this.ToViewCoord ( r.Location ), this.ToViewScale ( r.Size ) );
		}
		protected RectangleF ToViewRect ( RectangleF r ) {
			return new RectangleF ( this.ToViewCoord ( r.Location ), this.ToViewScale ( r.Size ) );
		}

		/// <summary>
		/// Uses the GDI+ element order m11, m12, m21, m22, dx, dy; the Scale variants leave out the
		/// translation.
		/// </summary>
		protected Vector ToViewCoord ( Vector pos ) {
			float [ ] cElms = this.trans.Elements;
			return new Vector (
				cElms [ 0 ] * pos.x + cElms [ 2 ] * pos.y + cElms [ 4 ],
				cElms [ 1 ] * pos.x + cElms [ 3 ] * pos.y + cElms [ 5 ]
				);
		}

		protected Vector ToViewScale ( Vector pos ) {
			float [ ] cElms = this.trans.Elements;
			return new Vector (
				cElms [ 0 ] * pos.x + cElms [ 2 ] * pos.y,
				cElms [ 1 ] * pos.x + cElms [ 3 ] * pos.y
				);
		}

		/// <summary>
		/// Uses zoom alone, which matches the matrix only while it is a pure uniform scale.
		/// </summary>
		protected float ToViewScale ( float f ) {
			return this.zoom * f;
		}

		protected Vector ToWorldCoord ( Vector pos ) {
			float [ ] cElms = this.inv.Elements;
			return new Vector (
				cElms [ 0 ] * pos.x + cElms [ 2 ] * pos.y + cElms [ 4 ],
				cElms [ 1 ] * pos.x + cElms [ 3 ] * pos.y + cElms [ 5 ]
				);
		}

		protected Vector ToWorldScale ( Vector pos ) {
			float [ ] cElms = this.inv.Elements;
			return new Vector (
				cElms [ 0 ] * pos.x + cElms [ 2 ] * pos.y,
				cElms [ 1 ] * pos.x + cElms [ 3 ] * pos.y
				);
		}

		protected float ToWorldScale ( float f ) {
			return f / this.zoom;
		}


		/// <summary>
		/// Writes into a memory stream, then rewinds it so that the XmlDocument can load what was
		/// written. UpperLeft is the world point at view (0,0), which SetView turns back into the
		/// same offset.
		/// </summary>
		public override XmlDocument ToXml ( ) {
			XmlDocument xml = new XmlDocument ( );

			XmlTextWriter w = new XmlTextWriter ( new System.IO.MemoryStream ( ), System.Text.Encoding.UTF8 );
			w.Formatting = System.Xml.Formatting.Indented;

			w.WriteStartDocument ( );
			w.WriteStartElement ( "ScrollableCanvas" );

			w.WriteElementString ( "Zoom", XmlConvert.ToString ( this.zoom ) );

			Vector pos = ToWorldCoord ( Vector.Zero );
			w.WriteStartElement ( "UpperLeft" );
			w.WriteAttributeString ( "X", XmlConvert.ToString ( pos.x ) );
			w.WriteAttributeString ( "Y", XmlConvert.ToString ( pos.y ) );
			w.WriteEndElement ( );

			w.WriteEndElement ( );
			w.WriteEndDocument ( );

			w.Flush ( );

			w.BaseStream.Position = 0;

			xml.Load ( w.BaseStream );

			return xml;
			
		}
		/// <summary>
		/// Any missing node or unparsable value throws, the exception is swallowed, and the view
		/// stays as it was; SetView may also reject the values through Accepts.
		/// </summary>
		public override void FromXml ( XmlDocument xml ) {
			try {
				float setzoom = (float)XmlConvert.ToDouble ( xml.SelectSingleNode ( "//ScrollableCanvas/Zoom" ).InnerText );

				XmlNode begin = xml.SelectSingleNode ( "//ScrollableCanvas/UpperLeft" );
				Vector upperLeft = new Vector (
					XmlConvert.ToDouble ( begin.Attributes.GetNamedItem ( "X" ).InnerText ),
					XmlConvert.ToDouble ( begin.Attributes.GetNamedItem ( "Y"  ).InnerText ) );

				this.SetView ( upperLeft, setzoom );

			} catch {}
		}

	}
}
