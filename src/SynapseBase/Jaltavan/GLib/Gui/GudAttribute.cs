/*
 * Attribute carrying a single integer id, given at construction and changeable through Id.
 */
using System;

namespace Jaltavan.GLib.Gui
{
    public class GudAttribute : Attribute
    {
        protected int id;

        public GudAttribute(int id)
        {
            this.id = id;
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }
    }
}
