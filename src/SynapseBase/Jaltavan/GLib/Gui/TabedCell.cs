using System;
using System.Windows.Forms;
using Jaltavan.Core;
using Jaltavan.Maths;
using System.Drawing;

namespace Jaltavan.GLib.Gui
{
    /// <summary>
    /// Creates a tabed cell wich you can drag tabs between other cells or
    /// other places outside the tabcell. Note that you must use synched threads, 
    /// which means that the thread that created the control normally must call synch
    /// on the control before thread-unsafe calls.
    /// The default action is to drop the control in a empty cell, also called custodian.
    /// </summary>
    public partial class TabedCell : TabControl, Core.Attachable<Control>, DeSynced
    {
        /// <summary>
        /// We need this because the framework dosen't reliable send OnLeave() in all cases. 
        /// Look for also a event called deSync. Should be envocated from DataLayer to sync gui.
        /// </summary>
        private event Helpers.DeSyncedHandeler Sync;
        /// <summary>
        /// An an event that alters the focus, for example clicking on an tabpage.
        /// </summary>
        public event Core.SingleEventHandler<Control> FocusAltered;
        /// <summary>
        /// The control whose paint and mouse events drive the close tool.
        /// </summary>
        private Control custodian;
        /// <summary>
        /// Felt so convinient that I added this tab for state handling.
        /// Inherit it to make your own (visualizer) cell. So far has it the 
        /// following states: Idle, Ready (ready to drag), Active (dragging).
        /// </summary>
        protected enum DragAction { Idle, Ready, Active }

        /// <summary>
        /// When you drag use this.
        /// </summary>
        protected struct DragInfo
        {
            public Point Down;
            public int TabNr;
            public DragAction Action;
        }

        /// <summary>
        /// Use you want to drag some particular and contained data.
        /// </summary>
        protected DragInfo drag;
        private enum IconStatus : byte { None, Normal, Over, Down, Disabled }
        private IconStatus butStat = IconStatus.Normal;

        /// <summary>
        /// We need a empty tab to place new controls in as a result from drag and drop actions.
        /// </summary>
        protected TabPage empty;

        /// <summary>
        /// Create a standard tabed cell without visualizers.
        /// </summary>
        public TabedCell() : base()
        {
            /// Setting the start state.
            drag.Action = DragAction.Idle;
            this.AllowDrop = false;
            CreateNew();

        }

        /// <summary>
        /// Keep track on the the empty tab.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void empty_DragEnter(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Keep track on the the empty tab, do the drop action.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void empty_DragDrop(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Offers the selected control as data object in a drag action 
        /// </summary>
        protected virtual void DoTheDrag()
        {
            drag.Action = DragAction.Active;
            // The TabPage itself is the data object. DoDragDrop does not return until the drop
            // ends.
            this.DoDragDrop(TabPages[drag.TabNr], DragDropEffects.All);
        }

        /// <summary>
        /// Finds the handeled tab and selectes it. Also forwards graph focus events if applicable.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The base selects the tab under the pointer.
            base.OnMouseDown(e);
            /// set down stats for dragdrop
            this.drag.Down = e.Location;
            /// find tab below pointer
            for (int i = 0; i < this.TabCount; ++i)
            {
                // The first header whose rectangle holds the press point wins. If no header is
                // under it, TabNr keeps its previous value while that tab still exists.
                if (this.GetTabRect(i).Contains(this.drag.Down))
                {
                    this.drag.TabNr = i;
                    break;
                }
            }
            if (this.drag.TabNr >= this.TabCount)
            {
                this.drag.TabNr = this.SelectedIndex;
            }
            /// enable dragging if tab available
            this.drag.Action = TabPages[drag.TabNr] != empty 
                ? DragAction.Ready : DragAction.Idle;

            /// Broadcast global event that cell is in focus, used to highlight the correct tab 
            if (TabPages[drag.TabNr] != empty && FocusAltered != null)
            {
                // A throwing FocusAltered subscriber is ignored, so mouse handling in the cell
                // keeps going.
                try 
                {
                    // Every non-empty tab holds its control at index 0, because Add put it there.
                    FocusAltered.Invoke(TabPages[drag.TabNr].Controls[0]);
                }
                catch (Exception) 
                {
                }
            } 
            
        }

