/*
 * Implements a canvas control that draws each group's display and the links between them in world
 * coordinates, and turns mouse gestures into selection, link-clicks, zoom, drag and middle-button
 * auto-panning. OnMouseDown picks a MouseHandler.Action from the effective mouse mode and the
 * modifier keys, OnMouseMove grows a rubber band and a pending selection in the shared
 * MouseHandler, and OnMouseUp commits it through the commander and resets the handler. The
 * commander's resulting selection comes back through SelectChangeListener into selGroups and
 * selLinks, which OnPaint draws together with any pending selection. Settings supplies colours,
 * pens, keys and buttons from ConfigManager and reloads them whenever the global configuration
 * changes.
 */
namespace Jaltavan.Synapse.Training
{
	/// <summary>
	///  The train canvas is a scrollable work area in a Synapse window.
	///
	///  Description:
	///  TrainCanvas shows groups and the links between them, with support for paning
	///  and zooming, and for selecting groups and links with the mouse.
	/// </summary>
	public class TrainCanvas : ScrollableCanvas<Display>
	{
		#region Private fields

		/// <summary>
		/// Drawing and interaction settings, created in the constructor before anything else reads
		/// them; handlers change its pen widths while painting and hit testing.
		/// </summary>
		private TrainCanvas.Settings pref;
		/// <summary>
		/// State of the gesture in progress, shared by OnMouseDown, OnMouseMove, OnMouseUp, panTick
		/// and OnPaint; reset after every standard-button release and on attach and detach.
		/// </summary>
		private MouseHandler mouse = new MouseHandler();
		/// <summary>
		/// Stored mode; the MouseMode getter can report a different mode while ModeSwitchKey is
		/// held, without changing this field.
		/// </summary>
		private MouseModes mouseMode = MouseModes.Link;
		/// <summary>
		/// Read and written here only through BatchActive.
		/// </summary>
		private bool batchActive;

		/// <summary>
		/// Committed link selection, refilled from the structure by SelectChangeListener; kept
		/// apart from mouse.selLinks, which holds the pending one during a gesture.
		/// </summary>
		private System.Collections.Generic.List<Jaltavan.Core.GLink> selLinks = new System.Collections.Generic.List<Jaltavan.Core.GLink>();
		/// <summary>
		/// Committed group selection, refilled by SelectChangeListener; OnPaint draws it except
		/// while a group rubber band is active.
		/// </summary>
		private GroupSelection selGroups = new GroupSelection();
		/// <summary>
		/// Auto-pan timer; it runs while the pan button is held and stops itself on the first tick
		/// after mouse.pan is cleared.
		/// </summary>
		private System.Windows.Forms.Timer panTer = new System.Windows.Forms.Timer();
		private System.Windows.Forms.ToolTip ttp = new System.Windows.Forms.ToolTip();
		/// <summary>
		/// Tick count of the last tooltip shown, used to throttle tooltips to one every 200 ms on
		/// OS major version 6 and above.
		/// </summary>
		private int oldtick;

		#endregion Private fields

		#region Constructors

		/// <summary>
		/// Settings is built from the control's Font first because every handler reads its pens,
		/// keys and buttons; the debug frame gets the named slots the handlers write to, such as
		/// "mouse" and "action".
		/// </summary>
		public TrainCanvas()
		{
			pref = new Settings(Font);
			SetStyle(pref.Style, true);
			panTer.Interval = 100;
			panTer.Tick += new System.EventHandler(panTick);
			debout = new Core.DebugFrame("mouse", "action", "key", "kill");
		}

		#endregion Constructors

		#region Public Properties

		public bool BatchActive
		{
			set { batchActive = value; }
			get { return batchActive; }
		}

		#endregion Public Properties

		#region Protected methodes

		/// <summary>
		/// After base.Add has registered a display under each group's GUID, subscribes to that
		/// display's forwarded mouse-move and key events, so input landing on a child display still
		/// reaches this canvas's handlers.
		/// </summary>
		protected override void Add(params Jaltavan.Core.Group[] group)
		{
			base.Add(group);
			foreach (Jaltavan.Core.Group p in group)
			{
				displays[p.GUID].TransferMouseMove += new Jaltavan.Core.SomeEventHandler<Display, System.Windows.Forms.MouseEventArgs>(MouseMoveListener);
				displays[p.GUID].TransferKeyDown += new Jaltavan.Core.SomeEventHandler<Display, System.Windows.Forms.KeyEventArgs>(KeyDownListener);
				displays[p.GUID].TransferKeyUp += new Jaltavan.Core.SomeEventHandler<Display, System.Windows.Forms.KeyEventArgs>(KeyUpListener);
			}
		}

		/// <summary>
		/// While ModeSwitchKey is held, Edit reads as Link and Link reads as MoveSelect; every
		/// other mode is returned as stored. Releasing the key restores the stored mode, since the
		/// field is never changed here.
		/// </summary>
		public override MouseModes MouseMode
		{
			get
			{
				if (keyBoard[pref.ModeSwitchKey])
				{
					if (mouseMode == MouseModes.Edit)
					{
						debout["mouse"] = MouseModes.Link + " (t)";
						return MouseModes.Link;
					}
					else if (mouseMode == MouseModes.Link)
					{
						debout["mouse"] = MouseModes.MoveSelect + " (t)";
						return MouseModes.MoveSelect;
					}
				}
				debout["mouse"] = mouseMode.ToString();
				return mouseMode;
			}
			// Edit calls EnableDisplays; every other mode calls DisableDisplays.
			set
			{
				mouseMode = value;
				debout["mouse"] = mouseMode.ToString();
				if (mouseMode == MouseModes.Edit)
				{
					EnableDisplays();
				}
				else
				{
					DisableDisplays();
				}
			}
		}

		/// <summary>
		/// Runs after base.AttachTo, drops any half-finished gesture, then pulls the structure's
		/// current selection into selGroups and selLinks by calling the listener directly with a
		/// null sender.
		/// </summary>
		public override void AttachTo(Commander c)
		{
			base.AttachTo(c);
			mouse.Reset();
			SelectChangeListener(null, structure.Selected);
		}

