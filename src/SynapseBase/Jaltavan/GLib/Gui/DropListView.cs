/*
 * Lets a ListView reorder its own rows by drag and drop and turn dropped data of registered types
 * into new rows through ListViewItemProducer objects. OnItemDrag starts a local drag. OnDragEnter
 * and OnDragOver accept or refuse the payload by the types in allowedTypes. OnDragOver also
 * records the pointer direction (up) and whether the pointer lies below every row (last), and
 * draws an insertion line. OnDragDrop reads those fields to work out the drop index, then either
 * inserts rows itself or, when ActualInsert is false, only reports the intended move through
 * ItemNotReallyInsertedEvent.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;

namespace Jaltavan.GLib.Gui
{
    /// <summary>
    /// A drag drop capable listview that functions very much like a cell phones primary interface.
    /// To enable drag-drop of individual rows the property AllowRowReorder needs to be set to true.
    /// </summary>
    public class DropListView : ListView
    {
        private const string REORDER = "Reorder";

        public event Jaltavan.Core.SomeEventHandler<DropListView, ItemNotReallyInsertedEventArgs> ItemNotReallyInsertedEvent;

        bool allowRowReorder = true;
        List<Type> allowedTypes = new List<Type>();
        /// <summary>
        /// MakeItem searches these in order, and the first producer whose ProducerType equals the
        /// payload's type builds the row.
        /// </summary>
        List<ListViewItemProducer> producers = new List<ListViewItemProducer>();
        /// <summary>
        /// When false, drops change no rows and are only reported through
        /// ItemNotReallyInsertedEvent.
        /// </summary>
        bool actualInsert = true;
        bool islocal;
        int xx, yy;
        /// <summary>
        /// Both are set by OnDragOver: last is true when the pointer was below every row, and up is
        /// true when it was moving upward. OnDragDrop uses both to choose the drop index.
        /// </summary>
        bool last;
        bool up;
        public DropListView()
        {
            AllowRowReorder = true;
            DoubleBuffered = true;
        }

        public bool AllowRowReorder
        {
            get
            {
                return allowRowReorder;
            }
            set 
            {
                allowRowReorder = value;
            }
        }

        public List<Type> AllowedTypes
        {
            get
            {
                return allowedTypes;
            }
            set
            {
                allowedTypes = value;
            }
        }

        /// <summary>
        /// Always reports SortOrder.None and ignores the assigned value, so rows stay in the order
        /// in which they were inserted.
        /// </summary>
        public new SortOrder Sorting
        {
            get
            {
                return SortOrder.None;
            }
            set
            {
                base.Sorting = SortOrder.None;
            }
        }
        /// <summary>
        /// Forced to single selection, because the drop code takes SelectedItems[0] as the dragged
        /// row.
        /// </summary>
        public new bool MultiSelect
        {
            get
            {
                return false;
            }
            set
            {
                base.MultiSelect = false;
            }
        }

        public bool ActualInsert
        {
            get 
            {
                return actualInsert;
            }
            set 
            {
                actualInsert = value;
            }
        }
        public void AddProducer(ListViewItemProducer prod)
        {
            producers.Add(prod);
            // Registering the type lets IsCompatible and GetDataType accept payloads of it.
            allowedTypes.Add(prod.ProducerType);
        }
        public void OnItemNotReallyInserted(int sourceindex, int destindex, object data, Type type)
        {
            // Exceptions thrown by handlers are caught and discarded.
            if (ItemNotReallyInsertedEvent != null)
                try
                {
                    this.ItemNotReallyInsertedEvent(this, new ItemNotReallyInsertedEventArgs(sourceindex,destindex,data,type));
                }
                catch (Exception)
                {
                }
        }

        public virtual ListViewItem MakeItem(IDataObject data) 
        {
            // Incompatible data yields a placeholder row. Compatible data with no matching
            // producer, such as a ListViewItem payload, yields null.
            if (!IsCompatible(data)) return new ListViewItem("Not very compatible");
            for (int i = 0; i < producers.Count; i ++)
            {
                Type dataType =GetDataType(data);
                if (producers[i].ProducerType.Equals(dataType))
                    return producers[i].MakeItem(data.GetData(dataType));
            }
                
            return null;
        }


        /// <summary>
        /// Returns the first type in allowedTypes that the payload holds, so earlier registered
        /// types win; returns null when none is present.
        /// </summary>
        private Type GetDataType(IDataObject data)
        {
            for (int i = 0; i < allowedTypes.Count; i++)
                if (data.GetDataPresent(allowedTypes[i]))
                    return allowedTypes[i];

            return null;
        }



        protected override void OnDragLeave(EventArgs e)
        {
            Refresh();
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            Refresh();
            // A ListViewItem payload marks a drag that OnItemDrag started in this control.
            islocal = e.Data.GetDataPresent(typeof(ListViewItem));
            if (!allowRowReorder && !actualInsert && !islocal)
            {
                // With reordering off and no real insert, foreign data is reported with source -1
                // and destination Items.Count - 1, without looking at the pointer.
                OnItemNotReallyInserted(-1, Items.Count - 1, e.Data.GetData(GetDataType(e.Data)), GetDataType(e.Data));
                return;
            }

            
        
            Point cp = this.PointToClient(new Point(e.X, e.Y));
            ListViewItem dragToItem = this.GetItemAt(cp.X, cp.Y);
            // When the pointer is not over a row, the drop goes after the last row only if
            // OnDragOver last saw the pointer below all rows; otherwise the drop is ignored.
            if (dragToItem == null)
            {
                if (this.last)
                {
                    dragToItem = Items[Items.Count - 1]; // The last item in the listcontrol                        
                }
                else
                {
                    return;
                }
            }
            int dropIndex = dragToItem.Index;
            if (islocal)
            {
                // When a row moves downward, the index is raised by one because the original row
                // is removed after its clone is inserted. Example: with rows A B C D E, dropping B
                // (1) on D (3) gives dropIndex 4 and A B C D B' E; removing B then leaves B' at 3,
                // just after D.
                if (dropIndex > this.SelectedItems[0].Index)
                {
                    dropIndex++;
                }
            }
            else
            {
                // Foreign data goes after the target row unless OnDragOver saw the pointer moving
                // up.
                if (this.last || !up) dropIndex++;

            }

        
            List<ListViewItem> lst = new List<ListViewItem>();
            if (islocal && actualInsert)
            {
                foreach (ListViewItem gg in SelectedItems)
                {
                    lst.Add((ListViewItem)gg.Clone());
                }
            }
            else
                if (actualInsert)
                    lst.Add(MakeItem(e.Data));

            /* Insert the rows */
            if (actualInsert)
            {
                // Inserting back to front at one index keeps the rows in their original order.
                for (int i = lst.Count - 1; i >= 0; i-- )
                {
                    ListViewItem lvi = lst[i];
                    Items.Insert(dropIndex, lvi);
                }
            }

            else
            {
                int sourceindex = islocal ? SelectedItems[0].Index : -1;

                OnItemNotReallyInserted(sourceindex, dropIndex, e.Data.GetData(GetDataType(e.Data))  , GetDataType(e.Data) );

            }

            /* Delete the originals of the cloned elements */
            if (islocal && actualInsert)
            {
                foreach (ListViewItem lvi in SelectedItems)
                    Items.Remove(lvi);
            }
               
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            if (!IsCompatible(e.Data))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            else if (!allowRowReorder)
            {
                e.Effect = DragDropEffects.Move;
                return;
            }
            Point cp = this.PointToClient(new Point(e.X, e.Y));
            

            
            // With no rows there is no target, so the drop is refused.
            if (Items.Count == 0)
            {
                this.last = false;
                e.Effect = DragDropEffects.None;
                return;
            }
            if (cp.Y != this.yy)
            {
                // up becomes true only when the pointer moved upward and its previous Y lay above
                // the last row's top. An unchanged Y keeps the earlier direction.
                up = cp.Y < this.yy && this.yy < Items[Items.Count - 1].Position.Y ? true : false;
            }
            xx = cp.X;
            yy = cp.Y;
            
            ListViewItem itemDragOver = this.GetItemAt(cp.X, cp.Y);
            // Below all rows, the last row is used as the target and last is set for OnDragDrop.
            if (itemDragOver == null)
            {
                itemDragOver = Items[Items.Count - 1];
                this.last = true;
            }
            else this.last = false;
            
            Rectangle dragOverItemBounds = itemDragOver.Bounds;
            
            
            // Can't drop onto yourself
            if (SelectedItems.Count > 0 && islocal)
            {
                foreach(ListViewItem lvi in SelectedItems)
                    if (lvi.Index == itemDragOver.Index)
                    {
                        e.Effect = DragDropEffects.None;
                        itemDragOver.EnsureVisible();
                        return;
                    }
            }
            base.OnDragOver(e);
            e.Effect = DragDropEffects.Move;
            itemDragOver.EnsureVisible();

            Graphics g = this.CreateGraphics();
            Pen p = new Pen(Color.Black, 1);
            // Refresh erases the previous marker, and DoEvents lets that repaint finish before the
            // new line is drawn.
            Refresh();
            Application.DoEvents();



            // Draw in the new marker
            dragOverItemBounds.Y = (!up)? dragOverItemBounds.Y + dragOverItemBounds.Height - 1: dragOverItemBounds.Y + 1;
            // The marker lies on the row's bottom edge when the pointer is not moving up, and one
            // pixel below its top edge when it is.
            g.DrawLine(p, dragOverItemBounds.X, dragOverItemBounds.Y, dragOverItemBounds.X + dragOverItemBounds.Width, dragOverItemBounds.Y);
           
        }
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            if (!IsCompatible(e.Data))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            base.OnDragEnter(e);
            if (e.Data.GetDataPresent(typeof(ListViewItem)))
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        private bool IsCompatible(IDataObject obj)
        {
            // ListViewItem is added on first use, so drags started by OnItemDrag are recognised
            // even if AllowedTypes was replaced.
            if (!allowedTypes.Contains(typeof(ListViewItem)))
                allowedTypes.Add(typeof(ListViewItem));

            for (int i = 0; i < allowedTypes.Count; i++)
                if (obj.GetDataPresent(allowedTypes[i]))
                    return true;

            return false;
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);

            // The payload is a fresh empty item that only marks the drag as local; OnDragDrop
            // takes the rows actually moved from SelectedItems.
            DoDragDrop(new ListViewItem(), System.Windows.Forms.DragDropEffects.Move);
        }
    }


}
