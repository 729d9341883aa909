using System;

namespace Jaltavan.GLib.Gui
{
    /// <summary>
    /// Describes a drop that was reported rather than performed. The receiver decides whether to
    /// insert Data at DropIndex.
    /// </summary>
    public class ItemNotReallyInsertedEventArgs : EventArgs
    {
        /// <summary>
        /// Use this ctor, if item was dragged from another list or was wholy added
        /// </summary>
        /// <param name="destindex">Index of element to be inserted before</param>
        public ItemNotReallyInsertedEventArgs(int destindex, object data, Type type)
        {
            dropindex = destindex;
            // -1 marks an item from another list or newly added, with no source position here.
            dragindex = -1;
            this.data = data;
            this.type = type;
        }

        /// <summary>
        /// Use this ctor, if item was dragged from this list
        /// </summary>
        /// <param name="sourceindex">The index of the list item that was dragged</param>
        /// <param name="destindex">Index of element to be inserted before</param>
        public ItemNotReallyInsertedEventArgs(int sourceindex, int destindex, object data, Type type)
        {
            // Both indices refer to this list. DropIndex is the element to insert before, as it
            // stood before the source item was removed.
            dropindex = destindex;
            dragindex = sourceindex;
            this.data = data;
            this.type = type;
        }

        public Type DataType
        {
            get { return type; }
            set { type = value; }
        }

        public object Data
        {
            get { return data; }
            set { data = value; }
        }

        public int DropIndex
        {
            get { return dropindex; }
            set { dropindex = value; }
        }

        public int DragIndex
        {
            get { return dragindex; }
            set { dragindex = value; }
        }

        private int dropindex;
        private int dragindex;
        private object data;
        private Type type;
    }
}
