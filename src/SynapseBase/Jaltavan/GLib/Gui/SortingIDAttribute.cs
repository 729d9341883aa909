/*
 * Attribute carrying a sort identifier string, given at construction and changeable through
 * SortID.
 */
using System;

namespace Jaltavan.GLib.Gui
{
    public class SortingIDAttribute : Attribute
    {
        public SortingIDAttribute(string sortid)
        {
            this.sortid = sortid;
        }

        public string SortID
        {
            get { return sortid; }
            set { sortid = value; }
        }

        protected string sortid;
    }

    
}