        /// <summary>
        /// Handles drag drop after the mouse has moved more than 4 pixels.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            
            // The move threshold keeps a plain click as a selection. Once DoTheDrag has set
            // Active, only a new press makes the tab Ready again, so one press never starts a
            // second drag.
            if (drag.Action == DragAction.Ready
                && ~(new Vector(e.Location) - drag.Down) > 4f)
            {
                this.DoTheDrag();
            }
        }


        #region custodian

        /// <summary>
        /// Get the placement for the close tab but also the focus button
        /// </summary>
        private Rectangle CloseButtonPlacement 
        { 
            get 
            {
                // The rectangle is in this cell's client space, a 13x13 square with a 4 px right
                // margin. For example, a Width of 300 gives x 283 to 296 and y 4 to 17.
                return new Rectangle(this.Width-17, 4, 13, 13);
            } 
        }




        /// <summary>
        /// Draw the close icon at onse only.
        /// </summary>
        /// <param name="img"></param>
        private void DrawCloseIcon(Image img) 
        {
            if (custodian != null)
            {
                // This draws straight onto the cell, outside a paint cycle, so the cell's next
                // repaint can cover it. Nothing is drawn until AttachTo has set a custodian.
                this.CreateGraphics().DrawImageUnscaled(img, CloseButtonPlacement);
            }
        }

        /// <summary>
        /// Paint the close tool also togther with it's over or down status. Listens and handles
        /// internal button hadling states.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void custodian_Paint(object sender, PaintEventArgs e)
        {
            // Sender and e are never read, which lets SyncGui call this with nulls. None and
            // Disabled draw nothing.
            switch (butStat)
            {
                case IconStatus.Normal:
                    DrawCloseIcon(Jaltavan.Properties.Resources.CloseTool);
                    break;

                case IconStatus.Over:
                    DrawCloseIcon(Jaltavan.Properties.Resources.CloseTool_Over);
                    break;

                case IconStatus.Down:
                    DrawCloseIcon(Jaltavan.Properties.Resources.CloseTool_Down);
                    break;
            }
        }

        /// <summary>
        /// Listenes to the mouse movment to indicate that we are hoover over the close tool.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void custodian_MouseMove(object sender, MouseEventArgs e)
        {
            Rectangle i = CloseButtonPlacement;
            // Cursor.Position is mapped to this cell, not to the custodian, so the test matches
            // CloseButtonPlacement whichever control raised the event.
            bool mouseOverButton = i.Contains(
                this.PointToClient(Cursor.Position));
            switch (butStat)
            {
                case IconStatus.Normal:
                    if (mouseOverButton)
                    {
                        butStat = IconStatus.Over;
                        this.DrawCloseIcon(Jaltavan.Properties.Resources.CloseTool_Over);
                    }
                    else
                        DrawCloseIcon(Jaltavan.Properties.Resources.CloseTool);
                    break;

                case IconStatus.Over:
                case IconStatus.Down:
                    // Leaving the button while it is pressed goes back to Normal, so the later
                    // MouseUp closes nothing.
                    if (!mouseOverButton)
                    {
                        butStat = IconStatus.Normal;
                        DrawCloseIcon(Jaltavan.Properties.Resources.CloseTool);
                    }
                    break;
            }


        }

        /// <summary>
        /// Listens to the mouse button movment. A mousedown while the tool is over the tool
        /// chages it's look.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void custodian_MouseDown(object sender, MouseEventArgs e)
        {
            Rectangle i = CloseButtonPlacement;

            bool mouseOverButton = i.Contains(
                this.PointToClient(Cursor.Position));
            if (mouseOverButton)
            {
                butStat = IconStatus.Down;
                this.DrawCloseIcon(Properties.Resources.CloseTool_Down);
            }
        }

        /// <summary>
        /// Listens to button up event. If the icon is over the tool then we 
        /// also emit a delete event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void custodian_MouseUp(object sender, MouseEventArgs e)
        {
            // A tab closes only when both the press and the release happen over the button.
            if (butStat == IconStatus.Down)
            {
                Rectangle i = CloseButtonPlacement;
                bool mouseOverButton = i.Contains(
                    this.PointToClient(Cursor.Position));
                if (mouseOverButton)
                {
                    TabPage curTab = this.SelectedTab;
                    // The empty tab is never closed.
                    if (curTab != empty)
                    {
                        Control killMe = curTab.Controls[0];
                        if (killMe is DeSynced)
                        {
                            // Unsubscribe before disposing, so a later SyncGui does not reach the
                            // disposed control.
                            this.Sync -= ((DeSynced)killMe).SyncGui;
                        }

                        this.Controls.Remove(curTab);
                        curTab.Dispose();
                    }
                }
                butStat = IconStatus.Normal;
                DrawCloseIcon(Jaltavan.Properties.Resources.CloseTool);
            }
        }
        #endregion

        #region Core.Attachable<Button> Members

        /// <summary>
        /// Bind this frame to listen to paint invoakations on a speciffic control.
        /// </summary>
        /// <param name="host"></param>
        public void AttachTo(Control host)
        {
            // A second AttachTo overwrites the field without unhooking the earlier host, so call
            // Detach first.
            this.custodian = host;
            custodian.Paint += new PaintEventHandler(custodian_Paint);
            custodian.MouseMove += new MouseEventHandler(custodian_MouseMove);
            custodian.MouseDown += new MouseEventHandler(custodian_MouseDown);
            custodian.MouseUp += new MouseEventHandler(custodian_MouseUp);
        }

        public void Detach()
        {
            // Removing with new delegate instances works because delegates compare by target and
            // method. This must only run after AttachTo, since custodian starts out null.
            custodian.Paint -= new PaintEventHandler(custodian_Paint);
            custodian.MouseMove -= new MouseEventHandler(custodian_MouseMove);
            custodian.MouseDown -= new MouseEventHandler(custodian_MouseDown);
            custodian.MouseUp -= new MouseEventHandler(custodian_MouseUp);
        }

        #endregion

        #region DeSynced Members

        /// <summary>
        /// Makes sure that we have an empty tab on drop or dragenter
        /// </summary>
        private void CreateNew()
        {
            if (empty != null)
            {
                // The old empty page now holds a control, so it must stop handling drops as the
                // empty tab.
                empty.DragEnter -= new DragEventHandler(empty_DragEnter);
                empty.DragDrop -= new DragEventHandler(empty_DragDrop);

            }
            empty = new TabPage("Empty");
            empty.UseVisualStyleBackColor = true;
            empty.AllowDrop = true;
            empty.DragEnter += new DragEventHandler(empty_DragEnter);
            empty.DragDrop += new DragEventHandler(empty_DragDrop);
            // The new empty page is added last, so the empty tab always ends the tab row.
            this.Controls.Add(empty);
        }

        /// <summary>
        /// Adds a new control and makes that the only one selectet
        /// </summary>
        /// <param name="control"></param>
        /// <param name="title"></param>
        public void Add(System.Windows.Forms.Control control, string title)
        {
            if (control is DeSynced)
            {
                // Sync is private, so only Add and closing a tab change the subscriber list.
                this.Sync += ((DeSynced)control).SyncGui;
            }
            control.Dock = DockStyle.Fill;
            empty.Controls.Add(control);
            empty.Text = title;
            
            // The filled page is selected before CreateNew replaces the empty field.
            this.SelectedTab = empty;
            CreateNew();
        }

        /// <summary>
        /// Repaints the controls on the pages that can be told to.
        /// </summary>
        public void ReDraw()
        {
            foreach (TabPage page in TabPages)
                foreach (Control c in page.Controls)
                    if (c is DeSynced)
                        ((DeSynced)c).ReDraw();
        }

        /// <summary>
        /// Call this on sync gui
        /// </summary>
        public void SyncGui()
        {
            // The close icon is repainted first, in the current button state.
            this.custodian_Paint(null, null);
            if (Sync != null)
            {
                try
                {
                    // A handler that throws stops the remaining handlers for this call, and the
                    // exception is dropped.
                    Sync.Invoke();
                }
                catch (Exception)
                {
                }
            }

        }
        #endregion

    }
}
