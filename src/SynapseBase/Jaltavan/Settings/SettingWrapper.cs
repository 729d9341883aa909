/*
 * Presents a list of settings as the properties of a PropertyBag for a property grid. Wrap merges
 * the list into MetaSetting<T> objects, prefixes categories with ordering characters, averages
 * priorities and sorts. For each setting it then creates a GenericInvoker<T> matching its generic
 * base, so typed code can add a PropertySpec. The bag's GetValue and SetValue callbacks find the
 * setting again by name plus category in settingList. They read or write it either directly or,
 * for drop-down lists, through StaticStringListConverter's static text table keyed by name,
 * category and description. The two UI editors find their PropertySpec by that same triple.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using Jaltavan.Maths;
using Jaltavan.Core;
using Jaltavan.Settings.Controls;

namespace Jaltavan.Settings
{
    /// <summary>
    /// This thing contains the solution to generating genericity.
    /// Four layers are used to break this problem down.
    /// Setting(Interface) --> Setting< T > (Concrete setting) --> Generator< T > (Generic bag embedder << external interface)--> PropertyBag (usage)
    /// </summary>
    internal class GenericInvoker<T> : BagEmbedder
    {
        

        private void AddProperty(PropertyBag bag, Setting<T> s)
        {
            if (s == null)
                return;

            Setting<T> ss = (Setting<T>)s;
            // A bool setting is never treated as a string list. Any other setting is, when its
            // control is a StringListCombo<T>, and then the property is typed as string instead of
            // T.
            bool isstrLst = s.Value is bool ? false: (s.Control is Controls.StringListCombo<T>);
            PropertySpec ps = new PropertySpec(ss.Name, isstrLst ?typeof(string).FullName: typeof(T).FullName, ss.Category, ss.Description);
            
           
            ps.SourceSetting = s;
            
            
            
            if (s.ReadOnly)
            {
                ps.Attributes = new Attribute[]{ReadOnlyAttribute.Yes};
            }

            if (s.Control is SetttingsButton)
            {
                ps.EditorTypeName = typeof(ButtonUIEditor).FullName;
                // Button settings are always read-only, and this replaces any attributes set
                // above.
                ps.Attributes = new Attribute[] { ReadOnlyAttribute.Yes };
            }

            if (s.Control is TextBoxWithbutton)
            {
                ps.EditorTypeName = typeof(TextWithButtonUIEditor).FullName;
            }


            if (isstrLst)
            {
                Controls.StringListCombo<T> frenz = (Controls.StringListCombo<T>)s.Control;
                // Stores the converted texts of s.List in the static table, where the grid's
                // drop-down and bag_SetValue look them up.
                StaticStringListConverter.BuildList<T>(ss, frenz.Converter);
                ps.ConverterTypeName = typeof(StaticStringListConverter).FullName;
                
                bag.Properties.Add(ps);
            }

            else
                bag.Properties.Add(ps);
        }

        /// <summary>
        /// Returns null for a setting whose type argument is not T.
        /// </summary>
        public object GetValue(Setting set)
        {
            if (set is Setting<T>)
            {
                Setting<T> setgen = (Setting<T>)set;
                return setgen.Value;
            }
            else
                return null;
        }

        public void EmbedSetting(PropertyBag bag, Setting setting)
        {
            if (setting is Setting<T>)
                AddProperty(bag, setting as Setting<T>);
        }

        public void ChooseValue(Setting setting, int index)
        {
            try
            {
                // Any failure is caught and ignored, including a setting that is not a Setting<T>,
                // for which the as cast gives null.
                Setting<T> st = setting as Setting<T>;

                st.SelectInList(index);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gives the list text of the current value for StringListCombo controls, and an empty
        /// string otherwise or on any exception.
        /// </summary>
        public string GetValueAsString(Setting setting)
        {
            try
            {
                Setting<T> st = setting as Setting<T>;
                T val = st.Value;
                if (st.Control is StringListCombo<T>)
                {
                    return ((StringListCombo<T>)st.Control).Converter(val);
                }
                return "";
            }
            catch 
            {
                return "";
            }
        }
        
    }





    /// <summary>
    /// The interface used to display the settings. The only object using this is the MainForm. 
    /// If something better, such as a direct GUI, appears in the future, this is the only thing that will have to be changed in the  settings system.
    /// </summary>
    public class SettingWrapper
    {
        public event SingleEventHandler<Setting> SettingChanged;

        /// <summary>
        /// Keyed by Name + Category, so when two settings share a name and category only the last
        /// one is kept.
        /// </summary>
        Dictionary<string, Setting> settingList = new Dictionary<string, Setting>(); //pretty fucked up, but necessary
        /// <summary>
        /// Maps each wrapped setting to the GenericInvoker built for it. Unlike settingList, it is
        /// never reset between Wrap calls.
        /// </summary>
        Dictionary<Setting, BagEmbedder> genDict = new Dictionary<Setting, BagEmbedder>();

        public PropertyBag Wrap(List<Setting> rawSettings)
        {
            // Merge hands the single list to SetLogic and returns one MetaSetting for each setting
            // it finds shared.
            List<Setting> metaSettings = Merge(rawSettings);


            // Eradicate the need for IBindingLists and TabNames.
            // The CategoryNames are shifted down to tabs.
            metaSettings = ShiftCats(metaSettings); 
            metaSettings = GetSorted(metaSettings);

            PropertyBag bag = new PropertyBag();
            // Replaced on every call, so handlers of bags from earlier Wrap calls look settings up
            // in this new dictionary.
            settingList = new Dictionary<string, Setting>();

            bag.GetValue += new PropertySpecEventHandler(bag_GetValue);

            bag.SetValue += new PropertySpecEventHandler(bag_SetValue);

            foreach (Setting st in metaSettings)
            {
                // The category already carries the prefix from ShiftCats, and the PropertySpec
                // gets the same category, so the bag handlers rebuild this exact key.
                settingList[st.Name + st.Category] = st;

                Type baseType = FindGenericBaseSetting(st);
                Type[] arguments = baseType.GetGenericArguments();
                Type genType = arguments[0];
                // Closes GenericInvoker over the setting's type argument, so a class derived from
                // Setting<int> gets GenericInvoker<int> and the typed AddProperty can run without
                // the caller knowing T.
                Type genericyType = typeof(GenericInvoker<>).MakeGenericType(new Type[] { genType });
                BagEmbedder temp = (BagEmbedder)Activator.CreateInstance(genericyType);
                temp.EmbedSetting(bag, st);
                genDict[st] = temp;

            }

            return bag;
        }

        private List<Setting> ShiftCats(List<Setting> settings)
        {
            List<string> catNames = new List<string>();
            List<Setting> tmpSet = new List<Setting>(settings);
            tmpSet.Sort(new CategoryComparer()); //sort by cat priority. bad name.
            // catNames collects each distinct category once, in the order given by
            // CategoryComparer.
            for (int i = 0; i < tmpSet.Count; i++)
            {
                if (!catNames.Contains(tmpSet[i].Category))
                    catNames.Add(tmpSet[i].Category);
            }

            for (int i =0; i < settings.Count;i++)
            {
                for (int j = 0; j < catNames.Count;j++)
                {
                    if (settings[i].Category == catNames[j])
                    {
                        // Each setting's category gets the prefix for its position j in catNames.
                        // The list is changed in place and then returned.
                        settings[i].Category = GenTabs(j) + settings[i].Category;
                    }
                }
            }
            return settings;
        }

        private string GenTabs(int n)
        {
            string s ="";
            // The prefix is one character whose code rises with n, followed by a space, so
            // prefixed categories compared by character code follow the catNames order.
            char a =  (char)(60000 + n);
            s += a + " ";
            return s;
        }

        private List<Setting> GetSorted(List<Setting> all)
        {
            EqualizePrio(all);
            all.Sort(new RegularComparer());  
            return all;
        }

        /// <summary>
        /// Gives every setting in a category the mean CategoryPriority of that category, and every
        /// setting sharing a hash code the mean of their SettingPriority. For example, category
        /// priorities 2 and 4 both become 3.
        /// </summary>
        private void EqualizePrio(List<Setting> all)
        {
            Dictionary<string, double> totalCatPrios = new Dictionary<string,double>();
            Dictionary<string, double> nrTimes = new Dictionary<string,double>();
            Dictionary<int, double> totalValPrios = new Dictionary<int,double>();
            Dictionary<int, double> nrVTimes = new Dictionary<int,double>();
            foreach (Setting st in all)
            {
                totalCatPrios[st.Category] = totalCatPrios.ContainsKey(st.Category) ? totalCatPrios[st.Category] += st.CategoryPriority : st.CategoryPriority;
                nrTimes[st.Category] = nrTimes.ContainsKey(st.Category) ? nrTimes[st.Category] += 1 : 1;
                totalValPrios[st.GetHashCode()] = totalValPrios.ContainsKey(st.GetHashCode()) ? totalValPrios[st.GetHashCode()] += st.SettingPriority : st.SettingPriority;
                nrVTimes[st.GetHashCode()] = nrVTimes.ContainsKey(st.GetHashCode()) ? nrVTimes[st.GetHashCode()] += 1 : 1;


            }
            foreach (Setting st in all)
            {
                st.CategoryPriority = totalCatPrios[st.Category] / nrTimes[st.Category];
                st.SettingPriority = totalValPrios[st.GetHashCode()] / nrVTimes[st.GetHashCode()];
            }
        }

        public void OnSettingChanged(Setting s)
        {
            // Exceptions thrown by handlers are caught and discarded.
            if (SettingChanged != null)
                try
                {
                    this.SettingChanged(s);
                }
                catch { }
        }

        void bag_SetValue(object sender, PropertySpecEventArgs e)
        {
            // Properties whose name and category are not in settingList are ignored.
            if (settingList.ContainsKey(e.Property.Name + e.Property.Category))
            {
                Setting set = settingList[e.Property.Name + e.Property.Category];
                if (e.Property.ConverterTypeName == typeof(StaticStringListConverter).FullName)
                {
                    // A drop-down property carries display text. Its position in the stored list
                    // is the index passed on, or -1 when the text is not found.
                    int index = StaticStringListConverter.GetIndexInList(set, e.Value as string);
                    genDict[set].ChooseValue(set, index);
                }
                else
                {
                    set.SetObjValue(e.Value);
                    
                }
                // SettingChanged is raised for both kinds of property.
                OnSettingChanged(set);
            }
        }

        void bag_GetValue(object sender, PropertySpecEventArgs e)
        {

            if (settingList.ContainsKey(e.Property.Name + e.Property.Category))
            {
                Setting set = settingList[e.Property.Name + e.Property.Category];
                // Gets the value but not as the T but as a string. it is later converted using the TypeConverter nicely yj
                if (e.Property.ConverterTypeName == typeof(StaticStringListConverter).FullName)
                {
                    string strr = genDict[set].GetValueAsString(set);
                    e.Value = strr;
                }
                else
                {
                    e.Value = settingList[e.Property.Name + e.Property.Category].GetObjValue();
                }
            
            }
        }



        /// <summary>
        /// Walks up the base types until the parent is Setting and returns the class directly below
        /// it, e.g. Setting&lt;int&gt; for a subclass of Setting&lt;int&gt;. The callers then take
        /// its first generic argument.
        /// </summary>
        private Type FindGenericBaseSetting(Setting setting)
        {
            Type t = setting.GetType();
            while (t.BaseType != typeof(Setting))
            {
                t = t.BaseType;
            }
            Type tt = t;
            return tt;
        }

        

        private List<Setting> Merge(params List<Setting>[] elements)
        {
            List<Setting> shared = SetLogic<Setting>.Intersection(elements);
            List<Setting> univ = SetLogic<Setting>.UnionInclusive(elements);
            // Each setting in the intersection becomes a MetaSetting built over all equal settings
            // in the union.
            return GetMetaSet(shared, univ);
        }

        

        private List<Setting> GetMetaSet(List<Setting> set, List<Setting> universe)
        {
            List<Setting> retMetaSet = new List<Setting>();
            for (int i = 0; i < set.Count; i++)
            {
                Setting metaSetting = GetMetaSetting(set[i], universe.ToArray());
                metaSetting.SettingChanged += new SingleEventHandler<Setting>(set_SettingChanged);
                retMetaSet.Add(metaSetting);
            }
            return retMetaSet;
        }

        void set_SettingChanged(Setting p)
        {
        }

        private Setting GetMetaSetting(Setting setting, Setting[] localSet)
        {
            // Keeps only the settings of the universe that equal the given one.
            localSet = SetLogic<Setting>.Subset<Setting>(localSet, delegate(Setting s, Setting refSetting)
            {
                return (s.Equals(refSetting));
            }, setting) as Setting[];

            Type t = FindGenericBaseSetting(setting);
            Type[] arguments = t.GetGenericArguments();
            Type genType = arguments[0];
            Type genericyType = typeof(MetaSetting<>).MakeGenericType(new Type[] { genType });

            // The array is passed as the argument list itself, so each matching setting becomes
            // one constructor argument of MetaSetting<T>.
            return (Setting)Activator.CreateInstance(genericyType, (object[])localSet);
        }
    }

    
    /// <summary>
    /// This thing is just the converter that must be specified if we actually want a dropdown combo in the thing
    /// </summary>
    public class StaticStringListConverter : StringConverter
    {

        /// <summary>
        /// Static and shared by every wrapper, this maps Name + Category + Description to the
        /// display texts of a setting's list. Building a list again for the same key replaces the
        /// old one.
        /// </summary>
        static Dictionary<string, string[]> dt = new Dictionary<string,string[]>();

        public static void BuildList<T>(Setting<T> s, Controls.StringConverter<T> converter)
        {

            string s2 = s.Name + s.Category + s.Description;
            List<T> vals = new List<T>(s.List);
            string[] strVals = new string[vals.Count];
            for (int i = 0; i < strVals.Length; i++)
            {
                // Text i belongs to element i of s.List, so positions in this array equal
                // positions in the setting's list.
                strVals[i] = converter(vals[i]); 
            }

            dt[s2] = strVals;

        }

        public static string[] GetList(Setting s)
        {
            string str = s.Name + s.Category + s.Description;
            if (dt.ContainsKey(str))
                return dt[str];
            else
                return null;
        }
        /// <summary>
        /// Returns -1 for an unknown key, a null value or no match. When texts repeat, the first
        /// position wins.
        /// </summary>
        public static int GetIndexInList(Setting s, string value)
        {
            string str = s.Name + s.Category + s.Description;
            string[] ret = null;
            if (dt.ContainsKey(str))
                ret = dt[str];

            int index = -1;
            if (ret == null || value == null)
                return index;
            for (int i = 0; i < ret.Length; i++)
            {
                if (ret[i] == value)
                    return i;
            }
            return index;
        }
        

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Exclusive standard values limit the grid to choosing one of the listed texts.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The key is rebuilt from the property descriptor's display name, category and
            // description, and it must equal the key BuildList used.
            string str = context.PropertyDescriptor.DisplayName + context.PropertyDescriptor.Category + context.PropertyDescriptor.Description;

            context.Instance.ToString();
            if (dt[str] != null)
                return new TypeConverter.StandardValuesCollection(dt[str]);
            else
                return new TypeConverter.StandardValuesCollection(new string[]{""});
        }

       
    }

    /// <summary>
    /// This class must also be added in order for a UI to appear using an event described inside Setting_Special.
    /// </summary>
    public class ButtonUIEditor : System.Drawing.Design.UITypeEditor
    {
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(System.Drawing.Design.PaintValueEventArgs e)
        {
            // Draws a plain button face in the value cell.
            System.Windows.Forms.ControlPaint.DrawButton(e.Graphics, e.Bounds, System.Windows.Forms.ButtonState.Normal);
        }

        
        public override Object EditValue(System.ComponentModel.ITypeDescriptorContext context,
            IServiceProvider provider, Object value)
        {

            // context.Instance is taken to be the PropertyBag that owns the property.
            PropertyBag bag = (PropertyBag)context.Instance;
        
            string st1 = context.PropertyDescriptor.Name + context.PropertyDescriptor.Category + context.PropertyDescriptor.Description;
            foreach (PropertySpec spec in bag.Properties)
            {
                string st2 = spec.Name + spec.Category + spec.Description;
                // The descriptor is matched to its PropertySpec by name, category and description,
                // and each match is passed to the bag's OnSetValue.
                if (st1 == st2)
                {
                    // One space is appended on every press, so the new value always differs from
                    // the value passed in.
                    PropertySpecEventArgs spr = new PropertySpecEventArgs(spec, value.ToString() + " ");
                    bag.OnSetValue(spr);
                }
            }

            return value.ToString() + " ";
        }

        private static Random rr = new Random();

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal style makes the grid show a button that calls EditValue.
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }

    }

    
    public class TextWithButtonUIEditor : System.Drawing.Design.UITypeEditor
    {
        public override Object EditValue(System.ComponentModel.ITypeDescriptorContext context,
            IServiceProvider provider, Object value)
        {
            if (!(value is string))
                return value;
            string text = value as string;
            PropertyBag bag = (PropertyBag)context.Instance;

            string st1 = context.PropertyDescriptor.Name + context.PropertyDescriptor.Category + context.PropertyDescriptor.Description;
            foreach (PropertySpec spec in bag.Properties)
            {
                string st2 = spec.Name + spec.Category + spec.Description;
                if (st1 == st2)
                {
                    // Only a source setting of type SettingTextWithButton can rewrite the text.
                    // When several specs match, each rewrite applies to the previous result.
                    if (spec.SourceSetting is Common.SettingTextWithButton)
                        text = ((Common.SettingTextWithButton)spec.SourceSetting).ButtonPressed(text);
                }
            }
            // The returned text becomes the property's new value in the grid.
            return text;
        }


        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }

    }


}