		public override void Detach()
		{
			base.Detach();
			selGroups.Clear();
			selLinks.Clear();
			mouse.Reset();
		}

		/// <summary>
		/// Replaces rather than merges: both lists are emptied, then filled from either the groups
		/// or the links of the selection, never both.
		/// </summary>
		public override void SelectChangeListener(Jaltavan.Core.Structure sender, Jaltavan.Core.StructureSelection e)
		{
			selLinks.Clear();
			selGroups.Clear();

			if (e.IsGroupSelection)
			{
				selGroups.AddRange(e.Groups);
			}
			else
			{
				foreach (Jaltavan.Core.GLink l in e.GLinks)
					selLinks.Add(l);
			}
			Invalidate(false);
		}

		/// <summary>
		/// Applies each change record in order. For added groups, the displays of the group's
		/// members are removed before the group itself is added; links are added or removed as
		/// flagged. Scroll bounds are recomputed only when some record carries the Selection flag,
		/// and every link path is regenerated afterwards whatever changes arrived.
		/// </summary>
		public override void StructureChangeListener(Jaltavan.Core.Structure sender, Jaltavan.Core.StructureChangedEventArgs e)
		{
			bool updateScroll = false;
			for (int i = 0; i < e.Count; i++)
			{
				// Each flag is tested separately with a bitwise AND, so a record carrying several
				// flags runs every matching branch.
				if ((e[i].Change & Jaltavan.Core.Structure.Change.GroupAdded) > 0)
				{
					foreach (Jaltavan.Core.Group grp in e[i].Groups)
						Remove(grp.Members);

					Add(e[i].Groups);
				}

				if ((e[i].Change & Jaltavan.Core.Structure.Change.LinkAdded) > 0)
					Add(e[i].Links);

				if ((e[i].Change & Jaltavan.Core.Structure.Change.GroupRemoved) > 0)
					Remove(e[i].Groups);

				if ((e[i].Change & Jaltavan.Core.Structure.Change.LinkRemoved) > 0)
					Remove(e[i].Links);

				updateScroll |= ((e[i].Change & Jaltavan.Core.Structure.Change.Selection) > 0);
			}

			if (updateScroll)
				UpdateScrollBounds();

			foreach (DLink l in links.Values)
				l.GeneratePath();
		}

		/// <summary>
		/// Only group selections zoom; with no selected groups nothing happens. Otherwise the view
		/// fits the union rectangle of the selected groups plus the given border.
		/// </summary>
		public override void ZoomSelection(int boarderPixels)
		{
			if (selGroups.Count > 0)
			{
				Zoom(selGroups.Bounds, boarderPixels);
			}
		}

		public override void Copy()
		{
		}

		public override void Paste(PasteStyle style)
		{
		}

		public override void Paste(System.Drawing.Point p)
		{
		}

		#endregion Protected methodes

		#region Private methodes

		/// <summary>
		/// Rubber band in world coordinates from mouse.down to the pointer, built from the
		/// upper-left and lower-right corners so any drag direction gives a positive size. Example:
		/// down (10,20), pointer at world (4,30) gives corner (4,20) and size (6,10) plus
		/// Maths.Vector.MinAbs. mouse.down must be set first.
		/// </summary>
		private void UpdateSelectionBox(int x, int y)
		{
			Maths.Vector m = ToWorldCoord(new Maths.Vector(x, y));
			Maths.Vector p = Maths.Vector.UL(m, mouse.down);
			mouse.selectionBox = new System.Drawing.RectangleF(p, Maths.Vector.LR(m, mouse.down) - p + Maths.Vector.MinAbs);
		}

		/// <summary>
		/// Widens FatPen to 2 * HitRadius screen pixels converted to world units, so the hit
		/// tolerance stays fixed on screen at any zoom; with HitRadius 4 that is an 8-pixel band, 4
		/// on each side of the path. pos must be in world coordinates, and FatPen keeps the new
		/// width afterwards.
		/// </summary>
		private DLink[] linksHit(Maths.Vector pos)
		{
			System.Collections.Generic.List<DLink> l = new System.Collections.Generic.List<DLink>();
			pref.FatPen.Width = ToWorldScale(2 * pref.HitRadius);

			foreach (DLink dl in links.Values)
			{
				if (dl.Visible && dl.Path.IsOutlineVisible(pos, pref.FatPen))
				{
					l.Add(dl);
				}
			}
			return l.ToArray();
		}

