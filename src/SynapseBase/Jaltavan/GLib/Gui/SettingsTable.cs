/*
 * Collects FusingPropertySetting entries keyed by each entry's GUID, along with a list of
 * XmlSerializable references. Entries come in through the name indexer or Add, which also set the
 * name and sort key. The + operator merges two tables into a new one.
 */
using System.Collections.Generic;
using Jaltavan.Core;

namespace Jaltavan.GLib.Gui
{
    public class SettingsTable
    {
        public SettingsTable()
        {
            
            settings = new Dictionary<int, FusingPropertySetting>();
            // Detail is static, so every new table reloads the shared level from the "DetailMode"
            // parameter, passing the current level along.
            Detail = (DetailLevel)ConfigManager.GetParam("DetailMode", Detail);
        }

        public SettingsTable(params XmlSerializable[] undoRefs)
            : this()
        {
            refList.AddRange(undoRefs);
        }

        public System.Collections.ICollection Keys
        {
            get { return settings.Keys; }
        }

        public FusingPropertySetting this[int id]
        {
            get { return settings[id]; }
            // The index is ignored and the entry is stored under its own GUID, so table[5] = s
            // with s.GUID 42 lands at key 42.
            set { settings[value.GUID] = value; }
        }

        public FusingPropertySetting this[string name]
        {
            get { return null; }
            set
            {
                // Stores the entry under its GUID, then names it; a SortKey that is still ""
                // becomes the name, so "Rate" sorts as "Rate" unless a key was set first.
                settings[value.GUID] = value;
                value.Name = name;
                if (value.SortKey == "")
                    value.SortKey = value.Name;
            }
        }

        /// <summary>
        /// Adds an entry that is shown only.
        /// </summary>
        public void Add(string name, object value, string description, string category)
        {
            this[name] = new FusingPropertySetting(value, description, category, null, false);
        }

        /// <summary>
        /// Adds an entry whose edits are passed to update.
        /// </summary>
        public void Add(string name, object value, string description, string category, System.EventHandler update)
        {
            this[name] = new FusingPropertySetting(value, description, category, update, true);
        }

        /// <summary>
        /// Changes the category of every entry, and the change also shows in any other table
        /// sharing those entries.
        /// </summary>
        public void ForceCategory(string category)
        {
            FusingPropertySetting sett;
            foreach (int i in settings.Keys)
            {
                sett = settings[i];
                sett.Category = category;
            }
        }

        public List<XmlSerializable> ReferenceList
        {
            get { return refList; }
            set { refList = value; }
        }

        public static SettingsTable operator +(SettingsTable p, SettingsTable q)
        {
            List<XmlSerializable> refl = new List<XmlSerializable>();
            refl.AddRange(p.ReferenceList.ToArray());
            refl.AddRange(q.ReferenceList.ToArray());
            // References keep their order, with p's before q's.
            SettingsTable r = new SettingsTable(refl.ToArray());

            foreach (int key in p.Keys)
                r[key] = p[key];

            // Copied second, so q's entry wins when both tables hold the same GUID; the entries
            // themselves are shared, not cloned.
            foreach (int key in q.Keys)
                r[key] = q[key];
            return r;
        }

        List<XmlSerializable> refList = new List<XmlSerializable>();
        public static DetailLevel Detail = DetailLevel.Average;
        private Dictionary<int, FusingPropertySetting> settings;

    }

}
