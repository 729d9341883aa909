/*
 * Supplies fixed drop-down choices for string properties in a property grid. GenericListConverter
 * keeps a static table of string lists, keyed by a property's name, category and description
 * joined together. BuildList fills the table, and GetStandardValues looks a list up from the
 * edited property's descriptor. The second converter returns whatever array was last put in its
 * static field. Both mark their lists exclusive, so only listed values can be picked.
 */
using System;
using Jaltavan.Core;
using System.Collections.Generic;
using Jaltavan.GLib.Gui;
using System.ComponentModel;

namespace Jaltavan.GLib
{
    public class GenericListConverter : StringConverter
    {
        /// <summary>
        /// Shared by every instance and every property; a later BuildList with the same key
        /// replaces the earlier list.
        /// </summary>
        static Dictionary<string, string[]> dt = new Dictionary<string, string[]>();

        /// <summary>
        /// Collects the items' Name values in array order and stores them like the string overload
        /// does.
        /// </summary>
        public static void BuildList(FusingPropertySetting hashname, NamedItem[] items)
        {
            string[] strs = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                strs[i]= items[i].Name;
            }
            BuildList(hashname, strs);
        }

        public static void BuildList(FusingPropertySetting hashname, string[] list)
        {
            // The key must match what GetStandardValues rebuilds: name Metric, category Data and
            // description Distance give MetricDataDistance. The display name is trimmed there, so
            // the name given here must have no surrounding spaces.
            string hash = hashname.Name + hashname.Category + hashname.Description;
            dt[hash] = list;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            string context_PropertyDescriptor= context.PropertyDescriptor.DisplayName.Trim();
            string hash = context_PropertyDescriptor + context.PropertyDescriptor.Category + context.PropertyDescriptor.Description;
            string compCand=context.Instance.ToString();

            string[] list;
            // An unknown key or a null list yields a single empty-string choice instead of no
            // choices.
            if (dt.TryGetValue(hash, out list) && list != null)
                return new TypeConverter.StandardValuesCollection(list);
            else
                return new TypeConverter.StandardValuesCollection(new string[] { "" });
        }
    }

    public class AnyListConvertedButNotAtAllThreadedOnlyToBeUsedForSingleNonmergingTasks : StringConverter
    {
        /// <summary>
        /// Static, so every property using this converter shows the same list, whichever array was
        /// assigned last.
        /// </summary>
        public static string[] anyString;

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new TypeConverter.StandardValuesCollection(MetricStringList());
        }

        private string[] MetricStringList()
        {
            return anyString;
        }
        
    }
}
