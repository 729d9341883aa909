/*
 * Canvas is the editing surface for a work area: it shows one display per group, draws the links
 * between them, and turns mouse, keyboard and drag-and-drop input into commands on the attached
 * commander. Mouse input runs as a small state machine held in MouseHandler. OnMouseDown picks an
 * action from the button, the mouse mode and the held keys. OnMouseMove updates a preview: rubber
 * band, carried wireframe, link probe or resize box. For the standard button, OnMouseUp commits
 * the result through the commander and resets. Displays send port-trap springs, moves and keys
 * back to the canvas, and OnPaint draws selections, gradient links and the current preview in
 * world coordinates.
 */
using System;

using System.Collections.Generic;


using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;

using System.Management;

using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;

using DevComponents.DotNetBar;

using Jaltavan.Data;
using Jaltavan.Maths;
using Jaltavan.Core;


namespace Jaltavan.Synapse.Design
{
	public class Canvas : ScrollableCanvas<Display>
	{
		#region Local vars

		/// <summary>
		/// Created in AttachTo with the commander; the context-menu branch of OnMouseDown uses it,
		/// so AttachTo has to run before a right click is handled.
		/// </summary>
		ContextMenuBuilder ctxBuilder;
		
		/// <summary>
		/// Built once in the constructor from the control's Font; every global config change
		/// reloads its values and rebuilds its pens.
		/// </summary>
		Settings pref;
		internal Settings Preferences 
		{
			get { return pref; }
			set { pref = value; }
		}

		/// <summary>
		/// What dragEnter accepted: a fresh plug instance, a WorkArea, a Snippet or a DataUnit
		/// array. dragDrop and the drop-clone key in OnKeyDown dispatch on its runtime type.
		/// </summary>
		object
			incomming;

		
		/// <summary>
		/// Outline drawn while placing or moving. For a snippet drag, a Preview paste or a move it
		/// is the snippet itself, which is why OnMouseDown, OnKeyDown and OnMouseUp can cast it
		/// back to Snippet.
		/// </summary>
		PlaceHolder
			wireFrame;

		/// <summary>
		/// State of the gesture in progress; reset on attach, on detach, before a style paste and
		/// after every standard-button release.
		/// </summary>
		MouseHandler
			mouse = new MouseHandler();

		/// <summary>
		/// Stored mode; the MouseMode getter may report the other of Link and MoveSelect while the
		/// mode-switch key is held. OldMouseMode is the mode before the last real change.
		/// </summary>
		MouseModes
			mouseMode = MouseModes.Link,
			OldMouseMode;

		/// <summary>
		/// Mirror of the structure's selected links, rebuilt by SelectChangeListener; after a
		/// change at most one of selLinks and selGroups holds anything.
		/// </summary>
		List<GLink>
			selLinks = new List<GLink>();

		/// <summary>
		/// Mirror of the structure's selected groups; its bounds drive resize hit tests, handles
		/// and zoom-to-selection.
		/// </summary>
		GroupSelection
			selGroups = new GroupSelection();

		Vector
			middle;

		/// <summary>
		/// Runs every 100 ms while the pan button is held; each tick scrolls by a tenth of
		/// mouse.distance.
		/// </summary>
		System.Windows.Forms.Timer
			panTer = new System.Windows.Forms.Timer();

		/// <summary>
		/// Set when the drop-clone key drops a copy during a move, so one key press gives one copy;
		/// cleared on key up and whenever a move sees the key released.
		/// </summary>
		bool
			cloned = false;

		#endregion

		#region Constructor and destructor
		/// <summary>
		/// Settings must exist before SetStyle, because the control style flags come from them.
		/// </summary>
		public Canvas()
		{			
			pref = new Settings(Font);

			AllowDrop = true;
			// Hook drag and drop events
			DragDrop +=new DragEventHandler(dragDrop);
			DragOver +=new DragEventHandler(dragOver);
			DragEnter+=new DragEventHandler(dragEnter);
			
			SetStyle(pref.Style, true);
			// 100 ms tick; with mouse.distance divided by 10 per tick, a pan offset of 50 pixels
			// scrolls 5 pixels per tick, 50 pixels per second.
			panTer.Interval = 100;
			panTer.Tick += new EventHandler(panTick);
			
			// These are the slots the handlers below write their status text into.
			debout = new DebugFrame( new string[] {"mouse", "action", "key", "kill"});
		}

		#endregion

		#region Management of displays
		/// <summary>
		/// After the base class has made a display for each group and stored it in displays under
		/// the group's GUID, the canvas subscribes to it. Port-trap springs then start and finish
		/// links, and moves and keys over the display reach the canvas handlers. The lookup by GUID
		/// relies on the base having added the display first.
		/// </summary>
		protected override void Add(params Group[] group)
		{
			base.Add (group);

			foreach (Group x in group)
			{
				displays[x.GUID].SpringPortTrapEvent += new SpringPortTrapEventHandler(SpringPortTrapListener);

				displays[x.GUID].TransferMouseMove += new SomeEventHandler<Display, MouseEventArgs>(MouseMoveListener);
				displays[x.GUID].TransferKeyDown += new SomeEventHandler<Display, KeyEventArgs>(KeyDownListener);
				displays[x.GUID].TransferKeyUp += new SomeEventHandler<Display, KeyEventArgs>(KeyUpListener);
			}
		}
		#endregion
		
		#region Hooks
		/// <summary>
		/// The getter does not change the stored mode. While ModeSwitchKey is held it swaps Link
		/// and MoveSelect: stored MoveSelect plus the key gives Link, and the debug text gets "
		/// (t)". Edit and Zoom are returned as stored.
		/// </summary>
		public override MouseModes MouseMode
		{
			get
			{
				if (keyBoard[pref.ModeSwitchKey])
				{
					if (mouseMode == MouseModes.MoveSelect)
					{
						debout["mouse"] = MouseModes.Link.ToString() + " (t)";
						return MouseModes.Link;
					}
					else if (mouseMode == MouseModes.Link)
					{
						debout["mouse"] = MouseModes.MoveSelect.ToString() + " (t)";
						return MouseModes.MoveSelect;
					}
				}
				debout["mouse"] = mouseMode.ToString();
				return mouseMode;
			}
			// Setting the current mode again is a no-op, so OldMouseMode keeps the mode from
			// before the last real change. Displays are enabled only in Edit mode and disabled in
			// every other mode.
			set 
			{
				if (mouseMode==value) return;

				OldMouseMode = mouseMode;
				mouseMode = value;
				debout["mouse"] = mouseMode.ToString();

				if (mouseMode == MouseModes.Edit)
					EnableDisplays();
				else
					DisableDisplays();
			}
		}

		/// <summary>
		/// Goes back one step. Because the setter stores the current mode as old, calling this
		/// twice in a row toggles between the last two modes.
		/// </summary>
		public void SetPreviousMouseMode()
		{
			MouseMode = OldMouseMode;
		}
		
		/// <summary>
		/// Resets any leftover gesture and copies the newly attached structure's current selection
		/// into the local mirrors at once; the null sender is fine because the listener does not
		/// read it.
		/// </summary>
		public override void AttachTo(Commander c)
		{
			base.AttachTo (c);

			ctxBuilder = new ContextMenuBuilder(c, this);

			mouse.Reset();

			SelectChangeListener(null, structure.Selected);
		}

		/// <summary>
		/// Clears the selection mirrors and the gesture so nothing from the detached structure is
		/// drawn or committed later.
		/// </summary>
		public override void Detach()
		{
			base.Detach ();
			selGroups.Clear();
			selLinks.Clear();
			mouse.Reset();
		}


		/// <summary>
		/// Rebuilds both mirrors from scratch: a group selection fills selGroups, any other
		/// non-empty selection fills selLinks, and an empty one leaves both empty. Then it
		/// repaints.
		/// </summary>
		public override void SelectChangeListener(Structure sender, StructureSelection e)
		{
			selLinks.Clear();
			selGroups.Clear();
			if (!e.IsEmpty)
			{
				if (e.IsGroupSelection)
					selGroups.AddRange(e.Groups);
				else
				{
					foreach (GLink x in e.GLinks)
						selLinks.Add(x);
				}
			}
			Invalidate(false);
		}


		/// <summary>
		/// Walks every change record. Flags can combine, so one record is handled in a fixed order:
		/// groups added, links added, groups removed, links removed. Scroll bounds are recomputed
		/// only if some record has LayoutChanged. Every link path is regenerated on each call,
		/// because any group change can move link endpoints.
		/// </summary>
		public override void StructureChangeListener(Structure sender, StructureChangedEventArgs a)
		{
			bool needsReCalculateBound = false;
			for (int i = 0; i < a.Count; i++ )
			{				
				if ( (a[i].Change & Structure.Change.GroupAdded)>0)
				{
					foreach ( Group z in a[i].Groups )
					{
						// Before a new group's display is added, its members' displays are
						// removed, so a freshly formed group shows as one display instead of its
						// parts.
						Remove(z.Members);
					}
					Add(a[i].Groups);
					debout.Append("-= Groups Added =-");
					foreach ( Group z in a[i].Groups )
					{
						debout.Append(" + " + z);
					}
				}
					
				if ((a[i].Change & Structure.Change.LinkAdded)>0)
				{
					Add(a[i].Links);
					debout.Append("-= Links Added =-");
					foreach ( GLink z in a[i].Links )
					{
						debout.Append(" + " + z);
					}
				}

				if ((a[i].Change & Structure.Change.GroupRemoved)>0)
				{
					Remove(a[i].Groups);
					debout.Append("-= Groups Removed =-");
					foreach ( Group z in a[i].Groups )
					{
						debout.Append(" - " + z);
					}
				}
				
				if ((a[i].Change & Structure.Change.LinkRemoved)>0)
				{
					Remove(a[i].Links);
					debout.Append("-= Links Removed =-");
					foreach ( GLink z in a[i].Links )
					{
						debout.Append(" - " + z);
					}
				}

				// OR-accumulated across all records, so one layout change anywhere triggers a
				// single UpdateScrollBounds after the loop.
				needsReCalculateBound |= (a[i].Change & Structure.Change.LayoutChanged) >0;
			}
	
			if (needsReCalculateBound)
				UpdateScrollBounds();

			foreach ( DLink z in links.Values )
				z.GeneratePath();

			Invalidate(false);
		}


