/*
 * Holds one displayable setting: a value with its description, category, display name, sort key,
 * optional type converter and writable flag. Each instance draws a random GUID from a shared
 * Random, and SettingsTable uses that GUID as its dictionary key. The shorter constructors all
 * lead into the six-argument one, and those without an update handler make read-only entries. A
 * handler, when given, is subscribed to ValueChanged, which fires only when OnUpdate is called and
 * not when Value is assigned.
 */
using System;

namespace Jaltavan.GLib.Gui
{
    public class FusingPropertySetting
    {

        public event System.EventHandler ValueChanged;

        public FusingPropertySetting(object val, string desc, string category, System.Type typeconverter, System.EventHandler Update, bool writable)
        {
            this.typeconverter = typeconverter;
            this.writable = writable;
            this.val = val;
            this.desc = desc;
            this.category = category;
            // The number is not checked for uniqueness, so two settings can share a GUID and then
            // replace each other in a SettingsTable.
            hashkey = rnd.Next();
            if (Update != null)
                ValueChanged += Update;
        }

        public FusingPropertySetting(object val, string desc, string category, System.EventHandler Update, bool writable)
            : this(val, desc, category, null, Update, writable)
        { }

        /// <summary>
        /// A writable entry whose edits go to Update.
        /// </summary>
        public FusingPropertySetting(object val, string desc, string category, System.EventHandler Update)
            : this(val, desc, category, null, Update, true)
        { }

        /// <summary>
        /// A writable entry shown through the given type converter, whose edits go to Update.
        /// </summary>
        public FusingPropertySetting(object val, string desc, string category, System.Type typeconverter, System.EventHandler Update)
            : this(val, desc, category, typeconverter, Update, true)
        { }

        /// <summary>
        /// Read-only entry with no handler and no type converter.
        /// </summary>
        public FusingPropertySetting(object val, string desc, string category)
            : this(val, desc, category, null, false)
        { }

        /// <summary>
        /// Like the three-argument form, but with no category.
        /// </summary>
        public FusingPropertySetting(object val, string desc)
            : this(val, desc, null, null, false)
        { }

        public FusingPropertySetting(object val)
            : this(val, null, null, null, false)
        { }

        public object Value
        {
            get { return val; }
            set { val = value; }
        }

        public string Description
        {
            get { return desc; }
            set { desc = value; }
        }

        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }


        public bool IsWritable
        {
            get { return writable; }
            set { writable = value; }
        }

        public System.Type Typeconverter
        {
            get
            {
                return typeconverter;
            }
            set
            {
                typeconverter = value;
            }
        }

        public int GUID
        {
            get { return hashkey; }
        }

        public string SortKey
        {
            get { return sortname; }
            set { sortname = value; }
        }

        /// <summary>
        /// Raises ValueChanged with this setting as sender; does nothing when no handler is
        /// subscribed.
        /// </summary>
        public void OnUpdate(System.EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, e);
        }

        private object val;
        private string desc;
        private string category;
        private string name;
        private System.Type typeconverter;
        static private System.Random rnd = new System.Random();
        private int hashkey;
        /// <summary>
        /// Every constructor overwrites this default.
        /// </summary>
        private bool writable = true;
        /// <summary>
        /// Empty by default; SettingsTable's name indexer replaces an empty key with the setting's
        /// name.
        /// </summary>
        private string sortname = "";
    }
}