		#region Mouse Handaling
		/// <summary>
		/// Only the standard and pan buttons act. A standard press first forces any leftover action
		/// back to Idle, and holding D starts a drag whatever the mode.
		/// </summary>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == pref.standardButton)
			{
				if (mouse.action != MouseHandler.Action.Idle)
				{
					debout.Append("Action is ILEGALY " + mouse.action);
					mouse.action = MouseHandler.Action.Idle;
					debout.Append("Action set to " + mouse.action);
				}
				mouse.down = ToWorldCoord(new Maths.Vector(e.X, e.Y));
				if (keyBoard[System.Windows.Forms.Keys.D])
				{
					mouse.action = MouseHandler.Action.Drag;
					return;
				}
				// Switches on the MouseMode property, so the ModeSwitchKey swap applies here.
				switch (MouseMode)
				{
					case MouseModes.Edit:
					case MouseModes.MoveSelect:
						{ 
							// The cast assumes every child control is a Display.
							Display d = (Display)GetChildAtPoint(new System.Drawing.Point(e.X, e.Y));
							debout.Append("mouse down + MoveSelect");
							if (d != null)
							{
								debout.Append("d != null");
								// Starts from a copy of the committed selection. The full
								// ToggleSelectKey combination is checked before the single
								// incremental and decremental keys, so it toggles the clicked
								// group before the others are tried.
								if (keyBoard.IsSemiPressed(pref.ToggleSelectKey))
								{
									debout.Append("toggle semi-pressed");
									mouse.selGroups = new GroupSelection(selGroups);
									Jaltavan.Core.Group group = d.Group;
									if (keyBoard[pref.ToggleSelectKey])
									{
										if (mouse.selGroups.Contains(group))
											mouse.selGroups.Remove(group);
										else
											mouse.selGroups.Add(group);
									}
									else if (keyBoard[pref.IncrementalSelectKey])
									{
										if (!mouse.selGroups.Contains(group))
											mouse.selGroups.Add(group);
									}
									else if (keyBoard[pref.DecrementalSelectKey])
									{
										mouse.selGroups.Remove(group);
									}
									UpdateSelectionBox(e.X, e.Y);
									mouse.action = MouseHandler.Action.SelectGroups;
								}
								else
								{
									// Without modifiers the anchor moves to the clicked group's
									// centre and the pending selection is that group alone, so a
									// following drag stretches the box from that centre.
									mouse.down = d.Group.Location + d.Group.Size / 2;
									mouse.selGroups = new GroupSelection(d.Group);
									UpdateSelectionBox(e.X, e.Y);
									mouse.action = MouseHandler.Action.SelectGroups;
								}
							}
							else
							{
								// Clicking empty canvas clears the selection unless a selection
								// key is semi-pressed, then starts a rubber band from the click.
								debout.Append("d == null");
								mouse.down = ToWorldCoord(new Maths.Vector(e.X, e.Y));
								if (!keyBoard.IsSemiPressed(pref.ToggleSelectKey))
								{
									commander.UnselectAll();
								}
								UpdateSelectionBox(e.X, e.Y);
								mouse.action = MouseHandler.Action.SelectGroups;
							}
							break;
						}
					case MouseModes.Link:
						{
							DLink[] lhit = linksHit(mouse.down);
							mouse.self = (Display)GetChildAtPoint(new System.Drawing.Point(e.X, e.Y));

							// Pressing on a display starts a Link action whose outcome is decided
							// at mouse up, depending on whether the release lands on the same
							// display.
							if (mouse.self != null)
							{
								mouse.action = MouseHandler.Action.Link;
							}
							else
							{
								if (keyBoard.IsSemiPressed(pref.ToggleSelectKey))
								{
									UpdateSelectionBox(e.X, e.Y);
									mouse.action = MouseHandler.Action.SelectLinks;
									// Pending link selection starts as a copy of the committed
									// one; the hit links are then toggled, added or removed with
									// the same key priority as for groups.
									mouse.selLinks = new System.Collections.Generic.List<Jaltavan.Core.GLink>(selLinks);
									if (lhit.Length > 0)
									{
										if (keyBoard[pref.ToggleSelectKey])
										{
											foreach (DLink l in lhit)
											{
												if (mouse.selLinks.Contains(l.Link))
													mouse.selLinks.Remove(l.Link);
												else
													mouse.selLinks.Add(l.Link);
											}
										}
										else if (keyBoard[pref.IncrementalSelectKey])
										{
											foreach (DLink l in lhit)
											{
												if (!mouse.selLinks.Contains(l.Link))
													mouse.selLinks.Add(l.Link);
											}
										}
										else if (keyBoard[pref.DecrementalSelectKey])
										{
											foreach (DLink l in lhit)
											{
												mouse.selLinks.Remove(l.Link);
											}
										}
									}
								}
								else if (lhit.Length > 0)
								{
									mouse.action = MouseHandler.Action.SelectLinks;
									debout["action"] = mouse.action.ToString();
									debout.Append("Select hit links.");
									Jaltavan.Core.GLink[] links = new Jaltavan.Core.GLink[lhit.Length];
									for (int i = 0; i < links.Length; i++)
										links[i] = lhit[i].Link;

									mouse.selLinks.AddRange(links);
									commander.Select(false, links);
									debout.Append("Done **** ( Selected " + links.Length + " links.)");
								}
								else
								{
									UpdateSelectionBox(e.X, e.Y);
									mouse.action = MouseHandler.Action.SelectLinks;
									debout["action"] = mouse.action.ToString();
									commander.UnselectAll();
								}
							}
							Invalidate(false);
							break;
						}
					case MouseModes.Zoom:
						{
							// In Zoom mode ModeSwitchKey turns the press into a hand drag;
							// otherwise the box drawn until release becomes the zoom rectangle.
							if (keyBoard[pref.ModeSwitchKey])
							{
								mouse.action = MouseHandler.Action.Drag;
								Cursor = System.Windows.Forms.Cursors.Hand;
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
				// Pan origin is kept in screen pixels; the timer does the scrolling while
				// mouse.pan is true.
				mouse.screenCache = (Maths.Vector)e.Location;
				mouse.pan = true;
				panTer.Start();
			}
			debout["mouse"] = MouseMode.ToString();
		}

		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseMove(e);

			debout["action"] = mouse.action.ToString();

			switch (mouse.action)
			{
				// Shows the group name 20 pixels below-right of the pointer. Below OS major
				// version 6 it is shown on every move over a display; otherwise at most once per
				// 200 ms. mouse.self is null after Reset, so moving over empty canvas hides the
				// tooltip.
				case MouseHandler.Action.Idle:
					{
						System.Windows.Forms.Control c = GetChildAtPoint(new System.Drawing.Point(e.X, e.Y));
						if (c != mouse.self)
						{
							if (c is Display)
							{
								if (System.Environment.OSVersion.Version.Major < 6)
								{
									ttp.Show((c as Display).Group.Name, Parent, e.X + 20, e.Y + 20);
								}
								else if (System.Environment.TickCount - oldtick > 200)
								{
									ttp.Show((c as Display).Group.Name, Parent, e.X + 20, e.Y + 20);
									oldtick = System.Environment.TickCount;
								}
							}
						}
						else
						{
							ttp.Hide(Parent);
						}
						break;
					}
				// Leaving the pressed display cancels the Link action, so the release does
				// nothing.
				case MouseHandler.Action.Link:
					{ 
						System.Windows.Forms.Control c = GetChildAtPoint(new System.Drawing.Point(e.X, e.Y));
						if (c != mouse.self)
						{
							mouse.self = null;
							mouse.action = MouseHandler.Action.Idle;
						}
						break;
					}
				// The pending selection is rebuilt on every move from the committed selection, so
				// shrinking the box undoes earlier additions. A group counts when its centre lies
				// in the box: location (0,0) and size (40,20) give centre (20,10).
				case MouseHandler.Action.SelectGroups:
						UpdateSelectionBox(e.X, e.Y);
						if (keyBoard.IsSemiPressed(pref.ToggleSelectKey))
						{
							mouse.selGroups = new GroupSelection(selGroups);
							foreach (Display d in displays.Values)
							{
								Jaltavan.Core.Group group = d.Group;
								if (mouse.selectionBox.Contains(group.Location + group.Size / 2))
								{
									if (keyBoard[pref.ToggleSelectKey])
									{
										if (mouse.selGroups.Contains(group))
											mouse.selGroups.Remove(group);
										else
											mouse.selGroups.Add(group);
									}
									else if (keyBoard[pref.IncrementalSelectKey])
									{
										if (!mouse.selGroups.Contains(group))
											mouse.selGroups.Add(group);
									}
									else if (keyBoard[pref.DecrementalSelectKey])
									{
										mouse.selGroups.Remove(group);
									}
								}
							}
						}
						else
						{
							mouse.selGroups.Clear();
							foreach (Display d in displays.Values)
							{
								Jaltavan.Core.Group group = d.Group;
								if (mouse.selectionBox.Contains(group.Location + group.Size / 2))
								{
									mouse.selGroups.Add(group);
								}
							}
						}
						Invalidate(false);
						break;
				// Same as for groups, but a visible link counts when it intersects the box; hidden
				// links are skipped.
				case MouseHandler.Action.SelectLinks:
						UpdateSelectionBox(e.X, e.Y);
						if (keyBoard.IsSemiPressed(pref.ToggleSelectKey))
						{
							mouse.selLinks = new System.Collections.Generic.List<Jaltavan.Core.GLink>(selLinks);
							foreach (DLink dl in links.Values)
							{
								if (dl.Visible && dl.IntersectsWith(mouse.selectionBox))
								{
									if (keyBoard[pref.ToggleSelectKey])
									{
										if (mouse.selLinks.Contains(dl.Link))
											mouse.selLinks.Remove(dl.Link);
										else
											mouse.selLinks.Add(dl.Link);
									}
									else if (keyBoard[pref.IncrementalSelectKey])
									{
										if (!mouse.selLinks.Contains(dl.Link))
											mouse.selLinks.Add(dl.Link);
									}
									else if (keyBoard[pref.DecrementalSelectKey])
									{
										mouse.selLinks.Remove(dl.Link);
									}
								}
							}
						}
						else
						{
							mouse.selLinks.Clear();
							foreach (DLink dl in links.Values)
							{
								if (dl.Visible && dl.IntersectsWith(mouse.selectionBox))
								{
									mouse.selLinks.Add(dl.Link);
								}
							}
						}
						Invalidate(false);
						break;

				case MouseHandler.Action.Zoom:
						UpdateSelectionBox(e.X, e.Y);
						Invalidate(false);
						break;
				// dif is the pointer minus where the world anchor now appears on screen. Once its
				// ~ measure exceeds GraceRadius, the view moves by dif so the anchor follows the
				// pointer.
				case MouseHandler.Action.Drag:
					{
						Maths.Vector dif = (Maths.Vector)e.Location - ToViewCoord(mouse.down);
						if (~dif > pref.GraceRadius)
						{
							MoveTo(ToViewCoord(Maths.Vector.Zero) + dif);
						}
						break;
					}
				default:
					break;
			}

			// The pan cursor's diagonal follows the signs of dif, with zero x counting as west.
			// Inside GraceRadius the distance is zeroed, giving a dead zone where the timer does
			// not scroll.
			if (mouse.pan)
			{
				Maths.Vector dif = (Maths.Vector)e.Location - mouse.screenCache;
				if (~dif > pref.GraceRadius)
				{
					if (dif.x > 0)
					{
						Cursor = (dif.y > 0) ? System.Windows.Forms.Cursors.PanSE : System.Windows.Forms.Cursors.PanNE;
					}
					else
					{
						Cursor = (dif.y > 0) ? System.Windows.Forms.Cursors.PanSW : System.Windows.Forms.Cursors.PanNW;
					}
					mouse.distance = dif;
				}
				else
				{
					Cursor = System.Windows.Forms.Cursors.NoMove2D;
					mouse.distance = Maths.Vector.Zero;
				}
			}
		}

		/// <summary>
		/// Every 100 ms the view shifts by a tenth of the pointer's offset from the pan origin, so
		/// speed grows with distance: an offset of 50 pixels moves 5 pixels per tick, 50 per
		/// second.
		/// </summary>
		private void panTick(object sender, System.EventArgs e)
		{
			if (!mouse.pan)
			{
				panTer.Stop();
				return;
			}
			MoveTo(ToViewCoord(Maths.Vector.Zero) - mouse.distance / 10);
		}

		/// <summary>
		/// Releasing the pan button only clears the flag; the timer stops on its next tick. A
		/// standard release commits the current action, then resets the handler; any release
		/// restores the default cursor and repaints.
		/// </summary>
		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == pref.PanButton)
			{
				mouse.pan = false;
			}