		/// <summary>
		/// Zooms to the union of the selected groups' rectangles; with nothing selected it does
		/// nothing. Example: groups at (0,0) size (10,10) and at (20,5) size (10,10) give the
		/// rectangle (0,0,30,15), which is passed to Zoom with the border margin.
		/// </summary>
		public override void ZoomSelection(int boarderPixels)
		{
			if ( selGroups.Count > 0 )
			{
				RectangleF rect = new RectangleF(selGroups[0].Location, selGroups[0].Size);
				for ( int i=1; i < selGroups.Count; i++)
				{
					rect = RectangleF.Union(rect, new RectangleF(selGroups[i].Location, selGroups[i].Size));
				}
				Zoom(rect, boarderPixels);
			}
		}

		/// <summary>
		/// Only a non-empty group selection is copied, as snippet XML in plain text; a link
		/// selection leaves the clipboard untouched. The clipboard is cleared before the text is
		/// set.
		/// </summary>
		public override void Copy()
		{
			StructureSelection sel = structure.Selected;
			if (sel.IsGroupSelection && sel.Count > 0)
			{
				System.Xml.XmlDocument doc = structure.FormSnippet(sel.Groups).ToXml();

				Clipboard.Clear();
				Clipboard.SetText(doc.OuterXml);
			}			
		}

		/// <summary>
		/// Reads plain text from the clipboard and parses it as XML. XmlResolver is null, so no
		/// external resources are fetched while loading. Text that is not a snippet, or any failure
		/// while loading or pasting, ends in the outer empty catch, and the call returns without
		/// effect.
		/// </summary>
		public override void Paste(PasteStyle style)
		{
			string xml = Clipboard.GetDataObject().GetData(typeof(string)) as string ;

			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.XmlResolver = null;

			if (xml != null && xml.Length > 0)
			{
				try
				{
					doc.LoadXml(xml);
					Snippet snip = new Snippet(doc, structure);
					try
					{
						Paste(snip, style);
					}
					catch
					{
						throw new Exception("paste failed allthow xml was extracted and snipet loaded.");
					}
				}
				catch
				{
				}
			}
		}


		/// <summary>
		/// Same clipboard path as Paste(PasteStyle), but the snippet lands at a given point in
		/// client pixels, converted to world coordinates by Paste(Snippet, Point).
		/// </summary>
		public override void Paste(Point p)
		{
			string xml = Clipboard.GetDataObject().GetData(typeof(string)) as string ;

			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.XmlResolver = null;

			if (xml != null && xml.Length > 0)
			{
				try
				{
					doc.LoadXml(xml);
					Snippet snip = new Snippet(doc, structure);
					try
					{
						Paste(snip, p);
					}
					catch
					{
						throw new Exception("paste failed allthow xml was extracted and snipet loaded.");
					}
				}
				catch
				{
				}
			}
		}

		#endregion

		#region Drag and Drop of new plugs to workarea

		/// <summary>
		/// Checks four payload kinds in order. A ButtonItem's Tag holds a plug Type, which
		/// TypeHolder turns into an instance; the outline gets its control's size. A WorkArea gets
		/// a 50 by 50 outline, a Snippet serves as its own outline, and a DataUnit array gets a 50
		/// by 50 outline. Other data leaves Effect unset, so the drop is refused.
		/// </summary>
		void dragEnter(object sender, DragEventArgs e)
		{
			bool good = false;

			if (e.Data.GetData(typeof(ButtonItem)) != null)
			{
				e.Effect = DragDropEffects.Copy;
				ButtonItem item = (ButtonItem) e.Data.GetData(typeof(ButtonItem));
				incomming = TypeHolder.GetInstance(item.Tag as Type);
				wireFrame = new PlaceHolder(new RectangleF(new PointF(), ((GuiPlug)incomming).Control.Size));
				good = true;
			}
			else if (e.Data.GetData(typeof(WorkArea)) != null)
			{
				e.Effect = DragDropEffects.Copy;
				incomming = (WorkArea)e.Data.GetData(typeof(WorkArea));	
				wireFrame = new PlaceHolder(new RectangleF(0,0,50,50));
				good = true;
			}
			else if (e.Data.GetData(typeof(Snippet)) != null)
			{
				e.Effect = DragDropEffects.Copy;
				incomming = (Snippet)e.Data.GetData(typeof(Snippet));	
				wireFrame = (PlaceHolder)incomming;
				good = true;
			}
			else if (e.Data.GetData(typeof(DataUnit[])) != null)
			{
				e.Effect = DragDropEffects.Copy;
				incomming = (DataUnit[])e.Data.GetData(typeof(DataUnit[]));	
				wireFrame = new PlaceHolder(new RectangleF(0,0,50,50));
				good = true;
			}
			
			// Sets the active editor (and disables others)
			MouseMode = MouseModes.Edit;
			
			if (good)
			{
				// Drag coordinates are screen pixels, hence PointToClient before ToWorldCoord; the
				// pivot puts the outline under the cursor straight away.
				wireFrame.Pivot = ToWorldCoord(PointToClient(new Point(e.X,e.Y)));		
				mouse.action = MouseHandler.Action.Place;
				debout["Action"] = mouse.action.ToString();
				debout.Append("Action set to " + mouse.action.ToString());
			}
			else
			{
				wireFrame = null;
				incomming = null;
			}
		}

		/// <summary>
		/// Only a drag that dragEnter accepted has a wireframe; the outline follows the cursor and
		/// the canvas repaints.
		/// </summary>
		void dragOver(object sender, DragEventArgs e)
		{
			if (wireFrame != null)
			{
				wireFrame.Pivot = ToWorldCoord(PointToClient(new Point(e.X,e.Y)));		
			
				Invalidate(false);
			}
		}

		/// <summary>
		/// Adds the dropped item through the commander at the world drop point, then ends the
		/// placement, restores the mode from before the drag and takes focus back so shortcut keys
		/// reach the canvas again.
		/// </summary>
		void dragDrop(object sender, DragEventArgs e)
		{
			if ( incomming is GuiPlug )
			{
				Vector p = ToWorldCoord(PointToClient(new Point(e.X,e.Y)));		
				commander.AddPlug((GuiPlug)incomming, p);
			}
			else if ( incomming is WorkArea )
			{
				Vector p = ToWorldCoord(PointToClient(new Point(e.X,e.Y)));		
				commander.AddSubArea((WorkArea)incomming, p);
			}		
			else if ( incomming is Snippet )
			{
				Vector p = ToWorldCoord(PointToClient(new Point(e.X,e.Y)));		
				commander.AddCopy((Snippet)incomming, p);
			}		
			else if ( incomming is DataUnit[] )
			{
				Vector p = ToWorldCoord(PointToClient(new Point(e.X,e.Y)));				
				DataUnit[] units = (DataUnit[])incomming;
				// If every unit has the same channel count, one source plug receives them all;
				// otherwise channels becomes -1 and each unit gets its own plug. Counts of 1,2,1
				// give three plugs; 2,2,2 give one. A shared count of zero also leads to one plug
				// per unit, because the loop below tests channels > 0.
				int channels = units[0].Channels;
				for (int i = 1; i < units.Length; i++) {
					if (units[i].Channels != channels)
					{
						channels = -1;
						break;
					}
				}

				for (int i=0; i < ( channels > 0 ? 1 : units.Length); i++ )
				{
					// The plug type is read from the "Default_Source" config parameter. If it is
					// not a DataUnitCollection, a message is shown and no more plugs are added.
					GuiPlug plug = GSysLib.GuiPlugLib.GetInstance(ConfigManager.GetParam("Default_Source", "Jaltavan.Plugins.DataSource"));

					if ( !( plug is DataUnitCollection ))
					{
						MessageBox.Show("The \"Default Source\" stated in the setingsfile is no DataUnitColection!");
						break;
					}
						
					// Each further plug is shifted by half its control size in world units. With
					// size s, plugs land at p, p+s/2, p+s and so on.
					commander.AddPlug(plug, p + i * ToWorldScale((Vector)plug.Control.Size)/2 );
					if (channels > 0)
					{
						((DataUnitCollection)plug).AddRange(units);
					}
					else
					{
						((DataUnitCollection)plug).Add(units[i]);
					}
				}
				// Raised with null arguments, and Validate runs, once after all plugs have been
				// added, not once per plug.
				structure.OnErrorDetected(structure, null);
				structure.Validate();
			}			
			
			mouse.action = MouseHandler.Action.Idle;
			Invalidate(false);
			debout["Action"] = mouse.action.ToString();
			debout.Append("Action set to " + mouse.action.ToString());

			SetPreviousMouseMode();
			Focus();
		}
	
		#endregion
		
		#region Paste support
		/// <summary>
		/// AtCursor adds the copy under the current mouse position. Relative uses the snippet's own
		/// pivot plus half its bounds: pivot (100,40) and size (60,20) give (130,50). Preview adds
		/// nothing yet. It makes the snippet the carried outline in Place action, and the next
		/// standard-button press pastes it in OnMouseDown.
		/// </summary>
		public void Paste(Snippet snip, PasteStyle style)
		{			
			// Reset first so a gesture in progress cannot commit over the paste.
			mouse.Reset();
			switch (style)
			{
				case PasteStyle.AtCursor:		
					commander.AddCopy(snip, ToWorldCoord(PointToClient(MousePosition)));
					break;
				case PasteStyle.Relative:		
					commander.AddCopy(snip, snip.Pivot + (Vector)snip.Bounds.Size / 2);
					break;		
				case PasteStyle.Preview:
					wireFrame = snip;
					mouse.action = MouseHandler.Action.Place;
					break;				
			}
		}

		/// <summary>
		/// ViewCoord is in client pixels and is converted to world coordinates here.
		/// </summary>
		public void Paste(Snippet snip, System.Drawing.Point ViewCoord)
		{
			commander.AddCopy(snip, ToWorldCoord(ViewCoord));
		}

		#endregion

		#region Key and mouse handling
		/// <summary>
		/// Handles drop-clone keys first, then the shortcuts, then refreshes a running move or
		/// resize. Shortcuts test the keyBoard state rather than e, so the same code serves keys
		/// forwarded from displays.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);

			Point p = PointToClient(MousePosition);

			// During a move, the drop-clone key leaves a copy at the filtered pointer position.
			// cloned stops key repeat from dropping more copies until the key is released.
			if (mouse.action == MouseHandler.Action.Move && !cloned && wireFrame != null && (e.KeyData & pref.DropCloneKey)>0)
			{
				cloned = true;
				commander.AddCopy((Snippet)wireFrame, PlaceFilter(p.X, p.Y));
			}
			
			// While placing, the drop-clone key adds the carried snippet, or a new instance of the
			// carried plug's type, at the pointer. Place stays active, so several copies can be
			// stamped.
			if ( mouse.action == MouseHandler.Action.Place && (e.KeyData & pref.DropCloneKey)>0)
			{
				if (incomming is Snippet)
					commander.AddCopy((Snippet)incomming, ToWorldCoord(PointToClient(MousePosition)));			
			
				if (incomming is GuiPlug)
					commander.AddPlug((GuiPlug)TypeHolder.GetInstance(incomming.GetType()), ToWorldCoord(p));
			}


			// Grouping needs at least two selected groups; ungrouping works on one or more.
			if (keyBoard[Keys.G | Keys.Control] && selGroups.Count > 1)
				commander.Invoke(new GroupCommand(structure, selGroups.ToArray()));


			if (keyBoard[Keys.U | Keys.Control] && selGroups.Count > 0)
				commander.Invoke(new UnGroupCommand(structure, selGroups.ToArray()));


			if (keyBoard[Keys.C | Keys.Control])
				Copy();


			if (keyBoard[Keys.V | Keys.Control])
				Paste(PasteStyle.AtCursor);


			if (keyBoard[Keys.A | Keys.Control])
				commander.SelectAll();


			if (keyBoard[Keys.A | Keys.Shift])
				commander.UnselectAll();


			// Cut is Copy followed by removing the selection, so only a group selection ends up on
			// the clipboard, while any selection is removed.
			if (keyBoard[Keys.X | Keys.Control])
			{
				Copy();
				commander.RemoveSelected();
			}


			if (keyBoard[Keys.Delete])
				commander.RemoveSelected();


			if (keyBoard[Keys.Z | Keys.Control])
				commander.Undo();


			if (keyBoard[Keys.Z | Keys.Shift | Keys.Control] || keyBoard[Keys.Y | Keys.Control])
				commander.Redo();


			// After BackUp, the work area is put back into the mode that was current before the
			// last mode change.
			if (keyBoard[Keys.S | Keys.Shift]) // Backup all displays!!!
			{
				BackUp();
				commander.WorkArea.MouseMode = OldMouseMode;
			}

			// Refresh if action = ReSize or Move
			if ((mouse.action == MouseHandler.Action.ReSize || mouse.action == MouseHandler.Action.Move))
			{
				// A move with no button at the current pointer re-runs the Move or ReSize preview,
				// so PlaceFilter and ResizeFilter see the new modifier keys at once.
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
			}
			
		}