			if (e.Button == pref.standardButton)
			{
				switch (mouse.action)
				{
					// A release on the same display selects its group; with a selection key
					// semi-pressed the group is first combined with the committed selection.
					case MouseHandler.Action.Link:
						{
							System.Windows.Forms.Control c = GetChildAtPoint(new System.Drawing.Point(e.X, e.Y));
							if (c != null && c == mouse.self)
							{
								Jaltavan.Core.Group group = mouse.self.Group;
								if (keyBoard.IsSemiPressed(pref.ToggleSelectKey))
								{
									mouse.selGroups = new GroupSelection(selGroups);
									if (keyBoard[pref.ToggleSelectKey])
									{
										if (mouse.selGroups.Contains(group))
											mouse.selGroups.Remove(group);
										else
											mouse.selGroups.Add(group);
									}
									else if (keyBoard[pref.IncrementalSelectKey])
									{
										if (!mouse.selGroups.Contains(group))
											mouse.selGroups.Add(group);
									}
									else if (keyBoard[pref.DecrementalSelectKey])
									{
										mouse.selGroups.Remove(group);
									}
									commander.Select(false, mouse.selGroups.ToArray());

								}
								else
								{
									commander.Select(false, group);
								}
							}
							break;
						}
					// An empty pending selection clears the selection instead of selecting
					// nothing.
					case MouseHandler.Action.SelectGroups:
						{
							if (mouse.selGroups.Count > 0)
							{
								commander.Select(false, mouse.selGroups.ToArray());
							}
							else
							{
								commander.UnselectAll();
							}
							break;
						}
					case MouseHandler.Action.SelectLinks:
						{
							debout.Append("Select links (" + mouse.selLinks.Count + ")");
							if (mouse.selLinks.Count > 0)
							{
								commander.Select(false, mouse.selLinks.ToArray());
							}
							else
							{
								commander.UnselectAll();
							}
							break;
						}
					// A box larger than the vector built from GraceRadius zooms to the box. A
					// smaller one counts as a click and zooms to the first group whose rectangle
					// contains mouse.down, if any.
					case MouseHandler.Action.Zoom:
						{
							UpdateSelectionBox(e.X, e.Y);
							if ((Maths.Vector)mouse.selectionBox.Size > new Maths.Vector(pref.GraceRadius))
							{
								Zoom(mouse.selectionBox, 0);
							}
							else
							{
								foreach (Display dis in displays.Values)
								{
									System.Drawing.RectangleF rm = new System.Drawing.RectangleF(dis.Group.Location, dis.Group.Size);
									if (rm.Contains(mouse.down))
									{
										Zoom(rm, 0);
										break;
									}
								}
							}
							break;
						}
				}
				mouse.Reset();
			}
			Cursor = System.Windows.Forms.Cursors.Default;
			Invalidate(false);
		}

		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// The S and Shift combination triggers BackUp.
			if (keyBoard[System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Shift])
				BackUp();
		}

		/// <summary>
		/// Moves the child's coordinates into canvas coordinates by adding the display's Left and
		/// Top: a display at (100,50) reporting (5,5) becomes (105,55).
		/// </summary>
		public void MouseMoveListener(Display sender, System.Windows.Forms.MouseEventArgs e)
		{
			System.Windows.Forms.MouseEventArgs en = new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, e.X + sender.Left, e.Y + sender.Top, e.Delta);
			OnMouseMove(en);
		}

		public void KeyDownListener(Display sender, System.Windows.Forms.KeyEventArgs e)
		{
			OnKeyDown(e);
		}

		public void KeyUpListener(Display sender, System.Windows.Forms.KeyEventArgs e)
		{
			OnKeyUp(e);
		}
		#endregion Mouse Handaling

		#region Paint Member
		/// <summary>
		/// Paints the background, then the selection rectangles, links and labels, the rubber band
		/// and the pan marker, all through the world-to-screen transform inside a graphics
		/// container.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
		{
			debout["action"] = mouse.action.ToString();

			string s =
				((keyBoard[pref.ModeSwitchKey]) ? " Swap " : "") +
				((keyBoard[pref.ToggleSelectKey]) ? "Togg" : "") +
				((keyBoard[pref.IncrementalSelectKey]) ? " Inc " : "") +
				((keyBoard[pref.DecrementalSelectKey]) ? " Dec " : "") +
				((keyBoard[pref.CloneKey]) ? " Cln " : "");

			debout["key"] = s;
			System.Drawing.Graphics g = pe.Graphics;
			OnPaintBackground(pe);
			// Child displays are given the current pan and zoom before the links are drawn over
			// them.
			ApplyTransformToDisplays();

			System.Drawing.Drawing2D.GraphicsContainer c = g.BeginContainer();
			try
			{
				g.Transform = trans;

				g.SmoothingMode = pref.Smoothing;
				g.InterpolationMode = pref.Interpolation;

				// Caps the link width at 6 screen pixels: if LinkWidth 3 would render at 12
				// pixels, it is replaced by the world width of 6 pixels. The selection pen is
				// drawn 1.2 times wider.
				float lw = pref.LinkWidth;
				if (ToViewScale(lw) > 6)
					lw = ToWorldScale(6);

				pref.SelectionPen.Width = lw * 1.2f;
				pref.LinkPen.Width = lw;
				pref.KillLinkPen.Width = lw;
				pref.ProbePen.Width = lw;

				// During a group rubber band, the pending selection is drawn instead of the
				// committed one.
				GroupSelection sel = (mouse.action == MouseHandler.Action.SelectGroups) ? mouse.selGroups : selGroups;
				if (sel.Count > 0)
				{
					foreach (Jaltavan.Core.Group sg in sel)
					{
						g.DrawRectangle(pref.SelectionPen, sg.Location.x, sg.Location.y, sg.Size.x, sg.Size.y);
					}
					System.Drawing.RectangleF r = sel.Bounds;
					g.DrawRectangle(pref.OutlineSelectPen, r.X, r.Y, r.Width, r.Height);
				}
				
				foreach (DLink l in links.Values)
				{
					if (l.Visible)
					{
						// Link paths are generated lazily the first time they are drawn.
						if (l.Path == null)
							l.GeneratePath();
						// The bounds are measured after the transform, so links smaller than 3 *
						// Vector.One on screen by Maths.Vector's comparison are not drawn.
						if (!((Maths.Vector)l.Path.GetBounds(trans).Size < 3 * Maths.Vector.One))
						{
							g.DrawPath(pref.LinkPen, l.Path);

							// A link is highlighted if it is in either the committed or the
							// pending selection.
							if (selLinks.Contains(l.Link) || mouse.selLinks.Contains(l.Link))
							{
								g.DrawPath(pref.SelectionPen, l.Path);
							}

							string s1 = l.Text;
							// Labels are drawn only when zoom times font size exceeds 3, for
							// example 0.5 * 8 = 4.
							if (s1 != null && zoom * pref.Font.Size > 3)
									g.DrawString(s1, pref.Font, System.Drawing.Brushes.IndianRed, l.Middle, pref.StringFormat);
						}
					}
				}

				switch (mouse.action)
				{
					case MouseHandler.Action.SelectGroups:
					case MouseHandler.Action.SelectLinks:
					case MouseHandler.Action.Zoom:
						g.DrawRectangles(pref.BoxPen, new System.Drawing.RectangleF[] { mouse.selectionBox });
						break;
					default:
						break;
				}
				
				if (mouse.pan)
				{
					// A 6 by 6 pixel dot centred on the pan origin, offset by 3 pixels and then
					// converted to world units.
					g.FillEllipse(System.Drawing.Brushes.Black, new System.Drawing.RectangleF(ToWorldCoord(mouse.screenCache - 3), ToWorldScale(new System.Drawing.SizeF(6, 6))));
				}
			}
			catch
			{
			}
			// Runs after the try, including after an exception the empty catch absorbed, so the
			// container is always ended.
			pe.Graphics.EndContainer(c);
		}
		#endregion Paint Member
		#endregion Private methodes

		#region Protected Nested Classes

		/// <summary>
		/// Mutable gesture state owned by the canvas; its fields hold both the current action and
		/// the pending selections between press and release.
		/// </summary>
		protected class MouseHandler
		{
			#region internal nested types

			/// <summary>
			/// The action of the current gesture: OnMouseDown chooses it, OnMouseMove advances it
			/// and OnMouseUp acts on it.
			/// </summary>
			public enum Action
			{
				Idle,
				SelectGroups,
				SelectLinks,
				Move,
				DeleteLinks,
				Link,
				Place,
				Context,
				Zoom,
				ReSize,
				Drag
			}

			#endregion internal nested types

			#region public fields

			public Action action;

			/// <summary>
			/// Anchor of the gesture in world coordinates.
			/// </summary>
			public Maths.Vector down;
			public Maths.Vector probePoint;
			/// <summary>
			/// Pan origin in screen pixels.
			/// </summary>
			public Maths.Vector screenCache;
			/// <summary>
			/// Pan offset from the origin, zero while inside GraceRadius.
			/// </summary>
			public Maths.Vector distance;

			/// <summary>
			/// Rubber band in world coordinates.
			/// </summary>
			public System.Drawing.RectangleF selectionBox;
			public bool pan;
			public bool killSelLinks;

			public Jaltavan.Core.PortRef linkFrom;
			public Display linkTo;

			/// <summary>
			/// Display under the standard-button press in Link mode; null otherwise.
			/// </summary>
			public Display self;
			public Border boarder;
			public System.Collections.Generic.List<Jaltavan.Core.GLink> selLinks = new System.Collections.Generic.List<Jaltavan.Core.GLink>();
			public GroupSelection selGroups = new GroupSelection();
			#endregion public fields

			#region public methods

			/// <summary>
			/// Returns to Idle and empties the pending selections. It leaves pan, down,
			/// screenCache, distance and selectionBox alone, so a pan in progress survives a
			/// standard-button release.
			/// </summary>
			public void Reset()
			{
				action = Action.Idle;
				linkFrom = null;
				killSelLinks = false;
				selGroups.Clear();
				selLinks.Clear();
				self = null;
			}

			#endregion public methods
		}

		/// <summary>
		/// A list of groups with a cached bounding rectangle. Add, AddRange and Remove hide the
		/// List methods with new, so calls made through a List reference, or other members such as
		/// Clear, skip the dirty and busy handling.
		/// </summary>
		protected class GroupSelection : System.Collections.Generic.List<Jaltavan.Core.Group>
		{
			#region fields

			private System.Drawing.RectangleF bounds;
			private bool dirty = false;
			private bool busy = false;
			#endregion fields

			#region constructors

			public GroupSelection()
			{
			}

			public GroupSelection(int capacity)
				: base(capacity)
			{
			}

			public GroupSelection(System.Collections.Generic.IEnumerable<Jaltavan.Core.Group> groups)
				: base(groups)
			{
				dirty = true;
			}

			public GroupSelection(Jaltavan.Core.Group g)
				: base(1)
			{
				Add(g);
				dirty = true;
			}

			public GroupSelection(GroupSelection gs)
				: base(gs)
			{
				bounds = gs.Bounds;
			}

			#endregion constructors

			#region methods

			/// <summary>
			/// Waits with Thread.Sleep(0) while busy is set, then marks the list busy and dirty
			/// around the base call.
			/// </summary>
			public new void Add(Jaltavan.Core.Group g)
			{
				while (busy)
					System.Threading.Thread.Sleep(0);

				busy = dirty = true;
				base.Add(g);
				busy = false;
			}

			public new void AddRange(System.Collections.Generic.IEnumerable<Jaltavan.Core.Group> groups)
			{
				while (busy)
					System.Threading.Thread.Sleep(0);

				busy = dirty = true;
				base.AddRange(groups);
				busy = false;
			}

			public new void Remove(Jaltavan.Core.Group g)
			{
				while (busy)
					System.Threading.Thread.Sleep(0);

				busy = dirty = true;
				base.Remove(g);
				busy = false;
			}

			#endregion methods

			#region properties

			/// <summary>
			/// Recomputed on every read when the list is non-empty, whatever dirty says; when
			/// empty, the last stored rectangle is returned. Example: (0,0,10,10) and (20,5,10,10)
			/// give (0,0,30,15).
			/// </summary>
			public System.Drawing.RectangleF Bounds
			{
				get
				{
					if (Count > 0)
					{
						while (busy)
							System.Threading.Thread.Sleep(0);
						busy = true;
						bounds = new System.Drawing.RectangleF(this[0].Location, this[0].Size);

						// The first group is unioned with itself once more in the loop, which
						// leaves the result unchanged.
						if (Count > 1)
						{
							foreach (Jaltavan.Core.Group g in this)
							{
								bounds = System.Drawing.RectangleF.Union(bounds, new System.Drawing.RectangleF(g.Location, g.Size));
							}
						}
						busy = dirty = false;
					}
					return bounds;
				}
			}

			#endregion properties

			#region internal methodes
			/// <summary>
			/// First tests the point against the stored bounds passed through Maths.Vector.contract
			/// with -tolerance, then sets a flag for each edge strictly within tolerance of the
			/// point, so near a corner two flags are set, such as West | North.
			/// </summary>
			internal Border BorderHitBy(Maths.Vector point, int tolerance)
			{
				Border fhit = Border.Void;
				System.Drawing.RectangleF m = Maths.Vector.contract(-tolerance, bounds);
				if (m.Contains(point))
				{
					if (tolerance > System.Math.Abs(Bounds.X - point.x)) fhit |= Border.West;
					if (tolerance > System.Math.Abs(Bounds.Y - point.y)) fhit |= Border.North;
					if (tolerance > System.Math.Abs(Bounds.Bottom - point.y)) fhit |= Border.South;
					if (tolerance > System.Math.Abs(Bounds.Right - point.x)) fhit |= Border.East;
				}
				return fhit;
			}
			#endregion internal methodes

			/// <summary>
			/// Only marks the bounds as dirty; nothing is recomputed here.
			/// </summary>
			internal void ReCalculateBounds()
			{
				dirty = true;
			}
		}

		/// <summary>
		/// Field initializers are defaults. Load overwrites them, passing the current values to
		/// ConfigManager as fallbacks, and the constructor subscribes Load to GlobalConfigChanged
		/// so later configuration changes rebuild the pens.
		/// </summary>
		internal class Settings
		{
			#region Public Fields

			#region Conversions

			public int GraceRadius = 5;
			public int HitRadius = 4;
			public float LinkWidth = 3;

			#endregion Conversions

			#region Look

			#region Colors

			public System.Drawing.Color BackColor = System.Drawing.Color.White;
			public System.Drawing.Color MoveColor = System.Drawing.Color.LightGray;
			public System.Drawing.Color BoxColor = System.Drawing.Color.CornflowerBlue;
			public System.Drawing.Color ObsColor = System.Drawing.Color.Goldenrod;
			public System.Drawing.Color LinkColor = System.Drawing.Color.SteelBlue;
			public System.Drawing.Color LinkGoodColor = System.Drawing.Color.OliveDrab;
			public System.Drawing.Color LinkBadColor = System.Drawing.Color.Red;
			public System.Drawing.Color LinkProbeColor = System.Drawing.Color.CornflowerBlue;
			public System.Drawing.Color SelectColor = System.Drawing.Color.FromArgb(80, System.Drawing.Color.Orange);

			#endregion Colors

			#region Other

			public System.Drawing.Drawing2D.InterpolationMode Interpolation;

			public System.Drawing.StringFormat StringFormat = (System.Drawing.StringFormat)System.Drawing.StringFormat.GenericDefault.Clone();

			public System.Windows.Forms.ControlStyles Style =
			System.Windows.Forms.ControlStyles.UserPaint |
			System.Windows.Forms.ControlStyles.Opaque |
			System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
			System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer;

			#endregion Other

			#region Pens

			public System.Drawing.Pen SelectionPen;
			public System.Drawing.Pen BoxPen;
			public System.Drawing.Pen LinkPen;
			public System.Drawing.Pen ProbePen;
			public System.Drawing.Pen MovePen;
			public System.Drawing.Pen KillLinkPen;
			public System.Drawing.Pen FatPen;

			public System.Drawing.Pen OutlineSelectPen;
			public System.Drawing.Brush OutlineSelectBrush;
			#endregion Pens

			#region font

			float fsx = 1;
			float fontSize;

			/// <summary>
			/// Scales the size captured in the constructor, not the current Font, so changes do not
			/// compound: a base size of 8 gives 12 at 1.5 and 16 at 2. An unchanged value skips
			/// rebuilding the font.
			/// </summary>
			public float FontSizeX
			{
				get { return fsx; }
				set
				{
					if (fsx == value) return;
					fsx = value;
					Font = new System.Drawing.Font(Font.FontFamily, fsx * fontSize);
				}
			}

			public System.Drawing.Font Font;

			#endregion font

			#region Smoothing

			public System.Drawing.Drawing2D.SmoothingMode Smoothing = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

			#endregion Smoothing

			#endregion Look

			#region Interactions

			#region Buttons

			public System.Windows.Forms.MouseButtons CTXButton = System.Windows.Forms.MouseButtons.Right;
			public System.Windows.Forms.MouseButtons standardButton = System.Windows.Forms.MouseButtons.Left;
			public System.Windows.Forms.MouseButtons PanButton = System.Windows.Forms.MouseButtons.Middle;

			#endregion Buttons

			#region Keys

			public System.Windows.Forms.Keys ModeSwitchKey = System.Windows.Forms.Keys.Space;
			public System.Windows.Forms.Keys CloneKey = System.Windows.Forms.Keys.Control;
			public System.Windows.Forms.Keys StraitKey = System.Windows.Forms.Keys.Shift;
			public System.Windows.Forms.Keys DropCloneKey = System.Windows.Forms.Keys.Alt;
			public System.Windows.Forms.Keys IncrementalSelectKey = System.Windows.Forms.Keys.Shift;
			public System.Windows.Forms.Keys DecrementalSelectKey = System.Windows.Forms.Keys.Alt;
			/// <summary>
			/// Has no initializer; InitPens sets it to the union of the incremental and decremental
			/// keys.
			/// </summary>
			public System.Windows.Forms.Keys ToggleSelectKey;
			public System.Windows.Forms.Keys concentricKey = System.Windows.Forms.Keys.Control;
			public System.Windows.Forms.Keys conformKey = System.Windows.Forms.Keys.Shift;

			#endregion Keys

			#endregion Interactions

			#endregion Public Fields

			#region Public Constructors

			/// <summary>
			/// fontSize must be stored before Load, because Load sets FontSizeX, which multiplies
			/// it.
			/// </summary>
			public Settings(System.Drawing.Font fnt)
			{
				Font = fnt;
				fontSize = fnt.Size;
				StringFormat.Alignment = System.Drawing.StringAlignment.Center;
				StringFormat.LineAlignment = System.Drawing.StringAlignment.Center;
				Load();
				Core.ConfigManager.GlobalConfigChanged += new Core.EmptyEventHandler(Load);
			}

			/// <summary>
			/// Colours and sizes use GetParam with the current value as default, while keys and
			/// buttons are cast straight from ConfigManager's Keys and Mouse. InitPens runs last so
			/// the pens pick up the new colours and widths.
			/// </summary>
			public void Load()
			{
				BackColor = Core.ConfigManager.GetParam("Synapse_SystemColor_BackColor", BackColor);
				MoveColor = Core.ConfigManager.GetParam("Synapse_SystemColor_MoveColor", MoveColor);
				BoxColor = Core.ConfigManager.GetParam("Synapse_SystemColor_BoxColor", BoxColor);
				SelectColor = Core.ConfigManager.GetParam("Synapse_SystemColor_SelectColor", SelectColor);
				LinkColor = Core.ConfigManager.GetParam("Synapse_SystemColor_LinkColor", LinkColor);
				LinkBadColor = Core.ConfigManager.GetParam("Synapse_SystemColor_BadLinkColor", LinkBadColor);
				LinkGoodColor = Core.ConfigManager.GetParam("Synapse_SystemColor_GoodLinkColor", LinkGoodColor);
				LinkProbeColor = Core.ConfigManager.GetParam("Synapse_SystemColor_LinkProbeColor", LinkProbeColor);

				//InterActions
				GraceRadius = Core.ConfigManager.GetParam("Synapse_Interactions_GraceRadius", GraceRadius);
				HitRadius = Core.ConfigManager.GetParam("Synapse_Interactions_HitRadius", HitRadius);
				LinkWidth = Core.ConfigManager.GetParam("Synapse_Interactions_LinkWidth", LinkWidth);

				//Font
				FontSizeX = Core.ConfigManager.GetParam("Synapse_Look_FontSizeMultiplyer", fsx);

				CloneKey = (System.Windows.Forms.Keys)Core.ConfigManager.Keys.Clone;
				StraitKey = (System.Windows.Forms.Keys)Core.ConfigManager.Keys.Strait;
				DropCloneKey = (System.Windows.Forms.Keys)Core.ConfigManager.Keys.DropClone;
				IncrementalSelectKey = (System.Windows.Forms.Keys)Core.ConfigManager.Keys.IncrementalSelect;
				DecrementalSelectKey = (System.Windows.Forms.Keys)Core.ConfigManager.Keys.DecrementalSelect;
				ToggleSelectKey = (System.Windows.Forms.Keys)Core.ConfigManager.Keys.ToggleSelect;

				concentricKey = (System.Windows.Forms.Keys)Core.ConfigManager.Keys.Concentric;
				conformKey = (System.Windows.Forms.Keys)Core.ConfigManager.Keys.Conform;

				CTXButton = (System.Windows.Forms.MouseButtons)Core.ConfigManager.Mouse.Context;
				standardButton = (System.Windows.Forms.MouseButtons)Core.ConfigManager.Mouse.Standard;
				PanButton = (System.Windows.Forms.MouseButtons)Core.ConfigManager.Mouse.Pan;

				InitPens();
			}

			/// <summary>
			/// A base pen with a round start cap and an arrow end cap is cloned for the probe,
			/// link, kill and hit-test pens, each with its own colour. Width-0 pens draw one pixel
			/// regardless of the transform. The value Load read for ToggleSelectKey is replaced
			/// here by the union of the incremental and decremental keys.
			/// </summary>
			public void InitPens()
			{
				SelectionPen = new System.Drawing.Pen(SelectColor, LinkWidth + 2);
				MovePen = new System.Drawing.Pen(MoveColor, 2);
				BoxPen = new System.Drawing.Pen(BoxColor, 0);
				BoxPen.DashCap = System.Drawing.Drawing2D.DashCap.Round;
				BoxPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
				System.Drawing.Pen pen = new System.Drawing.Pen(BackColor, LinkWidth);
				pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
				pen.DashCap = System.Drawing.Drawing2D.DashCap.Round;
				pen.EndCap = System.Drawing.Drawing2D.LineCap.Custom;
				pen.CustomEndCap = new System.Drawing.Drawing2D.AdjustableArrowCap(2.4f, 4.5f, true);
				ProbePen = (System.Drawing.Pen)pen.Clone();
				ProbePen.Color = LinkProbeColor;
				LinkPen = (System.Drawing.Pen)pen.Clone();
				LinkPen.Color = LinkColor;
				KillLinkPen = (System.Drawing.Pen)pen.Clone();
				KillLinkPen.Color = LinkBadColor;
				FatPen = (System.Drawing.Pen)pen.Clone();
				FatPen.Width = 2 * HitRadius;
				OutlineSelectBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
				OutlineSelectPen = new System.Drawing.Pen(OutlineSelectBrush, 0);
				ToggleSelectKey = IncrementalSelectKey | DecrementalSelectKey;
			}

			#endregion Public Constructors
		}

		/// <summary>
		/// Flags combine so one result can name two edges; Void means no edge was hit.
		/// </summary>
		protected enum Border : byte
		{
			Void = 0,
			East = 1,
			West = 2,
			North = 4,
			South = 8
		}

		#endregion Protected Nested Classes
	}
}