		/// <summary>
		/// Releasing the drop-clone key allows the next press to drop another copy; a running move
		/// or resize is refreshed as in OnKeyDown.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp (e);
			Point p = PointToClient(MousePosition);
			if ((e.KeyData & pref.DropCloneKey)>0)
				cloned = false;
			// Refresh if action = ReSize or Move
			if ((mouse.action == MouseHandler.Action.ReSize || mouse.action == MouseHandler.Action.Move))
			{
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
			}
		}
		/// <summary>
		/// The event at the pointer's place on this canvas. Mono hands the canvas the presses and
		/// moves over a disabled display (a box's display is disabled outside a port trap) in the
		/// display's own coordinates.
		/// </summary>
		private MouseEventArgs AtPointer(MouseEventArgs e)
		{
			// Button, click count and wheel delta are kept, and only the position is replaced, so
			// e.X and e.Y below are always canvas client pixels.
			Point p = PointToClient(MousePosition);
			return new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
		}

		/// <summary>
		/// The context button opens a menu, the standard button starts a gesture chosen by the
		/// mouse mode and held keys, and the pan button starts timer panning. The position is
		/// normalised first, because the event may come from a display.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			e = AtPointer(e);
			base.OnMouseDown (e);
			// A right click cancels any gesture. Delete, Select All and Paste are always enabled;
			// Cut, Copy and Link need a selected group; Group needs two; Ungroup needs at least
			// one selected group that is not base level.
			if (e.Button == pref.CTXButton)
			{
				mouse.action = MouseHandler.Action.Idle;
				wireFrame = null;

				ContextItems enabled = ContextItems.Delete | ContextItems.SelectAll | ContextItems.Paste;

				if (selGroups.Count > 0)
					enabled |= ContextItems.Cut | ContextItems.Copy | ContextItems.Link;
				if (selGroups.Count > 1)
					enabled |= ContextItems.Group;

				foreach (Group g in selGroups)
				{
					if (!g.IsBaseLevel)
						enabled |= ContextItems.Ungroup;
				}

				// The menu kind depends only on whether a display lies under the click, not on
				// whether that display is selected.
				Display item = GetChildAtPoint(new Point(e.X, e.Y)) as Display;
					
				if (item != null)
				{
					ctxBuilder.ShowContextMenu(this, new Point(e.X, e.Y), ClickContext.Component, enabled);
				}
				else
					ctxBuilder.ShowContextMenu(this, new Point(e.X, e.Y), ClickContext.WorkArea, enabled);
			}
			else if (e.Button == pref.standardButton)
			{
				// Every gesture measures from this world-space press point.
				mouse.down = ToWorldCoord(new Vector(e.X,e.Y));
				if (mouse.action == MouseHandler.Action.Place)
				{
					// Only a carried snippet is pasted by the click. Other placements are added on
					// drop, so here the click just ends Place.
					if (wireFrame is Snippet)
						Paste((Snippet)wireFrame, new Point(e.X, e.Y));

					wireFrame = null;
					mouse.action = MouseHandler.Action.Idle;
					return;
				}				
				else
				{
					mouse.action = MouseHandler.Action.Idle;

					// Holding D turns any standard press into a drag that scrolls the view; the
					// mode switch below is skipped.
					if ( keyBoard[Keys.D] )
					{
						mouse.action = MouseHandler.Action.Drag;
						return;
					}
					switch(MouseMode)
					{
						case MouseModes.Edit:
						case MouseModes.MoveSelect:
							Display item = GetChildAtPoint(new Point(e.X, e.Y)) as Display;
							debout.Append("mouse down + MoveSelect");
							if ( item != null )
							{
								// A double click while Shift and C are held zooms to the clicked
								// group and switches the work area to Edit mode.
								if ( e.Clicks > 1 && keyBoard[Keys.C | Keys.Shift] )
								{
									RectangleF rect = new RectangleF(item.Group.Location, item.Group.Size);
									Zoom(rect, 0);
									commander.WorkArea.MouseMode = MouseModes.Edit;
									break;
								}

								debout.Append("d != null");
								// ToggleSelectKey is the union of the incremental and decremental
								// keys (set in InitPens). The branches test the full combination
								// first, then each key alone: toggle, add, then remove.
								if (keyBoard.IsSemiPressed(pref.ToggleSelectKey))
								{
									debout.Append("toggle semi-pressed");
									// Changes go into a copy in mouse.selGroups. The structure's
									// selection changes only when OnMouseUp commits it, and
									// OnPaint shows the copy meanwhile.
									mouse.selGroups = new GroupSelection(selGroups);
									Group x = item.Group;
									// Same key which started 
									if (keyBoard[pref.ToggleSelectKey])
									{
										if (mouse.selGroups.Contains(x))
											mouse.selGroups.Remove(x);
										else
											mouse.selGroups.Add(x);
									}
									else if (keyBoard[pref.IncrementalSelectKey])
									{
										if (!mouse.selGroups.Contains(x))
											mouse.selGroups.Add(x);
									}
									else if (keyBoard[pref.DecrementalSelectKey])
									{
										mouse.selGroups.Remove(x);
									}

									UpdateSelectionBox(e.X, e.Y);
									mouse.action = MouseHandler.Action.SelectGroups;
									break;
								}
								else
								{
									debout.Append("toggle not pressed at all");
									Group x = item.Group;
									// Without selection keys a press on a group starts a move. An
									// unselected group replaces the selection, while a group
									// already selected keeps the whole selection so all of it
									// moves. The outline is cleared so the first move builds a new
									// snippet.
									mouse.action = MouseHandler.Action.Move;
									Cursor = Cursors.SizeAll;

									if (!selGroups.Contains(x))
										commander.Select(false, new Group[]{x});

									wireFrame = null;
								}
							}
							else
							{
								debout.Append("d == null");
								mouse.down = ToWorldCoord(new Vector(e.X,e.Y));

								// Resize selected
								if (selGroups.Count > 0 && ( (mouse.boarder = selGroups.BorderHitBy(mouse.down, ToWorldScale(pref.HitRadius))) != Border.Void))
								{
									mouse.selectionBox = selGroups.Bounds;
									mouse.action = MouseHandler.Action.ReSize;
									if ( (mouse.boarder & Border.East) > 0 )
										mouse.down.x = selGroups.Bounds.Right;
									if ( (mouse.boarder & Border.West) > 0 )
										mouse.down.x = selGroups.Bounds.X;
									if ( (mouse.boarder & Border.North) > 0 )
										mouse.down.y = selGroups.Bounds.Y;
									if ( (mouse.boarder & Border.South) > 0 )
										mouse.down.y = selGroups.Bounds.Bottom;
									// done so bail out.
									break;
								}

								// On empty space without selection keys the selection is cleared
								// first; with them it is kept, so the rubber band adds, removes or
								// toggles.
								if( keyBoard.IsSemiPressed(pref.ToggleSelectKey))
								{								
									debout.Append("toggle semi-pressed");
								}
								else
									commander.UnselectAll();
								
								UpdateSelectionBox(e.X, e.Y);
								mouse.action = MouseHandler.Action.SelectGroups;						
							}
							break;

						case MouseModes.Link:
							// Links near the press point, within the fat pen's width. More than
							// one overlapping link can be hit.
							DLink[] hits = linksHit(mouse.down);
							// With selection keys, a rubber band for links starts from a copy of
							// the current link selection, and the clicked links are toggled, added
							// or removed at once.
							if ( keyBoard.IsSemiPressed(pref.ToggleSelectKey))
							{
								UpdateSelectionBox(e.X, e.Y);							
								mouse.action = MouseHandler.Action.SelectLinks;
								mouse.selLinks = new List<GLink>(selLinks);
								if (hits.Length > 0)
								{
									if (keyBoard[pref.ToggleSelectKey])
									{
										foreach (DLink x in hits)
										{
											if (mouse.selLinks.Contains(x.Link))
												mouse.selLinks.Remove(x.Link);
											else
												mouse.selLinks.Add(x.Link);
										}
									}
									else if (keyBoard[pref.IncrementalSelectKey])
									{
										foreach (DLink x in hits)
										{
											if (!mouse.selLinks.Contains(x.Link))
												mouse.selLinks.Add(x.Link);
										}
									}
									else if (keyBoard[pref.DecrementalSelectKey])
									{
										foreach (DLink x in hits)
										{
											mouse.selLinks.Remove(x.Link);
										}
									}
								}
							}
							else if ( hits.Length > 0 )
							{
								mouse.action = MouseHandler.Action.DeleteLinks;
								Cursor = Cursors.No;
								debout["action"] = mouse.action.ToString();

								// Check if any of the hits are selected
								bool allreadySelected = false;
								for( int i=0; i < hits.Length && !allreadySelected ; i++) 
								{
									allreadySelected = selLinks.Contains(hits[i].Link);
								}

								if (!allreadySelected)
								{
									debout.Append("Select hit links.");
									GLink[] links = new GLink[hits.Length];
									for (int i=0; i < links.Length; i++)
									{
										links[i] = hits[i].Link;
									}
									commander.Select(false, links);
									debout.Append("Done **** ( Selected " + links.Length + " links.)");
								}
								else
								{
									debout.Append("do nothing.");
								}
							}
							else
							{
								UpdateSelectionBox(e.X, e.Y);							
								mouse.action = MouseHandler.Action.SelectLinks;
								debout["action"] = mouse.action.ToString();
								commander.UnselectAll();
							}			
							Invalidate(false);
							break;
						case MouseModes.Zoom:
							// Allow to pan anyhow
							if (keyBoard[pref.ModeSwitchKey])
							{
								mouse.action = MouseHandler.Action.Drag;
								Cursor = Cursors.Hand;
							}
							else
							{
								mouse.action = MouseHandler.Action.Zoom;
							}
							break;
					}
				}				
			}
			else if (e.Button == pref.PanButton)
			{
				// The press point is kept in client pixels; OnMouseMove turns the offset from it
				// into mouse.distance, which panTick scrolls by.
				mouse.screenCache = e.Location;
				mouse.pan = true;
				panTer.Start();					
			}
			debout["mouse"] = MouseMode.ToString();
		}





		/// <summary>
		/// Updates the preview for the current action; Idle gives hover feedback only. The pan
		/// branch at the end runs alongside whatever action is active.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			e = AtPointer(e);
			try
			{

				base.OnMouseMove(e);
				debout["action"] = mouse.action.ToString();

				// Releasing the drop-clone key without a key-up reaching the canvas still allows
				// the next drop-clone copy.
				if (!keyBoard[pref.DropCloneKey])
					cloned = false;

				switch (mouse.action)
				{
					case MouseHandler.Action.Idle:

						switch(MouseMode)
						{
							case MouseModes.Edit:
							{
								break;
							}
							// Over a selected display the cursor shows a move. Over empty space it
							// shows the resize direction for the border hit: corners combine
							// flags, so East with North gives the NE-SW cursor. Over an unselected
							// display the cursor is not changed.
							case MouseModes.MoveSelect:
							{
								Display d = GetChildAtPoint(new Point(e.X, e.Y)) as Display;
								if (d != null) 
								{
									if (selGroups.Contains(d.Group))
										Cursor = Cursors.SizeAll;
								}
								else if (selGroups.Count > 0)
								{
									switch (selGroups.BorderHitBy(ToWorldCoord(new Vector(e.X, e.Y)), ToWorldScale(pref.HitRadius)))
									{
										case Border.Void: Cursor = Cursors.Default; break;
										case Border.East | Border.North:
										case Border.West | Border.South: Cursor = Cursors.SizeNESW; break;
										case Border.West | Border.North:
										case Border.East | Border.South: Cursor = Cursors.SizeNWSE; break;
										case Border.East:
										case Border.West: Cursor = Cursors.SizeWE; break;
										case Border.North:
										case Border.South: Cursor = Cursors.SizeNS; break;										
									}
								}
								break;
							}
							case MouseModes.Link:
							{
								// A disabled display under the pointer that is not the current
								// link source and CanLinkFrom gets EnablePortTrap(true). Leaving
								// all displays clears mouse.self.
								Display d = GetChildAtPoint(new Point(e.X, e.Y)) as Display;
								if ( d != null )
								{								
									if ( !d.Enabled && d != mouse.self && d.CanLinkFrom )
									{
										debout.Append(d.Name + ".EnablePortTrap(true)");
										d.EnablePortTrap(true);
									}
								} 
								else
								{
									mouse.self = null;
								}
							
								break;
							}
						}
						break;

					// The preview is rebuilt from the committed selection on every move, so
					// shrinking the box undoes earlier changes. A group counts as inside when its
					// centre is in the box: a group at (10,10) with size (20,20) needs (20,20)
					// inside.
					case MouseHandler.Action.SelectGroups:
					{
						UpdateSelectionBox(e.X, e.Y);
						if( keyBoard.IsSemiPressed(pref.ToggleSelectKey))
						{
							mouse.selGroups = new GroupSelection(selGroups);
							foreach(Display hit in displays.Values)
							{
								Group x = hit.Group;
								if (mouse.selectionBox.Contains(x.Location+x.Size/2))
								{
									if (keyBoard[pref.ToggleSelectKey])
									{
										if (mouse.selGroups.Contains(x))
											mouse.selGroups.Remove(x);
										else
											mouse.selGroups.Add(x);
									}
									else if (keyBoard[pref.IncrementalSelectKey])
									{
										if (!mouse.selGroups.Contains(x))
											mouse.selGroups.Add(x);
									}
									else if (keyBoard[pref.DecrementalSelectKey])
									{
										mouse.selGroups.Remove(x);
									}
								}
							}
						}	
						else
						{
							mouse.selGroups.Clear();
							foreach(Display hit in displays.Values)
							{
								Group x = hit.Group;
								if (mouse.selectionBox.Contains(x.Location+x.Size/2))
									mouse.selGroups.Add(x);
							}
						}
						Invalidate(false);
						break;
					}
						
					// Same rebuild as for groups, but a link counts when it is visible and its
					// shape intersects the box.
					case MouseHandler.Action.SelectLinks:
					{
						UpdateSelectionBox(e.X, e.Y);
						if( keyBoard.IsSemiPressed(pref.ToggleSelectKey))
						{
							mouse.selLinks = new List<GLink>(selLinks);
							foreach(DLink hit in links.Values)
							{
								if (hit.Visible && hit.IntersectsWith(mouse.selectionBox))
								{
									if (keyBoard[pref.ToggleSelectKey])
									{
										if (mouse.selLinks.Contains(hit.Link))
											mouse.selLinks.Remove(hit.Link);
										else
											mouse.selLinks.Add(hit.Link);
									}
									else if (keyBoard[pref.IncrementalSelectKey])
									{
										if (!mouse.selLinks.Contains(hit.Link))
											mouse.selLinks.Add(hit.Link);
									}
									else if (keyBoard[pref.DecrementalSelectKey])
									{
										mouse.selLinks.Remove(hit.Link);
									}
								}
							}
						}	
						else
						{
							mouse.selLinks.Clear();
							foreach(DLink hit in links.Values)
							{
								if (hit.Visible && hit.IntersectsWith(mouse.selectionBox))
									mouse.selLinks.Add(hit.Link);
							}
						}
						Invalidate(false);
						break;
					}
					case MouseHandler.Action.Place:
					{
						wireFrame.Pivot = ToWorldCoord(new Point(e.X,e.Y));		
						Invalidate(false);
						break;
					}
					// PlaceFilter snaps the pointer. The carried snippet is formed only on the
					// first real displacement, so a plain click never builds one. CustomPivot
					// keeps the grab offset: a press at (105,60) on a snippet at (100,50) gives
					// (5,10), so the outline stays under the same spot.
					case MouseHandler.Action.Move:
					{								
						Vector world = PlaceFilter(e.X, e.Y);
						if (world - mouse.down != Vector.Zero)
						{
							// Create and init the mouse carried object
							if (wireFrame == null)
							{
								Group[] moveGroups = selGroups.ToArray();
								if (moveGroups.Length>0)
									wireFrame = structure.FormSnippet(moveGroups);
								wireFrame.CustomPivot = mouse.down - wireFrame.Location;
							}
							wireFrame.Pivot = world;
							
							Invalidate(false);
						}
						break;
					}
					// The debug label calls the ~ of the pixel offset a distance. Once it passes
					// GraceRadius the links are marked for deletion and drawn in the kill colour.
					case MouseHandler.Action.DeleteLinks:
					{
						debout.Append("Distance = " + ~(ToViewCoord(mouse.down) - new Point(e.X, e.Y)));
						mouse.killSelLinks = ~(ToViewCoord(mouse.down) - new Point(e.X, e.Y)) > pref.GraceRadius;
						debout["kill"] = mouse.killSelLinks.ToString();
						Invalidate(false);
						break;
					}
					// The display under the pointer becomes the link target. One that
					// CanAcceptLink and is disabled gets EnablePortTrap(false). The probe end
					// point is stored in world units for OnPaint.
					case MouseHandler.Action.Link:
					{
						Point p = new Point(e.X, e.Y);
						mouse.linkTo = GetChildAtPoint(p) as Display;
						if (mouse.linkTo != null) 
						{							
							if (mouse.linkTo != mouse.self && !mouse.linkTo.Enabled && mouse.linkTo.CanAcceptLink)
							{
								mouse.linkTo.EnablePortTrap(false);
								debout.Append("Porttrap enabled (false) for " + mouse.linkTo.Name);
							}
						}
						else
						{
							mouse.self = null;
						}
						mouse.probePoint = ToWorldCoord(p);
						Invalidate(false);
						break;
					}
					case MouseHandler.Action.Zoom:
					{
						UpdateSelectionBox(e.X, e.Y);
						Invalidate(false);
						break;
					}
					// Preview only: the selection bounds moved by offset and scaled per axis by
					// stretch. Bounds (10,10,40,20) with zero offset and stretch (1.5,1) preview
					// as (10,10,60,20).
					case MouseHandler.Action.ReSize:
					{
						Vector offset;
						Vector strech;

						ResizeFilter(e.X, e.Y, out offset, out strech);

						mouse.selectionBox.Location = selGroups.Bounds.Location + offset;
						mouse.selectionBox.Size = strech.MembWiseProd(selGroups.Bounds.Size);

						Invalidate(false);
						break;
					}
					// The view scrolls by the pointer's offset from the press point, but only once
					// that offset passes GraceRadius pixels.
					case MouseHandler.Action.Drag:
					{
						Vector offset = e.Location - ToViewCoord(mouse.down);
						if (~offset > pref.GraceRadius)
							MoveTo(ToViewCoord(Vector.Zero) + offset);
						break;
					}
				} // switch mouse.action

				// Within GraceRadius the pan distance is zero, so small jitter does not scroll. An
				// offset of (50,-20) shows the NE cursor, and each tick moves the origin's view
				// position by (-5,2).
				if (mouse.pan)
				{
					Vector diff = e.Location - mouse.screenCache;
					if (~diff > pref.GraceRadius)
					{	
						if (diff.x > 0)
							Cursor = (diff.y > 0 ? Cursors.PanSE : Cursors.PanNE);
						else
							Cursor = (diff.y > 0 ? Cursors.PanSW : Cursors.PanNW);
						mouse.distance = diff;
					}
					else
					{
						Cursor = Cursors.NoMove2D;				
						mouse.distance = Vector.Zero;	
					}
				}
			}
			catch{}

		}


		/// <summary>
		/// Stops itself on the first tick after the pan flag is cleared, by OnMouseUp or by
		/// mouse.Reset.
		/// </summary>
		void panTick(object sender, EventArgs e)
		{
			if (!mouse.pan)
			{
				panTer.Stop();
				return;
			}

			MoveTo(ToViewCoord(Vector.Zero) - mouse.distance / 10);
		}



		/// <summary>
		/// Any button release restores the default cursor and repaints. Only the standard button
		/// commits an action and then resets the gesture state.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			e = AtPointer(e);
			base.OnMouseUp (e);
			if (e.Button == pref.PanButton)
			{
				mouse.pan = false;				
			}

			if (e.Button == pref.standardButton)
			{
				switch (mouse.action)
				{	
					// Releasing a link gesture on the same display it started from, with no link
					// made, counts as a click selecting that display's group, with the selection
					// keys applied.
					case MouseHandler.Action.Link:
					{
						Control mouseupc = GetChildAtPoint(new Point(e.X, e.Y));
						if (mouseupc != null && mouseupc == mouse.self)
						{
							Group g = mouse.self.Group;
							if (keyBoard.IsSemiPressed(pref.ToggleSelectKey))
							{
								mouse.selGroups = new GroupSelection(selGroups);
								// Same key which started 
								if (keyBoard[pref.ToggleSelectKey])
								{
									if (mouse.selGroups.Contains(g))
										mouse.selGroups.Remove(g);
									else
										mouse.selGroups.Add(g);
								}
								else if (keyBoard[pref.IncrementalSelectKey])
								{
									if (!mouse.selGroups.Contains(g))
										mouse.selGroups.Add(g);
								}
								else if (keyBoard[pref.DecrementalSelectKey])
								{
									mouse.selGroups.Remove(g);
								}
								commander.Select(false, mouse.selGroups.ToArray());
							}
							else
							{						
								commander.Select(false, new Group[]{g});
							}
						}
						break;
					}
					// Commits the preview; an empty preview clears the selection.
					case MouseHandler.Action.SelectGroups:
					{
						if (mouse.selGroups.Count > 0)
							commander.Select(false, mouse.selGroups.ToArray());
						else
							commander.UnselectAll();
						break;
					}
					case MouseHandler.Action.SelectLinks:
					{	
						debout.Append("Select links ("+ mouse.selLinks.Count +")");
						if (mouse.selLinks.Count > 0)
							commander.Select(false, mouse.selLinks.ToArray());
						else
							commander.UnselectAll();
						break;
					}
					// A move with zero net displacement does nothing. With CloneKey held the
					// carried snippet is copied to the drop point and the originals stay.
					// Otherwise the selection is moved by the delta, the cached bounds are marked
					// dirty and link paths are rebuilt.
					case MouseHandler.Action.Move:
					{
						Vector up = PlaceFilter(e.X, e.Y);
						Vector down = up - mouse.down;

						if (down != Vector.Zero)
						{
							if ( keyBoard[pref.CloneKey] )
							{
								commander.AddCopy((Snippet)wireFrame, up);
							}
							else
							{
								commander.MoveSelected(down);
								selGroups.ReCalculateBounds();
								foreach (DLink dl in links.Values)
									dl.GeneratePath();

								Invalidate(false);
							}
						}	
						break;
					}
					case MouseHandler.Action.DeleteLinks:
					{
						// Re-evaluated at release. A click on a link only selects it; only a drag
						// past GraceRadius removes the selected links as one command.
						mouse.killSelLinks = ~(ToViewCoord(mouse.down) - new Point(e.X, e.Y)) > pref.GraceRadius;
						if (mouse.killSelLinks)
							commander.Invoke(new RemoveGlinkCommand(structure, selLinks.ToArray()));						
						break;
					}
					// A box larger than the grace radius zooms to the box. A smaller one, in
					// effect a click, zooms to the first display whose group rectangle contains
					// the press point, if there is one.
					case MouseHandler.Action.Zoom:
					{
						UpdateSelectionBox(e.X, e.Y);
						if ( (Vector)mouse.selectionBox.Size > new Vector(pref.GraceRadius))
						{
							Zoom(mouse.selectionBox, 0);
						}
						else
						{						
							foreach( Display diss in displays.Values)
							{
								RectangleF rect = new RectangleF(diss.Group.Location, diss.Group.Size);
								if (rect.Contains(mouse.down))
								{
									Zoom(rect, 0);
									break;
								}
							}
						}
						break;
					}		
					case MouseHandler.Action.ReSize:
					{
						Vector offset;
						Vector strech;
						ResizeFilter(e.X, e.Y, out offset, out strech);
						// A ResizeCommand is issued only when the stretch is not 1, so a release
						// without resizing leaves the groups untouched.
						if (strech != 1)
						{
							commander.Invoke(new ResizeCommand(structure, offset, strech, selGroups.ToArray()));						
							selGroups.ReCalculateBounds();
							foreach (DLink dl in links.Values)
								dl.GeneratePath();
						}						
						break;
					}				
				}
				// Ends every standard-button gesture and clears both preview selections.
				mouse.Reset();
			}			
			Cursor = Cursors.Default;
			Invalidate(false);
		}
		

		/// <summary>
		/// Builds the rubber-band rectangle in world units from the press point and the current
		/// point, with corners from Vector.UL and Vector.LR, so dragging in any direction gives a
		/// rectangle with a positive size.
		/// </summary>
		private void UpdateSelectionBox(int x, int y)
		{
			Vector world = ToWorldCoord(new Vector(x, y));
			Vector ul = Vector.UL(world, mouse.down);
			mouse.selectionBox = new RectangleF( ul, 
				                                 Vector.LR(world, mouse.down) - ul);	
		}

		/// <summary>
		/// The fat pen is set to 2*HitRadius screen pixels in world units, so the hit tolerance
		/// stays the same on screen at any zoom. The path is tested with IsOutlineVisible. Hidden
		/// links are never hit.
		/// </summary>
		private DLink[] linksHit(Vector pos)
		{
			List<DLink> list = new List<DLink>();
			pref.FatPen.Width = ToWorldScale(2 * pref.HitRadius);
			foreach(DLink x in links.Values)
			{
				if ( x.Visible && x.Path.IsOutlineVisible(pos, pref.FatPen))
					list.Add(x);
			}
			return list.ToArray();
		}


		/// <summary>
		/// Bit flags, combined for corners: East|North is 5 and West|South is 10.
		/// </summary>
		protected enum Border : byte
		{
			Void = 0,
			East = 1,
			West = 2,
			North = 4,
			South = 8,	
		}
	
		/// <summary>
		/// Returns the world translation of the bounds and a per-axis stretch for the dragged
		/// edges. An edge reacts only after the pointer moves more than the grace radius on that
		/// axis, and it is clamped so the box cannot collapse. East example: bounds X=10, width 40,
		/// down.x=50, pointer 70 gives stretch (70-10)/(50-10)=1.5.
		/// </summary>
		public void ResizeFilter(int mouseX, int mouseY, out Vector offset, out Vector strech)
		{
			Vector mouseAt = ToWorldCoord(new Vector(mouseX, mouseY));
			
			RectangleF groupsBounds = selGroups.Bounds;
			offset = Vector.Zero;
			strech = Vector.One;

			bool concentric = keyBoard[pref.concentricKey];
			bool conform = keyBoard[pref.conformKey];

			float X;
			float grace = ToWorldScale(pref.GraceRadius);

			if ( (mouse.boarder & Border.East) > 0 && Math.Abs(mouse.down.x - mouseAt.x) > grace)
			{
				
				// Clamp for the east edge: at least grace right of the left edge, or, when
				// concentric, just past the midpoint, because that edge's opposite side moves too.
				X = concentric ? groupsBounds.X + (groupsBounds.Width + grace) / 2 : groupsBounds.X + grace ;
				
				if( mouseAt.x <= X)
					mouseAt.x = X;

				strech.x = ( mouseAt.x - groupsBounds.X ) / ( mouse.down.x - groupsBounds.X);
				// Concentric doubles the deviation and shifts the box: the example above gives
				// stretch 2 and offset -20, so x=-10 and width 80, still centred on 30.
				if ( concentric )
				{
					offset.x = mouse.down.x - mouseAt.x;				
					strech.x = strech.x + (strech.x - 1);
				}
					
			}
			if ( (mouse.boarder & Border.West) > 0 && Math.Abs(mouse.down.x - mouseAt.x) > grace)
			{
				
				X = concentric ? groupsBounds.Right - (groupsBounds.Width + grace) / 2 : groupsBounds.Right - grace ;					

				if( mouseAt.x >= X )
					mouseAt.x = X;
					
				// West example: bounds 10..50, down.x=10, pointer 0 gives offset -10 and stretch
				// 50/40=1.25, so the box becomes 0..50 with the right edge fixed.
				offset.x = mouseAt.x - mouse.down.x;					
				strech.x = ( groupsBounds.Right - mouseAt.x ) / ( groupsBounds.Right - mouse.down.x);					
				if ( concentric )
					strech.x = strech.x + (strech.x - 1);						

			}
			if ( (mouse.boarder & Border.North) > 0 &&  Math.Abs(mouse.down.y - mouseAt.y) > grace)
			{
				
				X = concentric ? groupsBounds.Bottom - (groupsBounds.Height + grace) / 2 : groupsBounds.Bottom - grace ;
					

				if( mouseAt.y >= X )
					mouseAt.y = X;

				offset.y = mouseAt.y - mouse.down.y;
				strech.y = ( groupsBounds.Bottom - mouseAt.y ) / ( groupsBounds.Bottom - mouse.down.y);
				if ( concentric )					
					strech.y = strech.y + (strech.y - 1);
			}
			if ( (mouse.boarder & Border.South) > 0 && Math.Abs(mouse.down.y - mouseAt.y) > grace )
			{

				X = concentric ? groupsBounds.Y + (groupsBounds.Height + grace) / 2 : groupsBounds.Y + grace ;
					
				if( mouseAt.y <= X )
					mouseAt.y = X;
				
				strech.y = ( mouseAt.y - groupsBounds.Y ) / ( mouse.down.y - groupsBounds.Y);
				if ( concentric )
				{
					offset.y = mouse.down.y - mouseAt.y;				
					strech.y = strech.y + (strech.y - 1);
				}
			}			
			// Conform makes both axes use the smaller stretch. For stretch (1.2,1.5) and height
			// 20, diff is 6. With a North drag the y offset grows by 6, halved when concentric, so
			// the edge opposite the drag stays put.
			if ( conform )
			{
				if ( strech.x < strech.y)
				{
					float diff = (strech.y - strech.x)*groupsBounds.Height;

					if ( (mouse.boarder & Border.North) > 0 )
					{
						offset.y += concentric ? diff/2 : diff ;
					}
					else if ( concentric && (mouse.boarder & Border.South) > 0 )
					{
						offset.y += diff/2 ;
					}
						
					strech.y = strech.x;
				}
				else
				{
					float diff = (strech.x - strech.y)*groupsBounds.Width;
					if ( (mouse.boarder & Border.West) > 0 )
					{
						offset.x += concentric ? diff/2 : diff ;
					}
					else if ( concentric && (mouse.boarder & Border.East) > 0 )
					{
						offset.x += diff / 2;
					}
					strech.x = strech.y;
				}
			}
		}
		
		/// <summary>
		/// Snaps a pointer position in client pixels to world coordinates. Each axis within the
		/// grace radius of the press point locks to it: with grace 5, a diff of (3,40) keeps x at
		/// down.x. With StraitKey held, the projections on Vector.D30 and Vector.D60 decide which
		/// axis is locked.
		/// </summary>
		public Vector PlaceFilter(int x, int y)
		{
			Vector world = ToWorldCoord(new Point(x,y));
			Vector diff = world - mouse.down;
			float grace = ToWorldScale(pref.GraceRadius);
			if (Math.Abs(diff.x) < grace)
				world.x = mouse.down.x;
			if (Math.Abs(diff.y) < grace)
				world.y = mouse.down.y;
					
			if (keyBoard[pref.StraitKey])
			{
				if (Math.Abs(diff * Vector.D30) > Math.Abs(diff * Vector.D60))
					world.y = mouse.down.y;
				else
					world.x = mouse.down.x;
			}
			return world;
		}		
		
		/// <summary>
		/// from=true starts a link at the given port. The probe starts at the owner group's centre,
		/// and a second start spring simply restarts. from=false finishes only while a link is in
		/// progress and on another display. The commander adds the link unless the structure
		/// already contains that box and port pair, and the gesture returns to Idle.
		/// </summary>
		public void SpringPortTrapListener(Display owner, PortRef port, bool from)
		{
			// If link from
			if (from)
			{
				debout.Append("Port sprung by " + owner.Name + ", FP = "+port.Box +",   "+port.P);
				mouse.self = owner;
				mouse.linkFrom = port;
				mouse.down = ((Vector)owner.Group.Location) + owner.Group.Size / 2;	
				mouse.action = MouseHandler.Action.Link;		
			}
			// Link to
			else if (mouse.linkFrom != null && mouse.action == MouseHandler.Action.Link && mouse.self != owner)
			{
				debout.Append("Port sprung by " + owner.Name + ", TP = "+port.Box+",   "+port.P);
				if (!structure.Containes(mouse.linkFrom.Box, mouse.linkFrom.P, port.Box, port.P) )
					commander.GLink(mouse.linkFrom.Box, mouse.linkFrom.P, port.Box, port.P);
				mouse.Reset();
				Invalidate(false);
				mouse.action = MouseHandler.Action.Idle;
			}
		}	

		/// <summary>
		/// Adds the display's Left and Top to turn its coordinates into canvas client pixels, then
		/// runs the canvas move logic.
		/// </summary>
		public void MouseMoveListener(Display sender, MouseEventArgs e)
		{
			MouseEventArgs ne = new MouseEventArgs(
				e.Button,
				e.Clicks,
				e.X + sender.Left,
				e.Y + sender.Top,
				e.Delta);
			OnMouseMove(ne);
		}

		/// <summary>
		/// Keys pressed while a display has focus still reach the canvas shortcuts and clone logic.
		/// </summary>
		public void KeyDownListener(Display sender, KeyEventArgs e)
		{
			OnKeyDown(e);
		}

		public void KeyUpListener(Display sender, KeyEventArgs e)
		{
			OnKeyUp(e);
		}
		#endregion
		
		#region Events
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
		}

		/// <summary>
		/// Paints the background, places the displays, then draws in world space through trans
		/// inside a graphics container: selection, links, the current action's overlay and the pan
		/// marker. The container is ended after the catch, so the original transform is restored.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe)
		{
			debout["action"] = mouse.action.ToString();

			string keyCombo = 
				(keyBoard[pref.ModeSwitchKey]		? " Swap "		: "" ) 
				+ (keyBoard[pref.ToggleSelectKey]	? "Togg" 	: "" ) 
				+ (keyBoard[pref.IncrementalSelectKey] ? " Inc "		: "" ) 
				+ (keyBoard[pref.DecrementalSelectKey]? " Dec "		: "" )	
				+ (keyBoard[pref.CloneKey]			? " Cln "		: "" );

			debout["key"] = keyCombo; 
			
			Graphics gfx = pe.Graphics;
			OnPaintBackground(pe);
			ApplyTransformToDisplays();
			GraphicsContainer container = gfx.BeginContainer();
			try
			{
            gfx.Transform = trans;
			gfx.SmoothingMode = pref.Smoothing;
			gfx.InterpolationMode = pref.Interpolation;

			float linkW = pref.LinkWidth;
			// Caps links at 6 screen pixels: if ToViewScale(3) gave 12 pixels, the width becomes
			// ToWorldScale(6). The pens are sized from the capped value.
			if ( ToViewScale(linkW) > 6 ) linkW = ToWorldScale(6);		
			pref.SelectionPen.Width = linkW * 1.2f;
			pref.LinkPen.Width = linkW;
			pref.KillLinkPen.Width = linkW;
			pref.ProbePen.Width = linkW;
			
						
			// While a rubber band runs, the preview selection is drawn instead of the committed
			// one.
			GroupSelection groups = mouse.action != MouseHandler.Action.SelectGroups ? selGroups: mouse.selGroups;
			// Draw selected
			if ( groups.Count > 0 )
			{
				foreach ( Group g in groups )
				{
					gfx.DrawRectangle(pref.SelectionPen, g.Location.x, g.Location.y, g.Size.x, g.Size.y);
				}

				RectangleF bounds = groups.Bounds;
				gfx.DrawRectangle(pref.OutlineSelectPen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
				float size = ToWorldScale(6);
				// Eight 6-pixel handles in order: top-left, mid-left, bottom-left, mid-top,
				// mid-bottom, top-right, mid-right, bottom-right, each built by shifting the
				// first.
				RectangleF[] ctrls = new RectangleF[8];
				ctrls[0] = new RectangleF(bounds.X - size / 2, bounds.Y - size / 2, size, size);
				ctrls[1] = Vector.Move(ctrls[0], 0, bounds.Height / 2);
				ctrls[2] = Vector.Move(ctrls[0], 0, bounds.Height);
				ctrls[3] = Vector.Move(ctrls[0], bounds.Width / 2, 0);
				ctrls[4] = Vector.Move(ctrls[0], bounds.Width / 2, bounds.Height);
				ctrls[5] = Vector.Move(ctrls[0], bounds.Width, 0);
				ctrls[6] = Vector.Move(ctrls[0], bounds.Width, bounds.Height / 2);
				ctrls[7] = Vector.Move(ctrls[0], bounds.Width, bounds.Height);
				gfx.FillRectangles(pref.OutlineSelectBrush, ctrls);
			}

			// Draw links...
			Pen linkPen = mouse.killSelLinks ? pref.KillLinkPen : pref.SelectionPen;		
			foreach ( DLink gl in links.Values)
			{
				if (gl.Visible)
				{
					if ( gl.Path == null ) gl.GeneratePath();
					// Links whose transformed bounds are under 3 pixels are skipped.
					if ( !((Vector)gl.Path.GetBounds(trans).Size < 3 * Vector.One) )
					{
						Vector l1 = gl.Path.PathPoints[0];
						Vector l2 = gl.Path.PathPoints[gl.Path.PathPoints.Length-1];
						System.Drawing.RectangleF bounds = gl.Path.GetBounds();
						Vector fix = l2-l1;
						LinearGradientBrush fade = 
							new LinearGradientBrush(
								(PointF)(l1 - 2*!fix),
								(PointF)(l2 + 2*!fix),
								Color.Black,
								Color.Black
								);

						ColorBlend cb = new ColorBlend();
						// Four colours at LinkShades positions 0, 0.2, 0.7 and 1: the start colour
						// fades into the link colour and back out to the end colour. The brush is
						// made per link and disposed right after drawing.
						cb.Colors =  new Color[]{gl.StartColor, pref.LinkColor, pref.LinkColor, gl.EndColor};
						cb.Positions=pref.LinkShades;
						fade.InterpolationColors = cb;

						pref.LinkPen.Brush = fade;
						
						gfx.DrawPath(pref.LinkPen, gl.Path);
						pref.LinkPen.Brush.Dispose();
						// Draw selection
						if(selLinks.Contains(gl.Link) || mouse.selLinks.Contains(gl.Link))
							gfx.DrawPath(linkPen, gl.Path);

						string str = gl.Text;
						// Link text is drawn only when zoom times font size exceeds 3, so labels
						// vanish when zoomed far out.
						if ( str != null && zoom*pref.Font.Size > 3)
							gfx.DrawString(str, pref.Font, Brushes.IndianRed, gl.Middle, pref.StringFormat);					
					
					}
				}
			}

			Vector size2;
			switch (mouse.action)
			{	
				case MouseHandler.Action.SelectGroups:
				case MouseHandler.Action.SelectLinks:
				case MouseHandler.Action.Zoom:
				{
					gfx.DrawRectangles(pref.BoxPen, new RectangleF[]{mouse.selectionBox});
					break;
				}
				case MouseHandler.Action.ReSize:
				{
					gfx.DrawRectangles(pref.OutlineSelectPen, new RectangleF[]{mouse.selectionBox});
					break;
				}
				case MouseHandler.Action.Move:
				case MouseHandler.Action.Place:
				{
					if ( wireFrame != null )
						
						gfx.DrawRectangles(pref.MovePen, wireFrame.Contours);
					
					break;
				}
				case MouseHandler.Action.Link:
				{
					if (mouse.linkFrom!= null)
					{
						// The probe is the probe colour with no target, the good colour over a
						// display that CanAcceptLink, and the bad colour otherwise.
						pref.ProbePen.Color = mouse.linkTo == null ? pref.LinkProbeColor : (mouse.linkTo.CanAcceptLink ? pref.LinkGoodColor : pref.LinkBadColor);
						gfx.DrawLine(pref.ProbePen, mouse.down, mouse.probePoint);	
					}		
					break;
				}
				case MouseHandler.Action.DeleteLinks:
				{
					if(mouse.killSelLinks)
					{
						size2 = ToWorldScale(new Vector(pref.GraceRadius, pref.GraceRadius));
						gfx.FillEllipse(Brushes.Red, new RectangleF(mouse.down-size2, 2*size2));
					}
					break;
				}
			}

			if ( mouse.pan )
			{				
				// A 6-pixel black dot marks where the pan press happened.
				gfx.FillEllipse(Brushes.Black, new RectangleF(ToWorldCoord(mouse.screenCache - 3), ToWorldScale(new SizeF(6,6))));
			}		

			// Restore original transform			
			}
			catch{}
			pe.Graphics.EndContainer(container);
		}

		#endregion

		#region MouseHandler
		
		/// <summary>
		/// Mutable state of one gesture. down, probePoint and selectionBox are in world units;
		/// screenCache and distance are in client pixels for panning. linkFrom, linkTo and self
		/// track a link in progress, and selGroups and selLinks hold the rubber-band previews.
		/// </summary>
		protected class MouseHandler
		{
			public Action
				action = Action.Idle;
			public Vector 
				down,
				probePoint,		
				screenCache,
				distance;
			public RectangleF
				selectionBox;
			public bool
				pan=false,
				killSelLinks=false;
			public PortRef
				linkFrom;
			public Display
				linkTo,
				self;
			public List<GLink>
				selLinks = new List<GLink>();
			public GroupSelection
				selGroups = new GroupSelection();

			public Border
				boarder;


			/// <summary>
			/// Clears the action, link source and source display, kill flag, pan flag and both
			/// previews. Clearing pan also stops the pan timer at its next tick.
			/// </summary>
			public void Reset()
			{
				action = Action.Idle;
				linkFrom = null;
				killSelLinks = false;

				selGroups.Clear();
				selLinks.Clear();

				self = null;
				pan = false;
			}

			public enum Action
			{
				Idle=0,
				SelectGroups=1,
				SelectLinks=2,
				Move=3,
				DeleteLinks=4,
				Link=5,
				Place=6,
				Context=7,
				Zoom=8,
				ReSize=9,
				Drag=10
			}
		}
		#endregion

		#region Helper classes
		/// <summary>
		/// A group list with cached union bounds. The new Add, AddRange and Remove hide rather than
		/// override the List methods, so only calls through a GroupSelection reference mark it
		/// dirty.
		/// </summary>
		protected class GroupSelection : List<Group>
		{
			private RectangleF
				bounds;
			private bool
				dirty;
			private bool
				busy;

			public GroupSelection() : base(){}
			public GroupSelection(int capacity) : base(capacity){}

			public GroupSelection(IEnumerable<Group> groups) : base(groups)
			{
				dirty = true;
			}
			public GroupSelection(Group g) : base(1)
			{
				Add(g);
				dirty = true;
			}
			/// <summary>
			/// Copies the groups and reads the source's Bounds, which recomputes them for a
			/// non-empty source.
			/// </summary>
			public GroupSelection(GroupSelection gs) : base(gs)
			{
				bounds = gs.Bounds;
			}
			public new void Add(Group g)
			{				
				while( busy ) Thread.Sleep(0);
				busy = dirty = true;
				base.Add(g);
				busy = false;
			}
			public new void AddRange(IEnumerable<Group> groups)
			{
				while( busy ) Thread.Sleep(0);
				busy = dirty = true;
				base.AddRange(groups);
				busy = false;
			}
			public new void Remove(Group g)
			{
				while( busy ) Thread.Sleep(0);
				busy = dirty = true;
				base.Remove(g);
				busy = false;
			}

			/// <summary>
			/// Recomputed from all groups on every read when the list is non-empty. Groups
			/// (0,0,10,10) and (5,5,10,10) give (0,0,15,15). An empty list returns the last
			/// computed value, or an empty rectangle if none was computed.
			/// </summary>
			public RectangleF Bounds
			{
				get
				{
					if ( Count > 0 )
					{
						while( busy ) Thread.Sleep(0);
						busy = true;
						bounds = new RectangleF(this[0].Location, this[0].Size);
						if ( Count > 1 )
						{
							foreach ( Group g in this)
								bounds = RectangleF.Union(bounds, new RectangleF(g.Location, g.Size));					
						}
						busy = dirty =  false;
					}
					return bounds;
				}
			}
			/// <summary>
			/// The point is first tested against Vector.contract(-tolerance, Bounds); then each
			/// edge within tolerance adds its flag. Bounds (10,10,40,20) with tolerance 4 and point
			/// (48,12) give East|North.
			/// </summary>
			internal Border BorderHitBy( Vector point, float tolerance)
			{
				Border intersect = Border.Void;
				if (Vector.contract(-tolerance, Bounds).Contains(point) )
				{
					if ( tolerance > Math.Abs(bounds.X - point.x) )
						intersect |= Border.West;
					if ( tolerance > Math.Abs(bounds.Y - point.y) )
						intersect |= Border.North;
					if ( tolerance > Math.Abs(bounds.Bottom - point.y) )
						intersect |= Border.South;
					if ( tolerance > Math.Abs(bounds.Right - point.x) )
						intersect |= Border.East;
				}
				return intersect;
			} 
			/// <summary>
			/// Only marks the cache dirty; Bounds recomputes on its next read.
			/// </summary>
			internal void ReCalculateBounds()
			{
				dirty = true;
			}
		}

		#endregion

		#region Settings
		
		/// <summary>
		/// Drawing and input settings. Field defaults apply until the constructor calls Load, and
		/// every global config change runs Load again.
		/// </summary>
		internal class Settings
		{

			
			/// <summary>
			/// Both are screen pixels; callers convert them with ToWorldScale, so the tolerances
			/// stay fixed on screen at any zoom.
			/// </summary>
			public int
				GraceRadius = 5,
				HitRadius = 4;

			public float
				LinkWidth = 3f;

			private float
				fsx = 1f;

			public SmoothingMode
				Smoothing = SmoothingMode.HighQuality;

			public InterpolationMode 
				Interpolation;

			public Color
				BackColor = Color.White,				
				MoveColor = Color.LightGray,
				BoxColor = Color.CornflowerBlue,
				ObsColor = Color.Goldenrod,
				LinkColor = Color.SteelBlue,
				LinkGoodColor = Color.OliveDrab,
				LinkBadColor = Color.Red,
				LinkProbeColor = Color.CornflowerBlue,
				SelectColor = Color.FromArgb(80, Color.Orange);

			public float[] 
				LinkShades = new float[] {0.0f, 0.2f, 0.7f, 1.0f};				
			
			public Pen
				SelectionPen,
				BoxPen,
				LinkPen,
				ProbePen,
				MovePen,
				KillLinkPen,
				FatPen,				
				OutlineSelectPen;
			public Brush
				OutlineSelectBrush;
			private float
				fontSize;
			public Font
				Font;
			public StringFormat
				StringFormat = (StringFormat)StringFormat.GenericDefault.Clone();

			/// <summary>
			/// The control paints everything itself, skips background erase and draws
			/// double-buffered inside WM_PAINT.
			/// </summary>
			public ControlStyles
				Style = ControlStyles.UserPaint
				| ControlStyles.Opaque
				| ControlStyles.AllPaintingInWmPaint
				| ControlStyles.OptimizedDoubleBuffer
				;

			public MouseButtons
				CTXButton = MouseButtons.Right,
				standardButton = MouseButtons.Left,
				PanButton = MouseButtons.Middle;
			
			/// <summary>
			/// Defaults only; Load replaces every key from ConfigManager. ToggleSelectKey has no
			/// default and is set in InitPens.
			/// </summary>
			public 	Keys
				ModeSwitchKey = Keys.Space,
				CloneKey = Keys.Control,
				StraitKey = Keys.Shift,
				DropCloneKey = Keys.Alt,
				IncrementalSelectKey = Keys.Shift,
				DecrementalSelectKey = Keys.Alt,
				ToggleSelectKey,
				concentricKey = Keys.Control,
				conformKey = Keys.Shift;
			
			
			public Settings(Font fnt)
			{
				Font = fnt;			
				fontSize = fnt.Size;
				StringFormat.Alignment = StringAlignment.Center;
				StringFormat.LineAlignment = StringAlignment.Center;
				Load();
				
				Jaltavan.Core.ConfigManager.GlobalConfigChanged += 
					new EmptyEventHandler(Load);
			}

			/// <summary>
			/// Reads colours, radii, link width and font multiplier, each with its current value as
			/// fallback. Keys and buttons are taken from ConfigManager directly. InitPens then
			/// rebuilds the pens from the new values.
			/// </summary>
			public void Load()
			{
				BackColor = ConfigManager.GetParam("Synapse_SystemColor_BackColor", BackColor);
				MoveColor = ConfigManager.GetParam("Synapse_SystemColor_MoveColor", MoveColor);
				BoxColor = ConfigManager.GetParam("Synapse_SystemColor_BoxColor", BoxColor);
				SelectColor = ConfigManager.GetParam("Synapse_SystemColor_SelectColor", SelectColor);
				LinkColor = ConfigManager.GetParam("Synapse_SystemColor_LinkColor", LinkColor);
				LinkBadColor = ConfigManager.GetParam("Synapse_SystemColor_BadLinkColor", LinkBadColor);
				LinkGoodColor = ConfigManager.GetParam("Synapse_SystemColor_GoodLinkColor", LinkGoodColor);
				LinkProbeColor = ConfigManager.GetParam("Synapse_SystemColor_LinkProbeColor", LinkProbeColor);

				GraceRadius = ConfigManager.GetParam("Synapse_Interactions_GraceRadius", GraceRadius);
				HitRadius = ConfigManager.GetParam("Synapse_Interactions_HitRadius", HitRadius);
				LinkWidth = ConfigManager.GetParam("Synapse_Interactions_LinkWidth", LinkWidth);
				// The fallback is the current multiplier, so a missing entry keeps the font as it
				// is.
				FontSizeX = ConfigManager.GetParam("Synapse_Look_FontSizeMultiplyer", fsx);

				ModeSwitchKey = ConfigManager.Keys.ModeSwitch;
				CloneKey = ConfigManager.Keys.Clone;
				StraitKey = ConfigManager.Keys.Strait;
				DropCloneKey = ConfigManager.Keys.DropClone;
				IncrementalSelectKey = ConfigManager.Keys.IncrementalSelect;
				DecrementalSelectKey = ConfigManager.Keys.DecrementalSelect;
				ToggleSelectKey = ConfigManager.Keys.ToggleSelect;
				concentricKey = ConfigManager.Keys.Concentric;
				conformKey = ConfigManager.Keys.Conform;
				CTXButton = ConfigManager.Mouse.Context;
				standardButton = ConfigManager.Mouse.Standard;
				PanButton = ConfigManager.Mouse.Pan;
				InitPens();
			}

			/// <summary>
			/// The font is rebuilt only when the multiplier changes, always from the constructor's
			/// base size: base 8 at 1.5 gives 12.
			/// </summary>
			public float FontSizeX
			{
				get { return fsx; }
				set
				{
					if (fsx == value) 
						return;
					fsx = value;
					Font = new Font(Font.FontFamily, fsx * fontSize);

				}
			}
							
			/// <summary>
			/// All link pens are clones of one base pen with a round start cap and an arrow end
			/// cap, so links show their direction. OutlineSelectPen and BoxPen have width 0, which
			/// GDI+ draws one pixel wide at any transform.
			/// </summary>
			public void InitPens()
			{							
				SelectionPen = new Pen(SelectColor, LinkWidth + 2.0f);
				MovePen = new Pen(MoveColor, 2.0f);
				BoxPen = new Pen(BoxColor, 0f);
				BoxPen.DashCap = DashCap.Round;
				BoxPen.DashStyle = DashStyle.Dot;
				
				// pen for link
				Pen standardPen = 
					new Pen(BackColor, LinkWidth);
					standardPen.StartCap = LineCap.Round;
					standardPen.DashCap = DashCap.Round;
				// Arrow anchor is an alternative...
					standardPen.EndCap = LineCap.Custom;
					standardPen.CustomEndCap = new AdjustableArrowCap(2.4f, 4.5f, true);
				ProbePen = (Pen)standardPen.Clone();
				ProbePen.Color = LinkProbeColor;
				LinkPen = (Pen)standardPen.Clone();
				LinkPen.Color = LinkColor;
				KillLinkPen = (Pen)standardPen.Clone();
				KillLinkPen.Color = LinkBadColor;
				FatPen = (Pen)standardPen.Clone();
				// Provisional; linksHit resets this width to the zoom-scaled hit radius before
				// each test.
				FatPen.Width = 2*HitRadius;
				
				OutlineSelectBrush = new SolidBrush(Color.Black);
				OutlineSelectPen = new Pen(OutlineSelectBrush, 0);

				// With the default Shift and Alt this is Shift|Alt. OnMouseDown and OnMouseMove
				// test this combined value before the single keys.
				ToggleSelectKey = IncrementalSelectKey | DecrementalSelectKey;
			}
		}

		#endregion

	}
}
